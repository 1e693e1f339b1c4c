namespace System.ObjectModel.DataProcessing.UI
{
    /// <summary>
    /// The themes ThemeSelector can apply.
    /// </summary>
    public enum ThemeKind
    {
        Flat
    }
}
