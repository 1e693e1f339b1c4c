namespace System.ObjectModel.DataProcessing.UI
{
    /// <summary>
    /// How a cell writes its value: General, Number and Currency set the cell's StringFormat when
    /// the value changes; Custom leaves it alone.
    /// </summary>
    public enum DataGridCellFormatKind
    {
        General,
        Number,
        Currency,
        Custom
    }
}
