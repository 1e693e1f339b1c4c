namespace System.ObjectModel.DataProcessing.UI
{
    /// <summary>
    /// Validates a cell's value, giving a state and a message for each rule.
    /// </summary>
    public interface IDataGridCellValidator
    {
        Tuple<DataGridCellValidatorState, string>[] Validate(object value);
    }

    public interface IDataGridCellValidator<T>
    {
        Tuple<DataGridCellValidatorState, string>[] Validate(T value);
    }
}
