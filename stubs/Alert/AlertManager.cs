/*
 * Stand-in for the Shared.Alert alert manager, which is not served here: an alert is raised as a
 * static event that the application may handle, and shown in a MessageBox when nothing handles it.
 */
using System;
using System.Windows;

namespace Shared.Alert
{
    public class AlertManagerData : EventArgs
    {
        public AlertManagerData(string message, string caption, MessageBoxImage image)
        {
            Message = message;
            Caption = caption;
            Image = image;
        }

        public string Message { get; private set; }

        public string Caption { get; private set; }

        public MessageBoxImage Image { get; private set; }

        public bool Handled { get; set; }
    }

    public static class AlertManager
    {
        public static event EventHandler<AlertManagerData> OnShowAlertMessage;

        public static void RaiseOnShowAlertMessage(object sender, AlertManagerData data)
        {
            var handler = OnShowAlertMessage;
            if (handler != null)
                handler(sender, data);
            if (!data.Handled)
                MessageBox.Show(data.Message, data.Caption, MessageBoxButton.OK, data.Image);
        }
    }
}
