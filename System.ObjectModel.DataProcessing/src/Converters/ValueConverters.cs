/*
 * Supplies WPF binding converters that turn one or more bools into Visibility, lighten, darken or
 * blend colors by a parameter, and move DateTime, Date and decimal values to and from
 * culture-formatted strings. BooleanToVisibility's multi-value path reduces its inputs to one bool
 * and passes it, with the visibility part of its parameter, to its own single-value Convert.
 * DecimalConverter's binding methods pick a typed interface from the value and target type, and
 * every typed method ends in the static ToDecimal or ToString. DateConverter's ConvertFrom reads a
 * format from the bound property and reuses ConvertBack to parse.
 */
using System.Linq;
using System;
using System.Text;

namespace System.ObjectModel.DataProcessing.Converters
{
    /// <summary>
    /// Holds one boxed true and one boxed false, so that every boxed bool produced by Box is one of
    /// these two objects.
    /// </summary>
    public static class BooleanBoxes
    {
    #region Fields

        /// <summary>
        /// Box returns this same instance for every true value; assigning a new object here changes
        /// what all later Box calls return.
        /// </summary>
        public static object TrueBox = true;
        public static object FalseBox = false;
    #endregion

    #region Methods

        /// <summary>
        /// Picks the shared box for the value instead of boxing it again, e.g. Box(3 &gt; 2)
        /// returns TrueBox itself.
        /// </summary>
        public static object Box(bool value)
        {
            if (value)
            {
                return BooleanBoxes.TrueBox;
            }

            return BooleanBoxes.FalseBox;
        }
    #endregion
    }
}
namespace System.ObjectModel.DataProcessing.Converters
{
    /// <summary>
    /// Maps a bool, or several bools joined by AND or OR, to Visibility; false becomes Collapsed
    /// unless the parameter asks for Hidden. Both ConvertBack methods throw.
    /// </summary>
    public class BooleanToVisibility
        : System.Windows.Data.IValueConverter, System.Windows.Data.IMultiValueConverter
    {

        #region Methods
        /// <summary>
        /// Only "Collapsed", "Hidden" (any case, spaces trimmed) or an empty or null parameter are
        /// accepted; anything else throws ArgumentOutOfRangeException. The value must be a bool,
        /// because it is cast directly.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            // Any target other than Visibility is refused, so this converter can only feed
            // Visibility properties.
            if (targetType != typeof(System.Windows.Visibility)) { throw new NotImplementedException(); }

            string p = parameter as string;
            if (p != null) { p = p.Trim(); }
            if (string.IsNullOrEmpty(p)
                || string.Equals(p, "Collapsed", StringComparison.OrdinalIgnoreCase)
                || string.Equals(p, "Hidden", StringComparison.OrdinalIgnoreCase))
            {
                // True always yields Visible. False yields Hidden only for a "Hidden" parameter,
                // so an empty or "Collapsed" parameter gives Collapsed.
                return (bool)value
                            ? System.Windows.Visibility.Visible
                            : (string.Equals(p, "Hidden", StringComparison.OrdinalIgnoreCase)
                                ? System.Windows.Visibility.Hidden
                                : System.Windows.Visibility.Collapsed);
            }

            throw new ArgumentOutOfRangeException("parameter");
        }

