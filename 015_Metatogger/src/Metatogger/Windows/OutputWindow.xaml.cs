/*
 * Hosts the main ribbon window that shows the loaded audio files in a grid and keeps the grid in
 * step with the shared AudioFileCollection. The constructor wires everything up: it creates one
 * column per registered tag through the AudioFile.TagRegistered event, and it pushes the grid's
 * current item and selection back into the collection. It also subscribes to messenger
 * notifications so that file editions are wrapped in grid data updates. OutputWindowPresenter
 * drives long operations through StartBackgroundProcess and StopBackgroundProcess, which toggle
 * progress indicators and apply grouping afterwards. Workspaces are saved column layouts or
 * grouping actions; they are built at load, applied through LoadDataGridSettings, and user ones
 * are serialized back to settings by SaveSettings.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shell;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Ribbon;
using DevExpress.XtraPrinting;
using Metatogger.Backstage;
using Metatogger.Business;
using Metatogger.Data;
using Metatogger.Properties;

namespace Metatogger.Windows
{
    public partial class OutputWindow : DXRibbonWindow, IOutputWindowView
    {
        /// <summary>
        /// Routed commands bound by the window markup; each is paired below with an Executed
        /// handler, and some with a CanExecute handler that enables it from the grid or workspace
        /// state.
        /// </summary>
        public static readonly RoutedCommand AddColumnCommand = new RoutedCommand();
        public static readonly RoutedCommand CleanUnusedColumnsCommand = new RoutedCommand();
        public static readonly RoutedCommand SaveWorkspaceCommand = new RoutedCommand();
        public static readonly RoutedCommand RemoveWorkspaceCommand = new RoutedCommand();
        public static readonly RoutedCommand CollapseGroupsWithOnlyOneItemCommand = new RoutedCommand();
        public static readonly RoutedCommand ExportCommand = new RoutedCommand();

        /// <summary>
        /// Exposed statically so the XAML built at run time in GetDisplayCellTemplate can reach it
        /// through x:Static windows:OutputWindow.TagToUnderlineColorConverter.
        /// </summary>
        public static IValueConverter TagToUnderlineColorConverter { get; } = new StringToUnderlineColorConverter();

        private readonly OutputWindowPresenter presenter;
        /// <summary>
        /// Collection size recorded by BeginDataUpdate; EndDataUpdate compares the new count with
        /// it to decide whether the saved group expansion can be restored.
        /// </summary>
        private int audioFileCount;
        /// <summary>
        /// Handles of the group rows that were expanded when SaveGroupState last ran. Group row
        /// handles are negative, so this holds values such as -1 or -3.
        /// </summary>
        private readonly List<int> groupRowList = new List<int>(); 

        public OutputWindow()
        {
            InitializeComponent();

            // Every tag registered on AudioFile gets a grid column; InitializeTagColumn returns
            // early when the column already exists, so a repeated registration adds nothing.
            AudioFile.TagRegistered += (s, e) => InitializeTagColumn(e.Tag);
            Closing += (s, e) =>
            {
                // The shutdown helper decides whether closing may go on; session metrics are
                // flushed only when the close is not cancelled.
                e.Cancel = App.CancelableShutdown();

                if (!e.Cancel)
                {
                    Logger.Instance.LogLongMetrics(MetricsType.ApplicationSession);
                    Logger.Instance.ProcessMetrics();
                }
            };
            btnQuit.Click += (s, e) => Close();
            // Settings are written even on an unhandled exception, so the user workspaces and
            // window bounds survive a crash.
            AppDomain.CurrentDomain.UnhandledException += (s, e) => SaveSettings();

            presenter = new OutputWindowPresenter(this);
            DataContext = presenter;

            Messenger.Default.Register<NotifySaveSettings>(this, m => SaveSettings());
            Messenger.Default.Register<NotifyAudioFileEditionStarted>(this, m => BeginDataUpdate());
            Messenger.Default.Register<NotifyAudioFileEditionStopped>(this, m => EndDataUpdate());
            Messenger.Default.Register<AudioFileTagsChanged>(this, m => TagsChanged(m));

            // Returns up to count files, in on-screen order, whose X is true. GetDataRowHandles
            // also yields the rows hidden inside collapsed groups, so those files count as being
            // in view.
            AudioFileCollection.Instance.AudioFileInViewFunc = 
                count =>
                GetDataRowHandles()
                .Select(i => (AudioFile)gridControl.GetRow(i))
                .Where(af => af.X)
                .Take(count);
            AudioFileCollection.Instance.CollectionChanged += AudioFileCollection_CollectionChanged;

            // The grid's focused row becomes the collection's current file; anything that is not
            // an AudioFile, such as a group row, sets it to null.
            gridControl.CurrentItemChanged += 
                (s, e) => 
                AudioFileCollection.Instance.CurrentAudioFile = e.NewItem as AudioFile;

            gridControl.SelectionChanged += 
                (s, e) => 
                AudioFileCollection.Instance.SelectedFiles = 
                gridControl.SelectedItems.Cast<AudioFile>();

            btnOpenState.Click += (s, e) => ribbon.CloseApplicationMenu();
            btnSaveState.Click += (s, e) => ribbon.CloseApplicationMenu();

            // Registering every supported tag adds one column per tag through InitializeTagColumn;
            // BeginUpdate and EndUpdate batch those additions into a single column update.
            gridControl.Columns.BeginUpdate();

            foreach (string tag in TagCatalog.AllSupportedTags)
                AudioFile.RegisterTag(tag);

            gridControl.Columns.EndUpdate();

            TaskbarItemInfo = new TaskbarItemInfo();
        }

        /// <summary>
        /// Applies a workspace to the grid. A workspace with a ChangeWorkspace action runs only
        /// that action, as the fixed grouping workspaces do. Otherwise columns absent from the
        /// workspace are hidden, unknown ones are registered, and each saved column's properties
        /// are copied only for the aspects flagged in UserSettings. Example: the grid has A, B, C
        /// and the workspace lists B, D; A and C become hidden, D is registered, then B and D get
        /// their saved values.
        /// </summary>
        public void LoadDataGridSettings(WorkspaceSettings ws)
        {
            Logger.Instance.LogMetrics(MetricsType.WorkspaceConfigurationChange, ws.ToString());

            if (ws.ChangeWorkspace != null)
            {
                ws.ChangeWorkspace();
                return;
            }

            // hide cols
            var currentCols = gridControl.Columns.Select(col => col.FieldName).ToArray();
            // Field names are used as keys for every comparison that follows, so two columns
            // sharing a field name would be treated as one.
            var loadedCols = ws.Columns.Select(col => col.FieldName).ToArray();
            var toHideCols = currentCols.Except(loadedCols);
            foreach (var fieldName in toHideCols)
                gridControl.Columns[fieldName].Visible = false;

            // register cols that need to be
            var notRegisteredCols = loadedCols.Except(currentCols).ToList();
            // Registration goes through the TagRegistered handler, which creates the columns that
            // the settings loop below indexes by field name.
            if (notRegisteredCols.Count != 0)
            {
                gridControl.Columns.BeginUpdate();

                foreach (string tag in notRegisteredCols)
                    AudioFile.RegisterTag(tag);

                gridControl.Columns.EndUpdate();
            }

            // fixes bug with loading settings while grouping
            if (ws.UserSettings.HasFlag(UserSettings.Grouping) && IsGroupedBySimilarity)
            {
                gridControl.ClearGrouping();
            }

            // load settings
            foreach (var col in ws.Columns.Where(c => c.FieldName != "SimilarityGroupId"))
            {
                var column = gridControl.Columns[col.FieldName];

                if (ws.UserSettings.HasFlag(UserSettings.ColumnWidths))
                    column.Width = col.Width;

                if (ws.UserSettings.HasFlag(UserSettings.ColumnPositions))
                    column.VisibleIndex = col.VisibleIndex;

                if (ws.UserSettings.HasFlag(UserSettings.ColumnVisibilities))
                    column.Visible = col.Visible;

                if (ws.UserSettings.HasFlag(UserSettings.FixedColumns))
                    column.Fixed = col.Fixed;

                if (ws.UserSettings.HasFlag(UserSettings.Sorting))
                {
                    // SortIndex and SortOrder are set as a pair; a saved SortIndex of -1 usually
                    // leaves the column unsorted in the DevExpress grid.
                    column.SortIndex = col.SortIndex;
                    column.SortOrder = col.SortOrder;
                }

                if (ws.UserSettings.HasFlag(UserSettings.Grouping))
                {
                    column.GroupIndex = col.GroupIndex;
                }
            }
        }

        /// <summary>
        /// Captures one ColumnSettings per grid column, hidden ones included. ActualWidth is stored
        /// rather than Width, so columns sized by best fit are saved at their displayed width.
        /// </summary>
        public ColumnSettings[] SaveDataGridSettings()
        {
            return gridControl.Columns.Select(
                c => new ColumnSettings(c.FieldName, c.SortIndex, c.SortOrder, c.Visible, c.VisibleIndex, c.GroupIndex, c.ActualWidth, c.Fixed)
                ).ToArray();
        }

        public string GetCurrentTag()
        {
            // Returns the field name of the focused column, which is the tag name because columns
            // are created with FieldName set to the tag.
            return gridControl.CurrentColumn.FieldName;
        }

        public void ReportsBackgroundProgress(int percent)
        {
            // Scales a 0 to 100 percentage into the taskbar's 0.0 to 1.0 range; for example, 45
            // becomes 0.45.
            TaskbarItemInfo.ProgressValue = percent / 100.0;
        }

        /// <summary>
        /// True when the SimilarityGroupId column is currently among the grouping columns.
        /// </summary>
        public bool IsGroupedBySimilarity { get { return similarityColumn.IsGrouped; } }

        /// <summary>
        /// Shows the ribbon progress and resets the taskbar bar to zero. The grid's loading panel
        /// appears only while items are being opened, and StopBackgroundProcess hides it again for
        /// that same process.
        /// </summary>
        public void StartBackgroundProcess(OperationProcess process)
        {
            progress.IsVisible = true;
            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.Normal;
            TaskbarItemInfo.ProgressValue = 0;

            if (process == OperationProcess.OpenItems)
                gridControl.ShowLoadingPanel = true;
        }

        public void StopBackgroundProcess(OperationProcess process)
        {
            progress.IsVisible = false;
            TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;

            // After a duplicate search, the grid is grouped by similarity as the outermost group
            // (index 0) if at least one file has a group id other than -1. If the grid is already
            // grouped that way, a refresh regroups it with the new ids.
            if (process == OperationProcess.SearchDuplicates)
            {
                if (AudioFileCollection.Instance.Any(af => af.SimilarityGroupId != -1))
                {
                    if (!IsGroupedBySimilarity)
                        gridControl.GroupBy(similarityColumn, 0);
                    else
                        gridControl.RefreshData();
                }
            }

            if (process == OperationProcess.OpenItems)
            {
                // With no files opened, nothing is focused or resized, but the loading panel is
                // still hidden below.
                if (AudioFileCollection.Instance.Count != 0)
                {
                    // focus to first row
                    if (gridControl.CurrentItem == null)
                    {
                        // Deferred to idle priority so the grid has processed the newly added rows
                        // before the first file is made both current and selected.
                        Dispatcher.BeginInvoke(
                            DispatcherPriority.ApplicationIdle,
                            new Action(
                                () => gridControl.SelectedItem = gridControl.CurrentItem = AudioFileCollection.Instance[0])
                            );
                    }

                    // automatic column resizing
                    tableView.BestFitColumns();
                }

                gridControl.ShowLoadingPanel = false;
            }
        }

        void OnWorkspaceItemClick(object sender, GalleryItemEventArgs e)
        {
            LoadWorkspace((WorkspaceSettings)e.Item.Tag);
        }

        /// <summary>
        /// Compares string cells with the Windows shell's logical comparison, so digit runs sort by
        /// numeric value: "Track 2" comes before "Track 10". When either value is not a string,
        /// Handled stays false and the grid's default comparison applies.
        /// </summary>
        void gridControl_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            var value1 = e.Value1 as string;
            var value2 = e.Value2 as string;

            if (value1 != null && value2 != null)
            {
                e.Result = NativeMethods.StrCmpLogicalW(value1, value2);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Replaces the raw values shown on group rows for three columns. For X and HasChanges the
        /// boolean is shown as a resource string. For SimilarityGroupId, -1 shows the ignored
        /// label, 0 shows the single-files label, and any other id is formatted into the duplicates
        /// text; for example, id 3 gives DuplicateFiles with 3 substituted.
        /// </summary>
        void gridControl_CustomGroupDisplayText(object sender, CustomGroupDisplayTextEventArgs e)
        {
            if (e.Column.FieldName == AudioFile.XProperty.Name)
            {
                e.DisplayText = ((bool)e.Value ? ResourceStrings.Checked : ResourceStrings.Unchecked);
                e.Handled = true;
            }
            else if (e.Column.FieldName == AudioFile.HasChangesProperty.Name)
            {
                e.DisplayText = ((bool)e.Value ? ResourceStrings.Changed : ResourceStrings.Unchanged);
                e.Handled = true;
            }
            else if (e.Column.FieldName == "SimilarityGroupId")
            {
                switch ((int)e.Value)
                {
                    case -1:
                        e.DisplayText = ResourceStrings.IgnoredFiles;
                        break;

                    case 0:
                        e.DisplayText = ResourceStrings.SingleFiles;
                        break;

                    default:
                        e.DisplayText = string.Format(ResourceStrings.DuplicateFiles, e.Value);
                        break;
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Releasing the left button over a group row selects the rows beneath it, which is handled
        /// by SelectChild. Clicks on data rows keep the grid's normal selection.
        /// </summary>
        void view_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var hitinfo = tableView.CalcHitInfo((DependencyObject)e.OriginalSource);

            if (hitinfo.InRow && tableView.Grid.IsGroupRowHandle(hitinfo.RowHandle))
            {
                gridControl.BeginSelection();

                SelectChild(hitinfo.RowHandle);

                gridControl.EndSelection();
            }
        }

        /// <summary>
        /// Keeps the similarity grouping consistent while it is active. A reset drops that grouping
        /// entirely. For a removal or replacement, every similarity group that lost a member and
        /// now holds only one file has that file moved to id 0, the single-files group. Example:
        /// group 4 held two files and one is removed, so the remaining file goes from 4 to 0. Files
        /// already at 0 or -1 are ignored.
        /// </summary>
        void AudioFileCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!IsGroupedBySimilarity)
                return;

            // Unfortunately GridControl only starts refreshing its group rows when Groups are added o removed and it misses ItemsChanged.
            // This is why we have to refresh it ourselves
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                gridControl.UngroupBy(
                    "SimilarityGroupId"
                    );
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (var file in
                    e.OldItems.Cast<AudioFile>().Where(f => f.SimilarityGroupId > 0)
                    )
                {
                    // Scanned after the removal, so the removed file itself is not counted in the
                    // group size.
                    var group = AudioFileCollection.Instance.Where(af => af.SimilarityGroupId == file.SimilarityGroupId).ToList();

                    if (group.Count == 1)
                        group[0].SimilarityGroupId = 0;
                }

                gridControl.RefreshData();
            }
        }

        /// <summary>
        /// Commits as soon as an X cell starts changing, so a checkbox toggle reaches the row
        /// without waiting for the editor to close.
        /// </summary>
        void view_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if(e.Column.FieldName == AudioFile.XProperty.Name)
            {
                tableView.CommitEditing();
            }
        }

        /// <summary>
        /// Values containing a line break, and any LYRICS cell, cannot be edited inline: the
        /// in-cell editor is cancelled and the details tool opens on that field.
        /// </summary>
        void view_ShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            var text = e.Value as string;

            if ((text != null && text.Contains("\n")) || e.Column.FieldName == "LYRICS")
            {
                e.Cancel = true;
                detailsTool.GoToDetails(e.Column.FieldName);
            }
        }

        /// <summary>
        /// Startup sequence, run once the window has loaded. It opens files from the command line
        /// plus any recovery file, then deletes the recovery file. It then builds the fixed
        /// workspaces, deserializes the user ones and applies the saved default workspace. The
        /// fixed workspaces must be built before any workspace is applied, because "Default
        /// Workspace" captures the grid layout as it stands at that moment.
        /// </summary>
        async void outputWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.Instance.StartLongMetrics(MetricsType.ApplicationSession, Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName);

            // A saved size larger than the screen's work area is replaced by maximizing the
            // window.
            if (Height > SystemParameters.WorkArea.Height || Width > SystemParameters.WorkArea.Width)
                WindowState = WindowState.Maximized;

            // Restore items from command line and recovery file
            var items = new List<string>();
            var args = Environment.GetCommandLineArgs();

            // Element 0 of GetCommandLineArgs is the program path, so only the arguments after it
            // are treated as paths to open.
            if (args.Length > 1)
                items.AddRange(args.Skip(1));

            if (File.Exists(AppInfo.RecoveryFilePath))
                items.Add(AppInfo.RecoveryFilePath);

            if (items.Count != 0)
                await presenter.OpenItemsAsync(items.ToArray(), OpenItemsProcess.All, SearchOption.AllDirectories);

            // Delete recovery file
            if (File.Exists(AppInfo.RecoveryFilePath))
            {
                // The recovery file is deleted only after its items have been opened; a failed
                // delete is logged and startup continues.
                try
                {
                    File.Delete(AppInfo.RecoveryFilePath);
                }
                catch (Exception ex)
                {
                    Logger.Instance.LogException(ex);
                }
            }

            // Load workspaces from properties
            LoadFixedWorkspaces();

            if (Settings.Default.GridWorkspaces.Length != 0)
            {
                // Only user workspaces are persisted, as XML; the fixed ones are rebuilt by
                // LoadFixedWorkspaces on each start.
                var workspaces = XmlDataSerializer.Deserialize<List<WorkspaceSettings>>(Settings.Default.GridWorkspaces);

                foreach (var ws in workspaces)
                    userWorkspaces.Items.Add(new GalleryItem {Caption = ws.Name, Hint = ws.Description, Tag = ws});
            }

            // User workspaces come first; with the same caption, FirstOrDefault below picks the
            // user workspace over a fixed one.
            var allWorkspaces =
                userWorkspaces.Items.Concat(fixedWorkspaces.Items).ToList();

            backstage.LoadWorkspacesName(allWorkspaces.Select(gi => gi.Caption).ToList());

            // load default workspace
            if (Settings.Default.DefaultWorkspace.Length != 0 && Settings.Default.DefaultWorkspace != "Default Workspace")
            {
                var item = allWorkspaces.FirstOrDefault(gi => (string)gi.Caption == Settings.Default.DefaultWorkspace);

                if (item != null)
                    LoadWorkspace((WorkspaceSettings)item.Tag);
            }

            // With a debugger attached, the splash screen is left open and the window is not
            // brought forward.
            if (!Debugger.IsAttached)
            {
                DXSplashScreen.Close();
                Activate();
            }
        }

        /// <summary>
        /// Dropped files and folders are opened with all subdirectories searched. A drop that is
        /// not a file list, or that arrives while opening is not allowed, is ignored.
        /// </summary>
        async void gridControl_Drop(object sender, DragEventArgs e)
        {
            var files = (string[])e.Data.GetData(DataFormats.FileDrop);

            if (files == null || !presenter.OpenItemsCommand.CanExecute(OpenItemsProcess.All))
                return;

            await presenter.OpenItemsAsync(files, OpenItemsProcess.All, SearchOption.AllDirectories);
        }

        /// <summary>
        /// Locates the grid's filter row, takes the last element of the panel that lays out its
        /// cells, and right-aligns the check editor found there with a 9-pixel right margin.
        /// Nothing changes if that element holds no CheckEdit.
        /// </summary>
        void gridControl_Loaded(object sender, RoutedEventArgs e)
        {
            var filterRowCellEditor = LayoutHelper.FindElementByType<FilterRowCellEditor>(gridControl);
            var sp = LayoutHelper.FindLayoutOrVisualParentObject<StackVisibleIndexPanel>(filterRowCellEditor, false, null);
            var cp = (ContentPresenter)sp.Children[sp.Children.Count - 1];
            var tcb = LayoutHelper.FindElementByType<CheckEdit>(cp);
            if (tcb != null)
            {
                tcb.HorizontalAlignment = HorizontalAlignment.Right;
                tcb.Margin = new Thickness(0, 0, 9, 0);
            }
        }

        /// <summary>
        /// Enabled only while the grid has at least one grouping column.
        /// </summary>
        void CanCollapseGroupsWithOnlyOneItem(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = gridControl.ActualGroupCount != 0;
        }

        void CanRemoveWorkspace(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = userWorkspaces.Items.Count != 0;
        }

        void CanExport(object sender, CanExecuteRoutedEventArgs e)
        {
            // Export is enabled only when the grid shows rows; VisibleRowCount includes group
            // rows.
            e.CanExecute = gridControl.VisibleRowCount != 0;
        }

        /// <summary>
        /// Exports the table view to the path the user chose, picking the format from the
        /// lower-cased extension; for example, "Tags.XLSX" is written as xlsx with a sheet named
        /// "Metatogger". A cancelled dialog returns null and nothing is exported or logged.
        /// </summary>
        void ExportExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var path = DialogService.Default.ShowSaveDialogForExportData();

            if (path == null)
                return;

            var ext = System.IO.Path.GetExtension(path).ToLowerInvariant();

            if (ext == ".xlsx")
                tableView.ExportToXlsx(path, new XlsxExportOptions {SheetName = "Metatogger"});
            else if (ext == ".csv")
                tableView.ExportToCsv(path);

            Logger.Instance.LogMetrics(MetricsType.ExportData, path);
        }

        /// <summary>
        /// Collapses every visible group row that has exactly one child, provided that child is a
        /// data row; a group whose single child is a nested group stays open.
        /// </summary>
        void CollapseGroupsWithOnlyOneItemExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            for (int i = 0; i < gridControl.VisibleRowCount; i++)
            {
                int rowHandle = gridControl.GetRowHandleByVisibleIndex(i);

                if (gridControl.IsGroupRowHandle(rowHandle)
                    && gridControl.GetChildRowCount(rowHandle) == 1
                    && !gridControl.IsGroupRowHandle(gridControl.GetChildRowHandle(rowHandle, 0))
                    )
                {
                    gridControl.CollapseGroupRow(rowHandle);
                }
            }
        }

        /// <summary>
        /// The dialog fills us through the ref parameter with the aspects the user chose to keep. A
        /// null name means the dialog was cancelled. The new workspace snapshots the current
        /// columns and is then added to the backstage name list.
        /// </summary>
        void SaveWorkspaceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var us = UserSettings.None;
            var name = DialogService.Default.ShowSaveWorkspaceSettingsWindow(ref us);

            if (name == null)
                return;

            var ws = new WorkspaceSettings(name, SaveDataGridSettings(), us);
            userWorkspaces.Items.Add(new GalleryItem { Caption = ws.Name, Hint = ws.Description, Tag = ws });

            backstage.LoadWorkspacesName(
                userWorkspaces.Items.Concat(fixedWorkspaces.Items).Select(gi => gi.Caption).ToList()
                );
        }

        /// <summary>
        /// Offers only user workspace captions, so the chosen name always matches one item and
        /// First finds it; fixed workspaces cannot be removed.
        /// </summary>
        void RemoveWorkspaceExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            string name = DialogService.Default.ShowComboBoxWindow(
                ResourceStrings.RemoveWorkspace,
                ResourceStrings.WorkspaceName,
                userWorkspaces.Items.Select(gi => gi.Caption), false, null);

            if (name != null)
            {
                userWorkspaces.Items.Remove(userWorkspaces.Items.First(gi => (string)gi.Caption == name));

                backstage.LoadWorkspacesName(
                    userWorkspaces.Items.Concat(fixedWorkspaces.Items).Select(gi => gi.Caption).ToList()
                    );
            }
        }

        /// <summary>
        /// Offers the ID3 tags that have no column yet. The combo box is editable, and entries are
        /// normalized by TagNormalizer.Normalize. When RegisterTag returns true, the column exists
        /// through the TagRegistered handler, and ShowColumns makes it visible and places it.
        /// </summary>
        void AddColumnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            var tags = new HashSet<string>(new ID3TagCollection());
            tags.ExceptWith(gridControl.Columns.Select(c => c.FieldName));

            string tag = DialogService.Default.ShowComboBoxWindow(ResourceStrings.AddColumn, ResourceStrings.ColumnName, tags, true, TagNormalizer.Normalize);

            if (tag != null && AudioFile.RegisterTag(tag))
                ShowColumns(new List<string> {tag});
        }

        /// <summary>
        /// Removes columns for tags outside the supported catalog when no file has a value or a
        /// pending change for them. With an empty collection, All is true, so every such tag is
        /// removed.
        /// </summary>
        void CleanUnusedColumnsExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            gridControl.Columns.BeginUpdate();

            List<string> tags = (from tag in AudioFile.DependencyPropertiesTags
                                 where !TagCatalog.AllSupportedTags.Contains(tag.Key)
                                       && AudioFileCollection.Instance.All(af => af.GetValue(tag.Value.Property) == null && !af.HasChange(tag.Key))
                                 select tag.Key).ToList();

            foreach (var tag in tags)
            {
                AudioFile.UnregisterTag(tag);

                // The column is ungrouped and its filter cleared before removal, so no grouping or
                // filter is left pointing at a missing column.
                var column = gridControl.Columns.GetColumnByFieldName(tag);
                gridControl.UngroupBy(column);
                gridControl.ClearColumnFilter(column);
                gridControl.Columns.Remove(column);
            }

            gridControl.Columns.EndUpdate();
        }

        /// <summary>
        /// Runs when a file edition starts. It records the file count and the expanded groups
        /// before the grid suspends its data updates.
        /// </summary>
        private void BeginDataUpdate()
        {
            audioFileCount = AudioFileCollection.Instance.Count;
            SaveGroupState();
            gridControl.BeginDataUpdate();
        }

        private void EndDataUpdate()
        {
            // Group expansion is restored only when the collection has not grown since
            // BeginDataUpdate; after files are added, the saved handles are not reapplied.
            gridControl.EndDataUpdate();
            if (audioFileCount >= AudioFileCollection.Instance.Count)
                LoadGroupState();
        }

        /// <summary>
        /// Walks group row handles downward from -1 until the grid reports an invalid handle, and
        /// stores those that are expanded. For example, with groups -1 to -4 where -2 and -4 are
        /// expanded, the list becomes [-2, -4].
        /// </summary>
        private void SaveGroupState()
        {
            groupRowList.Clear();

            if (gridControl.GroupCount == 0)
                return;

            for (int i = -1; i > Int32.MinValue; i--)
            {
                if (!gridControl.IsValidRowHandle(i))
                    break;

                if (gridControl.IsGroupRowExpanded(i))
                    groupRowList.Add(i);
            }
        }

        /// <summary>
        /// All groups are collapsed first, so only the handles saved by SaveGroupState end up
        /// expanded.
        /// </summary>
        private void LoadGroupState()
        {
            if (gridControl.GroupCount == 0 || groupRowList.Count == 0)
                return;

            gridControl.CollapseAllGroups();

            foreach (var rowHandle in groupRowList)
                gridControl.ExpandGroupRow(rowHandle);
        }

        /// <summary>
        /// Adds every child of a group row to the selection, recursing into expanded nested groups.
        /// A collapsed nested group contributes only its own group row, since the row handle itself
        /// is selected in either case.
        /// </summary>
        private void SelectChild(int groupRowHandle)
        {
            var children = gridControl.GetChildRowCount(groupRowHandle);
            gridControl.BeginSelection();

            for (var i = 0; i < children; i++)
            {
                var childHandle = tableView.Grid.GetChildRowHandle(groupRowHandle, i);

                if (tableView.Grid.IsGroupRowHandle(childHandle))
                {
                    if (tableView.Grid.IsGroupRowExpanded(childHandle))
                        SelectChild(childHandle);
                }

                gridControl.SelectItem(childHandle);
            }

            gridControl.EndSelection();
        }

        /// <summary>
        /// The focused item is saved and set again after the layout changes, because regrouping or
        /// re-sorting moves rows and the focus would otherwise land elsewhere.
        /// </summary>
        private void LoadWorkspace(WorkspaceSettings ws)
        {
            var currentItem = gridControl.CurrentItem;
            LoadDataGridSettings(ws);
            gridControl.SelectedItem = gridControl.CurrentItem = currentItem;
        }

        /// <summary>
        /// Builds the non-removable workspaces. "Default Workspace" snapshots the grid's columns as
        /// they are when this runs. The three grouping workspaces carry only an action, which
        /// LoadDataGridSettings runs in place of column settings; each action clears grouping
        /// before applying its own.
        /// </summary>
        private void LoadFixedWorkspaces()
        { 
            // start by adding the fixed workspaces
            var ws = new WorkspaceSettings("Default Workspace", SaveDataGridSettings(), UserSettings.Default);
            fixedWorkspaces.Items.Add(new GalleryItem { Caption = ws.Name, Hint = ws.Description, Tag = ws });

            Action action = delegate
            {
                gridControl.ClearGrouping();
                gridControl.GroupBy("ARTIST");
                gridControl.GroupBy("ALBUM");
            };
            ws = new WorkspaceSettings("Group by: Artist, Album", action, UserSettings.Grouping);
            fixedWorkspaces.Items.Add(new GalleryItem { Caption = ws.Name, Hint = ws.Description, Tag = ws });

            action = delegate
            {
                gridControl.ClearGrouping();
                gridControl.GroupBy("ARTIST");
                gridControl.GroupBy("TITLE");
            };
            ws = new WorkspaceSettings("Group by: Artist, Title", action, UserSettings.Grouping);
            fixedWorkspaces.Items.Add(new GalleryItem { Caption = ws.Name, Hint = ws.Description, Tag = ws });

            action = delegate
            {
                gridControl.ClearGrouping();
                gridControl.GroupBy("InputPath");
            };
            ws = new WorkspaceSettings("Group by: Input Folder", action, UserSettings.Grouping);
            fixedWorkspaces.Items.Add(new GalleryItem { Caption = ws.Name, Hint = ws.Description, Tag = ws });
        }


        /// <summary>
        /// Returns data row handles in display order. Expanded group rows are skipped because their
        /// children already appear as visible rows, while collapsed groups are expanded into all
        /// their data rows through GetDataRowHandlesInGroup.
        /// </summary>
        private List<int> GetDataRowHandles()
        {
            var list = new List<int>();

            for (int i = 0; i < gridControl.VisibleRowCount; i++)
            {
                var handle = gridControl.GetRowHandleByVisibleIndex(i);

                if (gridControl.IsGroupRowHandle(handle))
                {
                    if (!gridControl.IsGroupRowExpanded(handle))
                        list.AddRange(GetDataRowHandlesInGroup(handle));
                }
                else
                    list.Add(handle);
            }

            return list;
        }

        /// <summary>
        /// Recurses through every nested group whatever its expansion state, returning only data
        /// row handles.
        /// </summary>
        private List<int> GetDataRowHandlesInGroup(int groupRowHandle)
        {
            var list = new List<int>();

            for (var i = 0; i < gridControl.GetChildRowCount(groupRowHandle); i++)
            {
                var childHandle = gridControl.GetChildRowHandle(groupRowHandle, i);

                if (gridControl.IsGroupRowHandle(childHandle))
                    list.AddRange(GetDataRowHandlesInGroup(childHandle));
                else
                    list.Add(childHandle);
            }

            return list;
        }

        /// <summary>
        /// Makes the named columns visible and positions the output file columns next to related
        /// ones. Example: OutputPath is visible at index 4, so OutputFilename goes to 5. OutputPath
        /// takes OutputFilename's index and so lands just before it. Columns that were hidden are
        /// fitted to their content when files are loaded.
        /// </summary>
        private void ShowColumns(IList<string> cols)
        {
            foreach (var column in gridControl.Columns.Where(c => cols.Contains(c.FieldName)))
            {
                var wasVisible = column.Visible;
                column.Visible = true;

                // compute column position
                if (column.FieldName == AudioFile.OutputFilenameProperty.Name)
                {
                    if (gridControl.Columns[AudioFile.OutputPathProperty.Name].Visible)
                        column.VisibleIndex = gridControl.Columns[AudioFile.OutputPathProperty.Name].VisibleIndex + 1;
                    else if(gridControl.Columns[AudioFile.InputFilenameProperty.Name].Visible)
                        column.VisibleIndex = gridControl.Columns[AudioFile.InputFilenameProperty.Name].VisibleIndex + 1;
                    else
                        column.VisibleIndex = 1;
                }
                else if (column.FieldName == AudioFile.OutputPathProperty.Name)
                {
                    if (gridControl.Columns[AudioFile.OutputFilenameProperty.Name].Visible)
                        column.VisibleIndex = gridControl.Columns[AudioFile.OutputFilenameProperty.Name].VisibleIndex;
                    else if (gridControl.Columns[AudioFile.InputPathProperty.Name].Visible)
                        column.VisibleIndex = gridControl.Columns[AudioFile.InputPathProperty.Name].VisibleIndex + 1;
                    else if (gridControl.Columns[AudioFile.InputFilenameProperty.Name].Visible)
                        column.VisibleIndex = gridControl.Columns[AudioFile.InputFilenameProperty.Name].VisibleIndex + 1;
                    else
                        column.VisibleIndex = 1;
                }

                if (!wasVisible && AudioFileCollection.Instance.Count != 0)
                    tableView.BestFitColumn(column);
            }
        }

        /// <summary>
        /// Stores only the user workspaces and the window's restore bounds, which hold the
        /// normal-state position even when the window is maximized.
        /// </summary>
        private void SaveSettings()
        {
            Settings.Default.GridWorkspaces = XmlDataSerializer.Serialize(
                userWorkspaces.Items.Select((GalleryItem gi) => gi.Tag).Cast<WorkspaceSettings>().ToList()
                );
            Settings.Default.WindowPosition = RestoreBounds;
        }

        /// <summary>
        /// Builds a cell template for one tag by parsing XAML text. A changed value is shown bold
        /// with its previous value as a tooltip. A row whose X is false is greyed out. A changed
        /// value that is now null shows the previous value struck through. The two variants differ
        /// only in the underline trigger, which is used for tags listed in ShowVisualChipForTags.
        /// </summary>
        private static ControlTemplate GetDisplayCellTemplate(string tag, bool isTagRightAligned)
        {
            string align = null;

            if (isTagRightAligned)
                align = "HorizontalAlignment=\"Right\"";

            // The tag is turned into the form used in property paths such as Has{xtag}Changed and
            // the indexer RowData.Row[{xtag}].
            var xtag = TagNormalizer.ToXaml(tag, false);

            // Doubled braces in this interpolated string produce single literal braces in the
            // XAML; single braces insert align and xtag.
            var template =
                $@"<ControlTemplate>
            <TextBlock x:Name=""PART_Editor"" Style=""{{DynamicResource tagFieldStyle}}"" {align} />
            <ControlTemplate.Triggers>
             <DataTrigger Binding=""{{Binding Path=RowData.Row.Has{xtag}Changed}}"" Value=""True"">
               <Setter TargetName=""PART_Editor"" Property=""FontWeight"" Value=""Bold"" />
               <Setter TargetName=""PART_Editor"" Property=""ToolTipService.ToolTip"">
		           <Setter.Value>
		             <ContentControl Content=""{{Binding Path=RowData.Row[{xtag}]}}"" FontWeight=""Normal"" ContentStringFormat=""{{x:Static prop:ResourceStrings.PreviousValue}}"" />
		           </Setter.Value>
		         </Setter>
             </DataTrigger>
             <DataTrigger Binding=""{{Binding Path=View.DataContext.ShowVisualChip}}"" Value=""True"">
               <Setter TargetName=""PART_Editor"" Property=""TextDecorations"" Value=""{{Binding Path=Value, Converter={{x:Static windows:OutputWindow.TagToUnderlineColorConverter}}}}"" />
             </DataTrigger>
             <DataTrigger Binding=""{{Binding Path=RowData.Row.X}}"" Value=""False"">
               <Setter TargetName=""PART_Editor"" Property=""Foreground"" Value=""{{DynamicResource clrDisabledGray}}"" />
               <Setter TargetName=""PART_Editor"" Property=""TextDecorations"" Value=""None"" />
             </DataTrigger>
             <MultiDataTrigger>
                <MultiDataTrigger.Conditions>
                  <Condition Binding=""{{Binding Path=RowData.Row.Has{xtag}Changed}}"" Value=""True"" />
                  <Condition Binding=""{{Binding Path=RowData.Row.{xtag}}}"" Value=""{{x:Null}}"" />
                </MultiDataTrigger.Conditions>
                <Setter TargetName=""PART_Editor"" Property=""Text"" Value=""{{Binding Path=RowData.Row[{xtag}]}}"" />
                <Setter TargetName=""PART_Editor"" Property=""TextDecorations"" Value=""Strikethrough"" />
             </MultiDataTrigger>
            </ControlTemplate.Triggers>
           </ControlTemplate>";

            var templateWithoutCustomization =
                $@"<ControlTemplate>
            <TextBlock x:Name=""PART_Editor"" Style=""{{DynamicResource tagFieldStyle}}"" {align} />
            <ControlTemplate.Triggers>
             <DataTrigger Binding=""{{Binding Path=RowData.Row.Has{xtag}Changed}}"" Value=""True"">
               <Setter TargetName=""PART_Editor"" Property=""FontWeight"" Value=""Bold"" />
               <Setter TargetName=""PART_Editor"" Property=""ToolTipService.ToolTip"">
		           <Setter.Value>
		             <ContentControl Content=""{{Binding Path=RowData.Row[{xtag}]}}"" FontWeight=""Normal"" ContentStringFormat=""{{x:Static prop:ResourceStrings.PreviousValue}}"" />
		           </Setter.Value>
		         </Setter>
             </DataTrigger>
             <DataTrigger Binding=""{{Binding Path=RowData.Row.X}}"" Value=""False"">
               <Setter TargetName=""PART_Editor"" Property=""Foreground"" Value=""{{DynamicResource clrDisabledGray}}"" />
             </DataTrigger>
             <MultiDataTrigger>
                <MultiDataTrigger.Conditions>
                  <Condition Binding=""{{Binding Path=RowData.Row.Has{xtag}Changed}}"" Value=""True"" />
                  <Condition Binding=""{{Binding Path=RowData.Row.{xtag}}}"" Value=""{{x:Null}}"" />
                </MultiDataTrigger.Conditions>
                <Setter TargetName=""PART_Editor"" Property=""Text"" Value=""{{Binding Path=RowData.Row[{xtag}]}}"" />
                <Setter TargetName=""PART_Editor"" Property=""TextDecorations"" Value=""Strikethrough"" />
             </MultiDataTrigger>
            </ControlTemplate.Triggers>
           </ControlTemplate>";

            // Later triggers win in WPF, so in the chip template the X-false trigger placed after
            // the underline trigger clears the underline on greyed rows.
            string xml = Settings.Default.ShowVisualChipForTags.Contains(tag) ? template : templateWithoutCustomization;

            var asmName = Assembly.GetExecutingAssembly().GetName().Name;
            // Maps the default, x, windows and prop prefixes used in the template text, with the
            // CLR namespaces resolved in this assembly.
            ParserContext context = new ParserContext();
            context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
            context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
            context.XmlnsDictionary.Add("windows", "clr-namespace:Metatogger.Windows;assembly=" + asmName);
            context.XmlnsDictionary.Add("prop", "clr-namespace:Metatogger.Properties;assembly=" + asmName);

            return (ControlTemplate)XamlReader.Parse(xml, context);
        }

        /// <summary>
        /// Creates the grid column for a newly registered tag. The column binds two-way to the
        /// tag's property, sorts through gridControl_CustomColumnSort, and is visible only for
        /// common tags. Date and number tags are right-aligned, GENRE gets an autocompleting combo
        /// box, and LYRICS cannot be filtered or best-fitted.
        /// </summary>
        void InitializeTagColumn(string tag)
        {
            if (gridControl.Columns.GetColumnByFieldName(tag) != null)
                return;

            bool isTagRightAligned = tag == "DATE" || tag == "TRACKNUMBER" || tag == "ORIGINALDATE" || tag == "DISCNUMBER";
            var col = new GridColumn()
            {
                FieldName = tag,
                Binding = new Binding(tag) {Mode = BindingMode.TwoWay},
                Header = TagCatalog.GetFriendlyName(tag),
                FilterPopupMode = FilterPopupMode.CheckedList,
                SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom,
                AutoFilterCondition = AutoFilterCondition.Equals,
                MinWidth = 50,
                Width = 100,
                Visible = TagCatalog.CommonTags.Contains(tag),
                VisibleIndex = gridControl.Columns.Count - 3,
                DisplayTemplate = GetDisplayCellTemplate(tag, isTagRightAligned),
                HeaderTemplate = (DataTemplate)Application.Current.Resources["colHeaderTemplate"],
                AllowSorting = DevExpress.Utils.DefaultBoolean.True,
                AllowColumnFiltering = tag == "LYRICS" ? DevExpress.Utils.DefaultBoolean.False : DevExpress.Utils.DefaultBoolean.True,
                AllowBestFit = tag == "LYRICS" ? DevExpress.Utils.DefaultBoolean.False : DevExpress.Utils.DefaultBoolean.True,
                CopyValueAsDisplayText = false
            };
            if (isTagRightAligned)
            {
                col.EditSettings = new TextEditSettings()
                {
                    HorizontalContentAlignment = EditSettingsHorizontalAlignment.Right
                };
            }
            else if (tag == "GENRE")
            {
                col.EditSettings = new ComboBoxEditSettings
                {
                    IsCaseSensitiveSearch = false,
                    AutoComplete = true,
                    ImmediatePopup = true,
                    ItemsSource = new GenreCollection()
                };
            }

            gridControl.Columns.Add(col);
        }

        /// <summary>
        /// Makes visible the columns for every tag listed in the message, positioning them through
        /// ShowColumns.
        /// </summary>
        void TagsChanged(AudioFileTagsChanged e)
        {
            ShowColumns(e.Tags.ToList());
        }
    }
}
