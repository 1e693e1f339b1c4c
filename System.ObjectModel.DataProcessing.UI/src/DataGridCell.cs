/*
 * Models one grid cell as a DependencyObject whose dependency properties carry its value, look,
 * spans, format and validation state, and every property change is also raised through
 * INotifyPropertyChanged. OnPropertyChanged is the hub: a span change hides or restores the
 * neighbouring cells in the owning grid and updates the presenter's Grid span, a Value change
 * reruns the validator, and a FormatKind change picks a standard format string and rebuilds the
 * Value binding with it. The SetBinding overloads attach the cell to a property of a source
 * object; for Decimal properties they set the format themselves inside a RefCountedBooleanInverter
 * scope, so the handler ignores those writes. Owner, RowIndex, ColumnIndex and Presenter are
 * assigned from inside the assembly. Spans, row and column definitions, selection and sibling
 * lookup only reach the grid once they are set.
 */
namespace System.ObjectModel.DataProcessing.UI {
    using System.ComponentModel;
    using System.Diagnostics;
    using System.ObjectModel.DataProcessing.Converters;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;

    /// <summary>
    /// The debugger shows a cell as its Value wrapped in braces, so a cell holding 42 shows as
    /// {42}.
    /// </summary>
    [DebuggerDisplay(@"\{{Value}\}")]
    public class DataGridCell : DependencyObject, INotifyPropertyChanged, ITagged {
        /// <summary>
        /// Plain background brush, transparent by default. FixedBackground is a separate brush
        /// whose default is the system control colour.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register(
            "Background",
            typeof(Brush),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(Brushes.Transparent)
        );
        /// <summary>
        /// Registered as Object but validated by IsValidColumnSpan, so only a positive boxed Int32
        /// is accepted. The default of 1 means the cell covers only its own column.
        /// </summary>
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.Register(
            "ColumnSpan",
            typeof(Object),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(1),
            DataGridCell.IsValidColumnSpan
        );
        public static readonly DependencyProperty EllipsisVisibilityProperty = DependencyProperty.Register(
            "EllipsisVisibility",
            typeof(Visibility),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(Visibility.Collapsed)
        );
        public static readonly DependencyProperty PlusVisibilityProperty = DependencyProperty.Register(
            "PlusVisibility",
            typeof(Visibility),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(Visibility.Collapsed)
        );
        public static readonly DependencyProperty EllipsisToolTipProperty = DependencyProperty.Register(
            "EllipsisToolTip",
            typeof(string),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(null)
        );
        public static readonly DependencyProperty PlusToolTipProperty = DependencyProperty.Register(
            "PlusToolTip",
            typeof(string),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(null)
        );
        /// <summary>
        /// Separate background for fixed cells, defaulting to the system control brush rather than
        /// the transparent Background.
        /// </summary>
        public static readonly DependencyProperty FixedBackgroundProperty = DependencyProperty.Register(
            "FixedBackground",
            typeof(Brush),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(SystemColors.ControlBrush)
        );
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register(
            "FontWeight",
            typeof(FontWeight),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(FontWeights.Regular)
        );
        public static readonly DependencyProperty TextDecorationsProperty = DependencyProperty.Register(
            "TextDecorations",
            typeof(TextDecorationCollection),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata((TextDecorationCollection)null)
        );
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(
            "Foreground",
            typeof(Brush),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(SystemColors.WindowTextBrush)
        );
        /// <summary>
        /// Choosing General, Number or Currency makes OnPropertyChanged write the matching
        /// StringFormat and rebind Value. Custom leaves StringFormat to the caller.
        /// </summary>
        public static readonly DependencyProperty FormatKindProperty = DependencyProperty.Register(
            "FormatKind",
            typeof(DataGridCellFormatKind),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(DataGridCellFormatKind.General)
        );
        public static readonly DependencyProperty RightIconProperty = DependencyProperty.Register(
            "RightIcon",
            typeof(Object),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(null)
        );
        public static readonly DependencyProperty LeftIconProperty = DependencyProperty.Register(
            "LeftIcon",
            typeof(Object),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(null)
        );
        public static readonly DependencyProperty IsFixedProperty = DependencyProperty.Register(
            "IsFixed",
            typeof(Boolean),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(false)
        );
        public static readonly DependencyProperty IsFocusableProperty = DependencyProperty.Register(
            "IsFocusable",
            typeof(Boolean),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(true)
        );
        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.Register(
            "IsFocused",
            typeof(Boolean),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(false)
        );
        /// <summary>
        /// Cells start read-only and focusable, so editing must be switched on for each cell.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly",
            typeof(Boolean),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(true)
        );
        /// <summary>
        /// Default inner padding is two units left and right and none top and bottom.
        /// </summary>
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register(
            "Margin",
            typeof(Thickness),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(new Thickness(2, 0, 2, 0))
        );
        /// <summary>
        /// Same rules as ColumnSpan: a boxed Int32 greater than zero, default 1.
        /// </summary>
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.Register(
            "RowSpan",
            typeof(Object),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(1),
            DataGridCell.IsValidRowSpan
        );
        /// <summary>
        /// Null until FormatKind changes or a Decimal binding is made. It is also passed as the
        /// converter parameter when SetBinding builds a binding.
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register(
            "StringFormat",
            typeof(string),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(null)
        );
        public static readonly DependencyProperty HorizontalTextAlignmentProperty = DependencyProperty.Register(
            "HorizontalTextAlignment",
            typeof(TextAlignment),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(TextAlignment.Left)
        );
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register(
            "Tag",
            typeof(Object),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(null)
        );
        public static readonly DependencyProperty TextTrimmingProperty = DependencyProperty.Register(
            "TextTrimming",
            typeof(TextTrimming),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(TextTrimming.CharacterEllipsis)
        );
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register(
            "TextWrapping",
            typeof(TextWrapping),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(TextWrapping.NoWrap)
        );
        /// <summary>
        /// Changing this reruns the Validator, but only while the cell has an Owner.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof(Object),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(null)
        );
        public static readonly DependencyProperty ValidatorProperty = DependencyProperty.Register(
            "Validator",
            typeof(IDataGridCellValidator),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(null)
        );
        /// <summary>
        /// Holds the pairs of state and message returned by the last validation. It is set only
        /// from inside the assembly.
        /// </summary>
        public static readonly DependencyProperty ValidatorStatesProperty = DependencyProperty.Register(
            "ValidatorStates",
            typeof(Tuple<DataGridCellValidatorState, String>[]),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(null)
        );
        public static readonly DependencyProperty VerticalTextAlignmentProperty = DependencyProperty.Register(
            "VerticalTextAlignment",
            typeof(VerticalAlignment),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(VerticalAlignment.Top)
        );
        /// <summary>
        /// Internal so that only grid code and the span logic in OnPropertyChanged can hide a cell
        /// that a neighbour's span covers.
        /// </summary>
        internal static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register(
            "Visibility",
            typeof(Visibility),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(Visibility.Visible)
        );
        public static readonly DependencyProperty BottomProperty = DependencyProperty.Register(
            "Bottom",
            typeof(Object),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(null)
        );
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.Register(
            "ContextMenu",
            typeof(ContextMenu),
            typeof(DataGridCell),
            new FrameworkPropertyMetadata(null)
        );

        /// <summary>
        /// The grid that holds this cell. Many members check it for null and do nothing, or return
        /// empty results, while the cell is detached.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal DataGrid Owner {
            get;
            set;
        }

        public Brush Background {
            get { return ((Brush)GetValue(DataGridCell.BackgroundProperty)); }
            set { SetValue(DataGridCell.BackgroundProperty, value); }
        }

        /// <summary>
        /// WPF calls this before storing a ColumnSpan. It casts to Int32, so any other boxed type
        /// throws, and zero or a negative span is rejected.
        /// </summary>
        private static Boolean IsValidColumnSpan(Object value) {
            return (((Int32)value) > 0);
        }

        public Int32 ColumnSpan {
            get { return ((Int32)GetValue(DataGridCell.ColumnSpanProperty)); }
            set { SetValue(DataGridCell.ColumnSpanProperty, value); }
        }

        public Visibility EllipsisVisibility {
            get { return ((Visibility)GetValue(DataGridCell.EllipsisVisibilityProperty)); }
            set { SetValue(DataGridCell.EllipsisVisibilityProperty, value); }
        }

        public Visibility PlusVisibility {
            get { return ((Visibility)GetValue(DataGridCell.PlusVisibilityProperty)); }
            set { SetValue(DataGridCell.PlusVisibilityProperty, value); }
        }

        public String EllipsisToolTip {
            get { return ((String)GetValue(DataGridCell.EllipsisToolTipProperty)); }
            set { SetValue(DataGridCell.EllipsisToolTipProperty, value); }
        }

        public String PlusToolTip {
            get { return ((String)GetValue(DataGridCell.PlusToolTipProperty)); }
            set { SetValue(DataGridCell.PlusToolTipProperty, value); }
        }

        public Brush FixedBackground {
            get { return ((Brush)GetValue(DataGridCell.FixedBackgroundProperty)); }
            set { SetValue(DataGridCell.FixedBackgroundProperty, value); }
        }

        public FontWeight FontWeight {
            get { return ((FontWeight)GetValue(DataGridCell.FontWeightProperty)); }
            set { SetValue(DataGridCell.FontWeightProperty, value); }
        }

        public TextDecorationCollection TextDecorations {
            get { return ((TextDecorationCollection)GetValue(DataGridCell.TextDecorationsProperty)); }
            set { SetValue(DataGridCell.TextDecorationsProperty, value); }
        }

        public Brush Foreground {
            get { return ((Brush)GetValue(DataGridCell.ForegroundProperty)); }
            set { SetValue(DataGridCell.ForegroundProperty, value); }
        }

        public DataGridCellFormatKind FormatKind {
            get { return ((DataGridCellFormatKind)GetValue(DataGridCell.FormatKindProperty)); }
            set { SetValue(DataGridCell.FormatKindProperty, value); }
        }

        public Object RightIcon {
            get { return (GetValue(DataGridCell.RightIconProperty)); }
            set { SetValue(DataGridCell.RightIconProperty, value); }
        }

        public Object LeftIcon {
            get { return (GetValue(DataGridCell.LeftIconProperty)); }
            set { SetValue(DataGridCell.LeftIconProperty, value); }
        }

        public Boolean IsFixed {
            get { return ((Boolean)GetValue(DataGridCell.IsFixedProperty)); }
            set { SetValue(DataGridCell.IsFixedProperty, value); }
        }

        public Boolean IsFocusable {
            get { return ((Boolean)GetValue(DataGridCell.IsFocusableProperty)); }
            set { SetValue(DataGridCell.IsFocusableProperty, value); }
        }

        public Boolean IsFocused {
            get { return ((Boolean)GetValue(DataGridCell.IsFocusedProperty)); }
            set { SetValue(DataGridCell.IsFocusedProperty, value); }
        }

        public Boolean IsReadOnly {
            get { return ((Boolean)GetValue(DataGridCell.IsReadOnlyProperty)); }
            set { SetValue(DataGridCell.IsReadOnlyProperty, value); }
        }

        public Thickness Margin {
            get { return ((Thickness)GetValue(DataGridCell.MarginProperty)); }
            set { SetValue(DataGridCell.MarginProperty, value); }
        }

        /// <summary>
        /// Same check as IsValidColumnSpan, applied to RowSpan.
        /// </summary>
        private static Boolean IsValidRowSpan(Object value) {
            return (((Int32)value) > 0);
        }

        public Int32 RowSpan {
            get { return ((Int32)GetValue(DataGridCell.RowSpanProperty)); }
            set { SetValue(DataGridCell.RowSpanProperty, value); }
        }

        public String StringFormat {
            get { return ((String)GetValue(DataGridCell.StringFormatProperty)); }
            set { SetValue(DataGridCell.StringFormatProperty, value); }
        }

        public TextAlignment HorizontalTextAlignment {
            get { return ((TextAlignment)GetValue(DataGridCell.HorizontalTextAlignmentProperty)); }
            set { SetValue(DataGridCell.HorizontalTextAlignmentProperty, value); }
        }

        public Object Tag {
            get { return (GetValue(DataGridCell.TagProperty)); }
            set { SetValue(DataGridCell.TagProperty, value); }
        }

        public TextTrimming TextTrimming {
            get { return ((TextTrimming)GetValue(DataGridCell.TextTrimmingProperty)); }
            set { SetValue(DataGridCell.TextTrimmingProperty, value); }
        }

        public TextWrapping TextWrapping {
            get { return ((TextWrapping)GetValue(DataGridCell.TextWrappingProperty)); }
            set { SetValue(DataGridCell.TextWrappingProperty, value); }
        }

        public Object Value {
            get { return (GetValue(DataGridCell.ValueProperty)); }
            set { SetValue(DataGridCell.ValueProperty, value); }
        }

        public IDataGridCellValidator Validator {
            get { return ((IDataGridCellValidator)GetValue(DataGridCell.ValidatorProperty)); }
            set { SetValue(DataGridCell.ValidatorProperty, value); }
        }

        /// <summary>
        /// Setting this publicly is blocked; OnPropertyChanged fills it from Validator.Validate
        /// whenever Value changes on an owned cell.
        /// </summary>
        public Tuple<DataGridCellValidatorState, String>[] ValidatorStates {
            get { return ((Tuple<DataGridCellValidatorState, String>[])GetValue(DataGridCell.ValidatorStatesProperty)); }
            internal set { SetValue(DataGridCell.ValidatorStatesProperty, value); }
        }

        public VerticalAlignment VerticalTextAlignment {
            get { return ((VerticalAlignment)GetValue(DataGridCell.VerticalTextAlignmentProperty)); }
            set { SetValue(DataGridCell.VerticalTextAlignmentProperty, value); }
        }

        internal Visibility Visibility {
            get { return ((Visibility)GetValue(DataGridCell.VisibilityProperty)); }
            set { SetValue(DataGridCell.VisibilityProperty, value); }
        }

        public Object Bottom {
            get { return (GetValue(DataGridCell.BottomProperty)); }
            set { SetValue(DataGridCell.BottomProperty, value); }
        }

        public ContextMenu ContextMenu {
            get { return ((ContextMenu)GetValue(DataGridCell.ContextMenuProperty)); }
            set { SetValue(DataGridCell.ContextMenuProperty, value); }
        }

        /// <summary>
        /// Grid position of the cell's top-left corner. The span logic and the row and column
        /// definition lookups index the Owner from here.
        /// </summary>
        public Int32 RowIndex {
            get;
            internal set;
        }

        public Int32 ColumnIndex {
            get;
            internal set;
        }

        /// <summary>
        /// Visual element for the cell. Span changes are copied to it through Grid.SetColumnSpan
        /// and Grid.SetRowSpan, and DesiredHeight reads its size.
        /// </summary>
        public DataGridCellPresenter Presenter {
            get;
            internal set;
        }

        /// <summary>
        /// Current is true normally and false while any Enter scope is open. OnPropertyChanged
        /// skips its span, validation and format handling while it is false.
        /// </summary>
        private readonly RefCountedBooleanInverter PropertyChangedEnabled = new RefCountedBooleanInverter(true);

        public event DataGridCellEventHandler EllipsisClick;

        /// <summary>
        /// Copies the delegate first so a handler removed between the null check and the call
        /// cannot cause a null call. Returns the Handled flag a handler set, or false when nobody
        /// listens.
        /// </summary>
        internal Boolean RaiseEllipsisClickEvent() {
            DataGridCellEventHandler handler = this.EllipsisClick;
            if (handler != null) {
                DataGridCellEventArgs e = new DataGridCellEventArgs(this);
                handler(this, e);
                return e.Handled;
            }
            return false;
        }

        public event DataGridCellEventHandler PlusClick;

        /// <summary>
        /// Same pattern as RaiseEllipsisClickEvent, reporting whether a PlusClick handler marked
        /// the event handled.
        /// </summary>
        internal Boolean RaisePlusClickEvent() {
            DataGridCellEventHandler handler = this.PlusClick;
            if (handler != null) {
                DataGridCellEventArgs e = new DataGridCellEventArgs(this);
                handler(this, e);
                return e.Handled;
            }
            return false;
        }

        public event DataGridCellEventHandler Click;

        /// <summary>
        /// Click, MouseEnter, MouseLeave and DoubleClick are raised the same way but ignore
        /// Handled, so they return nothing.
        /// </summary>
        internal void RaiseClickEvent() {
            DataGridCellEventHandler handler = this.Click;
            if (handler != null) {
                handler(this, new DataGridCellEventArgs(this));
            }
        }

        public event DataGridCellEventHandler MouseEnter;

        internal void RaiseMouseEnterEvent() {
            DataGridCellEventHandler handler = this.MouseEnter;
            if (handler != null) {
                handler(this, new DataGridCellEventArgs(this));
            }
        }

        public event DataGridCellEventHandler MouseLeave;

        internal void RaiseMouseLeaveEvent() {
            DataGridCellEventHandler handler = this.MouseLeave;
            if (handler != null) {
                handler(this, new DataGridCellEventArgs(this));
            }
        }

        public event DataGridCellEventHandler DoubleClick;

        internal void RaiseDoubleClickEvent() {
            DataGridCellEventHandler handler = this.DoubleClick;
            if (handler != null) {
                handler(this, new DataGridCellEventArgs(this));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Runs after any dependency property on the cell changes. The cell-specific reactions
        /// happen only when PropertyChangedEnabled.Current is true, but the base call and the
        /// PropertyChanged notification at the end always run, even inside an Enter scope.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            if (PropertyChangedEnabled.Current) {
                if (Object.ReferenceEquals(e.Property, DataGridCell.ColumnSpanProperty)) {
                    if (Owner != null) {
                        // Loops up to the larger of the new and old span so that cells released by
                        // a shrink are shown again. Going from 1 to 3 collapses the cells at
                        // offsets 1 and 2. Going from 3 to 1, offsets 1 and 2 are not below the
                        // new span, so they become Visible. OldValue is cast straight to int.
                        for (int index = 1; index < Math.Max(ColumnSpan, (int)e.OldValue); index++) {
                            Owner[RowIndex, ColumnIndex + index].Visibility = index < ColumnSpan ? Visibility.Collapsed : Visibility.Visible;
                        }
                    }
                    // The presenter is updated even without an Owner, so a detached cell still
                    // lays out with its span.
                    if (Presenter != null) {
                        Grid.SetColumnSpan(Presenter, ColumnSpan);
                    }
                }
                else
                    if (Object.ReferenceEquals(e.Property, DataGridCell.RowSpanProperty)) {
                        if (Owner != null) {
                            // Same pattern as the column case, walking down the rows below this
                            // cell and hiding or restoring them according to the new RowSpan.
                            for (int index = 1; index < Math.Max(RowSpan, (int)e.OldValue); index++) {
                                Owner[RowIndex + index, ColumnIndex].Visibility = index < RowSpan ? Visibility.Collapsed : Visibility.Visible;
                            }
                        }
                        if (Presenter != null) {
                            Grid.SetRowSpan(Presenter, RowSpan);
                        }
                    }
                    else
                        if (Owner != null) {
                            if (Object.ReferenceEquals(e.Property, DataGridCell.ValueProperty)) {
                                if (Validator != null) {
                                    // Validation runs on every Value change, including changes
                                    // pushed by a binding. Its result replaces ValidatorStates.
                                    ValidatorStates = Validator.Validate(Value);
                                }
                            }
                            else
                                if (Object.ReferenceEquals(e.Property, DataGridCell.FormatKindProperty)) {
                                    // Custom means the caller manages StringFormat, so nothing is
                                    // written or rebound.
                                    if (FormatKind != DataGridCellFormatKind.Custom) {
                                        // Writing StringFormat inside the scope keeps this handler
                                        // from reacting to that write while the FormatKind change
                                        // is still being handled.
                                        using (PropertyChangedEnabled.Enter()) {
                                            switch (FormatKind) {
                                                case DataGridCellFormatKind.General: {
                                                        StringFormat = "G";
                                                        break;
                                                    }
                                                case DataGridCellFormatKind.Number: {
                                                        StringFormat = "N";
                                                        break;
                                                    }
                                                case DataGridCellFormatKind.Currency: {
                                                        StringFormat = "C";
                                                        break;
                                                    }
                                            }
                                        }
                                        // A binding keeps the converter parameter it was built
                                        // with, so Value must be rebound to pick up the new
                                        // format. The source, path, mode and converter come from
                                        // the existing binding, and the six-argument SetBinding
                                        // builds the final binding with StringFormat as its
                                        // parameter.
                                        BindingExpression bindingExpression = BindingOperations.GetBindingExpression(this, DataGridCell.ValueProperty);
                                        if (bindingExpression != null) {
                                            BindingOperations.ClearBinding(this, DataGridCell.ValueProperty);
                                            BindingOperations.SetBinding(this, DataGridCell.ValueProperty, bindingExpression.ParentBinding);
                                            this.SetBinding(DataGridCell.ValueProperty, bindingExpression.ParentBinding.Source, bindingExpression.ParentBinding.Path.Path, bindingExpression.ParentBinding.Mode, bindingExpression.ParentBinding.Converter, StringFormat);
                                        }
                                    }
                                }
                        }
            }
            base.OnPropertyChanged(e);
            // Forwards every dependency property change to INotifyPropertyChanged under the
            // property's registered name, for listeners that watch the cell as a plain object.
            this.OnPropertyChanged(e.Property.Name);
        }

        /// <summary>
        /// Internal so grid code can raise a notification for a name that is not a dependency
        /// property.
        /// </summary>
        internal void OnPropertyChanged(String source) {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(source));
            }
        }

        /// <summary>
        /// Needs an Owner; with none it throws instead of returning null.
        /// </summary>
        internal DataGridCell NextSibling() {
            return (Owner.NextSibling(this));
        }

        /// <summary>
        /// Returns one grid column definition for each column the cell covers, starting at
        /// ColumnIndex. For ColumnIndex 2 and ColumnSpan 3 it returns the definitions of columns 2,
        /// 3 and 4. A detached cell gets an empty array.
        /// </summary>
        public DataGridColumnDefinition[] ColumnDefinitions {
            get {
                if (Owner != null) {
                    DataGridColumnDefinition[] definitions = new DataGridColumnDefinition[ColumnSpan];
                    for (Int32 index = 0; index < ColumnSpan; index++) {
                        definitions[index] = Owner.ColumnDefinitions[ColumnIndex + index];
                    }
                    return (definitions);
                }
                return (new DataGridColumnDefinition[0]);
            }
        }

        /// <summary>
        /// Row counterpart of ColumnDefinitions: RowSpan entries starting at RowIndex, or an empty
        /// array without an Owner.
        /// </summary>
        public DataGridRowDefinition[] RowDefinitions {
            get {
                if (Owner != null) {
                    DataGridRowDefinition[] definitions = new DataGridRowDefinition[RowSpan];
                    for (Int32 index = 0; index < RowSpan; index++) {
                        definitions[index] = Owner.RowDefinitions[RowIndex + index];
                    }
                    return (definitions);
                }
                return (new DataGridRowDefinition[0]);
            }
        }

        public System.Collections.Generic.IEnumerable<Object> List {
            get;
            set;
        }

        /// <summary>
        /// Uses the runtime type name, so a cell of this class holding 42 gives "DataGridCell:42".
        /// </summary>
        public override String ToString() {
            return (String.Format("{0}:{1}", this.GetType().Name, Value));
        }

        public void ClearBinding(DependencyProperty targetProperty) {
            BindingOperations.ClearBinding(this, targetProperty);
        }

        /// <summary>
        /// A null property name gives ArgumentNullException and an empty one gives
        /// ArgumentOutOfRangeException, because the null check comes first. The name is looked up
        /// through TypeDescriptor rather than plain reflection, and a name it cannot find gives
        /// MissingMemberException.
        /// </summary>
        public Binding SetBinding(DependencyProperty targetProperty, Object source, String sourceProperty, BindingMode mode) {
            if (sourceProperty == null) {
                throw new ArgumentNullException("sourceProperty");
            }
            if (String.IsNullOrEmpty(sourceProperty)) {
                throw new ArgumentOutOfRangeException("sourceProperty");
            }
            if (source == null) {
                throw new ArgumentNullException("source");
            }
            IValueConverter valueConverter = null;
            Type sourceType = source.GetType();
            PropertyDescriptor propertyDescriptor = (TypeDescriptor.GetProperties(source)).Find(sourceProperty, false);
            if (propertyDescriptor == null) {
                throw new MissingMemberException(sourceType.Name, sourceProperty);
            }
            // Decimal and nullable Decimal sources get the DecimalConverter. The format is set to
            // Number and "N" inside an Enter scope, so the FormatKind handler does not rebind
            // Value while this binding is still being built.
            if (propertyDescriptor.PropertyType == typeof(Decimal) || propertyDescriptor.PropertyType == typeof(Decimal?)) {
                valueConverter = new System.ObjectModel.DataProcessing.Converters.DecimalConverter();
                using (PropertyChangedEnabled.Enter()) {
                    FormatKind = DataGridCellFormatKind.Number;
                    StringFormat = "N";
                }
            }
            Binding binding;
            // The binding source is whatever ObjectPropertyDescriptor.GetPropertyOwner returns for
            // this descriptor, not necessarily the object passed in. The current StringFormat
            // travels as the converter parameter, and the thread's UI culture is used for
            // conversion.
            BindingOperations.SetBinding(this, targetProperty, binding = new Binding(sourceProperty) { Source = ObjectPropertyDescriptor.GetPropertyOwner(source, propertyDescriptor), Mode = mode, Converter = valueConverter, ConverterParameter = StringFormat, ConverterCulture = System.Threading.Thread.CurrentThread.CurrentUICulture });
            return (binding);
        }

        /// <summary>
        /// Same argument checks as the four-argument overload, but the property is found by plain
        /// reflection with GetProperty, and the caller chooses the converter and its parameter. The
        /// FormatKind handler uses this overload to rebuild the Value binding.
        /// </summary>
        public Binding SetBinding(DependencyProperty targetProperty, Object source, String sourceProperty, BindingMode mode, IValueConverter converter, Object converterParameter) {
            if (sourceProperty == null) {
                throw new ArgumentNullException("sourceProperty");
            }
            if (String.IsNullOrEmpty(sourceProperty)) {
                throw new ArgumentOutOfRangeException("sourceProperty");
            }
            if (source == null) {
                throw new ArgumentNullException("source");
            }
            Type sourceType = source.GetType();
            PropertyInfo propertyInfo = sourceType.GetProperty(sourceProperty);
            if (propertyInfo == null) {
                throw new MissingMemberException(sourceType.Name, sourceProperty);
            }
            Binding binding;
            BindingOperations.SetBinding(this, targetProperty, binding = new Binding(sourceProperty) { Source = source, Mode = mode, Converter = converter, ConverterParameter = converterParameter, ConverterCulture = System.Threading.Thread.CurrentThread.CurrentUICulture });
            return (binding);
        }

        /// <summary>
        /// Thin pass-through that applies a ready-made binding to the given property and returns it
        /// unchanged.
        /// </summary>
        public BindingBase SetBinding(DependencyProperty targetProperty, BindingBase binding) {
            BindingOperations.SetBinding(this, targetProperty, binding);
            return (binding);
        }

        /// <summary>
        /// Adds each given binding to a new MultiBinding that uses the UI culture, then applies it.
        /// The bindings array must not be null, because the loop walks it directly.
        /// </summary>
        public MultiBinding SetMultiBinding(DependencyProperty targetProperty, BindingMode mode, IMultiValueConverter converter, Object converterParameter, Binding[] bindings) {
            MultiBinding binding = new MultiBinding() { Mode = mode, Converter = converter, ConverterParameter = converterParameter, ConverterCulture = System.Threading.Thread.CurrentThread.CurrentUICulture };
            foreach (Binding subbinding in bindings) {
                binding.Bindings.Add(subbinding);
            }
            BindingOperations.SetBinding(this, targetProperty, binding);
            return (binding);
        }

        /// <summary>
        /// Returns null unless Value is bound to an explicit Source with a non-empty path. The path
        /// is passed whole to GetProperty, so only a single public property name such as "Price"
        /// resolves, and a dotted path yields null.
        /// </summary>
        internal PropertyInfo BindedPropertyInfo {
            get {
                BindingExpression bindingExpression = BindingOperations.GetBindingExpression(this, DataGridCell.ValueProperty);
                if (bindingExpression != null && bindingExpression.ParentBinding.Source != null) {
                    Type sourceType = bindingExpression.ParentBinding.Source.GetType();
                    if (!String.IsNullOrEmpty(bindingExpression.ParentBinding.Path.Path)) {
                        PropertyInfo propertyInfo = sourceType.GetProperty(bindingExpression.ParentBinding.Path.Path);
                        return (propertyInfo);
                    }
                }
                return (null);
            }
        }

        internal Boolean IsNumericBindedProperty {
            get {
                PropertyInfo propertyInfo = this.BindedPropertyInfo;
                // Counts as numeric the primitive types other than Boolean, Char, IntPtr and
                // UIntPtr, plus Decimal. Nullable types are not primitive and are not Decimal, so
                // a Decimal? property gives false.
                return ((propertyInfo != null && ((propertyInfo.PropertyType.IsPrimitive && propertyInfo.PropertyType != typeof(Boolean) && propertyInfo.PropertyType != typeof(Char) && propertyInfo.PropertyType != typeof(IntPtr) && propertyInfo.PropertyType != typeof(UIntPtr)) || propertyInfo.PropertyType == typeof(Decimal))));
            }
        }

        public Double DesiredHeight {
            get {
                // A single-row cell reports its presenter's rendered height less one, so 21
                // becomes 20.
                if (RowSpan == 1 && Presenter != null) {
                    return (Presenter.ActualHeight - 1);
                }
                // Spanning cells report the presenter's MinHeight instead, and a cell with no
                // presenter reports 0.
                return (Presenter == null ? 0 : Presenter.MinHeight);
            }
        }

        /// <summary>
        /// Asks the owning grid to select this cell's position. Without an Owner it does nothing.
        /// </summary>
        public void Select() {
            if (Owner != null) {
                Owner.Select(RowIndex, ColumnIndex);
            }
        }

        /// <summary>
        /// Nestable flag used to suppress work. Each Enter pushes Current to the opposite of
        /// Initial and each Dispose of the returned object pops it, so Current returns to Initial
        /// only when every scope is closed. With two nested Enter calls the count is 2; the first
        /// Dispose leaves 1 and Current still inverted, and the second brings it back.
        /// </summary>
        private class RefCountedBooleanInverter : IDisposable {
            public Boolean Initial {
                get;
                private set;
            }

            public Boolean Current {
                get;
                private set;
            }

            public Int32 ReferenceCount {
                get;
                private set;
            }

            public RefCountedBooleanInverter(Boolean initial) {
                Initial = initial;
                ReferenceCount = 0;
                Current = Initial;
            }

            /// <summary>
            /// Only the first entry flips Current; later entries only raise the count. It returns
            /// the instance itself, so a using block disposes the same object.
            /// </summary>
            public IDisposable Enter() {
                if (ReferenceCount == 0) {
                    Current = !Initial;
                }
                ReferenceCount += 1;
                return (this);
            }

            /// <summary>
            /// Each Dispose lowers the count by one, so it must be called exactly once for each
            /// Enter.
            /// </summary>
            public void Dispose() {
                ReferenceCount -= 1;
                if (ReferenceCount == 0) {
                    Current = Initial;
                }
            }
        }
    }
}
