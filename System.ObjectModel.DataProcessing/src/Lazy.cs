/*
 * Creates a value on the first read of Value, from the supplied factory, from Activator on a given
 * type, or from T's parameterless constructor, and caches it in a Holder so that even a null
 * result counts as created.
 */
namespace System.ObjectModel.DataProcessing
{
    /// <summary>
    /// Класс отложенной инициализации объекта
    /// </summary>
    public class Lazy<T>
    {
        private class Holder
        {
            internal T Value { get; private set; }

            internal Holder(T value)
            {
                Value = value;
            }
        }

        protected Func<T> ValueFactory { get; private set; }

        public Lazy(Func<T> factory)
        {
            if (factory == null)
                throw new ArgumentNullException("factory");
            ValueFactory = factory;
        }

        public Lazy()
        {
        }

        public Lazy(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            ValueFactory = () => (T)Activator.CreateInstance(type);
        }

        private Holder Boxed { get; set; }

        public Boolean IsValueCreated
        {
            get { return Boxed != null; }
        }

        public T Value
        {
            get { return (Boxed ?? (Boxed = LazyInitValue())).Value; }
        }

        private Holder LazyInitValue()
        {
            try
            {
                Func<T> factory = ValueFactory;
                return factory != null ? new Holder(factory()) : new Holder(Activator.CreateInstance<T>());
            }
            catch (Exception e)
            {

                // A failing creation leaves Boxed unset, so the next read of Value runs the
                // factory again; the error is rethrown as a plain Exception with the same message
                // and the original as inner exception.
                throw new Exception(e.Message, e);
            }
        }
    }
}
