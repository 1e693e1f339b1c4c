/*
 * Shows one DataGridRowHeader per row definition of the enclosing DataGrid. When its template is
 * applied, it finds the grid through the templated-parent chain and takes the grid's
 * RowDefinitions as its items. Each header is created with the grid as owner and receives its
 * definition through Row. Only Row is set here; the header makes its own bindings from it when its
 * own template is applied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace System.ObjectModel.DataProcessing.UI
{
    public class DataGridRowHeadersPresenter : System.Windows.Controls.ItemsControl
    {
        static DataGridRowHeadersPresenter()
        {
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGridRowHeadersPresenter),
                new System.Windows.FrameworkPropertyMetadata(typeof(DataGridRowHeadersPresenter)));
        }

        public DataGrid Owner { get; private set; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridRowHeader(Owner);
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DataGridRowHeader;
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            DataGridRowHeader target = element as DataGridRowHeader;
            DataGridRowDefinition source = item as DataGridRowDefinition;

            // Row is set during container preparation, before the header's OnApplyTemplate reads
            // it to bind height and content.
            if (target != null && source != null)
            {
                target.Row = source;
            }
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Owner = FindParent<DataGrid>(this);

            if (Owner != null)
            {
                ItemsSource = Owner.RowDefinitions;
            }
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            return base.ArrangeOverride(arrangeBounds);
        }
        /// <summary>
        /// Climbs TemplatedParent links only and returns the nearest DataGrid, or null when the
        /// chain ends. A presenter placed in the grid's tree without coming from a template is not
        /// connected and shows no headers.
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