        object System.Windows.Data.IValueConverter.ConvertBack(object value, Type targetType,
                                                               object parameter,
                                                               System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Expects a parameter of the form "Operator:Visibility", such as "OR:Hidden", where either
        /// part may be missing. With no operator the values are combined with AND, and with no
        /// visibility part false becomes Collapsed.
        /// </summary>
        object System.Windows.Data.IMultiValueConverter.Convert(object[] values, Type targetType,
                                                                object parameter,
                                                                System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(System.Windows.Visibility)) { throw new NotImplementedException(); }

            // Group L takes the leading letters and V takes the letters after a colon; both may be
            // empty. For "OR:Hidden", L is "OR" and V is "Hidden". For "AND", L is "AND" and V is
            // empty.
            var regex = new System.Text.RegularExpressions.Regex("(?'L'[A-Za-z]*)([:](?'V'[A-Za-z]*))?");

            string p = parameter as string;
            if (p != null) { p = p.Trim(); }
            // Every part of the pattern may be empty, so it can match at the start of any string.
            // A parameter without leading letters gives an empty operator, which is then treated
            // as AND.
            if (string.IsNullOrEmpty(p) || regex.IsMatch(p))
            {
                string visibilityText = null;
                string operatorText = null;

                if (string.IsNullOrEmpty(p) || regex.IsMatch(p))
                {
                    if (string.IsNullOrEmpty(p) == false)
                    {
                        System.Text.RegularExpressions.Match match = regex.Match(p);

                        if (match.Success == true)
                        {
                            // Trimming keeps the comparisons below independent of spaces, even
                            // though the groups can only hold letters.
                            operatorText = match.Groups["L"].Value.Trim();
                            visibilityText = match.Groups["V"].Value.Trim();

                            // Only an empty visibility part, "Collapsed" or "Hidden" may follow
                            // the colon; "AND:Visible" throws here.
                            if (!string.IsNullOrEmpty(visibilityText)
                                && !string.Equals(visibilityText, "Collapsed", StringComparison.OrdinalIgnoreCase)
                                && !string.Equals(visibilityText, "Hidden", StringComparison.OrdinalIgnoreCase))
                            {
                                throw new ArgumentOutOfRangeException("parameter");
                            }
                        }
                        else
                        {
                            throw new ArgumentOutOfRangeException("parameter");
                        }
                    }

                    // An operator other than AND or OR, e.g. "XOR", skips this block and ends in
                    // the ArgumentOutOfRangeException at the end of the method.
                    if (string.IsNullOrEmpty(operatorText)
                        || string.Equals(operatorText, "AND", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(operatorText, "OR", StringComparison.OrdinalIgnoreCase))
                    {
                        bool result = false;
                        // An empty operator falls to AND, so an empty parameter and "AND" behave
                        // the same.
                        LogicalOperator logicalOperator =
                            (string.Equals(operatorText, "OR", StringComparison.OrdinalIgnoreCase))
                            ? LogicalOperator.OR
                            : LogicalOperator.AND;

                        switch (logicalOperator)
                        {
                            case LogicalOperator.AND:
                                // All of an empty array is true, so AND over no values gives
                                // Visible.
                                result = values.All(ToBoolean);
                                break;
                            case LogicalOperator.OR:
                                // Any of an empty array is false, so OR over no values hides the
                                // element.
                                result = values.Any(ToBoolean);
                                break;
                        }

                        // Reuses the single-value path, passing the visibility part as its
                        // parameter; an empty part there means Collapsed.
                        return
                            ((System.Windows.Data.IValueConverter)this).Convert(
                                result, targetType, visibilityText, culture);
                    }
                }
            }

            throw new ArgumentOutOfRangeException("parameter");
        }
        /// <summary>
        /// A null, a non-bool such as an unset binding value, or false counts as false, so one such
        /// entry makes an AND false and is ignored by an OR.
        /// </summary>
        static private bool ToBoolean(object value)
        {
            return (value is bool && (bool)value);
        }
        object[] System.Windows.Data.IMultiValueConverter.ConvertBack(object value,
                                                                      Type[] targetTypes,
                                                                      object parameter,
                                                                      System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    #endregion
    }
}
namespace System.ObjectModel.DataProcessing.Converters
{

