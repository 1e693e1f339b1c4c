/*
 * Shows one header per column definition of the enclosing DataGrid. When its template is applied,
 * it climbs the templated-parent chain to find that grid and uses the grid's ColumnDefinitions as
 * its items. Each item gets a DataGridColumnHeader created with the grid as owner. The header's
 * Column is set to the definition and its Content is bound to the definition's Header. ItemsSource
 * is assigned only when a grid is found, so the presenter shows nothing unless it is created
 * inside a DataGrid's template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace System.ObjectModel.DataProcessing.UI
{
    public class DataGridColumnHeadersPresenter : System.Windows.Controls.ItemsControl
    {
        static DataGridColumnHeadersPresenter()
        {
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGridColumnHeadersPresenter), new System.Windows.FrameworkPropertyMetadata(typeof(DataGridColumnHeadersPresenter)));
        }

        public DataGrid Owner { get; private set; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridColumnHeader(Owner);
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already headers are shown as they are; every other item is wrapped in
            // a new header from GetContainerForItemOverride.
            return item is DataGridColumnHeader;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            DataGridColumnHeader target = element as DataGridColumnHeader;
            DataGridColumnDefinition source = item as DataGridColumnDefinition;

            // Only definitions are wired up; any other item leaves the header's Column and Content
            // as base preparation left them.
            if (target != null && source != null)
            {
                target.Column = source;
                DataGrid.SetBinding(target, ContentControl.ContentProperty, source,
                    DataGridColumnDefinition.HeaderProperty, System.Windows.Data.BindingMode.Default);
            }
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Owner = FindParent<DataGrid>(this);

            if (Owner != null)
            {
                ItemsSource = Owner.ColumnDefinitions;
            }
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            return base.ArrangeOverride(arrangeBounds);
        }
        /// <summary>
        /// Follows TemplatedParent links only, not the visual or logical tree, so the grid is found
        /// only when this element was produced by the grid's template or by a template nested
        /// inside it. It returns the nearest match, or null when the chain ends.
        /// </summary>
        internal static T FindParent<T>(FrameworkElement e) where T : FrameworkElement
        {
            FrameworkElement par = e.TemplatedParent as FrameworkElement;
            while (par != null)
            {
                T target = par as T;
                if (target != null)
                {
                    return target;
                }
                par = par.TemplatedParent as FrameworkElement;
            }
            return null;
        }
    }

}
