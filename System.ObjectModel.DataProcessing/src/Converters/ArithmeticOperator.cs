namespace System.ObjectModel.DataProcessing.Converters
{
    /// <summary>
    /// The operation LengthConverter applies to a length or to several lengths.
    /// </summary>
    public enum ArithmeticOperator
    {
        Addition,
        Subtraction,
        Multiplication,
        Division,
        Average,
        Max,
    }
}
