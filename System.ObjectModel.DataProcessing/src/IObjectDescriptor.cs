/*
 * Describes one member of an object so it can be read by name: its value type, the type that
 * declares it, its attributes, whether it can be read or written, and any index parameter types.
 */
namespace System.ObjectModel.DataProcessing
{
    using System.ComponentModel;

    /// <summary>
    /// Описатель члена объекта (свойства или поля)
    /// </summary>
    public interface IObjectDescriptor
    {
        Type MemberType { get; }

        Type ComponentType { get; }

        AttributeCollection Attributes { get; }

        object GetValue(object component);

        object GetValue(object component, Object[] index);

        T GetValue<T>(object component);

        bool IsReadOnly { get; }

        bool CanRead { get; }

        Type[] IndexTypes { get; }
    }
}
