// Stand-in for DevExpress.Xpf.Grid: a GridControl that shows its rows in a WPF DataGrid (columns, bool fields as check
// boxes, read-only columns, sorting with the CustomColumnSort event, one level of grouping with negative group row
// handles, selection, editing events, CSV/XLSX export). The filter row is only an empty FilterRowCellEditor in a
// StackVisibleIndexPanel, so lookups find it. Only the members the projects call.
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Markup;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.XtraGrid;
using DevExpress.XtraPrinting;

namespace DevExpress.Xpf.Grid
{
    public enum MultiSelectMode { None, Row }
    public enum FilterPopupMode { Default, CheckedList }
    public enum AutoFilterCondition { Default, Equals }

    public class GridColumn : FrameworkContentElement
    {
        internal GridControl Owner;
        private bool visible = true;
        private int visibleIndex = -1, groupIndex = -1, sortIndex = -1;
        private double width = double.NaN;
        private object header;

        public string FieldName { get; set; }
        public BindingBase Binding { get; set; }
        public object Header { get => header ?? FieldName; set { header = value; Owner?.SyncColumns(); } }
        public bool Visible { get => visible; set { visible = value; Owner?.SyncColumns(); } }
        public int VisibleIndex { get => visibleIndex; set { visibleIndex = value; Owner?.SyncColumns(); } }
        public double Width { get => width; set { width = value; Owner?.SyncColumns(); } }
        public double ActualWidth => Owner?.GetActualWidth(this) ?? (double.IsNaN(width) ? 0 : width);
        public double MinWidth { get; set; }
        public FixedStyle Fixed { get; set; }
        public int SortIndex { get => sortIndex; set { sortIndex = value; Owner?.ApplySortAndGroups(); } }
        public ColumnSortOrder SortOrder { get; set; }
        public ColumnSortMode SortMode { get; set; }
        public int GroupIndex { get => groupIndex; set { groupIndex = value; Owner?.ApplySortAndGroups(); } }
        public bool IsGrouped => groupIndex >= 0;
        public FilterPopupMode FilterPopupMode { get; set; }
        public AutoFilterCondition AutoFilterCondition { get; set; }
        public ControlTemplate DisplayTemplate { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public DefaultBoolean AllowSorting { get; set; } = DefaultBoolean.Default;
        public DefaultBoolean AllowColumnFiltering { get; set; } = DefaultBoolean.Default;
        public DefaultBoolean AllowBestFit { get; set; } = DefaultBoolean.Default;
        public bool CopyValueAsDisplayText { get; set; } = true;
        public BaseEditSettings EditSettings { get; set; }
        public bool ReadOnly { get; set; }

        internal BindingBase ValueBinding => Binding ?? new Binding(FieldName);
    }

    public class GridColumnCollection : ObservableCollection<GridColumn>
    {
        private readonly GridControl owner;
        private int updates;

        internal GridColumnCollection(GridControl owner) => this.owner = owner;

        public GridColumn this[string fieldName] => GetColumnByFieldName(fieldName);

        public GridColumn GetColumnByFieldName(string fieldName) => this.FirstOrDefault(c => c.FieldName == fieldName);

        public void BeginUpdate() => updates++;

        public void EndUpdate()
        {
            if (--updates <= 0)
            {
                updates = 0;
                owner.SyncColumns();
            }
        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            foreach (var column in this)
                column.Owner = owner;
            base.OnCollectionChanged(e);
            if (updates == 0)
                owner.SyncColumns();
        }
    }

    public class CurrentItemChangedEventArgs : RoutedEventArgs
    {
        public CurrentItemChangedEventArgs(object newItem) { NewItem = newItem; }
        public object NewItem { get; }
    }

    public delegate void CurrentItemChangedEventHandler(object sender, CurrentItemChangedEventArgs e);

    public class CustomColumnSortEventArgs : EventArgs
    {
        public GridColumn Column { get; internal set; }
        public object Value1 { get; internal set; }
        public object Value2 { get; internal set; }
        public int Result { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);