    /// <summary>
    /// Changes a Color or SolidColorBrush by its parameter: a Brightness member scales the color,
    /// and a "#AARRGGBB" string either replaces a Color or is blended over a brush's color.
    /// </summary>
    public class ColorConverter
        : System.Windows.Data.IValueConverter
    {

        #region Methods
        /// <summary>
        /// Turns one hex digit of either case into 0 to 15, e.g. '7' to 7 and 'c' or 'C' to 12; any
        /// other character throws ArgumentOutOfRangeException.
        /// </summary>
        static uint HexCharToByte(char c)
        {
            if (('0' <= c && c <= '9') ||
                ('a' <= c && c <= 'f') ||
                ('A' <= c && c <= 'F'))
            {
                /* do nothing */
            }
            else
            {
                throw new ArgumentOutOfRangeException("c");
            }

            if ('0' <= c && c <= '9') return (uint)(c - '0');
            if ('a' <= c && c <= 'f') return (uint)(c - 'a' + 10);
            if ('A' <= c && c <= 'F') return (uint)(c - 'A' + 10);

            return 0;
        }
        /// <summary>
        /// Scales a color by the factor its Brightness member names through Color.Multiply, e.g.
        /// L20 by 1.2 and D50 by 0.5; a value the switch does not list returns the color unchanged.
        /// </summary>
        internal static System.Windows.Media.Color Convert(System.Windows.Media.Color value,
                                                           Brightness brightness)
        {
            System.Windows.Media.Color result = value;

            switch (brightness)
            {
                /* lighter */
                case Brightness.L20: result = System.Windows.Media.Color.Multiply(value, 1.2f); break;
                case Brightness.L40: result = System.Windows.Media.Color.Multiply(value, 1.4f); break;
                case Brightness.L50: result = System.Windows.Media.Color.Multiply(value, 1.5f); break;
                case Brightness.L60: result = System.Windows.Media.Color.Multiply(value, 1.6f); break;
                case Brightness.L70: result = System.Windows.Media.Color.Multiply(value, 1.7f); break;
                case Brightness.L80: result = System.Windows.Media.Color.Multiply(value, 1.8f); break;
                case Brightness.L100: result = System.Windows.Media.Color.Multiply(value, 2f); break;

                /* darker */
                case Brightness.D20: result = System.Windows.Media.Color.Multiply(value, 0.2f); break;
                case Brightness.D40: result = System.Windows.Media.Color.Multiply(value, 0.4f); break;
                case Brightness.D50: result = System.Windows.Media.Color.Multiply(value, 0.5f); break;
                case Brightness.D60: result = System.Windows.Media.Color.Multiply(value, 0.6f); break;
                case Brightness.D70: result = System.Windows.Media.Color.Multiply(value, 0.7f); break;
                case Brightness.D80: result = System.Windows.Media.Color.Multiply(value, 0.8f); break;
                case Brightness.D90: result = System.Windows.Media.Color.Multiply(value, 0.9f); break;
            }

            return result;
        }
        /// <summary>
        /// A Color value may become a Color, a nullable Color or a new SolidColorBrush; a
        /// SolidColorBrush value may become a Brush or a Color. Any other combination reaches the
        /// NotImplementedException at the end.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value != null &&
                (value is System.Windows.Media.Color))
            {
                System.Windows.Media.Color color = (System.Windows.Media.Color)value;
                System.Windows.Media.Color clr = color;

                // Same factors as the static Convert above; a Brightness member the switch does
                // not list leaves the color as it came in.
                if (parameter is Brightness)
                {
                    switch ((Brightness)parameter)
                    {
                        /* lighter */
                        case Brightness.L20: clr = System.Windows.Media.Color.Multiply(color, 1.2f); break;
                        case Brightness.L40: clr = System.Windows.Media.Color.Multiply(color, 1.4f); break;
                        case Brightness.L50: clr = System.Windows.Media.Color.Multiply(color, 1.5f); break;
                        case Brightness.L60: clr = System.Windows.Media.Color.Multiply(color, 1.6f); break;
                        case Brightness.L70: clr = System.Windows.Media.Color.Multiply(color, 1.7f); break;
                        case Brightness.L80: clr = System.Windows.Media.Color.Multiply(color, 1.8f); break;
                        case Brightness.L100: clr = System.Windows.Media.Color.Multiply(color, 2f); break;

                        /* darker */
                        case Brightness.D20: clr = System.Windows.Media.Color.Multiply(color, 0.2f); break;
                        case Brightness.D40: clr = System.Windows.Media.Color.Multiply(color, 0.4f); break;
                        case Brightness.D50: clr = System.Windows.Media.Color.Multiply(color, 0.5f); break;
                        case Brightness.D60: clr = System.Windows.Media.Color.Multiply(color, 0.6f); break;
                        case Brightness.D70: clr = System.Windows.Media.Color.Multiply(color, 0.7f); break;
                        case Brightness.D80: clr = System.Windows.Media.Color.Multiply(color, 0.8f); break;
                        case Brightness.D90: clr = System.Windows.Media.Color.Multiply(color, 0.9f); break;

                        default:
                            break;
                    }
                }
                else if (parameter is string)
                {
                    // The regex needs '#' and eight hex digits, so an accepted string holds at
                    // least nine characters and indexes 1 to 8 exist.
                    string txt = ((string)parameter).Trim();
                    if (txt.Length > 0 && txt[0] == '#' &&
                        System.Text.RegularExpressions.Regex.IsMatch(txt, @"#[0-9A-Fa-f]{8}"))
                    {
                        // Each channel is two hex digits, the first shifted into the high nibble.
                        // "#80FF0000" gives A = 8<<4|0 = 128, R = 255, G = 0 and B = 0. This color
                        // is returned at once as a Color, whatever targetType asks for.
                        System.Windows.Media.Color result =
                            System.Windows.Media.Color.FromArgb(
                                                    /* a */(byte)(HexCharToByte(txt[1]) << 4 | HexCharToByte(txt[2])),
                                                    /* r */(byte)(HexCharToByte(txt[3]) << 4 | HexCharToByte(txt[4])),
                                                    /* g */(byte)(HexCharToByte(txt[5]) << 4 | HexCharToByte(txt[6])),
                                                    /* b */(byte)(HexCharToByte(txt[7]) << 4 | HexCharToByte(txt[8])));
                        return result;
                    }
                }

                // The scaled color, or the unchanged input when the parameter was neither a
                // Brightness nor an accepted string, is wrapped to suit the target.
                if (targetType == typeof(System.Windows.Media.Color))
                {
                    return (clr);
                }
                else if (targetType == typeof(System.Nullable<System.Windows.Media.Color>))
                {
                    return (System.Nullable<System.Windows.Media.Color>) (clr);
                }
                else if (targetType == typeof(System.Windows.Media.Brush))
                {
                    return new System.Windows.Media.SolidColorBrush(clr);
                }
            }

