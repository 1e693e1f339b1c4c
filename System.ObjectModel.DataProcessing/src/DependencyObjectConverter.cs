/*
 * Specializes ObjectConverter for WPF dependency objects by marking the DependencyObjectType,
 * IsSealed and Dispatcher properties non-browsable, so ObjectConverter.GetProperties drops them
 * when it filters descriptors on IsBrowsable. The three PropertyInfo objects are resolved once in
 * the static constructor and matched in the GetAttributes hook.
 */
namespace System.ObjectModel.DataProcessing
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Reflection;
    using System.ComponentModel;

    /// <summary>
    /// Класс конвертера типов объектов, выводит только нужные свойства объекта типа DependencyObject
    /// </summary>
    public class DependencyObjectConverter : ObjectConverter
    {
        #region Fields

        private static readonly PropertyInfo DependencyObjectTypePropertyInfo;

        private static readonly PropertyInfo IsSealedPropertyInfo;

        private static readonly PropertyInfo DispatcherPropertyInfo;

        #endregion

        #region Static Constructor

        static DependencyObjectConverter()
        {
            DependencyObjectTypePropertyInfo = typeof(DependencyObject).GetProperty("DependencyObjectType");
            IsSealedPropertyInfo = typeof(DependencyObject).GetProperty("IsSealed");
            DispatcherPropertyInfo = typeof(DependencyObject).GetProperty("Dispatcher");
        }

        #endregion

        #region Protected Methods

        protected override ICollection<Attribute> GetAttributes(MemberInfo mi, ICollection<Attribute> attributes)
        {
            // HasSameMetadataDefinitionAs also matches when mi was reflected from a derived type,
            // where plain PropertyInfo equality would fail because the reflected type differs; the
            // attribute is added to the fresh list that CreatePropertyDescriptor builds.
            if (mi.HasSameMetadataDefinitionAs(DependencyObjectTypePropertyInfo))
                attributes.Add(BrowsableAttribute.No);

            if (mi.HasSameMetadataDefinitionAs(IsSealedPropertyInfo))
                attributes.Add(BrowsableAttribute.No);

            if (mi.HasSameMetadataDefinitionAs(DispatcherPropertyInfo))
                attributes.Add(BrowsableAttribute.No);

            return base.GetAttributes(mi, attributes);
        }

        #endregion
    }
}