    public class CustomGroupDisplayTextEventArgs : EventArgs
    {
        public GridColumn Column { get; internal set; }
        public object Value { get; internal set; }
        public string DisplayText { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void CustomGroupDisplayTextEventHandler(object sender, CustomGroupDisplayTextEventArgs e);

    public class CellValueChangedEventArgs : RoutedEventArgs
    {
        public GridColumn Column { get; internal set; }
        public int RowHandle { get; internal set; }
        public object Value { get; internal set; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class ShowingEditorEventArgs : RoutedEventArgs
    {
        public GridColumn Column { get; internal set; }
        public int RowHandle { get; internal set; }
        public object Value { get; internal set; }
        public bool Cancel { get; set; }
    }

    public delegate void ShowingEditorEventHandler(object sender, ShowingEditorEventArgs e);

    public class TableViewHitInfo
    {
        public bool InRow { get; internal set; }
        public int RowHandle { get; internal set; } = GridControl.InvalidRowHandle;
    }

    /// <summary>The empty cell editor of the auto-filter row.</summary>
    public class FilterRowCellEditor : ContentControl
    {
    }

    public class StackVisibleIndexPanel : StackPanel
    {
    }

    [ContentProperty(nameof(Columns))]
    public class GridControl : ContentControl
    {
        public const int InvalidRowHandle = int.MinValue;

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(GridControl),
                new PropertyMetadata(null, (d, e) => ((GridControl)d).OnItemsSourceChanged()));

        internal readonly DataGrid DataGrid = new() { AutoGenerateColumns = false, SelectionUnit = DataGridSelectionUnit.FullRow };
        internal readonly StackVisibleIndexPanel FilterRow = new() { Orientation = Orientation.Horizontal };
        private readonly HashSet<object> collapsedGroups = new();
        private TableView view;
        private object currentItem;
        private int dataUpdates;

        public GridControl()
        {
            Columns = new GridColumnCollection(this);
            FilterRow.Children.Add(new FilterRowCellEditor());
            FilterRow.Children.Add(new ContentPresenter());
            var panel = new DockPanel();
            DockPanel.SetDock(FilterRow, Dock.Top);
            panel.Children.Add(FilterRow);
            panel.Children.Add(DataGrid);
            Content = panel;
            DataGrid.GroupStyle.Add(new GroupStyle { HeaderTemplate = CreateGroupHeaderTemplate() });
            DataGrid.CurrentCellChanged += (_, _) =>
            {
                var item = DataGrid.CurrentItem;
                if (!ReferenceEquals(item, currentItem))
                {
                    currentItem = item;
                    CurrentItemChanged?.Invoke(this, new CurrentItemChangedEventArgs(item));
                }
            };
            DataGrid.SelectionChanged += (_, _) => SelectionChanged?.Invoke(this, EventArgs.Empty);
            DataGrid.Sorting += OnSorting;
        }

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public GridColumnCollection Columns { get; }

        public TableView View
        {
            get => view;
            set
            {
                view = value;
                if (view != null)
                    view.Attach(this);
            }
        }

        public MultiSelectMode SelectionMode
        {
            get => DataGrid.SelectionMode == DataGridSelectionMode.Single ? MultiSelectMode.None : MultiSelectMode.Row;
            set => DataGrid.SelectionMode = value == MultiSelectMode.None ? DataGridSelectionMode.Single : DataGridSelectionMode.Extended;
        }

        public bool ShowLoadingPanel { get; set; }

        public object CurrentItem
        {
            get => DataGrid.CurrentItem;
            set => DataGrid.CurrentItem = value;
        }

        public object SelectedItem
        {
            get => DataGrid.SelectedItem;
            set => DataGrid.SelectedItem = value;
        }

        public IList SelectedItems => DataGrid.SelectedItems;

        public GridColumn CurrentColumn => DataGrid.CurrentColumn?.Header is var header
            ? Columns.FirstOrDefault(c => ReferenceEquals(c.Header, header)) ?? Columns.FirstOrDefault(c => Equals(c.Header, header))
            : null;

        public event CurrentItemChangedEventHandler CurrentItemChanged;
        public event EventHandler SelectionChanged;
        public event CustomColumnSortEventHandler CustomColumnSort;
        public event CustomGroupDisplayTextEventHandler CustomGroupDisplayText;

        private ICollectionView CollectionView => DataGrid.Items;

        /// <summary>The row type, from the source's IEnumerable&lt;T&gt;.</summary>
        private Type ItemType => ItemsSource?.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];

        private List<GridColumn> GroupedColumns => Columns.Where(c => c.IsGrouped).OrderBy(c => c.GroupIndex).ToList();

        public int GroupCount => GroupedColumns.Count;

        public int ActualGroupCount => GroupCount;

        // Row handles: data rows are 0..n-1 in view order; group rows of the first grouping level are -1, -2, ...
        private List<CollectionViewGroup> Groups => GroupCount == 0 || CollectionView.Groups == null
            ? new List<CollectionViewGroup>()
            : CollectionView.Groups.Cast<CollectionViewGroup>().ToList();

        private List<object> Rows => CollectionView.Cast<object>().ToList();

        public object GetRow(int rowHandle)
        {
            var rows = Rows;
            return rowHandle >= 0 && rowHandle < rows.Count ? rows[rowHandle] : null;
        }

        public bool IsGroupRowHandle(int rowHandle) => rowHandle < 0 && rowHandle != InvalidRowHandle;

        public bool IsValidRowHandle(int rowHandle) =>
            rowHandle >= 0 ? rowHandle < Rows.Count : rowHandle != InvalidRowHandle && -rowHandle <= Groups.Count;

        private CollectionViewGroup GetGroup(int rowHandle)
        {
            var groups = Groups;
            return IsGroupRowHandle(rowHandle) && -rowHandle <= groups.Count ? groups[-rowHandle - 1] : null;
        }

        public bool IsGroupRowExpanded(int rowHandle)
        {
            var group = GetGroup(rowHandle);
            return group != null && !collapsedGroups.Contains(group.Name ?? DBNull.Value);
        }

        public void ExpandGroupRow(int rowHandle)
        {
            var group = GetGroup(rowHandle);
            if (group != null)
                collapsedGroups.Remove(group.Name ?? DBNull.Value);
        }

        public void CollapseGroupRow(int rowHandle)
        {
            var group = GetGroup(rowHandle);
            if (group != null)
                collapsedGroups.Add(group.Name ?? DBNull.Value);
        }

        public void ExpandAllGroups() => collapsedGroups.Clear();

        public void CollapseAllGroups()
        {
            foreach (var group in Groups)
                collapsedGroups.Add(group.Name ?? DBNull.Value);
        }

        public int GetChildRowCount(int groupRowHandle) => GetGroup(groupRowHandle)?.ItemCount ?? 0;

        public int GetChildRowHandle(int groupRowHandle, int childIndex)
        {
            var group = GetGroup(groupRowHandle);
            if (group == null || childIndex < 0 || childIndex >= group.ItemCount)
                return InvalidRowHandle;
            return Rows.IndexOf(group.Items[childIndex]);
        }

        public int VisibleRowCount => VisibleHandles().Count;

        public int GetRowHandleByVisibleIndex(int visibleIndex)
        {
            var handles = VisibleHandles();
            return visibleIndex >= 0 && visibleIndex < handles.Count ? handles[visibleIndex] : InvalidRowHandle;
        }

        private List<int> VisibleHandles()
        {
            var groups = Groups;
            if (groups.Count == 0)
                return Enumerable.Range(0, Rows.Count).ToList();
            var handles = new List<int>();
            for (int i = 0; i < groups.Count; i++)
            {
                handles.Add(-i - 1);
                if (IsGroupRowExpanded(-i - 1))
                    for (int j = 0; j < groups[i].ItemCount; j++)
                        handles.Add(GetChildRowHandle(-i - 1, j));
            }
            return handles;
        }

        public void BeginSelection() { }

        public void EndSelection() { }

        public void SelectItem(int rowHandle)
        {
            var row = GetRow(rowHandle);
            if (row != null && !DataGrid.SelectedItems.Contains(row))
                DataGrid.SelectedItems.Add(row);
        }

        public void BeginDataUpdate() => dataUpdates++;

        public void EndDataUpdate()
        {
            if (--dataUpdates <= 0)
            {
                dataUpdates = 0;
                RefreshData();
            }
        }

        public void RefreshData() => CollectionView.Refresh();

        public void GroupBy(string fieldName) => GroupBy(Columns[fieldName], GroupCount);

        public void GroupBy(GridColumn column, int groupIndex)
        {
            if (column == null)
                return;
            foreach (var other in GroupedColumns.Where(c => c != column && c.GroupIndex >= groupIndex))
                other.GroupIndex++;
            column.GroupIndex = groupIndex;
        }

        public void UngroupBy(string fieldName) => UngroupBy(Columns[fieldName]);

        public void UngroupBy(GridColumn column)
        {
            if (column != null && column.IsGrouped)
                column.GroupIndex = -1;
        }

        public void ClearGrouping()
        {
            foreach (var column in GroupedColumns)
                column.GroupIndex = -1;
        }

        /// <summary>The stand-in has no column filters, so there is nothing to clear.</summary>
        public void ClearColumnFilter(GridColumn column) { }

        internal object GetCellValue(object row, GridColumn column)
        {
            var probe = new FrameworkElement { DataContext = row };
            probe.SetBinding(TagProperty, column.ValueBinding);
            return probe.Tag;
        }

        internal double GetActualWidth(GridColumn column) =>
            DataGrid.Columns.FirstOrDefault(c => ReferenceEquals(c.Header, column.Header))?.ActualWidth ?? 0;

        internal void SyncColumns()
        {
            DataGrid.Columns.Clear();
            foreach (var column in Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex < 0 ? int.MaxValue : c.VisibleIndex))
            {
                // A bool field of the row type (no own binding) shows and edits as a check box, any other as text.
                DataGridBoundColumn dataColumn = column.Binding == null && ItemType?.GetProperty(column.FieldName ?? "")?.PropertyType == typeof(bool)
                    ? new DataGridCheckBoxColumn() : new DataGridTextColumn();
                dataColumn.Header = column.Header;
                dataColumn.Binding = column.ValueBinding;
                dataColumn.SortMemberPath = column.FieldName;
                dataColumn.CanUserSort = column.AllowSorting != DefaultBoolean.False;
                dataColumn.IsReadOnly = column.ReadOnly;
                dataColumn.MinWidth = column.MinWidth;
                dataColumn.Width = double.IsNaN(column.Width) ? DataGridLength.Auto : new DataGridLength(column.Width);
                DataGrid.Columns.Add(dataColumn);
            }
        }

        internal void ApplySortAndGroups()
        {
            using (CollectionView.DeferRefresh())
            {
                CollectionView.GroupDescriptions.Clear();
                var first = GroupedColumns.FirstOrDefault();
                if (first != null)
                    CollectionView.GroupDescriptions.Add(new PropertyGroupDescription(first.FieldName));
            }
            var sorted = Columns.Where(c => c.SortIndex >= 0 && c.SortOrder != ColumnSortOrder.None).OrderBy(c => c.SortIndex).ToList();
            if (CollectionView is ListCollectionView list)
                list.CustomSort = sorted.Count == 0 ? null : new ColumnComparer(this, sorted);
        }

        private void OnSorting(object sender, DataGridSortingEventArgs e)
        {
            var column = Columns.FirstOrDefault(c => Equals(c.Header, e.Column.Header));
            if (column == null)
                return;
            e.Handled = true;
            column.SortOrder = column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
            e.Column.SortDirection = column.SortOrder == ColumnSortOrder.Ascending ? ListSortDirection.Ascending : ListSortDirection.Descending;
            foreach (var other in Columns.Where(c => c != column))
                other.SortIndex = -1;
            column.SortIndex = 0;
        }

        private void OnItemsSourceChanged()
        {
            DataGrid.ItemsSource = ItemsSource as IEnumerable;
            SyncColumns();
            ApplySortAndGroups();
        }

        internal string GetGroupDisplayText(object value)
        {
            var column = GroupedColumns.FirstOrDefault();
            var args = new CustomGroupDisplayTextEventArgs { Column = column, Value = value, DisplayText = Convert.ToString(value, CultureInfo.CurrentCulture) };
            if (column != null)
                CustomGroupDisplayText?.Invoke(this, args);
            return args.DisplayText;
        }

        private DataTemplate CreateGroupHeaderTemplate()
        {
            var text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetBinding(TextBlock.TextProperty, new Binding("Name") { Converter = new GroupTextConverter(this) });
            return new DataTemplate { VisualTree = text };
        }

        private sealed class GroupTextConverter(GridControl grid) : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => grid.GetGroupDisplayText(value);
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }

        private sealed class ColumnComparer(GridControl grid, List<GridColumn> columns) : IComparer
        {
            public int Compare(object x, object y)
            {
                foreach (var column in columns)
                {
                    var args = new CustomColumnSortEventArgs { Column = column, Value1 = grid.GetCellValue(x, column), Value2 = grid.GetCellValue(y, column) };
                    if (column.SortMode == ColumnSortMode.Custom)
                        grid.CustomColumnSort?.Invoke(grid, args);
                    int result = args.Handled ? args.Result : Comparer.Default.Compare(args.Value1, args.Value2);
                    if (result != 0)
                        return column.SortOrder == ColumnSortOrder.Descending ? -result : result;
                }
                return 0;
            }
        }
    }

    public class TableView : Control
    {
        public static readonly DependencyProperty ShowAutoFilterRowProperty =
            DependencyProperty.Register(nameof(ShowAutoFilterRow), typeof(bool), typeof(TableView));

        public bool ShowAutoFilterRow
        {
            get => (bool)GetValue(ShowAutoFilterRowProperty);
            set => SetValue(ShowAutoFilterRowProperty, value);
        }

        public GridControl Grid { get; private set; }

        public event CellValueChangedEventHandler CellValueChanging;
        public event ShowingEditorEventHandler ShowingEditor;

