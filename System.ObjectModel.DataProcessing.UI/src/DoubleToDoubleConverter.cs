/*
 * Shifts or scales a double by an amount read from the binding parameter, optionally given in a
 * unit that is turned into device-independent pixels at 96 per inch. The static Convert parses the
 * parameter and does the arithmetic; the IValueConverter method calls it and returns the result as
 * a double or a GridLength.
 */
namespace System.ObjectModel.DataProcessing.UI
{
   using System.Windows;
   using System.Windows.Data;
   using System.Globalization;
   using System.Threading;

   /// <summary>
   /// Converts one double into other. Converter uses the Parameter to find how to modify value. It can use a factor and offset for linear transformations. 
   /// Another option is to specify a measurement unit and convert one unit to another (for instance inches to points).
   /// Please note, any calculations results that are less than zero will clamp to zero.
   /// </summary>
   public class DoubleToDoubleConverter : System.Windows.Data.IValueConverter
   {
      /// <summary>
      /// Each entry turns an amount in its unit into pixels: 1pt = 96/72 px, 1cm = 96/2.54 px, 1in
      /// = 96 px. Every suffix is two characters long, which the suffix removal in Convert relies
      /// on.
      /// </summary>
      private static readonly Tuple<string, Func<double, double>>[] Units = new[]
      {
         Tuple.Create<string, Func<double, double>>("px", i => i),
         Tuple.Create<string, Func<double, double>>("pt", i => i * 96 / 72),
         Tuple.Create<string, Func<double, double>>("cm", i => i * 96 / 2.54),
         Tuple.Create<string, Func<double, double>>("in", i => i * 96)
      };

      public static Double Convert(Double value, String parameter, CultureInfo culture)
      {
         // A null, empty or whitespace parameter, or a NaN value, returns the value unchanged and
         // without clamping.
         if (String.IsNullOrEmpty(parameter = (parameter ?? String.Empty).Trim()) || Double.IsNaN(value))
            return value;
         culture = culture ?? Thread.CurrentThread.CurrentUICulture;

         Double number;
         var activeParameter = parameter;
         var activeOperand = '\0';
         // An optional leading '+', '-' or '*' picks the operation, and with none the amount is
         // added.
         var activeParameterHasOperand = activeParameter[0] == '+' || activeParameter[0] == '-' || activeParameter[0] == '*';
         if (activeParameterHasOperand)
         {
            activeOperand = activeParameter[0];
            activeParameter = parameter.Substring(1);
         }

         // Suffixes are tried in array order, ignoring case, and the first match decides; a unit
         // with an unparseable number leaves the value unchanged.
         foreach (var unit in Units)
         {
            if (activeParameter.EndsWith(unit.Item1, StringComparison.InvariantCultureIgnoreCase))
            {
               activeParameter = activeParameter.Substring(0, activeParameter.Length - 2).Trim();
               if (Double.TryParse(activeParameter, NumberStyles.Number, culture, out number))
                  return Math.Max(activeOperand == '-' ? value - unit.Item2(number) : activeOperand == '*' ? value * unit.Item2(number) : value + unit.Item2(number), 0);
               return value;
            }
         }

         // Plain numbers are parsed with the culture's separators, so '1,5' means 1.5 under a
         // culture that uses a decimal comma.
         if (Double.TryParse(activeParameter, NumberStyles.Number, culture, out number))
            return Math.Max(activeOperand == '-' ? value - number : activeOperand == '*' ? value * number : value + number, 0);

         return value;
      }

      Object IValueConverter.Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
      {
         if (value is Double)
         {
            // A parameter that is not a string is ignored, and the value passes through unchanged.
            var result = parameter == null || parameter is String ? Convert((Double)value, (String)parameter, culture) : (Double)value;

            if (targetType == typeof(Double))
               return result;

            // NaN becomes GridLength.Auto; any other result becomes a pixel GridLength.
            if (targetType == typeof(GridLength))
               return Double.IsNaN(result) ? GridLength.Auto : new GridLength(result);
         }

         // Values that are not doubles, and any other target type, throw.
         throw new NotImplementedException();
      }

      Object IValueConverter.ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
      {
         throw new NotImplementedException();
      }
   }
}
