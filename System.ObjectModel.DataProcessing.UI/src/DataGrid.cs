/*
 * A spreadsheet-style grid control built on MultiSelector. It stores cells as a list of rows, each
 * row a list of DataGridCell, and lays their presenters out in the template's PART_Grid.
 * Collection-changed handlers on the row data, the row definitions and the column definitions keep
 * PART_Grid's rows, columns and children in step with the model, and stamp each cell with its row,
 * column and owner. One focused cell presenter receives the class-level edit, ellipsis and select
 * commands, and moving focus commits the previous cell. Scroll, layout, measure and arrange passes
 * sync the header scroll viewers, show or hide the custom scrollbars, and place the bottom
 * content.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ObjectModel.DataProcessing.Converters;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.ObjectModel.DataProcessing.UI
{
    /// <summary>
    /// These attributes declare template parts for tools. OnApplyTemplate also looks up
    /// PART_RowHeadersPresenterScrollViewer, PART_SelectionBox, PART_BottomContent,
    /// PART_BottomContentAlternative and PART_Grid, which are not listed here. Every lookup uses
    /// "as", so a part the template lacks leaves its field null.
    /// </summary>
    [TemplatePart(Name = "PART_ColumnHeadersPresenterScrollViewer", Type = typeof(ScrollViewer))]
    [TemplatePart(Name = "PART_ColumnHeadersPresenter", Type = typeof(DataGridColumnHeadersPresenter))]
    [TemplatePart(Name = "PART_ItemsPresenterScrollViewer", Type = typeof(ScrollViewer))]
    [TemplatePart(Name = "PART_VerticalScrollBar", Type = typeof(ScrollBar))]
    [TemplatePart(Name = "PART_HorizontalScrollBar", Type = typeof(ScrollBar))]
    public class DataGrid : MultiSelector
    {
        /// <summary>
        /// Static field initializers, including the RoutedCommand fields declared further down, run
        /// before this body, so the commands already exist when they are bound here. Key map: F2
        /// and Ctrl+Enter begin an edit, Enter begins or commits, Alt+Enter opens the ellipsis, and
        /// F5 and Escape cancel. SelectCommand gets a command binding but no key gesture.
        /// </summary>
        static DataGrid()
        {
            DataGridRowPresenterFactory = new FrameworkElementFactory(typeof(DataGridRowsPresenter));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGrid), new FrameworkPropertyMetadata(typeof(DataGrid)));
            // The row-presenter factory is built first because this template wraps it. The
            // template is then stored in the static property and set as the default items panel
            // for every DataGrid.
            ItemsPanelProperty.OverrideMetadata(typeof(DataGrid), new FrameworkPropertyMetadata(ItemsPanelTemplate = new ItemsPanelTemplate(DataGridRowPresenterFactory)));
            // Sealing makes the shared template immutable, so all instances can use it.
            ItemsPanelTemplate.Seal();

            // The coercion callback returns the incoming style unchanged.
            ItemContainerStyleProperty.OverrideMetadata(typeof(DataGrid), new FrameworkPropertyMetadata(null, OnCoerceItemContainerStyle));

            CommandManager.RegisterClassInputBinding(typeof(DataGrid), new InputBinding(BeginEditCommand, new KeyGesture(Key.F2)));
            CommandManager.RegisterClassInputBinding(typeof(DataGrid), new InputBinding(CancelEditCommand, new KeyGesture(Key.F5)));
            CommandManager.RegisterClassInputBinding(typeof(DataGrid), new InputBinding(BeginEditCommand, new KeyGesture(Key.Return, ModifierKeys.Control)));
            CommandManager.RegisterClassInputBinding(typeof(DataGrid), new InputBinding(BeginOrCommitEditCommand, new KeyGesture(Key.Return)));
            CommandManager.RegisterClassInputBinding(typeof(DataGrid), new InputBinding(OpenEllipsisCommand, new KeyGesture(Key.Return, ModifierKeys.Alt)));
            CommandManager.RegisterClassInputBinding(typeof(DataGrid), new InputBinding(CancelEditCommand, new KeyGesture(Key.Escape)));

            CommandManager.RegisterClassCommandBinding(typeof(DataGrid), new CommandBinding(BeginEditCommand, new ExecutedRoutedEventHandler(OnExecutedBeginEdit), new CanExecuteRoutedEventHandler(OnCanExecuteBeginEdit)));
            CommandManager.RegisterClassCommandBinding(typeof(DataGrid), new CommandBinding(CancelEditCommand, new ExecutedRoutedEventHandler(OnExecutedCancelEdit), new CanExecuteRoutedEventHandler(OnCanExecuteCancelEdit)));
            CommandManager.RegisterClassCommandBinding(typeof(DataGrid), new CommandBinding(OpenEllipsisCommand, new ExecutedRoutedEventHandler(OnExecutedOpenEllipsis), new CanExecuteRoutedEventHandler(OnCanExecuteOpenEllipsis)));
            CommandManager.RegisterClassCommandBinding(typeof(DataGrid), new CommandBinding(BeginOrCommitEditCommand, new ExecutedRoutedEventHandler(OnExecutedBeginOrCommitEdit), new CanExecuteRoutedEventHandler(OnCanExecuteBeginOrCommitEdit)));
            CommandManager.RegisterClassCommandBinding(typeof(DataGrid), new CommandBinding(SelectCommand, new ExecutedRoutedEventHandler(OnExecutedSelect), new CanExecuteRoutedEventHandler(OnCanExecuteSelect)));
        }

        /// <summary>
        /// The class handlers are registered for typeof(DataGrid), so the sender is always the
        /// DataGrid, and each static thunk forwards to the matching instance method.
        /// </summary>
        private static void OnCanExecuteCancelEdit(object sender, CanExecuteRoutedEventArgs e) { ((DataGrid)sender).OnCanExecuteCancelEdit(e); }
        private static void OnExecutedCancelEdit(object sender, ExecutedRoutedEventArgs e) { ((DataGrid)sender).OnExecutedCancelEdit(e); }
        /// <summary>
        /// Handled is set only when a focused cell exists. With no focused cell the command keeps
        /// routing to ancestors.
        /// </summary>
        private void OnExecutedCancelEdit(ExecutedRoutedEventArgs e)
        {
            if (FocusedItemPresenter != null)
            {
                e.Handled = true;
                FocusedItemPresenter.CancelEditing();
            }
        }
        /// <summary>
        /// Cancel is enabled only while the focused cell is editing. Otherwise the event is left
        /// unhandled, so CanExecute stays false unless an ancestor enables it.
        /// </summary>
        private void OnCanExecuteCancelEdit(CanExecuteRoutedEventArgs e)
        {
            if (FocusedItemPresenter != null && FocusedItemPresenter.IsEditing)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        private static void OnCanExecuteBeginEdit(object sender, CanExecuteRoutedEventArgs e) { ((DataGrid)sender).OnCanExecuteBeginEdit(e); }
        private static void OnExecutedBeginEdit(object sender, ExecutedRoutedEventArgs e) { ((DataGrid)sender).OnExecutedBeginEdit(e); }
        /// <summary>
        /// This does not test IsGeneralContentEnabled itself. When the command comes from a key
        /// binding, the CanExecute handler below runs first and gates on that flag.
        /// </summary>
        private void OnExecutedBeginEdit(ExecutedRoutedEventArgs e)
        {
            if (FocusedItemPresenter != null)
            {
                e.Handled = true;
                FocusedItemPresenter.StartEditing();
            }
        }
        /// <summary>
        /// Begin-edit needs both a focused cell and IsGeneralContentEnabled set to true, which is
        /// its default.
        /// </summary>
        private void OnCanExecuteBeginEdit(CanExecuteRoutedEventArgs e)
        {
            if (FocusedItemPresenter != null && IsGeneralContentEnabled)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        private static void OnCanExecuteBeginOrCommitEdit(object sender, CanExecuteRoutedEventArgs e) { ((DataGrid)sender).OnCanExecuteBeginOrCommitEdit(e); }
        private static void OnExecutedBeginOrCommitEdit(object sender, ExecutedRoutedEventArgs e) { ((DataGrid)sender).OnExecutedBeginOrCommitEdit(e); }
        /// <summary>
        /// Enter toggles the edit state: a cell that is editing is committed, and any other cell
        /// starts editing.
        /// </summary>
        private void OnExecutedBeginOrCommitEdit(ExecutedRoutedEventArgs e)
        {
            if (FocusedItemPresenter != null)
            {
                if (FocusedItemPresenter.IsEditing == true)
                    FocusedItemPresenter.Commit();
                else
                    FocusedItemPresenter.StartEditing();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Unlike begin-edit, this stays available while IsGeneralContentEnabled is false, because
        /// pressing Enter can still commit.
        /// </summary>
        private void OnCanExecuteBeginOrCommitEdit(CanExecuteRoutedEventArgs e)
        {
            if (FocusedItemPresenter != null)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }


        private static void OnCanExecuteOpenEllipsis(object sender, CanExecuteRoutedEventArgs e) { ((DataGrid)sender).OnCanExecuteOpenEllipsis(e); }
        private static void OnExecutedOpenEllipsis(object sender, ExecutedRoutedEventArgs e) { ((DataGrid)sender).OnExecutedOpenEllipsis(e); }
        /// <summary>
        /// The click event is raised on the cell model (Data), not on the presenter, so handlers
        /// attached to the DataGridCell receive it.
        /// </summary>
        private void OnExecutedOpenEllipsis(ExecutedRoutedEventArgs e)
        {
            if (FocusedItemPresenter != null && IsGeneralContentEnabled)
            {
                e.Handled = true;
                FocusedItemPresenter.Data.RaiseEllipsisClickEvent();
            }
        }
        private void OnCanExecuteOpenEllipsis(CanExecuteRoutedEventArgs e)
        {
            if (FocusedItemPresenter != null && IsGeneralContentEnabled)
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        private static void OnCanExecuteSelect(object sender, CanExecuteRoutedEventArgs e) { ((DataGrid)sender).OnCanExecuteSelect(e); }
        private static void OnExecutedSelect(object sender, ExecutedRoutedEventArgs e) { ((DataGrid)sender).OnExecutedSelect(e); }
        /// <summary>
        /// With no focused cell this does nothing and leaves the event unhandled.
        /// </summary>
        private void OnExecutedSelect(ExecutedRoutedEventArgs e)
        {
            if (FocusedItemPresenter != null)
            {
                FocusedItemPresenter.SetFocus();
                e.Handled = true;
            }
        }
        /// <summary>
        /// Select reports itself executable even when no cell is focused.
        /// </summary>
        private void OnCanExecuteSelect(CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1404:CodeAnalysisSuppressionMustHaveJustification", Justification = "Reviewed, suppression is OK here.")]
        public static readonly RoutedCommand CancelEditCommand = new RoutedCommand("CancelEdit", typeof(DataGrid));

        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1404:CodeAnalysisSuppressionMustHaveJustification", Justification = "Reviewed, suppression is OK here.")]
        public static readonly RoutedCommand BeginEditCommand = new RoutedCommand("BeginEdit", typeof(DataGrid));

        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1404:CodeAnalysisSuppressionMustHaveJustification", Justification = "Reviewed, suppression is OK here.")]
        public static readonly RoutedCommand BeginOrCommitEditCommand = new RoutedCommand("BeginOrCommitEdit", typeof(DataGrid));

        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1404:CodeAnalysisSuppressionMustHaveJustification", Justification = "Reviewed, suppression is OK here.")]
        public static readonly RoutedCommand OpenEllipsisCommand = new RoutedCommand("OpenEllipsis", typeof(DataGrid));

        [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1404:CodeAnalysisSuppressionMustHaveJustification", Justification = "Reviewed, suppression is OK here.")]
        public static readonly RoutedCommand SelectCommand = new RoutedCommand("Select", typeof(DataGrid));

        /// <summary>
        /// Backing store for ColumnDefinitions. The constructor and the property setter attach
        /// ColumnDefinitions_CollectionChanged to it.
        /// </summary>
        private ObservableCollection2<DataGridColumnDefinition> ColumnDefinitionsInternal;
        /// <summary>
        /// The cell presenter that the edit commands act on. OnFocusedChanged and Select set it,
        /// and ClearContent resets it to null.
        /// </summary>
        public DataGridCellPresenter FocusedItemPresenter;
        /// <summary>
        /// ClearContent resets this to zero.
        /// </summary>
        internal int LastTabStopIndex;
        /// <summary>
        /// Rows of cells, indexed first by row and then by column. Data_CollectionChanged stores
        /// each inner row's index in its Tag. OnApplyTemplate uses this collection as ItemsSource
        /// when none was given.
        /// </summary>
        private ObservableCollection2<ObservableCollection2<DataGridCell>> Data;

        private ScrollViewer PART_ColumnHeadersPresenterScrollViewer;

        private ScrollBar PART_VerticalScrollBar;

        private ScrollBar PART_HorizontalScrollBar;

        private ScrollViewer PART_ItemsPresenterScrollViewer;

        private Border PART_SelectionBox;

        private ContentControl PART_BottomContent;

        private ContentControl PART_BottomContentAlternative;

        private ScrollViewer PART_RowHeadersPresenterScrollViewer;

        /// <summary>
        /// The layout grid for the cell presenters. Its row and column definitions are bound to
        /// RowDefinitions and ColumnDefinitions, and handlers skip their grid work while it is
        /// null.
        /// </summary>
        private Grid PART_Grid;

        /// <summary>
        /// Content shown either in PART_BottomContent or in PART_BottomContentAlternative,
        /// whichever one UpdateBottomContentPosition binds last.
        /// </summary>
        public static readonly DependencyProperty BottomContentProperty = DependencyProperty.Register("BottomContent", typeof(UIElement), typeof(DataGrid), new FrameworkPropertyMetadata(null));

        public UIElement BottomContent
        {
            get { return (UIElement)GetValue(BottomContentProperty); }
            set { SetValue(BottomContentProperty, value); }
        }

        private static object OnCoerceItemContainerStyle(DependencyObject d, object baseValue) { return baseValue; }

        /// <summary>
        /// These are static, so one template and one factory are shared by every DataGrid. The
        /// static constructor assigns and seals the template.
        /// </summary>
        public static ItemsPanelTemplate ItemsPanelTemplate { get; set; }
        public static FrameworkElementFactory DataGridRowPresenterFactory { get; set; }

        /// <summary>
        /// This event bubbles. OnFocusedChanged raises it with the previous and the new cell
        /// models, and either one may be null.
        /// </summary>
        public static readonly RoutedEvent SelectedItemChangedEvent = EventManager.RegisterRoutedEvent("SelectedItemChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<DataGridCell>), typeof(DataGrid));

        public event RoutedPropertyChangedEventHandler<DataGridCell> SelectedItemChanged
        {
            add { AddHandler(SelectedItemChangedEvent, value); }
            remove { RemoveHandler(SelectedItemChangedEvent, value); }
        }

        private void RaiseItemChangedEvent(DataGridCell oldValue, DataGridCell newValue)
        {
            RaiseEvent(new RoutedPropertyChangedEventArgs<DataGridCell>(oldValue, newValue, SelectedItemChangedEvent));
        }

        /// <summary>
        /// Defaults to true. Setting it to false disables the begin-edit and open-ellipsis
        /// commands.
        /// </summary>
        public static readonly DependencyProperty IsGeneralContentEnabledProperty = DependencyProperty.Register(
            "IsGeneralContentEnabled", typeof(bool), typeof(DataGrid), new FrameworkPropertyMetadata(true));

        public bool IsGeneralContentEnabled
        {
            get { return (bool)GetValue(IsGeneralContentEnabledProperty); }
            set { SetValue(IsGeneralContentEnabledProperty, value); }
        }

        /// <summary>
        /// Each handler is attached before anything can be added, so every Add is seen.
        /// RowDefinitions must have an entry at an index before a row is added to Data at that
        /// index, because Data_CollectionChanged writes RowDefinitions[row].
        /// </summary>
        public DataGrid()
        {
            Data = new ObservableCollection2<ObservableCollection2<DataGridCell>>();
            Data.CollectionChanged += Data_CollectionChanged;
            ColumnDefinitionsInternal = new ObservableCollection2<DataGridColumnDefinition>();
            ColumnDefinitionsInternal.CollectionChanged += ColumnDefinitions_CollectionChanged;
            RowDefinitions = new ObservableCollection2<DataGridRowDefinition>();
            RowDefinitions.CollectionChanged += RowDefinitions_CollectionChanged;
        }

        /// <summary>
        /// Only Add is handled, so removals, moves and resets leave PART_Grid's rows as they are.
        /// The grid is padded up to the target index. Example: PART_Grid has 2 rows and a
        /// definition is added at index 4, so n = 4 - 2 + 1 = 3 rows are appended, giving 5 rows so
        /// that index 4 exists. While PART_Grid is null nothing happens here, and OnApplyTemplate
        /// copies the definitions later.
        /// </summary>
        void RowDefinitions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                int row = e.NewStartingIndex;
                foreach (DataGridRowDefinition rd in e.NewItems)
                {
                    if (PART_Grid != null)
                    {
                        if (row >= PART_Grid.RowDefinitions.Count)
                        {
                            var n = row - PART_Grid.RowDefinitions.Count + 1;
                            for (int i = 0; i < n; i++)
                            {
                                PART_Grid.RowDefinitions.Add(new RowDefinition());
                            }
                        }
                        // Height and MinHeight are bound instead of copied, so later changes on
                        // the DataGridRowDefinition reach the layout grid.
                        DataGrid.SetBinding(
                            PART_Grid.RowDefinitions[row], RowDefinition.HeightProperty,
                            rd, DataGridRowDefinition.HeightProperty);
                        DataGrid.SetBinding(
                            PART_Grid.RowDefinitions[row], RowDefinition.MinHeightProperty,
                            rd, DataGridRowDefinition.MinHeightProperty);
                    }
                    row++;
                }
            }
        }

        /// <summary>
        /// Only Add is handled. Each new row is stamped with its index through its Tag and through
        /// its row definition. Subscribing to the row's own changes means only cells added
        /// afterwards get indices, an owner and a presenter. Cells already in the list when the row
        /// is inserted are not processed here.
        /// </summary>
        void Data_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                int row = e.NewStartingIndex;
                foreach (ObservableCollection2<DataGridCell> rc in e.NewItems)
                {
                    RowDefinitions[row].Index = row;
                    rc.Tag = row;
                    rc.CollectionChanged += Row_CollectionChanged;
                    row++;
                }
            }
        }

        /// <summary>
        /// The sender must be an ITagged row whose Tag holds the int that Data_CollectionChanged
        /// stored. Cells that already have a Presenter keep it and are not added to PART_Grid
        /// again. A new presenter is placed only while PART_Grid exists, using the cell's span
        /// values.
        /// </summary>
        void Row_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                int col = e.NewStartingIndex;
                int row = (int)((ITagged)sender).Tag;
                foreach (DataGridCell cell in e.NewItems)
                {
                    cell.ColumnIndex = col;
                    cell.RowIndex = row;
                    cell.Owner = this;
                    if (cell.Presenter == null)
                    {
                        cell.Presenter = new DataGridCellPresenter(this)
                        {
                            Data = cell
                        };
                        if (PART_Grid != null)
                        {
                            PART_Grid.Children.Add(cell.Presenter);
                            Grid.SetRow(cell.Presenter, cell.RowIndex);
                            Grid.SetColumn(cell.Presenter, cell.ColumnIndex);
                            Grid.SetColumnSpan(cell.Presenter, cell.ColumnSpan);
                            Grid.SetRowSpan(cell.Presenter, cell.RowSpan);
                            // Forces a new measure so the added child and its spans are laid out.
                            PART_Grid.InvalidateMeasure();
                        }
                    }
                    col++;
                }
                // The row's actual-height binding is rebuilt on every cell Add from the row's full
                // current cell list. Cells from earlier adds therefore stay in the MultiBinding,
                // with one DesiredHeight binding per cell, and the LengthConverter receives the
                // parameter "MAX".
                BindingOperations.ClearBinding(RowDefinitions[row], DataGridRowDefinition.DataGridRowActualHeightProperty);
                var mb = new MultiBinding()
                {
                    Converter = new Converters.LengthConverter()
                    {
                        DebugInfo = 1
                    },
                    ConverterParameter = "MAX",
                    Mode = BindingMode.OneWay
                };
                mb.Bindings.AddRange(((ObservableCollection2<DataGridCell>)sender).Select(
                    i => new Binding("DesiredHeight")
                    {
                        Source = i,
                        Mode = BindingMode.OneWay
                    }));
                BindingOperations.SetBinding(RowDefinitions[row], DataGridRowDefinition.DataGridRowActualHeightProperty, mb);
            }
        }

        /// <summary>
        /// Only Add is handled. Auto-width definitions are asked to update their width against this
        /// grid before binding. Each new ColumnDefinition is appended to the end of PART_Grid's
        /// columns whatever NewStartingIndex says, and its Width is bound to the source definition.
        /// </summary>
        void ColumnDefinitions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (DataGridColumnDefinition cd in e.NewItems)
                {
                    if (cd.Width.IsAuto)
                    {
                        cd.UpdateWidth(this);
                    }
                    if (PART_Grid != null)
                    {
                        var cd2 = new ColumnDefinition();
                        SetBinding(cd2, ColumnDefinition.WidthProperty, cd, DataGridColumnDefinition.WidthProperty);
                        PART_Grid.ColumnDefinitions.Add(cd2);
                    }
                }
            }
        }

        /// <summary>
        /// Each read re-stamps the cell's row, column and owner from the indices used, so a cell
        /// reached this way always reports its current position in Data.
        /// </summary>
        public DataGridCell this[int row, int column]
        {
            get
            {
                var result = Data[row][column];
                result.RowIndex = row;
                result.ColumnIndex = column;
                result.Owner = this;
                return result;
            }
        }

        /// <summary>
        /// Returns the next cell to the right in the same row, or null past the row's end. It never
        /// wraps to the next row.
        /// </summary>
        internal DataGridCell NextSibling(int row, int column)
        {
            ObservableCollection2<DataGridCell> cells = Data[row];
            if (cells.IsAvailableIndex(column + 1) == false)
                return null;
            return cells[column + 1];
        }

        /// <summary>
        /// Uses the indices stored on the cell, so the cell must already be stamped, either by a
        /// row Add or by the indexer.
        /// </summary>
        internal DataGridCell NextSibling(DataGridCell cell)
        {
            if (cell == null)
                throw new ArgumentNullException("cell");
            return NextSibling(cell.RowIndex, cell.ColumnIndex);
        }

        public ObservableCollection2<DataGridColumnDefinition> ColumnDefinitions
        {
            get { return ColumnDefinitionsInternal; }
            // The new collection gets the handler, but items already in it are not processed and
            // PART_Grid's existing columns are not rebuilt. Assigning null leaves no collection,
            // and OnApplyTemplate enumerates this property.
            set
            {
                ColumnDefinitionsInternal = value;
                if (value != null)
                {
                    ColumnDefinitionsInternal.CollectionChanged += ColumnDefinitions_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Created once in the constructor. ClearContent empties it but keeps the same instance.
        /// </summary>
        public ObservableCollection2<DataGridRowDefinition> RowDefinitions
        {
            get;
            private set;
        }

        /// <summary>
        /// Looks up the template parts and hooks the scroll and layout handlers. It then copies
        /// every existing column and row definition into PART_Grid with the same bindings the
        /// change handlers use, which covers definitions added before the template existed.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            PART_ColumnHeadersPresenterScrollViewer = GetTemplateChild("PART_ColumnHeadersPresenterScrollViewer") as ScrollViewer;

            PART_ItemsPresenterScrollViewer = GetTemplateChild("PART_ItemsPresenterScrollViewer") as ScrollViewer;

            PART_RowHeadersPresenterScrollViewer = GetTemplateChild("PART_RowHeadersPresenterScrollViewer") as ScrollViewer;

            PART_VerticalScrollBar = GetTemplateChild("PART_VerticalScrollBar") as ScrollBar;

            PART_BottomContent = GetTemplateChild("PART_BottomContent") as ContentControl;

            PART_BottomContentAlternative = GetTemplateChild("PART_BottomContentAlternative") as ContentControl;

            // Falling back to Data makes the generator create one container per row, which
            // PrepareContainerForItemOverride then configures.
            if (ItemsSource == null)
                ItemsSource = Data;

            if (PART_ItemsPresenterScrollViewer != null)
            {
                PART_ItemsPresenterScrollViewer.ScrollChanged += OnScrollChanged;
                PART_ItemsPresenterScrollViewer.LayoutUpdated += OnLayoutUpdated;
            }

            PART_HorizontalScrollBar = GetTemplateChild("PART_HorizontalScrollBar") as ScrollBar;

            if (PART_VerticalScrollBar != null)
            {
                PART_VerticalScrollBar.Scroll += OnScroll;
            }

            if (PART_HorizontalScrollBar != null)
            {
                PART_HorizontalScrollBar.Scroll += OnScroll;
            }

            PART_SelectionBox = GetTemplateChild("PART_SelectionBox") as Border;

            PART_Grid = GetTemplateChild("PART_Grid") as Grid;

            if (PART_Grid != null)
            {
                foreach (DataGridColumnDefinition cd in ColumnDefinitions)
                {
                    var cd2 = new ColumnDefinition();
                    SetBinding(
                        cd2, ColumnDefinition.WidthProperty,
                        cd, DataGridColumnDefinition.WidthProperty);
                    PART_Grid.ColumnDefinitions.Add(cd2);
                }
                foreach (DataGridRowDefinition rd in RowDefinitions)
                {
                    var rd2 = new RowDefinition();
                    SetBinding(
                        rd2, RowDefinition.HeightProperty,
                        rd, DataGridRowDefinition.HeightProperty);
                    SetBinding(
                        rd2, RowDefinition.MinHeightProperty,
                        rd, DataGridRowDefinition.MinHeightProperty);
                    PART_Grid.RowDefinitions.Add(rd2);
                }
            }

            // Starts with the bottom content in the primary host. UpdateBottomContentPosition may
            // later move it to the alternative host.
            if (PART_BottomContent != null)
                SetBinding(PART_BottomContent, ContentControl.ContentProperty,
                    this, BottomContentProperty,
                    BindingMode.OneWay);
        }

        /// <summary>
        /// Pass-through override that adds no handling of item changes.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
        }

        /// <summary>
        /// The custom scrollbars drive the items scroll viewer, and the vertical bar also moves the
        /// row headers. Each bar's Value, Maximum and ViewportSize are then bound one-way to the
        /// viewer's offset, scrollable extent and viewport size, so later viewer changes show on
        /// the bar. The bindings are applied each time this handler runs.
        /// </summary>
        private void OnScroll(object sender, ScrollEventArgs e)
        {
            if (ReferenceEquals(sender, PART_VerticalScrollBar))
            {
                PART_ItemsPresenterScrollViewer.ScrollToVerticalOffset(e.NewValue);
                if (PART_RowHeadersPresenterScrollViewer != null)
                {
                    PART_RowHeadersPresenterScrollViewer.ScrollToVerticalOffset(e.NewValue);
                }
                DataGrid.SetBinding(
                    PART_VerticalScrollBar, RangeBase.ValueProperty,
                    PART_ItemsPresenterScrollViewer, ScrollViewer.VerticalOffsetProperty,
                    BindingMode.OneWay);
                DataGrid.SetBinding(
                    PART_VerticalScrollBar, RangeBase.MaximumProperty,
                    PART_ItemsPresenterScrollViewer, ScrollViewer.ScrollableHeightProperty,
                    BindingMode.OneWay);
                DataGrid.SetBinding(
                    PART_VerticalScrollBar, ScrollBar.ViewportSizeProperty,
                    PART_ItemsPresenterScrollViewer, ScrollViewer.ViewportHeightProperty,
                    BindingMode.OneWay);
            }
            if (ReferenceEquals(sender, PART_HorizontalScrollBar))
            {
                PART_ItemsPresenterScrollViewer.ScrollToHorizontalOffset(e.NewValue);
                DataGrid.SetBinding(
                    PART_HorizontalScrollBar, RangeBase.ValueProperty,
                    PART_ItemsPresenterScrollViewer, ScrollViewer.HorizontalOffsetProperty,
                    BindingMode.OneWay);
                DataGrid.SetBinding(
                    PART_HorizontalScrollBar, RangeBase.MaximumProperty,
                    PART_ItemsPresenterScrollViewer, ScrollViewer.ScrollableWidthProperty,
                    BindingMode.OneWay);
                DataGrid.SetBinding(
                    PART_HorizontalScrollBar, ScrollBar.ViewportSizeProperty,
                    PART_ItemsPresenterScrollViewer, ScrollViewer.ViewportWidthProperty,
                    BindingMode.OneWay);
            }
            UpdateSelectionBox();
            UpdateBottomContentPosition();
        }

        /// <summary>
        /// Keeps the column and row headers aligned with the items viewer whenever it scrolls,
        /// whatever caused the scroll.
        /// </summary>
        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateColumnHeadersHorizontalOffset();
            UpdateRowHeadersVerticalOffset();
            UpdateSelectionBox();
            UpdateBottomContentPosition();
        }

        /// <summary>
        /// source must not be null, because its Data is dereferenced right after assignment. The
        /// previous cell is committed, unfocused and deselected before the new one is marked.
        /// Passing the already focused presenter commits it, reselects it and raises
        /// SelectedItemChanged with the same cell as old and new value.
        /// </summary>
        internal void OnFocusedChanged(DataGridCellPresenter source)
        {
            if (FocusedItemPresenter != null)
            {
                FocusedItemPresenter.Commit();
                FocusedItemPresenter.Data.IsFocused = false;
                FocusedItemPresenter.IsSelected = false;
            }

            var oldValue = FocusedItemPresenter;
            var newValue = source;
            FocusedItemPresenter = source;
            FocusedItemPresenter.Data.IsFocused = true;
            FocusedItemPresenter.IsSelected = true;
            FocusedItemPresenter.InvalidateVisual();
            UpdateSelectionBox();
            UpdateBottomContentPosition();

            RaiseItemChangedEvent(oldValue == null ? null : oldValue.Data,
                                    newValue == null ? null : newValue.Data);
        }

        /// <summary>
        /// LayoutUpdated fires after every layout pass, so scrollbar visibility and bottom-content
        /// placement are re-evaluated on each one.
        /// </summary>
        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            UpdateHorizontalScrollBarVisibility();
            UpdateVerticalScrollBarVisibility();
            UpdateSelectionBox();
            UpdateBottomContentPosition();
        }

        /// <summary>
        /// Any mouse press inside the grid commits the focused cell's edit before the click's other
        /// effects.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            if (FocusedItemPresenter != null)
            {
                FocusedItemPresenter.Commit();
                UpdateColumnHeadersHorizontalOffset();
            }
        }

        /// <summary>
        /// The bar shows only when the content is wider than the viewport. Example: extent 800 and
        /// viewport 600 makes it Visible, while equal widths collapse it. The viewer's measure is
        /// invalidated first so the next layout pass refreshes these values.
        /// </summary>
        private void UpdateHorizontalScrollBarVisibility()
        {
            if (PART_ItemsPresenterScrollViewer != null)
            {
                PART_ItemsPresenterScrollViewer.InvalidateMeasure();
                if (PART_HorizontalScrollBar != null)
                {
                    PART_HorizontalScrollBar.Visibility = PART_ItemsPresenterScrollViewer.ExtentWidth > PART_ItemsPresenterScrollViewer.ViewportWidth
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }
            }
        }

        private void UpdateVerticalScrollBarVisibility()
        {
            if (PART_ItemsPresenterScrollViewer != null)
            {
                PART_ItemsPresenterScrollViewer.InvalidateMeasure();
                if (PART_VerticalScrollBar != null)
                {
                    PART_VerticalScrollBar.Visibility = PART_ItemsPresenterScrollViewer.ExtentHeight > PART_ItemsPresenterScrollViewer.ViewportHeight
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Pass-through override; the base decides which items are their own containers.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return base.IsItemItsOwnContainerOverride(item);
        }

        /// <summary>
        /// Only DataGridRow containers are configured. The item must be an ITagged row list whose
        /// Tag holds its row index. That index selects the row definition and the grid row, and the
        /// cell list becomes the row's ItemsSource.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var dataGridRow = element as DataGridRow;
            if (dataGridRow != null)
            {
                var i = (int)(item as ITagged).Tag;
                dataGridRow.RowDefinition = RowDefinitions[i];
                Grid.SetRow(dataGridRow, i);
                dataGridRow.ItemsSource = item as IEnumerable;
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return base.GetContainerForItemOverride();
        }

        /// <summary>
        /// Measures text in the grid's own font and the current UI culture, left to right, and adds
        /// 20 to the width. Example: text 55 units wide gives a Size 75 wide with the text's own
        /// height.
        /// </summary>
        internal Size MeasureString(string source)
        {
            var formattedText = new FormattedText(
                source,
                Thread.CurrentThread.CurrentUICulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
                FontSize,
                Brushes.Black);
            return new Size(formattedText.Width + 20, formattedText.Height);
        }

        /// <summary>
        /// Binds a target property to a source property of the same name, with the current UI
        /// culture as converter culture. A call that passes a converter in fifth position without a
        /// mode resolves to the overload below, which leaves Mode at its default.
        /// </summary>
        internal static void SetBinding(DependencyObject target, DependencyProperty targetProperty, DependencyObject source, DependencyProperty sourceProperty, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object parameter = null)
        {
            BindingOperations.SetBinding(target, targetProperty,
                                         new Binding(sourceProperty.Name) { Source = source, Mode = mode, Converter = converter, ConverterParameter = parameter, ConverterCulture = Thread.CurrentThread.CurrentUICulture });
        }

        internal static void SetBinding(DependencyObject target, DependencyProperty targetProperty, DependencyObject source, DependencyProperty sourceProperty, IValueConverter converter, object parameter = null)
        {
            BindingOperations.SetBinding(target, targetProperty,
                                         new Binding(sourceProperty.Name) { Source = source, Converter = converter, ConverterParameter = parameter, ConverterCulture = Thread.CurrentThread.CurrentUICulture });
        }


        /// <summary>
        /// After the base measure, scrollbar visibility and bottom-content placement are refreshed
        /// against the new sizes.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Size result = base.MeasureOverride(constraint);
            UpdateHorizontalScrollBarVisibility();
            UpdateVerticalScrollBarVisibility();
            UpdateSelectionBox();
            UpdateBottomContentPosition();
            return result;
        }

        public void UpdateSelectionBox()
        {
            if (PART_SelectionBox != null && PART_ItemsPresenterScrollViewer != null)
            {
                var cellPresenter = FocusedItemPresenter;
            }
        }

        /// <summary>
        /// If the vertical scrollbar is visible, the content moves to the alternative host.
        /// Otherwise, when rows exist, it goes in the primary host directly under the last row's
        /// first cell. Example: that cell at (10, 200) with height 24 gives position (10, 224), and
        /// content 30 high fits if 254 is less than the viewport height; otherwise it moves to the
        /// alternative host. With no rows and a hidden scrollbar nothing changes.
        /// </summary>
        private void UpdateBottomContentPosition()
        {
            if (PART_VerticalScrollBar != null && PART_VerticalScrollBar.IsVisible)
            {
                if (PART_BottomContentAlternative != null)
                {
                    if (PART_BottomContent != null)
                        BindingOperations.ClearBinding(PART_BottomContent, ContentControl.ContentProperty);
                    SetBinding(PART_BottomContentAlternative, ContentControl.ContentProperty,
                                    this, BottomContentProperty,
                                    BindingMode.OneWay);
                }
            }
            else if (Data.Count > 0)
            {
                if (PART_BottomContentAlternative != null)
                    BindingOperations.ClearBinding(PART_BottomContentAlternative, ContentControl.ContentProperty);
                if (PART_BottomContent != null)
                {
                    SetBinding(PART_BottomContent, ContentControl.ContentProperty,
                                    this, BottomContentProperty,
                                    BindingMode.OneWay);
                    Size elementSize = PART_BottomContent.DesiredSize;
                    int row = Data.Count - 1;
                    // The last row must contain at least one cell, because the indexer reads
                    // column 0.
                    Rect rowp = GetCellBound(row, 0);
                    Point elementPosition = new Point(rowp.Left, rowp.Top + rowp.Height);
                    // A zero X or Y, as with the all-zero Rect that GetCellBound returns for a
                    // cell with no presenter, leaves the previous placement unchanged.
                    if (elementPosition.X != 0 && elementPosition.Y != 0)
                    {
                        if (elementPosition.Y + elementSize.Height < PART_ItemsPresenterScrollViewer.ViewportHeight)
                        {
                            // Canvas.SetLeft and SetTop take effect only if PART_BottomContent's
                            // panel is a Canvas.
                            Canvas.SetLeft(PART_BottomContent, elementPosition.X);
                            Canvas.SetTop(PART_BottomContent, elementPosition.Y);
                        }
                        else if (PART_BottomContentAlternative != null)
                        {
                            if (PART_BottomContent != null)
                                BindingOperations.ClearBinding(PART_BottomContent, ContentControl.ContentProperty);
                            SetBinding(PART_BottomContentAlternative, ContentControl.ContentProperty,
                                            this, BottomContentProperty,
                                            BindingMode.OneWay);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The refresh runs before the base arrange, using the sizes from the last measure.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            UpdateHorizontalScrollBarVisibility();
            UpdateVerticalScrollBarVisibility();
            UpdateSelectionBox();
            UpdateBottomContentPosition();
            return base.ArrangeOverride(arrangeBounds);
        }

        protected override void OnVisualParentChanged(DependencyObject oldParent)
        {
            base.OnVisualParentChanged(oldParent);
            UpdateHorizontalScrollBarVisibility();
            UpdateVerticalScrollBarVisibility();
            UpdateSelectionBox();
            UpdateBottomContentPosition();
        }

        /// <summary>
        /// Copies the items viewer's horizontal offset to the column headers. When the header
        /// viewer exists, PART_ItemsPresenterScrollViewer must exist as well, since it is read
        /// without a check.
        /// </summary>
        internal void UpdateColumnHeadersHorizontalOffset()
        {
            if (PART_ColumnHeadersPresenterScrollViewer != null)
            {
                PART_ColumnHeadersPresenterScrollViewer.ScrollToHorizontalOffset(PART_ItemsPresenterScrollViewer.HorizontalOffset);
            }
            UpdateBottomContentPosition();
            UpdateSelectionBox();
        }

        /// <summary>
        /// When focus leaves a cell presenter or the focused cell's active object, and lands
        /// somewhere that is neither that active object nor inside it, the focused cell is
        /// committed, unfocused and deselected. FocusedItemPresenter itself stays set, so the
        /// commands still target it.
        /// </summary>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (FocusedItemPresenter != null)
            {
                if (e.OldFocus is DataGridCellPresenter ||
                    ReferenceEquals(e.OldFocus, FocusedItemPresenter.ActiveObject))
                {
                    if (!ReferenceEquals(e.NewFocus, FocusedItemPresenter.ActiveObject) &&
                        !(e.NewFocus is Visual && FocusedItemPresenter.ActiveObject != null &&
                          FocusedItemPresenter.ActiveObject.IsAncestorOf((Visual)e.NewFocus)))
                    {
                        if (FocusedItemPresenter != null)
                        {
                            FocusedItemPresenter.Commit();
                            FocusedItemPresenter.Data.IsFocused = false;
                            FocusedItemPresenter.IsSelected = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Vertical counterpart of UpdateColumnHeadersHorizontalOffset. It has the same need for
        /// PART_ItemsPresenterScrollViewer to exist when the row-header viewer does.
        /// </summary>
        private void UpdateRowHeadersVerticalOffset()
        {
            if (PART_RowHeadersPresenterScrollViewer != null)
            {
                PART_RowHeadersPresenterScrollViewer.ScrollToVerticalOffset(PART_ItemsPresenterScrollViewer.VerticalOffset);
            }
            UpdateBottomContentPosition();
            UpdateSelectionBox();
        }

        /// <summary>
        /// Returns the cell presenter's bounds relative to PART_Grid. An offset of exactly (0, 0)
        /// is retried relative to the presenter's logical parent. A cell with no presenter yields a
        /// Rect with zero origin and size.
        /// </summary>
        private Rect GetCellBound(int row, int col)
        {
            var element = this[row, col].Presenter;
            if (element != null)
            {
                Point offset = element.TranslatePoint(new Point(0, 0), PART_Grid);
                if (offset == new Point(0, 0))
                    offset = element.TranslatePoint(new Point(0, 0), element.Parent as UIElement);
                return new Rect(offset, new Size(element.ActualWidth, element.ActualHeight));
            }
            else
            {
                return new Rect();
            }
        }

        /// <summary>
        /// The model of the focused presenter, or null when no cell has focus.
        /// </summary>
        public DataGridCell FocusedCell
        {
            get
            {
                if (FocusedItemPresenter == null)
                    return null;
                else
                    return FocusedItemPresenter.Data;
            }
        }

        /// <summary>
        /// Data is replaced with a new collection rather than cleared, then reassigned as
        /// ItemsSource, so the generator drops every old row and any user-set ItemsSource is
        /// replaced. RowDefinitions.Clear raises a Reset, which the row handler ignores, so
        /// PART_Grid's rows and children are cleared here directly. Column definitions are kept.
        /// The final UpdateLayout runs layout at once, in the same call.
        /// </summary>
        public void ClearContent()
        {
            LastTabStopIndex = 0;
            FocusedItemPresenter = null;
            Data = new ObservableCollection2<ObservableCollection2<DataGridCell>>();
            RowDefinitions.Clear();
            if (PART_Grid != null)
            {
                PART_Grid.Children.Clear();
                PART_Grid.RowDefinitions.Clear();
            }
            Data.CollectionChanged += Data_CollectionChanged;
            ItemsSource = Data;
            InvalidateMeasure();
            UpdateLayout();
        }

        /// <summary>
        /// The checks run in order so that ColumnCount, which reads PART_Grid, is never evaluated
        /// while PART_Grid is null. Indices past the end are clamped but negative ones are not.
        /// Example: with 3 rows and 4 columns, Select(10, 2) selects row 2, column 2. A cell
        /// without a presenter is ignored.
        /// </summary>
        public void Select(int row, int col)
        {
            if (RowCount == 0 || PART_Grid == null || ColumnCount == 0)
                return;
            row = Math.Min(row, RowCount - 1);
            col = Math.Min(col, ColumnCount - 1);

            var cellPresenter = this[row, col].Presenter;
            if (cellPresenter != null)
            {
                cellPresenter.Focus();
                OnFocusedChanged(cellPresenter);
                cellPresenter.IsSelected = true;
            }
        }

        /// <summary>
        /// Builds a left-button MouseDown event with timestamp 0 on the primary mouse and raises it
        /// on the given element.
        /// </summary>
        private static void RaiseMouseLeftButtonDown(UIElement control)
        {
            var mouseLeftButtonDownEventArgs = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
            mouseLeftButtonDownEventArgs.RoutedEvent = MouseDownEvent;
            control.RaiseEvent(mouseLeftButtonDownEventArgs);
        }

        /// <summary>
        /// Counts the rows in Data, whether or not the template has been applied.
        /// </summary>
        public int RowCount
        {
            get { return Data.Count; }
        }

        /// <summary>
        /// Reads PART_Grid, so this needs the template applied. It counts the layout grid's columns
        /// rather than the cells in any single row.
        /// </summary>
        public int ColumnCount
        {
            get { return PART_Grid.ColumnDefinitions.Count; }
        }
    }
}