            // A brush input takes only a string parameter; a Brightness parameter has no effect
            // here.
            if (value != null && value is System.Windows.Media.SolidColorBrush)
            {
                System.Windows.Media.Color color = ((System.Windows.Media.SolidColorBrush)value).Color;
                System.Windows.Media.Color clr = color;

                if (parameter is string)
                {
                    string txt = ((string)parameter).Trim();
                    if (txt.Length > 0 && txt[0] == '#' &&
                        System.Text.RegularExpressions.Regex.IsMatch(txt, @"#[0-9A-Fa-f]{8}"))
                    {
                        // The parameter's alpha digits become a weight from 0 to 1 for the blend
                        // below, e.g. "80" gives 128 / 255 ≈ 0.502.
                        double alpha = (HexCharToByte(txt[1]) << 4 | HexCharToByte(txt[2])) / 255.0;
                        
                        // Lays the parameter's color over the brush's color with that weight and
                        // makes the result fully opaque. With a brush red of 255 and "#80000000",
                        // red becomes 255 + (0 - 255) × 128/255 = 127.
                        clr =
                            System.Windows.Media.Color.FromArgb(
                                                    /* a */ 0xFF,
                                                    /* r */AlphaCompositing(color.R, (byte)(HexCharToByte(txt[3]) << 4 | HexCharToByte(txt[4])), alpha),
                                                    /* g */AlphaCompositing(color.G, (byte)(HexCharToByte(txt[5]) << 4 | HexCharToByte(txt[6])), alpha),
                                                    /* b */AlphaCompositing(color.B, (byte)(HexCharToByte(txt[7]) << 4 | HexCharToByte(txt[8])), alpha));
                    }
                }

                if (targetType == typeof(System.Windows.Media.Brush))
                {
                    return new System.Windows.Media.SolidColorBrush(clr);
                }
                if (targetType == typeof(System.Windows.Media.Color))
                {
                    return (clr);
                }
            }

