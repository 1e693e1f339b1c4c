/*
 * Keeps what is typed or pasted into a text box to what a number of the given type can hold:
 * digits, for fractional types the current culture's decimal separator once, and for signed types a
 * leading minus.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace System.ObjectModel.DataProcessing.UI.Common
{
    public static class TextBoxExtensions
    {
        public static void SetDigitInputCorrector(this TextBox textBox, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            textBox.PreviewTextInput += (sender, e) => e.Handled = !IsNumberText(GetTextWith(textBox, e.Text), type);
            DataObject.AddPastingHandler(textBox, (sender, e) =>
            {
                var text = e.DataObject.GetDataPresent(typeof(string)) ? (string)e.DataObject.GetData(typeof(string)) : null;
                if (text == null || !IsNumberText(GetTextWith(textBox, text), type))
                    e.CancelCommand();
            });
        }

        /// <summary>
        /// The text the box would hold once the input replaces its selection.
        /// </summary>
        private static string GetTextWith(TextBox textBox, string input)
        {
            var text = textBox.Text ?? String.Empty;
            return text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, input);
        }

        private static bool IsNumberText(string text, Type type)
        {
            var fractional = type == typeof(decimal) || type == typeof(double) || type == typeof(float);
            var signed = fractional || type == typeof(sbyte) || type == typeof(short) || type == typeof(int) || type == typeof(long);
            if (signed && text.StartsWith("-"))
                text = text.Substring(1);

            var separator = Thread.CurrentThread.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
            var parts = text.Split(new[] { separator }, StringSplitOptions.None);
            if (parts.Length > (fractional ? 2 : 1))
                return false;
            return parts.All(part => part.All(Char.IsDigit));
        }
    }
}
