/*
 * Exposes a property to the System.ComponentModel descriptor machinery, either straight from a
 * PropertyInfo or by forwarding to another IObjectDescriptor. Each instance keeps a fixed Index
 * array, so one indexer can appear as several descriptors, each bound to its own index values.
 * Reads and writes use the PropertyInfo when there is one and otherwise the wrapped descriptor.
 * Resetting and serialization are switched off.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Diagnostics;
using System.Linq;

namespace System.ObjectModel.DataProcessing
{
    public class ObjectPropertyDescriptor : PropertyDescriptor, IObjectDescriptor
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly PropertyInfo pi;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IObjectDescriptor descriptor;

        /// <summary>
        /// The descriptor's attributes are the given ones joined with the property's own custom
        /// attributes, inherited ones included.
        /// </summary>
        public ObjectPropertyDescriptor(PropertyInfo pi, ICollection<Attribute> attributes, object[] index)
            : base(pi.Name, attributes.Concat(pi.GetCustomAttributes(true).Cast<Attribute>()).ToArray())
        {
            this.pi = pi;
            // A null index becomes an empty array. GetValue and SetValue pass an empty index to
            // PropertyInfo as null, as a non-indexed property needs.
            Index = index ?? new Object[0];
        }

        /// <summary>
        /// Only the given attributes are kept; none are taken from the wrapped descriptor. With no
        /// trailing arguments, params makes index an empty array.
        /// </summary>
        public ObjectPropertyDescriptor(IObjectDescriptor descriptor, ICollection<Attribute> attributes, string name, params object[] index)
            : base(name, attributes.ToArray())
        {
            this.descriptor = descriptor;
            Index = index ?? new Object[0];
        }

        public object[] Index { get; private set; }

        public static object GetPropertyOwner(object source, PropertyDescriptor descriptor)
        {
            var custom = source as ICustomTypeDescriptor;
            return custom != null ? custom.GetPropertyOwner(descriptor) : source;
        }

        #region PropertyDescriptor Members

        public override Type PropertyType
        {
            get { return MemberType; }
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
            // ValueChanged is raised only after the write returns, so a throwing setter or a
            // NotSupportedException raises no event.
            SetValue(component, value, Index);
            OnValueChanged(component, EventArgs.Empty);
        }

        private void SetValue(object component, object value, Object[] index)
        {
            // A chain of wrapped ObjectPropertyDescriptors is walked down until one holds a
            // PropertyInfo; any other kind of wrapped descriptor cannot be written. The index
            // passed down is this descriptor's own.
            if (pi != null)
                pi.SetValue(component, value, index.Length > 0 ? index : null);
            else if (descriptor is ObjectPropertyDescriptor)
                ((ObjectPropertyDescriptor)descriptor).SetValue(component, value, index);
            else
                throw new NotSupportedException();
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        #endregion

        #region IObjectDescriptor Members

        public Type MemberType
        {
            get { return pi != null ? pi.PropertyType : descriptor.MemberType; }
        }

        public override Type ComponentType
        {
            get { return pi != null ? pi.DeclaringType : descriptor.ComponentType; }
        }

        public override object GetValue(object component)
        {
            return GetValue(component, Index);
        }

        public object GetValue(object component, Object[] index)
        {
            // The wrapped descriptor gets the index exactly as given, null or empty included.
            if (pi != null)
                return pi.GetValue(component, index != null && index.Length > 0 ? index : null);
            return descriptor.GetValue(component, index);
        }

        public T GetValue<T>(object component)
        {
            return (T)GetValue(component);
        }

        public override bool IsReadOnly
        {
            get
            {
                // A member that cannot be written is always read-only. A writable one is read-only
                // only when the first ReadOnlyAttribute among the attributes says so.
                if (pi != null ? pi.CanWrite : !descriptor.IsReadOnly)
                {
                    for (int i = 0; i < AttributeArray.Length; i++)
                        if (AttributeArray[i] is ReadOnlyAttribute)
                            return ((ReadOnlyAttribute)AttributeArray[i]).IsReadOnly;
                    return false;
                }
                return true;
            }
        }

        public bool CanRead
        {
            get { return pi != null ? pi.CanRead : descriptor.CanRead; }
        }

        public Type[] IndexTypes
        {
            get { return pi != null ? pi.GetIndexParameters().Select(p => p.ParameterType).ToArray() : descriptor.IndexTypes; }
        }

        #endregion
    }
}
