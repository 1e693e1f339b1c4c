/*
 * Holds property descriptors in an order fixed at construction: the base collection's protected
 * InternalSort sorts them in place with the given comparer.
 */
using System.Collections;
using System.ComponentModel;

namespace System.ObjectModel.DataProcessing
{
    /// <summary>
    /// Коллекция описателей свойств, упорядоченная заданным сравнителем
    /// </summary>
    public class ObjectPropertyDescriptorCollection : PropertyDescriptorCollection
    {
        public ObjectPropertyDescriptorCollection(PropertyDescriptor[] properties, IComparer comparer)
            : base(properties)
        {
            InternalSort(comparer);
        }
    }
}