            throw new NotImplementedException();
        }
        /// <summary>
        /// Linear mix of two channel values: alpha 0 keeps the background and alpha 1 gives the
        /// foreground. The byte cast drops the fraction, e.g. 127.9 becomes 127.
        /// </summary>
        static byte AlphaCompositing(byte background, byte foreground, double alpha)
        {
            // With alpha between 0 and 1 the sum stays between the two inputs; Math.Min only caps
            // it at 255.
            return (byte)Math.Min(background + (foreground - background) * alpha, 255);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    #endregion
    }
}
namespace System.ObjectModel.DataProcessing.Converters
{

    /// <summary>
    /// Formats DateTime and Date values as strings for bindings and parses strings back. As a
    /// TypeConverter it also reads strings into DateTime or Date properties.
    /// </summary>
    public class DateConverter
        : System.ComponentModel.TypeConverter, System.Windows.Data.IValueConverter
    {

        #region Methods
        /// <summary>
        /// A null or empty parameter formats with the culture's general pattern. Values that are
        /// neither DateTime nor Date, and target types other than string or object, give an empty
        /// string.
        /// </summary>
        public object Convert(object /* DateTime or Date */ value, Type targetType, object parameter,
                              System.Globalization.CultureInfo culture)
        {
            if (value is DateTime)
            {
                if (targetType == typeof(string)) /* To string */
                {
                    // MinValue is shown as an empty box, and ConvertBack turns null back into
                    // MinValue, so an unset date survives the round trip.
                    if ((DateTime)value == DateTime.MinValue) { return string.Empty; }

                    string format = parameter as string;

                    return ((DateTime)value).ToString(format, culture);
                }
                else if (targetType == typeof(object))
                {
                    // The object target has no MinValue check, so MinValue is written out as a
                    // date.
                    string format = parameter as string;

                    return ((DateTime)value).ToString(format, culture);
                }
            }
            else if (value is Date)
            {
                if (targetType == typeof(string)) /* To string */
                {
                    if ((Date)value == null) { return string.Empty; }

                    string format = parameter as string;

                    return ((Date)value).ToString(format, culture);
                }
                else if (targetType == typeof(object))
                {
                    string format = parameter as string;

                    return ((Date)value).ToString(format, culture);
                }
            }

            return "";
        }
        /// <summary>
        /// The parameter is the format for parsing a string, with a fixed format string used when
        /// none is given. Null becomes null for Date and MinValue for DateTime. Any other input, or
        /// a parse giving null, throws NotImplementedException.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter,
                                  System.Globalization.CultureInfo culture)
        {
            if (targetType == typeof(DateTime) || targetType == typeof(Date))
            {
                if (value == null)
                {
                    if (targetType == typeof(Date))
                    {
                        return null;
                    }
                    else if (targetType == typeof(DateTime))
                    {
                        return DateTime.MinValue;
                    }
                }
                else if (value is string)
                {
                    string format =
                        parameter as string
                        ?? @"yyyy-NN-nnTHH:mm:ss";
                    Date date = Date.Parse((string)value, format, culture);
                    // A null result from Date.Parse drops through to the exception below instead
                    // of returning.
                    if (date != null)
                    {
                        if (targetType == typeof(Date))
                        {
                            return date;
                        }
                        else if (targetType == typeof(DateTime))
                        {
                            // The DateTime target is reached through Date, so both targets parse
                            // with the same format.
                            return date.ToDateTime();
                        }
                    }
                }
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Strings can be converted from, besides whatever the base converter accepts.
        /// </summary>
        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context,
                                            Type sourceType)
        {
            return sourceType == typeof(string) ||
                   base.CanConvertFrom(context, sourceType);
        }
        /// <summary>
        /// Parses only for DateTime or Date properties known through the context; any other case
        /// goes to the base converter.
        /// </summary>
        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context,
                                           System.Globalization.CultureInfo culture, object value)
        {
            if (null != context && null != context.PropertyDescriptor)
            {
                Type valueType = context.PropertyDescriptor.PropertyType;
                if (valueType == typeof(DateTime) || valueType == typeof(Date))
                {
                    // The format comes from an XmlDateTimeAttribute on the property when one is
                    // present, or else from the pattern below, e.g. "2020-01-31T08:30:00".
                    var attr =
                        (System.Xml.Serialization.XmlDateTimeAttribute)context.PropertyDescriptor.Attributes.Cast<Attribute>().FirstOrDefault<Attribute>(i => (i is System.Xml.Serialization.XmlDateTimeAttribute));
                    string format = ((null != attr) ? attr.Format : @"yyyy-MM-ddTHH:mm:ss");
                    // Reuses the binding parse, so a null value gives null or MinValue and a
                    // non-string value throws NotImplementedException.
                    return ConvertBack(value, valueType, format, culture);
                }
            }

            return base.ConvertFrom(context, culture, value);
        }
    #endregion
    }
}
namespace System.ObjectModel.DataProcessing.Converters
{

