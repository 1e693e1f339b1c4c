/*
 * Type converter that describes arbitrary objects for a property-grid style view. ConvertTo
 * renders values as text and shows '(none)' for nulls; GetProperties lists either one indexed
 * descriptor per element of an IList or the readable, browsable public instance properties, each
 * built by CreatePropertyDescriptor from merged attributes passed through the virtual
 * GetAttributes hook. Complex member types default to this converter's runtime type, so nested
 * objects expand the same way.
 */
namespace System.ObjectModel.DataProcessing
{
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Базовый конвертер типов объектов (использовать для обобщенных моделей).
    /// </summary>
    public class ObjectConverter : TypeConverter
    {
        #region Fields

        /// <summary>
        /// Text shown for a null value of a non-string type and for null read-only or context-free
        /// properties.
        /// </summary>
        protected const string NONE = "(none)";

        protected const string COLLECTION = "(collection)";

        #endregion

        #region Public Methods

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) 
        {
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) 
        {
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) 
        {
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Non-null values convert to String through the virtual ToString, Booleans through their
        /// own ToString; a value already of the destination type is returned as is, and other
        /// destinations fall through to the base converter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (value != null)
            {
                if (value.GetType() == destinationType)
                    return value;
                if (destinationType == typeof(String)) 
                {
                    if (value is Boolean)
                        return value.ToString();
                    return ToString(value, value.GetType());
                }
            }
            else 
            {
                if (destinationType == typeof(String)) 
                {
                    // A writable property renders null through ToString for its declared type, so
                    // a null String property shows as empty text and others as '(none)'; a
                    // read-only one always shows '(none)'.
                    if (context != null && context.PropertyDescriptor != null)
                    {
                        if (!context.PropertyDescriptor.IsReadOnly)
                            return ToString(null, context.PropertyDescriptor.PropertyType);
                        return NONE;
                    }

                    return NONE;
                }
            }
            Object o = base.ConvertTo(context, culture, value, destinationType);
            return o;
        }

