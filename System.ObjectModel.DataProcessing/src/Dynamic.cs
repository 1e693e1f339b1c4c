namespace System.ObjectModel.DataProcessing
{
    /// <summary>
    /// Класс динамического доступа к значению через делегат получения
    /// </summary>
    public class Dynamic<T>
    {
        public Dynamic(Func<T> get)
        {
            GetAccessor = get;
        }

        protected Func<T> GetAccessor { get; private set; }

        public T Value
        {
            get { return GetAccessor(); }
        }
    }
}
