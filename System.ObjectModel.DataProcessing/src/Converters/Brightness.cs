namespace System.ObjectModel.DataProcessing.Converters
{
    /// <summary>
    /// How much ColorConverter lightens (L) or darkens (D) a color, in percent.
    /// </summary>
    public enum Brightness
    {
        L20,
        L40,
        L50,
        L60,
        L70,
        L80,
        L100,
        D20,
        D40,
        D50,
        D60,
        D70,
        D80,
        D90,
    }
}