    /// <summary>
    /// Converts decimals, nullable uints and, for display only, ints, uints and doubles to and from
    /// strings with the binding's culture; a string parameter is the .NET format string. Every
    /// typed interface method ends in the static ToDecimal or ToString.
    /// </summary>
    [System.Windows.Data.ValueConversion(typeof(decimal), typeof(string))]
    [System.Windows.Data.ValueConversion(typeof(string), typeof(decimal))]

    /// <summary>
    /// Converts in accordance with the specific culture
    /// </summary>
    public class DecimalConverter
        : System.ComponentModel.TypeConverter,
          System.Windows.Data.IValueConverter,
          IValueConverter<decimal, string>,
          IValueConverter<Nullable<uint>, string>,
          IValueConverter<decimal, decimal>,

          IValueConverter<string, decimal>
    {

        #region Properties

        public string Format { get; private set; }
    #endregion

    #region Constructors

        public DecimalConverter(string format) { Format = format; }
        public DecimalConverter() { }
    #endregion

    #region Methods

        #region System.Windows.Data.IValueConverter
        /// <summary>
        /// The checks run in order, and the first one that matches the value's type and the target
        /// type wins; a pair with no rule gives null.
        /// </summary>
        object System.Windows.Data.IValueConverter.Convert(object value, Type targetType,
                                                           object parameter,
                                                           System.Globalization.CultureInfo culture)
        {
            if (value is decimal && targetType == typeof(decimal))
            {
                return ((IValueConverter<decimal, decimal>)this).Convert((decimal)value, parameter, culture);
            }
            else if (value is decimal && targetType == typeof(string))
            {
                return ((IValueConverter<decimal, string>)this).Convert((decimal)value, parameter, culture);
            }
            else if (value is uint? && targetType == typeof(string))
            {
                // A boxed uint also satisfies this uint? test, so uint values are formatted here.
                return ((IValueConverter<uint?, string>)this).Convert((uint?)value, parameter, culture);
            }
            else if (value is string && targetType == typeof(decimal))
            {
                return ((IValueConverter<string, decimal>)this).Convert((string)value, parameter, culture);
            }
            else if (value == null && targetType == typeof(decimal))
            {
                // A null source for a decimal target gives 0, not null.
                return 0M;
            }
            else if (value is decimal && targetType == typeof(object))
            {
                return value;
            }

            // The remaining string targets only format ints, uints and doubles; a null value gives
            // null.
            if (targetType == typeof(string))
            {
                if (value != null)
                {
                    if (value is int)
                    {
                        if (parameter is string)
                        {
                            return ((int)value).ToString((string)parameter, culture);
                        }

                        return ((int)value).ToString(culture);
                    }
                    else if (value is uint)
                    {
                        if (parameter is string)
                        {
                            return ((uint)value).ToString((string)parameter, culture);
                        }

                        return ((uint)value).ToString(culture);
                    }
                    else if (value is double)
                    {
                        if (parameter is string)
                        {
                            return ((double)value).ToString((string)parameter, culture);
                        }

                        return ((double)value).ToString(culture);
                    }
                }
                else
                {
                    return null;
                }
            }

            return null;
        }
        /// <summary>
        /// Reverses the binding: a string from the view becomes a decimal, a nullable uint or, for
        /// an object target, a decimal. Any other pair gives null.
        /// </summary>
        object System.Windows.Data.IValueConverter.ConvertBack(object value, Type targetType,
                                                               object parameter,
                                                               System.Globalization.CultureInfo culture)
        {
            if (value is decimal && (targetType == typeof(decimal) || targetType == typeof(decimal?)))
            {
                return ((IValueConverter<decimal, decimal>)this).ConvertBack((decimal)value, parameter, culture);
            }
            else if (value is decimal && targetType == typeof(string))
            {
                return ((IValueConverter<string, decimal>)this).ConvertBack((decimal)value, parameter, culture);
            }
            else if (value is string && (targetType == typeof(decimal) || targetType == typeof(decimal?)))
            {
                // Blank or unparsable text gives 0 even for a decimal? target, because ToDecimal
                // never returns null.
                return ((IValueConverter<decimal, string>)this).ConvertBack((string)value, parameter, culture);
            }
            else if (value is string && targetType == typeof(uint?))
            {
                // Here blank or invalid text does give null, unlike the decimal routes.
                return ((IValueConverter<uint?, string>)this).ConvertBack((string)value, parameter, culture);
            }
            else if (value is string && targetType == typeof(object))
            {
                return ((IValueConverter<decimal, string>)this).ConvertBack((string)value, parameter, culture);
            }
            else if (value == null && targetType == typeof(decimal))
            {
                return 0M;
            }

            return null;
        }
    #endregion
        /// <summary>
        /// Null, empty or whitespace input and text that does not parse all give 0, so a caller
        /// cannot tell "0" from bad input. NumberStyles.Any accepts the culture's group separators,
        /// currency symbol, parentheses and exponent, e.g. "1.234,5" under de-DE gives 1234.5.
        /// </summary>
        static public decimal ToDecimal(string value, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) { return 0; }
            if (string.IsNullOrEmpty(value = value.Trim())) { return 0; }

            decimal d;
            if (decimal.TryParse(value, System.Globalization.NumberStyles.Any, culture, out d))
            {
                return d;
            }

            return 0;
        }
        static public decimal ToDecimal(decimal value, object parameter, System.Globalization.CultureInfo culture) { return value; }

