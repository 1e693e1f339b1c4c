namespace System.ObjectModel.DataProcessing.Converters
{
    /// <summary>
    /// How BooleanToVisibility combines several values.
    /// </summary>
    public enum LogicalOperator
    {
        AND,
        OR,
    }
}
