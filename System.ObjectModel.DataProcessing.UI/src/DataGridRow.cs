/*
 * Lays out one grid row as an ItemsControl whose items are DataGridCell objects, each shown in a
 * DataGridCellPresenter tied to the owning grid. While cell presenters are prepared, a focusable
 * cell takes focus as long as the grid reports no focused presenter. After the template is
 * applied, the row's Height and MinHeight are bound two-way to its DataGridRowDefinition. The
 * definition in turn receives the row's ActualHeight, which is how row headers learn the rendered
 * height. RowDefinition must be assigned before the template is applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media.Animation;

using DP = System.Windows.DependencyProperty;
using System.Windows.Data;
using System.Threading;
namespace System.ObjectModel.DataProcessing.UI
{
    public class DataGridRow : System.Windows.Controls.ItemsControl
    {
        static DataGridRow()
        {
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGridRow), 
                new System.Windows.FrameworkPropertyMetadata(typeof(DataGridRow)));
        }
        /// <summary>
        /// Grid passed in at construction; it is handed to every cell presenter and consulted for
        /// the focused presenter. When it is null, automatic focus is skipped.
        /// </summary>
        readonly DataGrid Owner;
        internal DataGridRow(DataGrid owner)
            : base()
        {
            this.Owner = owner;
        }
        /// <summary>
        /// Definition this row takes its height from and reports its actual height to;
        /// OnApplyTemplate dereferences it, so it must be set before then.
        /// </summary>
        internal DataGridRowDefinition RowDefinition;
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new DataGridCellPresenter(Owner);
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            base.ClearContainerForItemOverride(element, item);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is DataGridCellPresenter;
        }
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {

            var presenter = element as DataGridCellPresenter;
            if (presenter != null)
            {
                // Both Data and DataContext point at the cell so template bindings resolve against
                // it; an item that is not a DataGridCell leaves Data null, and that presenter
                // never takes focus here.
                presenter.Data = item as DataGridCell;
                presenter.DataContext = item;
                
                // Focus is taken only while the grid has no FocusedItemPresenter and the cell is
                // marked focusable.
                if (this.Owner != null && this.Owner.FocusedItemPresenter == null &&
                    presenter.Data != null && presenter.Data.IsFocusable)
                {
                    presenter.SetFocus();
                }
            }
        }
       
        /// <summary>
        /// Binds by the source property's name with Source set explicitly, so no DataContext is
        /// involved, and with the current UI culture for conversions. BindingOperations.SetBinding
        /// replaces any binding already on the target property.
        /// </summary>
        internal static void SetBinding(DependencyObject target, DependencyProperty targetProperty, DependencyObject source,
            DependencyProperty sourceProperty, BindingMode mode, UpdateSourceTrigger updateSourceTrigger = UpdateSourceTrigger.Default)
        {
            var binding = new Binding(sourceProperty.Name)
            {
                Source = source,
                Mode = mode,
                UpdateSourceTrigger = updateSourceTrigger,
                ConverterCulture = Thread.CurrentThread.CurrentUICulture
            };
            BindingOperations.SetBinding(target, targetProperty, binding);
        }
        internal void SetBinding(DependencyProperty targetProperty, DependencyObject source,
            DependencyProperty sourceProperty, BindingMode mode, UpdateSourceTrigger updateSourceTrigger = UpdateSourceTrigger.Default)
        {
            SetBinding(this, targetProperty, source, sourceProperty, mode, updateSourceTrigger);
        }
        /// <summary>
        /// Same as the overload above, but the path is given as a string, so nested paths or plain
        /// CLR properties can be bound.
        /// </summary>
        internal static void SetBinding(DependencyObject target, DependencyProperty targetProperty, DependencyObject source,
            string sourceProperty, BindingMode mode, UpdateSourceTrigger updateSourceTrigger = UpdateSourceTrigger.Default)
        {
            var binding = new Binding(sourceProperty)
            {
                Source = source,
                Mode = mode,
                UpdateSourceTrigger = updateSourceTrigger,
                ConverterCulture = Thread.CurrentThread.CurrentUICulture
            };
            BindingOperations.SetBinding(target, targetProperty, binding);
        }
        internal void SetBinding(DependencyProperty targetProperty, DependencyObject source,
            string sourceProperty, BindingMode mode, UpdateSourceTrigger updateSourceTrigger = UpdateSourceTrigger.Default)
        {
            SetBinding(this, targetProperty, source, sourceProperty, mode, updateSourceTrigger);
        }
 
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var maxHeight = Math.Max(this.ActualHeight, this.MinHeight);
            if (HasItems)
            {
                foreach (var item in Items)
                {
                    var child = ItemContainerGenerator.ContainerFromItem(item) as DataGridCellPresenter;
                    if (child != null)
                    {
                        maxHeight = Math.Max(maxHeight, child.ActualHeight);
                    }
                }
            }
            return base.ArrangeOverride(arrangeBounds);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Two-way, so a height written to the definition resizes this row; the row header
            // writes it there while dragging or on double-click.
            SetBinding(FrameworkElement.HeightProperty, RowDefinition, DataGridRowDefinition.HeightProperty, System.Windows.Data.BindingMode.TwoWay);
            SetBinding(FrameworkElement.MinHeightProperty, RowDefinition, DataGridRowDefinition.MinHeightProperty, System.Windows.Data.BindingMode.TwoWay);
            // One-way from this row's ActualHeight into the definition's DataGridRowActualHeight.
            // The definition's ActualHeight returns that value, and the row header's content
            // height is bound to it.
            RowDefinition.SetBinding(DataGridRowDefinition.DataGridRowActualHeightProperty, this, FrameworkElement.ActualHeightProperty, BindingMode.OneWay);
        }
    }
}
