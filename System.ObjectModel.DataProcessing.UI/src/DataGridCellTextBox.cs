/*
 * A templated WPF control that wraps a TextBox taken from its template as PART_EditableTextBox and
 * exposes text, wrapping, filtering, watermark and drop-down settings as its own dependency
 * properties. The inner box is looked up lazily from OnApplyTemplate, MeasureOverride,
 * ArrangeOverride and Focus, and the first successful lookup binds its Text and TextWrapping back
 * to this control and attaches the input handlers. Typed input and text changes are filtered by
 * CharacterFilter, and surviving changes are re-raised as this control's bubbling TextChanged
 * routed event. A watermark part shows only while the inner box is empty and unfocused.
 * TemplateApplied fires through the dispatcher after template application, which the static Focus
 * helper waits on before focusing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace System.ObjectModel.DataProcessing.UI
{
    public class DataGridCellTextBox : Control
    {
        public static readonly DependencyProperty CharacterFilterProperty;
        public static readonly DependencyProperty IsDropDownOpenProperty;
        public static readonly DependencyProperty IsReadOnlyProperty;
        public static readonly DependencyProperty ItemsSourceProperty;
        public static readonly DependencyProperty MaxDropDownHeightProperty;
        public static readonly DependencyProperty MinLinesProperty;
        public static readonly DependencyProperty MaxLinesProperty;
        public static readonly DependencyProperty TextProperty;
        public static readonly DependencyProperty TextWrappingProperty;
        public static readonly DependencyProperty VerticalScrollBarVisibilityProperty;
        public static readonly DependencyProperty WatermarkProperty;
        public static readonly DependencyProperty RightProperty;
        /// <summary>
        /// Public and null until InitEditableTextBox finds it in the applied template; CaretIndex,
        /// Focus and SelectAll check it for null before use.
        /// </summary>
        public TextBox PART_EditableTextBox;
        private ContentControl PART_WatermarkContent;
        private ListBox PART_ListBox;
        private ScrollViewer PART_ContentHost;

        /// <summary>
        /// Bubbling event raised by RaiseTextChangedEvent for inner text changes that already
        /// satisfy CharacterFilter.
        /// </summary>
        public static readonly RoutedEvent TextChangedEvent;

        static DataGridCellTextBox()
        {
            // A null default means no filtering: both the PreviewTextInput handler and
            // OnTextChanged skip their checks when the filter is null or empty.
            CharacterFilterProperty = DependencyProperty.Register("CharacterFilter", typeof(string), typeof(DataGridCellTextBox), new PropertyMetadata(null));
            IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(DataGridCellTextBox), new FrameworkPropertyMetadata(false));
            IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(DataGridCellTextBox), new FrameworkPropertyMetadata(false));
            ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(DataGridCellTextBox), new FrameworkPropertyMetadata(null));
            MaxDropDownHeightProperty = DependencyProperty.Register("MaxDropDownHeight", typeof(double), typeof(DataGridCellTextBox), new FrameworkPropertyMetadata(100d));
            // These defaults for MinLines and MaxLines must stay in step with the DefaultValue
            // attributes on their CLR wrappers.
            MinLinesProperty = DependencyProperty.Register("MinLines", typeof(int), typeof(DataGridCellTextBox), new FrameworkPropertyMetadata(1));
            MaxLinesProperty = DependencyProperty.Register("MaxLines", typeof(int), typeof(DataGridCellTextBox), new FrameworkPropertyMetadata(int.MaxValue));
            TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DataGridCellTextBox), new FrameworkPropertyMetadata(null));
            TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(DataGridCellTextBox), new FrameworkPropertyMetadata(TextWrapping.NoWrap));
            VerticalScrollBarVisibilityProperty = DependencyProperty.Register("VerticalScrollBarVisibility", typeof(ScrollBarVisibility), typeof(DataGridCellTextBox), new FrameworkPropertyMetadata(ScrollBarVisibility.Disabled));
            WatermarkProperty = DependencyProperty.Register("Watermark", typeof(object), typeof(DataGridCellTextBox), new FrameworkPropertyMetadata(null));
            RightProperty = DependencyProperty.Register("Right", typeof(object), typeof(DataGridCellTextBox), new FrameworkPropertyMetadata(null));

            TextChangedEvent = EventManager.RegisterRoutedEvent("TextChanged", RoutingStrategy.Bubble, typeof(TextChangedEventHandler), typeof(DataGridCellTextBox));

            // Makes WPF look up the implicit style keyed by this type, and that style's template
            // is what supplies the PART_ elements.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGridCellTextBox), new FrameworkPropertyMetadata(typeof(DataGridCellTextBox)));
        }

        /// <summary>
        /// Raised once, when the inner box is first found and before its bindings and handlers are
        /// attached; sender is this control and the args are null.
        /// </summary>
        public event EventHandler InternalTextBoxInitialized;

        private void raiseInternalTextBoxInitialized()
        {
            if (InternalTextBoxInitialized != null)
            {
                InternalTextBoxInitialized(this, null);
            }
        }
        public string CharacterFilter
        {
            get
            {
                return (string)base.GetValue(DataGridCellTextBox.CharacterFilterProperty);
            }
            set
            {
                base.SetValue(DataGridCellTextBox.CharacterFilterProperty, value);
            }
        }
        public bool IsDropDownOpen
        {
            get
            {
                return (bool)base.GetValue(DataGridCellTextBox.IsDropDownOpenProperty);
            }
            set
            {
                base.SetValue(DataGridCellTextBox.IsDropDownOpenProperty, value);
            }
        }
        public bool IsReadOnly
        {
            get
            {
                return (bool)base.GetValue(DataGridCellTextBox.IsReadOnlyProperty);
            }
            set
            {
                base.SetValue(DataGridCellTextBox.IsReadOnlyProperty, value);
            }
        }
        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)base.GetValue(DataGridCellTextBox.ItemsSourceProperty);
            }
            set
            {
                base.SetValue(DataGridCellTextBox.ItemsSourceProperty, value);
            }
        }
        public double MaxDropDownHeight
        {
            get
            {
                return (double)base.GetValue(DataGridCellTextBox.MaxDropDownHeightProperty);
            }
            set
            {
                base.SetValue(DataGridCellTextBox.MaxDropDownHeightProperty, value);
            }
        }
        [System.ComponentModel.DefaultValue(1)]
        public int MinLines
        {
            get
            {
                return (int)base.GetValue(DataGridCellTextBox.MinLinesProperty);
            }
            set
            {
                base.SetValue(DataGridCellTextBox.MinLinesProperty, value);
            }
        }
        [System.ComponentModel.DefaultValue(int.MaxValue)]
        public int MaxLines
        {
            get
            {
                return (int)base.GetValue(DataGridCellTextBox.MaxLinesProperty);
            }
            set
            {
                base.SetValue(DataGridCellTextBox.MaxLinesProperty, value);
            }
        }
        public string Text
        {
            get
            {
                return (string)base.GetValue(DataGridCellTextBox.TextProperty);
            }
            set
            {
                base.SetValue(DataGridCellTextBox.TextProperty, value);
            }
        }
        public TextWrapping TextWrapping
        {
            get
            {
                return (TextWrapping)base.GetValue(DataGridCellTextBox.TextWrappingProperty);
            }
            set
            {
                base.SetValue(DataGridCellTextBox.TextWrappingProperty, value);
            }
        }
        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get
            {
                return (ScrollBarVisibility)base.GetValue(DataGridCellTextBox.VerticalScrollBarVisibilityProperty);
            }
            set
            {
                base.SetValue(DataGridCellTextBox.VerticalScrollBarVisibilityProperty, value);
            }
        }
        public object Watermark
        {
            get
            {
                return base.GetValue(DataGridCellTextBox.WatermarkProperty);
            }
            set
            {
                base.SetValue(DataGridCellTextBox.WatermarkProperty, value);
            }
        }
        public object Right
        {
            get
            {
                return base.GetValue(DataGridCellTextBox.RightProperty);
            }
            set
            {
                base.SetValue(DataGridCellTextBox.RightProperty, value);
            }
        }

        public event EventHandler TemplateApplied;

        public bool IsTemplateApplied { get; private set; }
        protected string[] TextVariations { get; private set; }
        /// <summary>
        /// Reads return 0 and writes are dropped while the inner box has not been found yet.
        /// </summary>
        public int CaretIndex
        {
            get
            {
                if (this.PART_EditableTextBox == null)
                {
                    return 0;
                }
                return this.PART_EditableTextBox.CaretIndex;
            }
            set
            {
                if (this.PART_EditableTextBox != null)
                {
                    this.PART_EditableTextBox.CaretIndex = value;
                }
            }
        }
        /// <summary>
        /// Only the first call that finds the part does any work; the null check keeps bindings and
        /// handlers from being attached more than once, even though layout passes call this
        /// repeatedly.
        /// </summary>
        private void InitEditableTextBox()
        {
            Binding binding;
            if (this.PART_EditableTextBox == null)
            {
                PART_EditableTextBox = this.GetTemplateChild("PART_EditableTextBox") as TextBox;
                if (this.PART_EditableTextBox != null)
                {
                    this.raiseInternalTextBoxInitialized();
                    // TwoWay so a wrapping change on either the inner box or this control reaches
                    // the other.
                    PART_EditableTextBox.SetBinding(TextBox.TextWrappingProperty, new Binding("TextWrapping") { Source = this, Mode = BindingMode.TwoWay });
                    // Copies UpdateSourceTrigger and Mode from whatever binding is on this
                    // control's Text, so the inner box pushes edits with the same timing; for
                    // example, a PropertyChanged trigger outside makes every keystroke flow
                    // through. The binding is read only at this first lookup.
                    binding = BindingOperations.GetBinding(this, DataGridCellTextBox.TextProperty);
                    if (binding != null)
                    {
                        PART_EditableTextBox.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = this, UpdateSourceTrigger = binding.UpdateSourceTrigger, Mode = binding.Mode });
                    }
                    else
                    {
                        // With no outer binding, TextBox.Text's own defaults apply: two-way,
                        // updating this control's Text when the inner box loses focus.
                        PART_EditableTextBox.SetBinding(TextBox.TextProperty, new Binding("Text") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.Default, Mode = BindingMode.Default });
                    }
                    PART_EditableTextBox.TextChanged += new TextChangedEventHandler(this.OnTextChanged);
                    // Rejects a composition whose text is not a substring of CharacterFilter; with
                    // filter "0123456789", typing "5" passes and "a" is marked handled and never
                    // reaches the box. Text that arrives without this event, such as a binding
                    // update, is stripped later in OnTextChanged.
                    PART_EditableTextBox.PreviewTextInput += delegate(object sender, TextCompositionEventArgs args)
                    {
                        if (!(string.IsNullOrEmpty(this.CharacterFilter) || this.CharacterFilter.Contains(args.Text)))
                        {
                            args.Handled = true;
                        }
                    };
                }
            }
        }

        /// <summary>
        /// CLR wrapper over the routed event, so handlers added here also see the event while it
        /// bubbles from this control.
        /// </summary>
        public event TextChangedEventHandler TextChanged
        {
            add
            {
                base.AddHandler(DataGridCellTextBox.TextChangedEvent, value);
            }
            remove
            {
                base.RemoveHandler(DataGridCellTextBox.TextChangedEvent, value);
            }
        }
        /// <summary>
        /// The inner box must be found before the watermark binding is built, because that binding
        /// uses it as its Source.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            InitEditableTextBox();
            this.PART_WatermarkContent = this.GetTemplateChild("PART_WatermarkContent") as ContentControl;
            this.PART_ContentHost = this.GetTemplateChild("PART_ContentHost") as ScrollViewer;
            this.PART_ListBox = GetTemplateChild("PART_ListBox") as ListBox;
            if (this.PART_WatermarkContent != null)
            {
                MultiBinding binding = new MultiBinding();
                // Hidden when the inner box has focus or has text; for example, empty and
                // unfocused gives Visible, while "" with focus or "abc" without it gives Hidden.
                // Hidden keeps the watermark's layout space.
                binding.Converter = new MultiValueConverter<string, bool, Visibility>((x, y) =>
                {
                    return (y || !string.IsNullOrEmpty(x)) ? Visibility.Hidden : Visibility.Visible;
                });
                binding.Bindings.Add(new Binding("Text") { Source = PART_EditableTextBox, Mode = BindingMode.OneWay });
                binding.Bindings.Add(new Binding("IsFocused") { Source = PART_EditableTextBox, Mode = BindingMode.OneWay });
                PART_WatermarkContent.SetBinding(DataGridCellTextBox.VisibilityProperty, binding);
            }
            // The flag is set at once, but TemplateApplied runs only after the current dispatcher
            // work, so its handlers see a control whose template and bindings are complete.
            IsTemplateApplied = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this.TemplateApplied != null)
                {
                    TemplateApplied(this, null);
                }
            }));
        }

        /// <summary>
        /// Key gestures of RoutedCommands in this control's CommandBindings are checked first; the
        /// first match whose key and exact modifiers agree and whose command can execute runs,
        /// marks the key handled, and skips base handling and the drop-down keys. A Ctrl+S gesture
        /// matches Ctrl+S but not Ctrl+Shift+S.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            RoutedCommand command;
            foreach (CommandBinding binding in base.CommandBindings)
            {
                command = binding.Command as RoutedCommand;
                if (command != null)
                {
                    foreach (KeyGesture gesture in command.InputGestures.OfType<KeyGesture>())
                    {
                        if (gesture.Key == e.Key)
                        {
                            if (gesture.Modifiers == e.KeyboardDevice.Modifiers && command.CanExecute(null, this))
                            {
                                command.Execute(null, this);
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }
            }
            base.OnPreviewKeyDown(e);
            // Escape and Return close the drop-down only when the key came from the list box or
            // one of its items, and they mark the key handled only when it was open, so otherwise
            // the key keeps routing.
            if (ReferenceEquals(e.OriginalSource, PART_ListBox) || e.OriginalSource is ListBoxItem)
            {
                if (e.IsDown)
                {
                    switch (e.Key)
                    {
                        case Key.Escape:
                            {
                                if (IsDropDownOpen)
                                {
                                    this.IsDropDownOpen = false;
                                    e.Handled = true;
                                }
                                break;
                            }
                        case Key.Return:
                            {
                                if (this.IsDropDownOpen)
                                {
                                    this.IsDropDownOpen = false;
                                    e.Handled = true;
                                }
                                break;
                            }
                    }
                }
            }
        }
        /// <summary>
        /// Closes the drop-down only when focus leaves this control and every descendant; moving
        /// from the inner box to the list box keeps it open.
        /// </summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (!this.IsKeyboardFocusWithin)
            {
                this.IsDropDownOpen = false;
            }
        }
        private void UpdateTextVariations()
        {
            IsDropDownOpen = false;
        }
        /// <summary>
        /// Wraps the inner box's undo action and change list in new args routed as this control's
        /// event.
        /// </summary>
        private void RaiseTextChangedEvent(TextChangedEventArgs e)
        {
            RaiseEvent(new TextChangedEventArgs(DataGridCellTextBox.TextChangedEvent, e.UndoAction, e.Changes));
        }
        /// <summary>
        /// When filtering alters the text, assigning box.Text re-enters this handler, and that
        /// second pass finds nothing to strip and raises the event; the early return keeps it from
        /// being raised twice. With filter "0123456789", "12a3" becomes "123" and the routed event
        /// is raised once, carrying the second change.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            string str;
            TextBox box = sender as TextBox;
            str = box.Text;
            if (!(string.IsNullOrEmpty(str) || string.IsNullOrEmpty(CharacterFilter)))
            {
                // Tests each character on its own, unlike the substring test on typed input.
                string text = str.Where(c => this.CharacterFilter.Contains(c)).Aggregate(new StringBuilder(), (b, c) => b.Append(c)).ToString();
                if (!str.Equals(text))
                {
                    box.Text = text;
                    return;
                }
            }
            RaiseTextChangedEvent(e);
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
        }
        /// <summary>
        /// Gives the lazy lookup another chance during layout; once the part is found this costs
        /// only the null check.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            InitEditableTextBox();
            return base.MeasureOverride(constraint);
        }
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            InitEditableTextBox();
            return base.ArrangeOverride(arrangeBounds);
        }
        /// <summary>
        /// Hides Control.Focus with new rather than overriding it, so a call through a UIElement
        /// reference focuses the outer control instead of the inner box.
        /// </summary>
        public new bool Focus()
        {
            InitEditableTextBox();
            if (PART_EditableTextBox != null)
            {
                return PART_EditableTextBox.Focus();
            }
            return base.Focus();
        }
        /// <summary>
        /// Before the template is applied, a one-shot handler is attached; it unsubscribes itself
        /// before focusing, so it runs once even if the template is applied again. It is declared
        /// null first so the lambda can refer to itself.
        /// </summary>
        public static void Focus(DataGridCellTextBox control)
        {
            if (control.IsTemplateApplied)
            {
                control.Focus();
            }
            else
            {
                EventHandler handler = null;
                handler = delegate (object sender, EventArgs args)
                {
                    control.TemplateApplied -= handler;
                    control.Focus();
                };
                control.TemplateApplied += handler;
            }
        }
        /// <summary>
        /// Does nothing until the inner box has been found.
        /// </summary>
        public void SelectAll()
        {
            if (PART_EditableTextBox != null)
            {
                PART_EditableTextBox.SelectAll();
            }
        }
    }
}
