namespace System.ObjectModel.DataProcessing.UI
{
    /// <summary>
    /// The outcome of one validation of a cell's value.
    /// </summary>
    public enum DataGridCellValidatorState
    {
        Valid,
        Error
    }
}
