/*
 * Adapts a two-argument delegate to IMultiValueConverter for one-way multi-bindings; ConvertBack
 * always throws.
 */
namespace System.ObjectModel.DataProcessing.UI
{
   using System.Windows.Data;
   using System.Globalization;

   /// <summary>
   /// This is IMultiValueConverter implementation shortcut. It combines two bound values into the target value using the delegate passed to its constructor.
   /// </summary>
   internal class MultiValueConverter<T1, T2, T> : IMultiValueConverter
   {
      private readonly Func<T1, T2, T> Forward;
      public MultiValueConverter(Func<T1, T2, T> forward)
      {
         Forward = forward;
         if (forward == null)
            throw new ArgumentNullException("forward");
      }

      public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
      {
         // Requires exactly two values and a target type equal to T; each value is cast directly,
         // so one of another type, such as DependencyProperty.UnsetValue, throws
         // InvalidCastException.
         if (values.Length == 2 && targetType == typeof(T))
         {
            return Forward((T1)values[0], (T2)values[1]);
         }
         throw new NotImplementedException();
      }

      public Object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
      {
         throw new NotImplementedException();
      }
   }
}