        internal void Attach(GridControl grid)
        {
            Grid = grid;
            grid.FilterRow.SetBinding(VisibilityProperty, new Binding(nameof(ShowAutoFilterRow)) { Source = this, Converter = new BooleanToVisibilityConverter() });
            grid.DataGrid.PreviewMouseLeftButtonUp += (s, e) => RaiseEvent(new System.Windows.Input.MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton) { RoutedEvent = PreviewMouseLeftButtonUpEvent, Source = e.OriginalSource });
            grid.DataGrid.BeginningEdit += (s, e) =>
            {
                var column = ColumnOf(e.Column);
                var args = new ShowingEditorEventArgs { Column = column, RowHandle = RowHandleOf(e.Row.Item), Value = column == null ? null : grid.GetCellValue(e.Row.Item, column) };
                ShowingEditor?.Invoke(this, args);
                e.Cancel = args.Cancel;
            };
            grid.DataGrid.PreparingCellForEdit += (s, e) =>
            {
                if (e.EditingElement is TextBox box)
                    box.TextChanged += (_, _) => CellValueChanging?.Invoke(this, new CellValueChangedEventArgs { Column = ColumnOf(e.Column), RowHandle = RowHandleOf(e.Row.Item), Value = box.Text });
                else if (e.EditingElement is CheckBox check)
                    check.Click += (_, _) => CellValueChanging?.Invoke(this, new CellValueChangedEventArgs { Column = ColumnOf(e.Column), RowHandle = RowHandleOf(e.Row.Item), Value = check.IsChecked });
            };
        }

