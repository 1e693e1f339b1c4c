namespace System.ObjectModel.DataProcessing.Converters
{
    using System.Globalization;

    /// <summary>
    /// Typed conversion between a source and a target value.
    /// </summary>
    public interface IValueConverter<TSource, TTarget>
    {
        TTarget Convert(TSource value, object parameter, CultureInfo culture);

        TSource ConvertBack(TTarget value, object parameter, CultureInfo culture);
    }
}