        /// <summary>
        /// A non-null parameter that is not a string leaves format null, which prints in the
        /// general format. A null parameter also prints in the general format, e.g. 12.50m gives
        /// "12.50".
        /// </summary>
        static public string ToString(decimal value, object parameter, System.Globalization.CultureInfo culture)
        {
            string format = parameter as string;
            if (parameter != null)
            {
                // "D" applies only to integer types, so the value is first cast to long, which
                // drops the fraction (12.7m becomes "12"). A value outside the long range throws
                // OverflowException.
                if (format == "D") { return ((long)value).ToString(format, culture); }

                return value.ToString(format, culture);
            }

            return value.ToString(culture);
        }
        #region IValueConverter<uint?, string>
        string IValueConverter<uint?, string>.Convert(uint? value, object parameter,
                                                      System.Globalization.CultureInfo culture)
        {
            // A missing value shows as an empty string, the form that ConvertBack reads back as
            // null.
            if (value.HasValue == false)
            {
                return string.Empty;
            }

            if (parameter is string)
            {
                return value.Value.ToString((string)parameter, culture);
            }

            return value.Value.ToString(culture);
        }
        uint? IValueConverter<uint?, string>.ConvertBack(string value, object parameter,
                                                         System.Globalization.CultureInfo culture)
        {
            // Blank text means no value rather than zero.
            if (string.IsNullOrEmpty(value.TrimIfNotNull()))
            {
                return null;
            }

            uint u;
            // Parses the untrimmed text with the default integer style, which allows surrounding
            // white space and a sign. Negative numbers, fractions and out-of-range text give null,
            // and the culture argument is not used.
            if (uint.TryParse(value, out u) == false)
            {
                return null;
            }
            return u;
        }
    #endregion

