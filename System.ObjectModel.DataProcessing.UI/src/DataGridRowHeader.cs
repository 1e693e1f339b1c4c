/*
 * Row header that shows a definition's Content at the row's rendered height. The user can resize
 * the row by dragging a Thumb gripper or reset it by double-clicking. A drag records the content
 * presenter's height at its start and sums the vertical changes. On each step it writes the new
 * height to the presenter and, as a fixed pixel GridLength, to the definition, whose two-way
 * binding then resizes the DataGridRow. Row must be assigned before the template is applied,
 * because the bindings made there read it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media.Animation;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Data;


namespace System.ObjectModel.DataProcessing.UI
{
    public class DataGridRowHeader : Control
    {
        static DataGridRowHeader()
        {
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGridRowHeader),
                new System.Windows.FrameworkPropertyMetadata(typeof(DataGridRowHeader)));
        }
        internal DataGridRowDefinition Row;
        DataGrid Owner;
        public DataGridRowHeader(DataGrid owner)
        {
            this.Owner = owner;
        }

        /// <summary>
        /// Both template parts are optional: without the gripper there is no resizing, and without
        /// the presenter a drag changes nothing.
        /// </summary>
        Thumb PART_HeaderGripper;
        ContentPresenter PART_ContentPresenter;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            PART_HeaderGripper = GetTemplateChild("PART_HeaderGripper") as Thumb;
            PART_ContentPresenter = GetTemplateChild("PART_ContentPresenter") as ContentPresenter;
            if (PART_HeaderGripper != null)
            {
                PART_HeaderGripper.DragStarted += OnDragStarted;
                PART_HeaderGripper.DragCompleted += OnDragCompleted;
                PART_HeaderGripper.DragDelta += OnDragDelta;
                PART_HeaderGripper.MouseDoubleClick += OnMouseDoubleClick;

            }
            if (PART_ContentPresenter != null)
            {
                // Binding Height to the row's reported height keeps the header level with its row.
                // The direct assignment of Height during a drag replaces this one-way binding with
                // a local value.
                DataGrid.SetBinding(PART_ContentPresenter, FrameworkElement.HeightProperty, Row, DataGridRowDefinition.DataGridRowActualHeightProperty, BindingMode.OneWay);
                DataGrid.SetBinding(PART_ContentPresenter, ContentPresenter.ContentProperty, Row, DataGridRowDefinition.ContentProperty, BindingMode.OneWay);
            }
        }

        void OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (object.ReferenceEquals(sender, PART_HeaderGripper))
            {
                // Auto lets the row size to its cells again, and the row's two-way Height binding
                // carries this over to the DataGridRow.
                Row.Height = GridLength.Auto;
                // If a drag has cleared the height binding, it is created again; otherwise the
                // existing one is refreshed so the header picks up the row's current height.
                var be = PART_ContentPresenter != null ? PART_ContentPresenter.GetBindingExpression(FrameworkElement.HeightProperty) : null;
                if (be != null)
                {
                    be.UpdateTarget();
                }
                else if (PART_ContentPresenter != null)
                {
                    DataGrid.SetBinding(PART_ContentPresenter, FrameworkElement.HeightProperty, Row, 
                        DataGridRowDefinition.DataGridRowActualHeightProperty, BindingMode.OneWay);
                }
            }
        }

        void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (IsDragging)
            {
                Delta += e.VerticalChange;
                if (PART_ContentPresenter != null)
                {
                    // The summed change is added to the start height and floored at MinHeight.
                    // Example: with a start of 30, a total move of -25 and MinHeight 20, the
                    // height is max(20, 30 - 25) = 20.
                    PART_ContentPresenter.Height = Math.Max(Row.MinHeight, ContentHeight + Delta);
                    Row.Height = new GridLength(PART_ContentPresenter.Height);
                }
            }
        }

        void OnDragCompleted(object sender, DragCompletedEventArgs e)
        {
            IsDragging = false;
            // With IsDragging false, DragDelta events arriving after completion change nothing.
            ContentHeight = 0;
        }

        /// <summary>
        /// Drag state: ContentHeight is the presenter height at drag start, and Delta is the
        /// vertical change summed since then.
        /// </summary>
        bool IsDragging;
        double ContentHeight;
        void OnDragStarted(object sender, DragStartedEventArgs e)
        {
            IsDragging = true;
            // Measured once per drag, so every step is computed from this fixed start plus Delta
            // rather than from the current height.
            ContentHeight = PART_ContentPresenter != null ? PART_ContentPresenter.ActualHeight : 0;
            Delta = 0;
        }

        double Delta;
    }

}
