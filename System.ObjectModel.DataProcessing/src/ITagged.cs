namespace System.ObjectModel.DataProcessing
{
    /// <summary>
    /// Объект, несущий произвольные пользовательские данные
    /// </summary>
    public interface ITagged
    {
        object Tag { get; set; }
    }
}
