/*
 * Adjusts a length by an operation written in a binding parameter, or folds several lengths into
 * one, for WPF bindings. The static Convert splits a parameter such as "+2cm" into an operator, a
 * number and a unit. It turns the number into device-independent pixels at 96 per inch, applies it
 * to the value and never returns less than zero. The single-value interface unwraps double,
 * decimal and GridLength into a double and sends it through that static method. The multi-value
 * interface first turns every input into a double through the single-value path, combines the
 * inputs, and sends the result back through that path to reach the target type.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;

namespace System.ObjectModel.DataProcessing.Converters
{
    [ValueConversion(typeof(double), typeof(double))]
    public class LengthConverter : IValueConverter, IMultiValueConverter
    {
        public int DebugInfo;

        /// <summary>
        /// Each entry maps a two-letter unit suffix to a conversion into pixels at 96 per inch,
        /// where 72 points or 2.54 centimetres make one inch, so 3pt becomes 4 and 1in becomes 96.
        /// The code below relies on every suffix being two characters long when it cuts the suffix
        /// off.
        /// </summary>
        private static readonly Tuple<string, Func<double, double>>[] Units = new Tuple<string, Func<double, double>>[]
        {
            Tuple.Create<string, Func<double, double>>("px", i => i),
            Tuple.Create<string, Func<double, double>>("pt", i => i * 96 / 72),
            Tuple.Create<string, Func<double, double>>("cm", i => i * 96 / 2.54),
            Tuple.Create<string, Func<double, double>>("in", i => i * 96),
        };

        public static double Convert(double value, string parameter, CultureInfo culture)
        {
            // A null, blank or whitespace parameter, or a NaN value, returns the value unchanged
            // and unclamped; the trimmed parameter is kept for the parsing below.
            if (parameter == null || String.IsNullOrEmpty(parameter = parameter.Trim()) || Double.IsNaN(value))
                return value;

            // Without a culture, the current UI culture decides the decimal separator, so "1,5"
            // may parse as one and a half or fail, depending on that culture.
            culture = culture ?? Thread.CurrentThread.CurrentUICulture;

            double op;
            // A leading sign picks the operator; with no sign the operator stays null and the
            // number is added, so "5" acts like "+5".
            ArithmeticOperator? arithmeticOperator =
                parameter[0] == '+' ? ArithmeticOperator.Addition :
                parameter[0] == '-' ? ArithmeticOperator.Subtraction :
                parameter[0] == '*' ? ArithmeticOperator.Multiplication :
                parameter[0] == '/' ? ArithmeticOperator.Division :
                (ArithmeticOperator?)null;

            if (arithmeticOperator != null)
                parameter = parameter.Substring(1);

            // Suffixes match case-insensitively and the first match decides; the rest must then
            // parse, or the value comes back unchanged. Example: value 100 with "+2cm" adds 2 * 96
            // / 2.54 ≈ 75.59, giving 175.59.
            foreach (var u in Units)
                if (parameter.EndsWith(u.Item1, StringComparison.InvariantCultureIgnoreCase))
                {
                    parameter = parameter.Substring(0, parameter.Length - 2).Trim();
                    // Math.Max clamps the outcome at zero, so 100 with "-150px" returns 0 rather
                    // than -50.
                    if (Double.TryParse(parameter, NumberStyles.Number, culture, out op))
                        return Math.Max(arithmeticOperator == ArithmeticOperator.Subtraction ? value - u.Item2(op) :
                               arithmeticOperator == ArithmeticOperator.Multiplication ? value * u.Item2(op) :
                               arithmeticOperator == ArithmeticOperator.Division ? value / u.Item2(op) : value + u.Item2(op), 0);
                    else
                        return value;
                }
            // With no unit the number is taken as pixels, and the same operators and zero clamp
            // apply; text that does not parse, including a bare sign, returns the value untouched.
            return Double.TryParse(parameter, NumberStyles.Number, culture, out op) ? Math.Max(
                arithmeticOperator == ArithmeticOperator.Subtraction ? value - op :
                arithmeticOperator == ArithmeticOperator.Multiplication ? value * op :
                arithmeticOperator == ArithmeticOperator.Division ? value / op : value + op, 0) : value;
        }

        /// <summary>
        /// A GridLength input contributes only its Value, whatever its unit type, and a GridLength
        /// result is always pixel-based. An object target returns the value as is and ignores the
        /// parameter; any other combination, including a null value for a double target, throws
        /// NotImplementedException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(double) && value != null)
            {
                if (value is double)
                    return Convert((double)value, parameter as string, culture);
                if (value is decimal)
                    return Convert((double)(decimal)value, parameter as string, culture);
                if (value is GridLength)
                    return Convert(((GridLength)value).Value, parameter as string, culture);
            }
            if (targetType == typeof(GridLength) && value != null && value is double)
                return new GridLength(Convert((double)value, parameter as string, culture), GridUnitType.Pixel);
            if (targetType == typeof(object))
                return value;
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only converts back into GridLength: a double becomes a pixel GridLength and an existing
        /// GridLength passes through, while the parameter's operation is not undone.
        /// </summary>
        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(GridLength))
            {
                if (value is GridLength)
                    return value;
                if (value is double)
                    return new GridLength((double)value);
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Inputs are combined by the operator in the parameter, given either as a string or as an
        /// ArithmeticOperator value; only the first character of a signed string counts, while
        /// "AVG" and "MAX" must match exactly and in upper case.
        /// </summary>
        object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            ArithmeticOperator? arithmeticOperator = null;
            var p = parameter as string;
            if (p != null)
            {
                p = p.Trim();
                arithmeticOperator =
                    String.IsNullOrEmpty(p) ? (ArithmeticOperator?)null :
                    p[0] == '+' ? ArithmeticOperator.Addition :
                    p[0] == '-' ? ArithmeticOperator.Subtraction :
                    p[0] == '*' ? ArithmeticOperator.Multiplication :
                    p[0] == '/' ? ArithmeticOperator.Division :
                    p == "AVG" ? ArithmeticOperator.Average :
                    p == "MAX" ? ArithmeticOperator.Max :
                    (ArithmeticOperator?)null;
            }
            else if (parameter is ArithmeticOperator)
                arithmeticOperator = (ArithmeticOperator)parameter;

            if (arithmeticOperator == ArithmeticOperator.Division && values.Length != 2)
                throw new NotSupportedException();

            // Each input goes through the single-value Convert with a double target and no
            // parameter, so every element must be a double, decimal or GridLength; anything else,
            // or null, throws there.
            var convertedValues = new double[values.Length];
            for (int i = 0; i < convertedValues.Length; i++)
                convertedValues[i] = (double)((IValueConverter)this).Convert(values[i], typeof(double), null, culture);

            if (convertedValues.Length > 0)
            {
                var convertedValue = convertedValues[0];
                if (arithmeticOperator == ArithmeticOperator.Addition)
                {
                    for (int i = 1; i < convertedValues.Length; i++)
                        convertedValue += convertedValues[i];
                    // The sum goes back through the single-value Convert with a null parameter,
                    // which leaves it unclamped and only adapts it to the target type.
                    return ((IValueConverter)this).Convert(convertedValue, targetType, null, culture);
                }
                if (arithmeticOperator == ArithmeticOperator.Subtraction)
                {
                    for (int i = 1; i < convertedValues.Length; i++)
                        convertedValue -= convertedValues[i];
                    return ((IValueConverter)this).Convert(convertedValue, targetType, null, culture);
                }
                if (arithmeticOperator == ArithmeticOperator.Multiplication)
                {
                    for (int i = 1; i < convertedValues.Length; i++)
                        convertedValue *= convertedValues[i];
                    return ((IValueConverter)this).Convert(convertedValue, targetType, null, culture);
                }
                if (arithmeticOperator == ArithmeticOperator.Division)
                {
                    // Two inputs, checked above: the first divided by the second.
                    convertedValue /= convertedValues[1];
                    return ((IValueConverter)this).Convert(convertedValue, targetType, null, culture);
                }
                if (arithmeticOperator == ArithmeticOperator.Average)
                {
                    for (int i = 1; i < convertedValues.Length; i++)
                        convertedValue += convertedValues[i];
                    // Example: 10, 20 and 60 average to 90 / 3 = 30, while Max below would give 60
                    // for the same inputs.
                    convertedValue /= convertedValues.Length;
                    return ((IValueConverter)this).Convert(convertedValue, targetType, null, culture);
                }
                if (arithmeticOperator == ArithmeticOperator.Max)
                {
                    for (int i = 1; i < convertedValues.Length; i++)
                        convertedValue = Math.Max(convertedValue, convertedValues[i]);
                    return ((IValueConverter)this).Convert(convertedValue, targetType, null, culture);
                }
            }
            // No operator, or an empty input array, yields null.
            return null;
        }

        object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