        private GridColumn ColumnOf(DataGridColumn column) => Grid.Columns.FirstOrDefault(c => Equals(c.Header, column?.Header));

        private int RowHandleOf(object row) => Grid.DataGrid.Items.IndexOf(row);

        public TableViewHitInfo CalcHitInfo(DependencyObject element)
        {
            var info = new TableViewHitInfo();
            for (var current = element; current != null; current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current))
            {
                if (current is DataGridRow row)
                {
                    info.InRow = true;
                    info.RowHandle = RowHandleOf(row.Item);
                    break;
                }
                if (current is GroupItem group && group.DataContext is CollectionViewGroup cvg && Grid.DataGrid.Items.Groups != null)
                {
                    info.InRow = true;
                    info.RowHandle = -Grid.DataGrid.Items.Groups.IndexOf(cvg) - 1;
                    break;
                }
            }
            return info;
        }

        public void CommitEditing() => Grid.DataGrid.CommitEdit(DataGridEditingUnit.Row, true);

        public void BestFitColumn(GridColumn column)
        {
            var dataColumn = Grid.DataGrid.Columns.FirstOrDefault(c => Equals(c.Header, column.Header));
            if (dataColumn != null && column.AllowBestFit != DefaultBoolean.False)
                dataColumn.Width = DataGridLength.Auto;
        }

        public void BestFitColumns()
        {
            foreach (var column in Grid.Columns.Where(c => c.Visible))
                BestFitColumn(column);
        }

        private (List<GridColumn> Columns, List<object> Rows) ExportData() =>
            (Grid.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList(), Grid.DataGrid.Items.Cast<object>().ToList());

        public void ExportToCsv(string path)
        {
            var (columns, rows) = ExportData();
            var sb = new StringBuilder();
            sb.AppendLine(string.Join(",", columns.Select(c => Quote(Convert.ToString(c.Header, CultureInfo.CurrentCulture)))));
            foreach (var row in rows)
                sb.AppendLine(string.Join(",", columns.Select(c => Quote(Convert.ToString(Grid.GetCellValue(row, c), CultureInfo.CurrentCulture)))));
            File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
        }

        public void ExportToXlsx(string path, XlsxExportOptions options)
        {
            var (columns, rows) = ExportData();
            using var workbook = new ClosedXML.Excel.XLWorkbook();
            var sheet = workbook.Worksheets.Add(options?.SheetName ?? "Sheet");
            for (int c = 0; c < columns.Count; c++)
            {
                sheet.Cell(1, c + 1).Value = Convert.ToString(columns[c].Header, CultureInfo.CurrentCulture);
                for (int r = 0; r < rows.Count; r++)
                    sheet.Cell(r + 2, c + 1).Value = Convert.ToString(Grid.GetCellValue(rows[r], columns[c]), CultureInfo.CurrentCulture);
            }
            workbook.SaveAs(path);
        }

        private static string Quote(string value) =>
            value == null ? "" : value.IndexOfAny([',', '"', '\n', '\r']) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
    }
}
