/*
 * Extends ComboBox with two dependency properties that reach the template's parts once a template
 * is applied. TextWrapping is bound two-way onto the editable text box, and IsDropDownEnabled onto
 * the drop-down toggle button's visibility. A change of selection in the template's tree view
 * closes the drop-down. Until OnApplyTemplate runs, none of these links exist, and any part the
 * template lacks is simply left unwired.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.ObjectModel.DataProcessing.UI
{
    public class DataGridCellComboBox : ComboBox
    {
        #region Fields
        /// <summary>
        /// Defaults to NoWrap; it reaches the text box only through the binding set up in
        /// OnApplyTemplate.
        /// </summary>
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(DataGridCellComboBox), new FrameworkPropertyMetadata(TextWrapping.NoWrap));
        /// <summary>
        /// Identifies the IsDropDownEnabled dependency property
        /// </summary>
        public static readonly DependencyProperty IsDropDownEnabledProperty = DependencyProperty.Register("IsDropDownEnabled", typeof(Boolean), typeof(DataGridCellComboBox), new FrameworkPropertyMetadata(true));

        private TextBox PART_EditableTextBox;
        private TreeView PART_TreeView;
        private ToggleButton PART_DropDownToggleButton;
        #endregion

        #region Constructors
        static DataGridCellComboBox()
        {
            // Overriding the default style key makes WPF look for a theme style keyed to this
            // type, which is where the PART_ elements looked up below are expected to come from.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGridCellComboBox), new FrameworkPropertyMetadata(typeof(DataGridCellComboBox)));
        }

        public Boolean IsDropDownEnabled
        {
            get { return (Boolean)GetValue(IsDropDownEnabledProperty); }
            set { SetValue(IsDropDownEnabledProperty, value); }
        }

        /// <summary>
        /// The TextWrapping of the editable TextBox within the combo box.
        /// </summary>
        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }

        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The as cast yields null when a part is absent or of another type, so the null checks
            // below skip wiring that part.
            PART_TreeView = GetTemplateChild("PART_TreeView") as TreeView;

            PART_EditableTextBox = GetTemplateChild("PART_EditableTextBox") as TextBox;
            PART_DropDownToggleButton = GetTemplateChild("PART_DropDownToggleButton") as ToggleButton;

            if (PART_EditableTextBox != null)
            {
                // Two-way mode lets a value set directly on the text box's TextWrapping flow back
                // to this control's property.
                PART_EditableTextBox.SetBinding(TextBox.TextWrappingProperty, new Binding("TextWrapping")
                {
                    Source = this,
                    Mode = BindingMode.TwoWay
                });
            }

            if (PART_DropDownToggleButton != null)
            {
                // BooleanToVisibilityConverter turns false into Collapsed, so disabling the
                // drop-down removes the toggle button from layout rather than just hiding it.
                PART_DropDownToggleButton.SetBinding(UIElement.VisibilityProperty, new Binding("IsDropDownEnabled")
                {
                    Source = this,
                    Mode = BindingMode.OneWay,
                    Converter = new BooleanToVisibilityConverter()
                });
            }

            if (PART_TreeView != null)
            {
                PART_TreeView.SelectedItemChanged += OnSelectedItemChanged;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
        }

        private void OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Only selection changes from this control's own tree view close the drop-down;
            // marking the event handled stops it bubbling to ancestor handlers.
            if (Object.ReferenceEquals(sender, PART_TreeView))
            {
                IsDropDownOpen = false;
                e.Handled = true;
            }
        }
        #endregion Constructors
    }
}