    #region IValueConverter<string, decimal>
        /// <summary>
        /// The interface's type order flips the roles here: Convert reads text and ConvertBack
        /// writes it. Both directions still use the shared static methods.
        /// </summary>
        decimal IValueConverter<string, decimal>.Convert
            (string value, object parameter, System.Globalization.CultureInfo culture)
        {
            return ToDecimal(value, parameter, culture);
        }
        string IValueConverter<string, decimal>.ConvertBack
            (decimal value, object parameter, System.Globalization.CultureInfo culture)
        {
            return ToString(value, parameter, culture);
        }
    #endregion
    #region IValueConverter<decimal, string>
        string IValueConverter<decimal, string>.Convert
            (decimal value, object parameter, System.Globalization.CultureInfo culture)
        {
            return ToString(value, parameter, culture);
        }
        decimal IValueConverter<decimal, string>.ConvertBack
            (string value, object parameter, System.Globalization.CultureInfo culture)
        {
            return ToDecimal(value, parameter, culture);
        }
    #endregion
    #region IValueConverter<decimal, decimal>
        decimal IValueConverter<decimal, decimal>.Convert
            (decimal value, object parameter, System.Globalization.CultureInfo culture)
        {
            return ToDecimal(value, parameter, culture);
        }
        decimal IValueConverter<decimal, decimal>.ConvertBack
            (decimal value, object parameter, System.Globalization.CultureInfo culture)
        {
            return ToDecimal(value, parameter, culture);
        }
    #endregion
        /// <summary>
        /// Strings can be converted from, besides whatever the base converter accepts.
        /// </summary>
        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext context,
                                            Type sourceType)
        {
            return sourceType == typeof(string) ||
                   base.CanConvertFrom(context, sourceType);
        }
        /// <summary>
        /// Parses only for decimal or nullable decimal properties known through the context, with
        /// no format parameter. Any other case goes to the base converter.
        /// </summary>
        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context,
                                           System.Globalization.CultureInfo culture, object value)
        {
            if (null != context && null != context.PropertyDescriptor)
            {
                System.ComponentModel.PropertyDescriptor pd = context.PropertyDescriptor;

                Type valueType = pd.PropertyType;
                if (valueType == typeof(decimal))
                {
                    // A plain decimal property cannot hold null, so a null value throws
                    // NotSupportedException.
                    if (value == null) throw new NotSupportedException();

                    if (value is string)
                    {
                        return ToDecimal((string)value, null, culture);
                    }
                }
                else if (valueType.IsGenericType)
                {
                    // Catches Nullable<T> through the open generic's name and single type
                    // argument; other generic property types fall through.
                    Type nullableType = valueType.GetGenericTypeDefinition();
                    if (nullableType != null)
                    {
                        Type[] argTypes = pd.PropertyType.GetGenericArguments();
                        if (nullableType.Name == "Nullable`1" && argTypes.Length == 1)
                        {
                            // A nullable property accepts null directly and takes blank text as
                            // null too, while other text goes through ToDecimal, where it becomes
                            // 0 if it does not parse.
                            if (null == value) return null;

                            Type itemType = argTypes[0];
                            if (itemType == typeof(decimal) &&
                                value is string)
                            {
                                value = ((string)value).Trim();
                                if (string.IsNullOrEmpty((string)value)) return null;
                                return ToDecimal((string)value, null, culture);
                            }
                        }
                    }
                }
            }

            // Non-string values, and properties that are neither decimal nor nullable decimal, are
            // left to the base TypeConverter.
            return base.ConvertFrom(context, culture, value);
        }
    #endregion
    }
}
