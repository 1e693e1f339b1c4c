/*
 * Presents one cell of a custom data grid as a templated control whose content follows the
 * DataGridCell held in Data. OnApplyTemplate fetches the named template parts and binds them to
 * Data. It then shows either a TextBlock that Data.Value already holds or a generated read-only
 * TextBlock. StartEditing swaps that display for a ComboBox when the cell has a non-empty List, or
 * a TextBox otherwise. Commit writes the edit back and CancelEditing discards it, and both put a
 * fresh TextBlock in place. ActiveObject tracks whichever element is shown, and mouse and focus
 * overrides pass clicks to Data's raise methods and focus changes to Owner.
 */
namespace System.ObjectModel.DataProcessing.UI
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
    using System.ObjectModel.DataProcessing.Converters;
    using System.Linq;
    using System.Windows.Input;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Collections.Generic;
    using Common;
    using System.ComponentModel;

    /// <summary>
    /// Create default cell presenter
    /// </summary>
    [TemplatePart(Name = "PART_InnerBorder", Type = typeof(Border))]
    [TemplatePart(Name = "PART_ContentControl", Type = typeof(ContentControl))]
    [TemplatePart(Name = "PART_Border", Type = typeof(Border))]
    [TemplatePart(Name = "PART_Grid", Type = typeof(Grid))]
    public class DataGridCellPresenter : Control
    {
        #region Fields
        /// <summary>
        /// The PART_ fields are filled by OnApplyTemplate from the template by name, and each stays
        /// null when the template lacks that part.
        /// </summary>
        internal ContentControl PART_ContentControl;
        internal ContentControl PART_RightIcon;
        internal ContentControl PART_LeftIcon;
        internal ContentControl PART_Bottom;
        internal Button PART_Plus;
        internal Button PART_Ellipsis;
        internal Border PART_Border;
        internal Border PART_InnerBorder;
        internal Border PART_OuterBorder;
        internal Grid PART_Grid;
        /// <summary>
        /// Owner is the grid that created this presenter; it supplies the tab index and is told
        /// whenever this cell gains focus.
        /// </summary>
        internal DataGrid Owner;
        /// <summary>
        /// Data is the cell model behind every binding here; it has to be set before the template
        /// is applied, because OnApplyTemplate skips all cell bindings while it is null.
        /// </summary>
        internal DataGridCell Data;
        /// <summary>
        /// ActiveObject is the element currently shown in the content part: a display TextBlock, or
        /// the TextBox or ComboBox while editing.
        /// </summary>
        internal FrameworkElement ActiveObject;
        internal StackPanel PART_Actions;
        #endregion

        #region Constructors
        /// <summary>
        /// Registers both flags with a default of false, and overrides the default style key so the
        /// theme style keyed by this type supplies the template.
        /// </summary>
        static DataGridCellPresenter()
        {
            IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(DataGridCellPresenter), new FrameworkPropertyMetadata(false));
            IsEditingProperty = DependencyProperty.Register("IsEditing", typeof(bool), typeof(DataGridCellPresenter), new FrameworkPropertyMetadata(false));
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGridCellPresenter), new FrameworkPropertyMetadata(typeof(DataGridCellPresenter)));
        }

        /// <summary>
        /// Takes the owner's running tab counter and then advances it, so presenters get
        /// consecutive tab order in creation order; with LastTabStopIndex at 5, this cell gets
        /// TabIndex 5 and the owner moves on to 6.
        /// </summary>
        internal DataGridCellPresenter(DataGrid owner)
        {
            Owner = owner;
            TabIndex = Owner.LastTabStopIndex;
            Owner.LastTabStopIndex++;
        }

        /// <summary>
        /// Builds the non-editing display. When Data is null, only the mouse handlers are attached
        /// and the text stays unbound.
        /// </summary>
        private TextBlock CreateTextBlockControl()
        {
            TextBlock textBlock = new TextBlock() { Focusable = false };
            
            if (Data != null)
            {
                DataGrid.SetBinding(textBlock, TextBlock.TextAlignmentProperty, Data, DataGridCell.HorizontalTextAlignmentProperty);
                DataGrid.SetBinding(textBlock, TextBlock.TextTrimmingProperty, Data, DataGridCell.TextTrimmingProperty);
                DataGrid.SetBinding(textBlock, TextBlock.VerticalAlignmentProperty, Data, DataGridCell.VerticalTextAlignmentProperty);
                DataGrid.SetBinding(textBlock, TextBlock.TextWrappingProperty, Data, DataGridCell.TextWrappingProperty);
                DataGrid.SetBinding(textBlock, TextBlock.ForegroundProperty, Data, DataGridCell.ForegroundProperty);
                DataGrid.SetBinding(textBlock, TextBlock.TextDecorationsProperty, Data, DataGridCell.TextDecorationsProperty);

                // Fixed cells take their background from FixedBackground on PART_Border, so the
                // template must already be applied when this runs.
                if (Data.IsFixed)
                {
                    DataGrid.SetBinding(PART_Border, Border.BackgroundProperty, Data, DataGridCell.FixedBackgroundProperty);
                    textBlock.Focusable = false;
                    textBlock.Background = Brushes.Transparent;
                }

                // Keeps 22 units free on the right of the text when the cell offers a list of
                // choices.
                if (Data.List != null && Data.List.Any())
                {
                    textBlock.Margin = new Thickness(0, 0, 22, 0);
                }

                InputMethod.SetIsInputMethodEnabled(textBlock, true);

                // Only numeric cells get the format applied: a numeric bound property, or a Value
                // of decimal or double such as 3.5 with StringFormat "N2", goes through a one-way
                // DecimalConverter that also receives the format as its parameter. Other values
                // are shown unformatted.
                if (!string.IsNullOrEmpty(Data.StringFormat))
                {
                    IValueConverter converter = null;
                    if (Data.IsNumericBindedProperty || Data.Value is decimal || Data.Value is double)
                    {
                        converter = new System.ObjectModel.DataProcessing.Converters.DecimalConverter(Data.StringFormat);
                        DataGrid.SetBinding(textBlock, TextBlock.TextProperty, Data, DataGridCell.ValueProperty, BindingMode.OneWay, converter, Data.StringFormat);
                    }
                    else
                    {
                        DataGrid.SetBinding(textBlock, TextBlock.TextProperty, Data, DataGridCell.ValueProperty);
                    }
                }
                else
                {
                    DataGrid.SetBinding(textBlock, TextBlock.TextProperty, Data, DataGridCell.ValueProperty);
                }
            }

            textBlock.MouseLeftButtonUp += OnMouseLeftButtonUp;
            textBlock.MouseEnter += OnMouseEnter;
            textBlock.MouseLeave += OnMouseLeave;
			textBlock.LayoutUpdated += OnLayoutUpdated;
            textBlock.InvalidateMeasure();
            return textBlock;
        }

        /// <summary>
        /// Builds the editor used for cells without a choice list; it expects Data to be set.
        /// </summary>
        private TextBox CreateTextBoxControl()
        {
            TextBox textBox = new TextBox() { BorderBrush = Brushes.Transparent, BorderThickness = new Thickness(0), Margin = new Thickness(-2, 0, 0, -1) };

            DataGrid.SetBinding(textBox, TextBox.TextAlignmentProperty, Data, DataGridCell.HorizontalTextAlignmentProperty);
            DataGrid.SetBinding(textBox, TextBox.TextWrappingProperty, Data, DataGridCell.TextWrappingProperty);
            DataGrid.SetBinding(textBox, TextBox.VerticalAlignmentProperty, Data, DataGridCell.VerticalTextAlignmentProperty);

            IValueConverter converter = null;

            // For numeric properties, input is corrected to decimal digits and a two-way
            // DecimalConverter binding converts the typed text back into the value when Commit
            // pushes it.
            if (Data.IsNumericBindedProperty)
            {
                textBox.SetDigitInputCorrector(typeof(decimal));
                converter = new System.ObjectModel.DataProcessing.Converters.DecimalConverter(Data.StringFormat);
                DataGrid.SetBinding(textBox, TextBox.TextProperty, Data, DataGridCell.ValueProperty, BindingMode.TwoWay, converter);
            }
            else
            {
                DataGrid.SetBinding(textBox, TextBox.TextProperty, Data, DataGridCell.ValueProperty);
            }

            return textBox;
        }

        /// <summary>
        /// Builds an editable ComboBox whose items are Data.List and whose text starts as Value's
        /// string, or empty when Value is null.
        /// </summary>
        private DataGridCellComboBox CreateComboBoxControl()
        {
            DataGridCellComboBox comboBox = new DataGridCellComboBox()
            {
                BorderBrush = Brushes.Transparent,
                IsEditable = true,
                BorderThickness = new Thickness(0),
                MaxDropDownHeight = 300,
                Margin = new Thickness(-2, 0, 0, -5),
                Text = Data.Value != null ? Data.Value.ToString() : string.Empty
            };

            DataGrid.SetBinding(comboBox, DataGridCellComboBox.TextWrappingProperty, Data, DataGridCell.TextWrappingProperty);
            
            // The binding is one-way, so typed text is not written back by it; Commit copies the
            // ComboBox text into Data.Value itself.
            DataGrid.SetBinding(comboBox, ComboBox.TextProperty, Data, DataGridCell.ValueProperty, BindingMode.OneWay);
            comboBox.LayoutUpdated += OnLayoutUpdated;
            comboBox.ItemsSource = Data.List;
            return comboBox;
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
			
        }
        #endregion

        #region Static Fields

        /// <summary>
        /// Defines whether cell have acquired selection
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty;

        /// <summary>
        /// Defines whether cell is in edit mode 
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty;

        #endregion
        
        #region Inherited members

        /// <summary>
        /// Template parts are looked up by name and any that are missing stay null. Nothing is
        /// bound unless both the content and grid parts exist.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            PART_ContentControl = GetTemplateChild("PART_ContentControl") as ContentControl;
            PART_RightIcon = GetTemplateChild("PART_RightIcon") as ContentControl;
            PART_LeftIcon = GetTemplateChild("PART_LeftIcon") as ContentControl;
            PART_Border = GetTemplateChild("PART_Border") as Border;
            PART_InnerBorder = GetTemplateChild("PART_InnerBorder") as Border;
            PART_Grid = GetTemplateChild("PART_Grid") as Grid;
            PART_Actions = GetTemplateChild("PART_Actions") as StackPanel;
            PART_Ellipsis = GetTemplateChild("PART_Ellipsis") as Button;
            PART_Plus = GetTemplateChild("PART_Plus") as Button;
            PART_OuterBorder = GetTemplateChild("PART_OuterBorder") as Border;
            PART_Bottom = GetTemplateChild("PART_Bottom") as ContentControl;

            if (PART_ContentControl != null && PART_Grid != null)
            {
                if(PART_Border != null && Data != null)
                {
                    DataGrid.SetBinding(PART_Border, BackgroundProperty, Data, DataGridCell.BackgroundProperty);
                    DataGrid.SetBinding(PART_Border, VisibilityProperty, Data, DataGridCell.VisibilityProperty);

                    DataGrid.SetBinding(PART_InnerBorder, MarginProperty, Data, DataGridCell.MarginProperty);
                    DataGrid.SetBinding(PART_ContentControl, FontWeightProperty, Data, DataGridCell.FontWeightProperty);
                }

                if (Data != null)
                {
                    // Removing the handler before adding it keeps a single subscription when the
                    // template is applied more than once.
                    Data.PropertyChanged -= OnPropertyChanged;
                    Data.PropertyChanged += OnPropertyChanged;
                    // A TextBlock supplied as Value is shown as-is. Its content is bound one-way
                    // to Value, so replacing Value swaps the displayed element. It also receives
                    // the same text layout bindings that a generated TextBlock gets.
                    if (Data.Value is TextBlock)
                    {
                        ActiveObject = Data.Value as TextBlock;

                        DataGrid.SetBinding(ActiveObject, TextBlock.TextAlignmentProperty, Data, DataGridCell.HorizontalTextAlignmentProperty);
                        DataGrid.SetBinding(ActiveObject, TextBlock.TextTrimmingProperty, Data, DataGridCell.TextTrimmingProperty);
                        DataGrid.SetBinding(ActiveObject, TextBlock.VerticalAlignmentProperty, Data, DataGridCell.VerticalTextAlignmentProperty);
                        DataGrid.SetBinding(ActiveObject, TextBlock.TextWrappingProperty, Data, DataGridCell.TextWrappingProperty);
                        DataGrid.SetBinding(PART_ContentControl, ContentControl.ContentProperty, Data, DataGridCell.ValueProperty, BindingMode.OneWay);
                    }
                    else
                    {
                        ActiveObject = CreateTextBlockControl();
                        PART_ContentControl.Content = ActiveObject;
                    }

                    if (PART_RightIcon != null)
                    {
                        SetBinding(PART_RightIcon, ContentControl.ContentProperty, Data, DataGridCell.RightIconProperty);
                    }
                    if (PART_Bottom != null)
                    {
                        SetBinding(PART_Bottom, ContentControl.ContentProperty, Data, DataGridCell.BottomProperty);
                    }
                    if (PART_LeftIcon != null)
                    {
                        SetBinding(PART_LeftIcon, ContentControl.ContentProperty, Data, DataGridCell.LeftIconProperty);
                    }

                    if (PART_Ellipsis != null)
                    {
                        SetBinding(PART_Ellipsis, Button.VisibilityProperty, Data, DataGridCell.EllipsisVisibilityProperty);
                        SetBinding(PART_Ellipsis, Button.ToolTipProperty, Data, DataGridCell.EllipsisToolTipProperty);

                        PART_Ellipsis.Click += OnActionButtonClick;
                    }

                    if (PART_Plus != null)
                    {
                        SetBinding(PART_Plus, Button.VisibilityProperty, Data, DataGridCell.PlusVisibilityProperty);
                        SetBinding(PART_Plus, Button.ToolTipProperty, Data, DataGridCell.PlusToolTipProperty);
                        PART_Plus.Click += OnActionButtonClick;
                    }
                }

                // Binds this presenter's own Focusable and Visibility to the cell, through the
                // instance overload below.
                SetBinding(Button.FocusableProperty, Data, DataGridCell.IsFocusableProperty);
                SetBinding(Button.VisibilityProperty, Data, DataGridCell.VisibilityProperty);
            }
        }

        /// <summary>
        /// Right button focuses a focusable cell and opens its context menu. With any other button,
        /// the first click on an unfocused focusable cell only focuses it. A later click starts
        /// editing when the cell is not already editing, not fixed, focusable and not read-only.
        /// This method reads Data without a null check.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                if (Data.IsFocusable)
                {
                    SetFocus();
                }

                OnMouseRightButtonDown(e);
                e.Handled = true;
            }
            else
            {
                if (!IsFocused && Data.IsFocusable)
                {
                    SetFocus();
                    base.OnMouseDown(e);
                    e.Handled = true;
                }
                else if (!IsEditing && !Data.IsFixed && Data.IsFocusable && !Data.IsReadOnly)
                {
                    StartEditing();
                    e.Handled = true;
                }
                else
                {
                    base.OnMouseDown(e);
                }
            }
        }

        /// <summary>
        /// Each action button first raises its own event on Data. When that call returns false, the
        /// generic click is raised instead. Marking the event handled stops it bubbling further.
        /// </summary>
        private void OnActionButtonClick(object sender, RoutedEventArgs e)
        {
            if(PART_Ellipsis != null && object.ReferenceEquals(sender, PART_Ellipsis) && Data != null)
            {
                if(!Data.RaiseEllipsisClickEvent())
                {
                    Data.RaiseClickEvent();
                }
            }

            if (PART_Plus != null && object.ReferenceEquals(sender, PART_Plus) && Data != null)
            {
                if (!Data.RaisePlusClickEvent())
                {
                    Data.RaiseClickEvent();
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Forwards hover entry to the cell model and marks the event handled.
        /// </summary>
        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            if(Data != null)
            {
                Data.RaiseMouseEnterEvent();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Forwards hover exit to the cell model and marks the event handled.
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (Data != null)
            {
                Data.RaiseMouseLeaveEvent();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Attached to the generated display TextBlock. A sender that is the ellipsis button takes
        /// the ellipsis-then-generic path. Otherwise a generic click is raised only while
        /// ActiveObject is a TextBlock, which means not while a TextBox or ComboBox editor is
        /// shown.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (PART_Ellipsis != null)
            {
                if (object.ReferenceEquals(sender, PART_Ellipsis))
                {
                    if (Data != null)
                    {
                        if (!Data.RaiseEllipsisClickEvent())
                        {
                            Data.RaiseClickEvent();
                        }
                    }
                }
                else if (ActiveObject is TextBlock && Data != null)
                {
                    Data.RaiseClickEvent();
                }
            }
            else if (ActiveObject is TextBlock && Data != null)
            {
                Data.RaiseClickEvent();
            }
        }

        /// <summary>
        /// A menu is offered only when the cell has exactly one row definition. The cell's own
        /// ContextMenu wins; otherwise the first non-null menu among the row definitions is used.
        /// </summary>
        private void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            if (Data.RowDefinitions.Length == 1)
            {
                ContextMenu menu =
                    Data.ContextMenu ??
                    Data.RowDefinitions
                        .Select(i => i.ContextMenu)
                        .Where(i => i != null)
                        .FirstOrDefault();

                if (menu != null)
                {
                    SetFocus();
                    // The menu opens at the click point: PlacementRectangle is a zero-size
                    // rectangle at the mouse position relative to this presenter, with MousePoint
                    // placement.
                    Point position = e.GetPosition(this);
                    menu.PlacementTarget = this;
                    menu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
                    menu.PlacementRectangle = new Rect(position.X, position.Y, 0, 0);
                    menu.IsOpen = true;
                }
            }
        }

        /// <summary>
        /// The cell's double-click event is raised only when the owner has IsGeneralContentEnabled
        /// set; the base handler runs in every case.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            if (Data != null)
            {
                if(Owner.IsGeneralContentEnabled)
                {
                    Data.RaiseDoubleClickEvent();
                }
            }
            base.OnMouseDoubleClick(e);
        }

        /// <summary>
        /// While editing, a focus move from the editor back to this presenter is marked handled in
        /// the preview stage, so the editor keeps the keyboard.
        /// </summary>
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (object.ReferenceEquals(e.NewFocus, this) && object.ReferenceEquals(e.OldFocus, ActiveObject) && IsEditing)
            {
                e.Handled = true;
            }
            base.OnPreviewGotKeyboardFocus(e);
        }

        /// <summary>
        /// Focus arriving on this presenter or on its active element is reported to the owner and
        /// marks Data as focused. Handling it keeps the event from bubbling on to the row and grid.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (object.ReferenceEquals(e.OriginalSource, ActiveObject))
            {
                e.Handled = true;
                if (Owner != null)
                {
                    Owner.OnFocusedChanged(this);
                    Data.IsFocused = true;
                }
            }

            if (object.ReferenceEquals(e.OriginalSource, this) && Owner != null)
            {
                Owner.OnFocusedChanged(this);
                Data.IsFocused = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Keyboard focus on the active element is only marked handled; keyboard focus on the
        /// presenter itself is also reported to the owner and sets Data.IsFocused.
        /// </summary>
        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (object.ReferenceEquals(e.OriginalSource, ActiveObject))
            {
                e.Handled = true;
            }

            if (object.ReferenceEquals(e.OriginalSource, this) && Owner != null)
            {
                Owner.OnFocusedChanged(this);
                Data.IsFocused = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// An ActualHeight change raises a DesiredHeight property-change on Data, so listeners on
        /// the cell model can re-read the height.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (object.ReferenceEquals(e.Property, IsEditingProperty))
            {
                IsEditingChanged();
            }

            if (object.ReferenceEquals(e.Property, ActualHeightProperty) && Data != null)
            {
                Data.OnPropertyChanged("DesiredHeight");
            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// When Value is replaced by a TextBlock, that element becomes ActiveObject and receives
        /// the same alignment, trimming and wrapping bindings that OnApplyTemplate applies.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (object.ReferenceEquals(sender, Data) && e.PropertyName == "Value")
            {
                if (Data.Value is TextBlock)
                {
                    ActiveObject = Data.Value as TextBlock;

                    DataGrid.SetBinding(ActiveObject, TextBlock.TextAlignmentProperty, Data, DataGridCell.HorizontalTextAlignmentProperty);
                    DataGrid.SetBinding(ActiveObject, TextBlock.TextTrimmingProperty, Data, DataGridCell.TextTrimmingProperty);
                    DataGrid.SetBinding(ActiveObject, TextBlock.VerticalAlignmentProperty, Data, DataGridCell.VerticalTextAlignmentProperty);
                    DataGrid.SetBinding(ActiveObject, TextBlock.TextWrappingProperty, Data, DataGridCell.TextWrappingProperty);
                }
            }
        }

        /// <summary>
        /// Measuring is left entirely to the base control.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }
        #endregion

        #region Dependency Property Callbacks
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets whether cell have acquired selection
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private void IsEditingChanged()
        {
        }

        /// <summary>
        /// Gets or sets whether cell is in edit mode 
        /// </summary>
        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set { SetValue(IsEditingProperty, value); }
        }
        #endregion

        #region Internal Properties
        /// <summary>
        /// Returns the content part's current content as a FrameworkElement, or null when it is not
        /// one.
        /// </summary>
        internal FrameworkElement Content
        {
            get
            {
                return PART_ContentControl.Content as FrameworkElement;
            }
        }

        #endregion

        #region internal methods
        /// <summary>
        /// Does nothing unless editing. A TextBox pushes its text through its binding, including
        /// the decimal converter for numeric cells. A ComboBox's text is copied as a raw string
        /// into Data.Value.
        /// </summary>
        internal void Commit()
        {
            if (IsEditing)
            {
                IsEditing = false;

                if (ActiveObject != null)
                {
                    if (ActiveObject is TextBox)
                    {
                        var binding = ActiveObject.GetBindingExpression(TextBox.TextProperty);
                        binding.UpdateSource();
                    }
                    else if (ActiveObject is ComboBox)
                    {
                        Data.Value = (ActiveObject as ComboBox).Text;
                    }
                }

                // A new display TextBlock replaces the editor. Focusable is then rebound, because
                // StartEditing's local Focusable = false on the ComboBox path replaced the earlier
                // binding.
                ActiveObject = CreateTextBlockControl();
                PART_ContentControl.Content = ActiveObject;

                SetBinding(Button.FocusableProperty, Data, DataGridCell.IsFocusableProperty);
            }
        }

        /// <summary>
        /// A read-only cell never opens an editor; it raises the ellipsis click when that button is
        /// visible, and otherwise the generic click. This path assumes PART_Ellipsis exists.
        /// </summary>
        internal void StartEditing()
        {
            if(Data.IsReadOnly)
            {
                if(PART_Ellipsis.IsVisible)
                {
                    if(!Data.RaiseEllipsisClickEvent())
                    {
                        Data.RaiseClickEvent();
                    }
                }
                else
                {
                    Data.RaiseClickEvent();
                }

                return;
            }
            if (!IsEditing)
            {
                IsEditing = true;

                // The element shown before editing supplies the height for the ComboBox: an
                // ActualHeight of 20 gives a 25-unit-high ComboBox.
                FrameworkElement element = Content;

                if (Data.List != null && Data.List.Any())
                {
                    // The presenter stops being focusable so that focus settles in the ComboBox
                    // and is not pulled back to the cell.
                    Focusable = false;

                    var comboBox = CreateComboBoxControl();
                    comboBox.Height = element.ActualHeight + 5;
                    PART_ContentControl.Content = ActiveObject = comboBox;
                    // Layout is updated before focusing so the new editor is part of the visual
                    // tree and can take focus. It becomes the logical focus in the owner's focus
                    // scope and also gets keyboard focus.
                    PART_ContentControl.UpdateLayout();
                    PART_ContentControl.Focus();
                    comboBox.UpdateLayout();
                    UpdateLayout();

                    FocusManager.SetFocusedElement(Owner, ActiveObject);
                    Keyboard.Focus(ActiveObject);
                    comboBox.Focus();
                    comboBox.BringIntoView();
                    // Header offsets are refreshed because BringIntoView may have scrolled the
                    // grid horizontally.
                    Owner.UpdateColumnHeadersHorizontalOffset();
                }
                else
                {
                    // The cell is scrolled into view and focused before the TextBox is swapped in.
                    // SelectAll then lets typing replace the whole value.
                    BringIntoView();
                    Focus();
                    var textBox = CreateTextBoxControl();
                    PART_ContentControl.Content = ActiveObject = textBox;
                    PART_ContentControl.UpdateLayout();
                    PART_ContentControl.Focus();
                    textBox.UpdateLayout();
                    UpdateLayout();

                    FocusManager.SetFocusedElement(Owner, ActiveObject);
                    Keyboard.Focus(ActiveObject);
                    textBox.Focus();
                    textBox.BringIntoView();
                    textBox.SelectAll();
                    Owner.UpdateColumnHeadersHorizontalOffset();
                }
            }
        }

        /// <summary>
        /// UpdateTarget reloads the TextBox from Data.Value, which drops the typed text. ComboBox
        /// text is not written anywhere. The display TextBlock and the Focusable binding are
        /// restored the same way as in Commit.
        /// </summary>
        internal void CancelEditing()
        {
            if (IsEditing)
            {
                IsEditing = false;

                if (ActiveObject != null && ActiveObject is TextBox)
                {
                    var binding = ActiveObject.GetBindingExpression(TextBox.TextProperty);
                    binding.UpdateTarget();
                }

                ActiveObject = CreateTextBlockControl();
                PART_ContentControl.Content = ActiveObject;

                SetBinding(Button.FocusableProperty, Data, DataGridCell.IsFocusableProperty); 
            }
        }
        #endregion

        #region internal static methods
        /// <summary>
        /// Binds a property of this presenter. The path is the source property's registered name,
        /// and converters run with the current UI culture.
        /// </summary>
        internal void SetBinding(DependencyProperty targetProperty, DependencyObject source,
            DependencyProperty sourceProperty, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, object parameter = null)
        {
            BindingOperations.SetBinding(this, targetProperty, new Binding(sourceProperty.Name)
            {
                Source = source,
                Mode = mode,
                Converter = converter,
                ConverterParameter = parameter,
                ConverterCulture = System.Threading.Thread.CurrentThread.CurrentUICulture,
            });
        }

        /// <summary>
        /// Same binding form as the instance overload, but it targets any dependency object.
        /// </summary>
        internal static void SetBinding(DependencyObject target, DependencyProperty targetProperty, DependencyObject source,
            DependencyProperty sourceProperty, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object parameter = null)
        {
            BindingOperations.SetBinding(target, targetProperty, new Binding(sourceProperty.Name)
            {
                Source = source,
                Mode = mode,
                Converter = converter,
                ConverterParameter = parameter,
                ConverterCulture = System.Threading.Thread.CurrentThread.CurrentUICulture
            });
        }

        /// <summary>
        /// Binds to any object by a string path, without a converter.
        /// </summary>
        internal static void SetBinding(DependencyObject target, DependencyProperty targetProperty, object source, 
            string sourceProperty, BindingMode mode = BindingMode.Default)
        {
            BindingOperations.SetBinding(target, targetProperty, new Binding(sourceProperty)
            {
                Source = source,
                Mode = mode,
                ConverterCulture = System.Threading.Thread.CurrentThread.CurrentUICulture
            });
        }

        /// <summary>
        /// Adds an explicit UpdateSourceTrigger and leaves out the converter.
        /// </summary>
        internal static void SetBinding(DependencyObject target, DependencyProperty targetProperty, DependencyObject source,
            DependencyProperty sourceProperty, BindingMode mode, UpdateSourceTrigger updateSourceTrigger)
        {
            BindingOperations.SetBinding(target, targetProperty, new Binding(sourceProperty.Name)
            {
                Source = source,
                Mode = mode,
                UpdateSourceTrigger = updateSourceTrigger,
                ConverterCulture = System.Threading.Thread.CurrentThread.CurrentUICulture
            });
        }

        /// <summary>
        /// Applies a converter while keeping the binding's default mode.
        /// </summary>
        internal static void SetBinding(DependencyObject target, DependencyProperty targetProperty, DependencyObject source,
            DependencyProperty sourceProperty, IValueConverter converter, object parameter = null)
        {
            BindingOperations.SetBinding(target, targetProperty, new Binding(sourceProperty.Name)
            {
                Source = source,
                Converter = converter,
                ConverterParameter = parameter,
                ConverterCulture = System.Threading.Thread.CurrentThread.CurrentUICulture
            });
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gives keyboard focus to this presenter and tells the owner. The result is false in every
        /// case.
        /// </summary>
        public bool SetFocus()
        {
            Keyboard.Focus(this);
            Owner.OnFocusedChanged(this);
            return false;
        }
        #endregion Public Methods

        #region Object Overrides
         
        /// <summary>
        /// Creates text representation of the object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // With Data null, the text ends after "Data:", because string.Format writes null
            // arguments as empty.
            return string.Format("{0}.Data:{1}", this.GetType().Name, Data);
        }

        #endregion
    }

}