        /// <summary>
        /// Override point for value text; null maps to an empty string for String and to NONE
        /// otherwise, non-null values to their ToString.
        /// </summary>
        protected virtual String ToString(object value, Type type)
        {
            if (value == null)
                return (type == typeof(String)) ? String.Empty : NONE; // if type is string then return String.Empty else NONE          
            return value.ToString();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Chooses the converter in order of precedence: an attribute on the property, then one on
        /// its type, then for strings and value types (enums and primitives included) the converter
        /// TypeDescriptor reports, and otherwise this converter's runtime type, so a subclass keeps
        /// handling nested objects. The Type overload below follows the same order without the
        /// property step.
        /// </summary>
        private TypeConverterAttribute GetTypeConverterAttribute(PropertyInfo pi)
        {
            if (pi == null)
            {
                throw new ArgumentNullException("pi");
            }

            var ca = pi.GetCustomAttribute<TypeConverterAttribute>(true);
            if (ca == null)
            {
                ca = pi.PropertyType.GetCustomAttribute<TypeConverterAttribute>(true);
                if (ca == null)
                {
                    if (pi.PropertyType.IsEnum || pi.PropertyType.IsPrimitive || pi.PropertyType == typeof(String)
                        || pi.PropertyType.IsValueType)
                        return
                            new TypeConverterAttribute(TypeDescriptor.GetConverter(pi.PropertyType).GetType());
                    ca = new TypeConverterAttribute(GetType());
                }
            }

            return ca;
        }

        private TypeConverterAttribute GetTypeConverterAttribute(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            TypeConverterAttribute ca = type.GetCustomAttribute<TypeConverterAttribute>(true);
            if (ca == null)
            {
                if (type.IsEnum || type.IsPrimitive || type == typeof(String) || type.IsValueType)
                    return new TypeConverterAttribute(TypeDescriptor.GetConverter(type).GetType());
                ca = new TypeConverterAttribute(GetType());
            }

            return ca;
        }

        /// <summary>
        /// Вспомогательный метод для получения атрибута BrowsableAttribute из списка атрибутов
        /// </summary>
        private static BrowsableAttribute GetBrowsableAttribute(IList<Attribute> attributes)
        {
            for (Int32 i = 0; i < attributes.Count; i++)
            {
                if (attributes[i] is BrowsableAttribute)
                    return (BrowsableAttribute)attributes[i];
            }
            return null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// An ICustomTypeDescriptor describes itself using the attribute filter; anything else is
        /// reflected from its runtime type, so value must not be null.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            if (value is ICustomTypeDescriptor)
                return ((ICustomTypeDescriptor)value).GetProperties(attributes);

            Type t = value.GetType();
            PropertyInfo[] pis = t.GetProperties(BindingFlags.Public | BindingFlags.Instance);

            var properties = new LinkedList<PropertyDescriptor>();
            if (value is IList)
            {
                // Count is read through a descriptor on ICollection.Count and each element gets a
                // descriptor on the IList indexer named '[j]' with j as its index argument, e.g. a
                // three-element list yields '[0]', '[1]' and '[2]'; the list's ordinary properties
                // are not listed.
                var countPd = CreatePropertyDescriptor(typeof(ICollection).GetProperty("Count"), value, attributes);
                var indexerPd = CreatePropertyDescriptor(typeof(IList).GetProperty("Item"), value, attributes);
                
                int nElements = countPd.GetValue<Int32>(value);
                for (int j = 0; j < nElements; j++)
                    properties.AddLast(new ObjectPropertyDescriptor(indexerPd, attributes, String.Format("[{0}]", j), j));

                // The comparer orders by the number of index arguments, then numerically by the
                // first index, so '[2]' comes before '[10]' where a text comparison would put
                // '[10]' first.
                return new ObjectPropertyDescriptorCollection(properties.ToArray(), new ObjectComparer<ObjectPropertyDescriptor>((x, y) =>
                {
                    int xLength = x.Index.Length;
                    int yLength = y.Index.Length;
                    int res = xLength.CompareTo(yLength);
                    if (res == 0)
                        return ((Int32)x.Index[0]).CompareTo((Int32)y.Index[0]);
                    return res;
                }));
            }
            
            for (int i = 0; i < pis.Length; i++)
            {
                PropertyInfo pi = pis[i];
                // This Browsable check reads the caller's attribute filter, not the property: a
                // filter holding Browsable(false) leaves the result empty, while per-property
                // hiding happens through pd.IsBrowsable on the merged attributes.
                BrowsableAttribute ba = GetBrowsableAttribute(attributes);
                if (pi.GetIndexParameters().Length == 0)
                {
                    if (ba == null || ba.Browsable)
                    {
                        var pd = CreatePropertyDescriptor(pi, value, attributes.ToList());
                        if (pd.CanRead && pd.IsBrowsable)
                            properties.AddLast(pd);
                    }
                }
            }

            return new PropertyDescriptorCollection(properties.ToArray());
        }

        /// <summary>
        /// Receives the merged attribute list of one member and returns the list its descriptor
        /// will carry; the base returns it unchanged.
        /// </summary>
        protected virtual ICollection<Attribute> GetAttributes(MemberInfo mi, ICollection<Attribute> attributes)
        {
            return attributes;
        }

        /// <summary>
        /// Merges the caller's attributes with the property type's attributes and the converter
        /// attribute from GetTypeConverterAttribute, without duplicates, then hands the list to
        /// GetAttributes and builds the descriptor with no index arguments.
        /// </summary>
        protected ObjectPropertyDescriptor CreatePropertyDescriptor(PropertyInfo pi, Object value, IList<Attribute> attributes)
        {
            return new ObjectPropertyDescriptor
                        (pi,
                        GetAttributes(pi, attributes.Union(pi.PropertyType.GetCustomAttributes(true).Cast<Attribute>()).UnionIfNotNull(GetTypeConverterAttribute(pi)).ToList()),
                        new Object[0]);
        }

        /// <summary>
        /// Variant for an IObjectDescriptor member that also merges the descriptor's own
        /// Attributes, keys the lookups on MemberType and passes the display name and index
        /// arguments through.
        /// </summary>
        protected ObjectPropertyDescriptor CreatePropertyDescriptor(IObjectDescriptor pi, IList<Attribute> attributes, String name, params Object[] args)
        {
            return new ObjectPropertyDescriptor
                        (pi, 
                        GetAttributes(pi.MemberType, attributes.Union(pi.MemberType.GetCustomAttributes(true).Cast<Attribute>()).Union(pi.Attributes.Cast<Attribute>()).UnionIfNotNull(GetTypeConverterAttribute(pi.MemberType)).ToList()),
                        name, 
                        args);
        }

        /// <summary>
        /// Always reports property support so any object can be expanded; the base call's result is
        /// discarded.
        /// </summary>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context) 
        {
            base.GetPropertiesSupported(context);
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) 
        {
            StandardValuesCollection svc = base.GetStandardValues(context);
            return svc;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) 
        {
            return base.GetStandardValuesExclusive(context);
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context) 
        {
            Boolean p = base.GetStandardValuesSupported(context);
            return p;
        }

        public override bool IsValid(ITypeDescriptorContext context, object value) 
        {
            return base.IsValid(context, value);
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            return base.CreateInstance(context, propertyValues);
        }

        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return false;
        }
        #endregion
    }
}
