/*
 * Inverts a Visibility for bindings: Visible turns into Collapsed, or into Hidden when the
 * parameter asks for it, and Hidden or Collapsed turn into Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace System.ObjectModel.DataProcessing.Converters
{
    public class VisibilityInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(Visibility))
            {
                // The parameter is trimmed and compared case-insensitively; null, empty,
                // "Collapsed" and "Hidden" are the only forms accepted.
                var p = parameter as string != null ? ((string)parameter).Trim() : null;
                if (String.IsNullOrEmpty(p) || String.Equals(p, "Collapsed", StringComparison.OrdinalIgnoreCase) || String.Equals(p, "Hidden", StringComparison.OrdinalIgnoreCase))
                {
                    if (value is Visibility)
                    {
                        var visibility = (Visibility)value;
                        return visibility == Visibility.Visible ?
                            String.Equals(p, "Hidden", StringComparison.OrdinalIgnoreCase) ? Visibility.Hidden : Visibility.Collapsed : Visibility.Visible;
                    }
                }
                // An unknown parameter and a value that is not a Visibility both end here; a
                // target type other than Visibility throws NotImplementedException below.
                throw new ArgumentOutOfRangeException("parameter");
            }
            throw new NotImplementedException();
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
