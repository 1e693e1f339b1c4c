/*
 * Wraps a forward and a backward delegate as a two-way IValueConverter between T1 and T2, checking
 * the target type and the value's type before either delegate is called.
 */
namespace System.ObjectModel.DataProcessing.UI
{
   using System.Windows.Data;
   using System.Globalization;

   /// <summary>
   /// This is IValueConverter implementation shortcut. Instead of writing a class, you can pass delegates to its constructor.
   /// </summary>
   internal class ValueConverter<T1, T2> : IValueConverter
   {
      private readonly Func<T1, T2> Forward = null;
      private readonly Func<T2, T1> Backward = null;

      public ValueConverter(Func<T1, T2> forward, Func<T2, T1> backward)
      {
         this.Forward = forward;
         this.Backward = backward;

         // Both directions are required, so a one-way converter still needs a backward delegate.
         if (backward == null)
            throw new ArgumentNullException("backward");
         if (forward == null)
            throw new ArgumentNullException("forward");
      }

      Object IValueConverter.Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
      {
         // Null passes this check and is cast to T1; that cast throws when T1 is a value type.
         if (targetType == typeof(T2) && (value is T1 || value == null))
         {
            return Forward((T1)value);
         }
         // A wrong target type or value type throws rather than returning a fallback value.
         throw new InvalidCastException();
      }

      Object IValueConverter.ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
      {
         // Mirrors Convert with T1 and T2 swapped, calling the backward delegate.
         if (targetType == typeof(T1) && (value is T2 || value == null))
         {
            return Backward((T2)value);
         }
         throw new InvalidCastException();
      }
   }
}
