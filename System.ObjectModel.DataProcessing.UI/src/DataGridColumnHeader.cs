/*
 * A column header cell that lets the user resize its column by dragging the PART_HeaderGripper
 * thumb. When the template is applied, the content presenter's Width is bound two-way to the
 * column definition's Width through a length converter, so a width set during a drag is carried
 * back to the column. A drag start records the presenter's current width and clears the running
 * delta. Each delta adds to the running total and sets the width to start plus total, never below
 * the column's MinWidth, and completion ends the drag.
 */
using System.ObjectModel.DataProcessing.Converters;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace System.ObjectModel.DataProcessing.UI
{
    [TemplatePart(Name = "PART_HeaderGripper", Type = typeof(Thumb))]
    [TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
    public class DataGridColumnHeader : ContentControl
    {
        static DataGridColumnHeader()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGridColumnHeader), new FrameworkPropertyMetadata(typeof(DataGridColumnHeader)));
        }

        private ContentPresenter PART_ContentPresenter;
        private Thumb PART_HeaderGripper;
        /// <summary>
        /// Per-drag state, reset by OnDragStarted and OnDragCompleted.
        /// </summary>
        private bool IsDragging;
        private double ContentWidth;
        private double Delta;
        private DataGrid Owner;
        /// <summary>
        /// Must be assigned before the template is applied, because the width binding uses it as a
        /// source and OnDragDelta reads its MinWidth without a null check.
        /// </summary>
        internal DataGridColumnDefinition Column;
        public DataGridColumnHeader(DataGrid owner)
        {
            Owner = owner;
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            PART_HeaderGripper = this.GetTemplateChild("PART_HeaderGripper") as Thumb;
            PART_ContentPresenter = this.GetTemplateChild("PART_ContentPresenter") as ContentPresenter;

            if (PART_HeaderGripper != null)
            {
                PART_HeaderGripper.DragStarted += OnDragStarted;
                PART_HeaderGripper.DragCompleted += OnDragCompleted;
                PART_HeaderGripper.DragDelta += OnDragDelta;
            }
            if (PART_ContentPresenter != null)
            {
                // WidthProperty here is the inherited FrameworkElement.WidthProperty, and the
                // binding is two-way so widths set by OnDragDelta flow back to the column
                // definition.
                DataGrid.SetBinding(PART_ContentPresenter, DataGridColumnHeader.WidthProperty, Column, DataGridColumnDefinition.WidthProperty, BindingMode.TwoWay, new Converters.LengthConverter(), null);
            }
        }

        private void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (IsDragging)
            {
                // Starting at 120 wide, changes of +10 and then -50 give totals of 10 and -40,
                // setting widths of 130 and 80; a total of -110 would give 10, which the default
                // MinWidth raises to 20.
                Delta += e.HorizontalChange;
                if (PART_ContentPresenter != null)
                {
                    PART_ContentPresenter.Width = Math.Max(Column.MinWidth, ContentWidth + Delta);
                }
            }
        }

        private void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            IsDragging = false;
            // Delta is not cleared here; OnDragStarted resets it at the next drag.
            ContentWidth = 0;
        }

        private void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            IsDragging = true;
            // Falls back to 0 when there is no presenter; OnDragDelta then has nothing to resize.
            ContentWidth = PART_ContentPresenter != null ? PART_ContentPresenter.ActualWidth : 0;
            Delta = 0;
        }
    }
}
