/*
 * Describes a field through the same IObjectDescriptor shape used for properties, so
 * ObjectConverter can build descriptors for it. Create copies the field's custom attributes into
 * the MemberDescriptor, and IsReadOnly reads them back: a readonly field is always read-only,
 * otherwise the first ReadOnlyAttribute decides and its absence means writable. Fields are always
 * readable and take no index parameters.
 */
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;
using System.Linq;

namespace System.ObjectModel.DataProcessing
{
    public class ObjectFieldDescriptor : MemberDescriptor, IObjectDescriptor
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly FieldInfo fi;

        public ObjectFieldDescriptor(FieldInfo fi, Attribute[] attributes)
            : base(fi.Name, attributes)
        {
            this.fi = fi;
        }

        /// <summary>
        /// Checks for null before the constructor would dereference fi for its name.
        /// </summary>
        public static ObjectFieldDescriptor Create(FieldInfo fi)
        {
            if (fi == null)
                throw new ArgumentNullException("fi");

            return new ObjectFieldDescriptor(fi, fi.GetCustomAttributes(true).Cast<Attribute>().ToArray());
        }

        #region IObjectDescriptor Members

        public Type MemberType
        {
            get { return fi == null ? null : fi.FieldType; }
        }

        public Type ComponentType
        {
            get { return fi.DeclaringType; }
        }

        public object GetValue(object component)
        {
            return fi.GetValue(component);
        }

        /// <summary>
        /// When the field's type is an IList and an index is given, returns the element at the
        /// first index, which must be a boxed Int32; e.g. a List&lt;int&gt; field holding 5, 6, 7
        /// with index [1] gives 6. Otherwise, or for a null field value, the whole value is
        /// returned.
        /// </summary>
        public object GetValue(object component, Object[] index)
        {
            Object p = GetValue(component);

            if (p != null && index != null && index.Length > 0)
                if (typeof(IList).IsAssignableFrom(fi.FieldType))
                    return ((IList)p)[(Int32)index[0]];

            return p;
        }

        public T GetValue<T>(object component)
        {
            return (T)GetValue(component);
        }

        public bool IsReadOnly
        {
            get
            {
                if (!fi.IsInitOnly)
                {
                    for (int i=0;i<AttributeArray.Length;i++)
                        if (AttributeArray[i] is ReadOnlyAttribute)
                            return ((ReadOnlyAttribute)AttributeArray[i]).IsReadOnly;
                    return false;
                }
                return true;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool IObjectDescriptor.CanRead
        {
            get { return true; }
        }

        public Type[] IndexTypes
        {
            get { return Type.EmptyTypes; }
        }
        #endregion
    }
}
