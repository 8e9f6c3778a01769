/*
 * Hosts a tabbed restaurant floor plan in which each tab holds a TableLayoutTabView. It loads the
 * tabs from the database, lets the user create, rename and delete tabs, and saves every tab's
 * tables and background image. Table clicks and restore requests from the tabs are raised again
 * from this control. In read-only mode the editing toolbar is hidden, horizontal swipes switch
 * tabs, and a polling loop started by LoadTabsFromDbAsync recolors tables and sets their timers
 * and history badges. Edit mode shows a draggable floating toolbar and adds a delete menu to each
 * tab; Cleanup cancels the polling loop.
 */
using Microsoft.Win32;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using Pos_dk.View.Sale;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Pos_dk.View.HelperView.Table
{
    public partial class TableLayoutDesignerView : UserControl
    {
        /// <summary>
        /// These repository objects are only created when the "Table" function is present; if the
        /// constructor returns early they stay null and no tabs are loaded.
        /// </summary>
        private Repository.GetData _getData;
        private Repository.AddData _addData;
        private Repository.UpdateData _updateData;
        private Repository.DeleteData _deleteData;

        /// <summary>
        /// Its token is handed to UpdateTablesColorInBackground whenever tabs are loaded in
        /// read-only mode, and Cleanup cancels, disposes and nulls it.
        /// </summary>
        private CancellationTokenSource _tableStatusCts = new();

        public bool _isTableBusy = false;

        public event EventHandler CloseRequested;
        /// <summary>
        /// Carries the tab name and the table name of the clicked table.
        /// </summary>
        public event EventHandler<(string tab, string name)> TableClicked;

        public TableLayoutDesignerView()
        {
            InitializeComponent();
            // Turning off press-and-hold, flicks and tap or touch feedback makes touch taps act as
            // plain clicks, without system gestures or visuals.
            Stylus.SetIsPressAndHoldEnabled(this, false);
            Stylus.SetIsFlicksEnabled(this, false);
            Stylus.SetIsTapFeedbackEnabled(this, false);
            Stylus.SetIsTouchFeedbackEnabled(this, false);

            // Without the "Table" function, everything after this point is skipped and
            // IsReadOnlyMode keeps its default of false.
            if ((GlobalInfo.FunctionsList.Any(x => x.Name == "Table")) is false)
                return;

            // This is set before the load starts, so every tab is built read-only and
            // LoadTabsFromDbAsync starts the polling loop.
            IsReadOnlyMode = true;

            _getData = new();
            _addData = new();
            _updateData = new();
            _deleteData = new();

            // Fire-and-forget: the constructor returns before any tab exists.
            _ = LoadTabsFromDbAsync();

            // Any leftover mouse capture and keyboard focus are dropped, and Root takes focus once
            // loaded so keyboard input goes to this control.
            Mouse.Capture(null);
            Keyboard.ClearFocus();
            Loaded += (_, _) => Root.Focus();
        }

        /// <summary>
        /// Both are set only by OnTableClickedFromTab.
        /// </summary>
        public string SelectedTabName { get; private set; }
        public string SelectedTableName { get; private set; }

        public bool IsReadOnlyMode
        {
            get { return (bool)GetValue(IsReadOnlyModeProperty); }
            set { SetValue(IsReadOnlyModeProperty, value); }
        }

        /// <summary>
        /// Defaults to false, and each change goes through OnIsReadOnlyModeChanged to show or hide
        /// the toolbar. Existing tabs are not rebuilt, because each view gets the mode at
        /// construction and the delete menus are only attached in CreateTab.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyModeProperty =
            DependencyProperty.Register(
                nameof(IsReadOnlyMode),
                typeof(bool),
                typeof(TableLayoutDesignerView),
                new PropertyMetadata(
                    false,
                    OnIsReadOnlyModeChanged
                )
            );

        private static void OnIsReadOnlyModeChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var view = (TableLayoutDesignerView)d;
            view.ApplyReadOnlyMode((bool)e.NewValue);
        }

        private void ApplyReadOnlyMode(bool isReadOnly)
        {
            FloatingToolbar.Visibility =
                isReadOnly ? Visibility.Collapsed : Visibility.Visible;
        }

        public void ApplyPermissions()
        {
            // Editing is allowed only when EnableResizeWindow is exactly true; a null company, a
            // null computer or false all give read-only.
            IsReadOnlyMode = GlobalInfo.CompanyInfo?.Computer?.EnableResizeWindow != true;

            // Visibility is also set directly because the property callback only fires on a change
            // and would not run if the value stayed the same.
            FloatingToolbar.Visibility = IsReadOnlyMode
                ? Visibility.Collapsed
                : Visibility.Visible;
        }
        /// <summary>
        /// Colors a table YellowGreen on the active tab only, without changing any tab's
        /// SelectedTableName.
        /// </summary>
        public void SelectTable(string selectedTableName)
        {
            if (string.IsNullOrWhiteSpace(selectedTableName))
                return;

            ActiveTabView.SetTableColor(
                selectedTableName,
                SupportedTableColors.YellowGreen.GetDisplayName()
            );
        }
        /// <summary>
        /// The active tab is searched first, then every tab in order, stopping at the first one
        /// that holds the name; if none does, nothing happens. Pinning SelectedTableName matters
        /// because the polling loop skips that table and so keeps this color. If both flags are
        /// true, isCleanSelected wins because it is applied second and leaves SelectedTableName
        /// empty.
        /// </summary>
        public void SetTableColor(string tableName, string colorHex, bool isSelectedTable, bool isCleanSelected = false)
        {
            if (ActiveTabView.GetTables().Any(x => x.Name == tableName))
            {
                if (isSelectedTable)
                    ActiveTabView.SelectedTableName = tableName;
                if (isCleanSelected)
                    ActiveTabView.SelectedTableName = string.Empty;

                ActiveTabView.SetTableColor(tableName, colorHex);
            }
            else
            {
                foreach (TabItem tab in Tabs.Items)
                {
                    if (tab.Content is TableLayoutTabView view)
                    {
                        if (view.GetTables().Any(x => x.Name == tableName))
                        {
                            if (isSelectedTable)
                                view.SelectedTableName = tableName;
                            if (isCleanSelected)
                                view.SelectedTableName = string.Empty;

                            view.SetTableColor(tableName, colorHex);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null when no tab is selected or the selected tab's content is not a TableLayoutTabView.
        /// </summary>
        private TableLayoutTabView ActiveTabView => (Tabs.SelectedItem as TabItem)?.Content as TableLayoutTabView;

        private async void AddTab_Click(object sender, RoutedEventArgs e)
        {
            // A blank or cancelled prompt adds nothing.
            var name = await Pos_dk.Helper.LinqUpdates.DialogService.PromptAsync("Create a new tab", "New name", "", "RootDialog");
            if (string.IsNullOrWhiteSpace(name)) return;
            // The tab is stored in the database first, and only a positive result creates the
            // empty local tab and selects it.
            var result = await _addData.RestaurantTabAsync(name.Trim());
            if (result > 0)
            {
                CreateTab(tabName: name.Trim());
            }
            else
            {
                new MessageBoxCustom("Failed to create a new tab", MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        // Prevent touch focus/tap on buttons
        private void Button_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            if (sender is Button) // or any other control
            {
                e.TouchDevice.Capture(null); // release touch immediately
            }
        }
        private void CreateTab(string tabName, List<TableDto> tables = null, byte[] bgBytes = null)
        {
            // The current mode is fixed into the view here, and this control is registered as its
            // NameRegistry.
            TableLayoutTabView view = new(IsReadOnlyMode) { NameRegistry = this };

            view.TableClicked += OnTableClickedFromTab;
            // Restore requests are raised again with this control as the sender.
            view.TableRestoreRequested += (s, args) => TableRestoreRequested?.Invoke(this, args);


            if (tables != null) view.LoadTablesFrom(tables);
            if (bgBytes != null) view.SetBackgroundImageFromBytes(bgBytes);

            TabItem tab = new()
            {
                Header = tabName,
                Content = view
            };
            // The delete menu exists only for tabs created while editing is on.
            if (IsReadOnlyMode is false)
            {
                ContextMenu cm = new();
                var miDelete = new MenuItem { Header = "Delete tab" };
                miDelete.Click += async (s, e) => { await DeleteTabAsync(tab); };
                cm.Items.Add(miDelete);

                tab.ContextMenu = cm;
            }
            // Adding the tab and then selecting it makes it active, so during a load the last tab
            // stays selected until LoadTabsFromDbAsync resets the index to 0.
            Tabs.Items.Add(tab);
            Tabs.SelectedItem = tab;
        }

        private async Task DeleteTabAsync(TabItem tab)
        {
            if (Tabs.Items.Count < 1) return;
            var tabName = tab.Header?.ToString() ?? "";
            // The tab header text is the key for the database delete, so the header must match the
            // stored tab name.
            var result = new MessageBoxCustom($"Delete tab '{tabName}'?\nAll tables in this tab will be removed.", MessageType.Confirmation, MessageButtons.YesNo).ShowDialog();
            if (result == true)
            {
                // The tab leaves the UI before the database delete. The last remaining tab is then
                // selected, because Count is positive and Math.Max always yields Count - 1.
                Tabs.Items.Remove(tab);
                if (Tabs.Items.Count > 0) Tabs.SelectedIndex = Math.Max(0, Tabs.Items.Count - 1);

                await _deleteData.RestaurantTableAsync(tabName);
            }
        }
        private void CloseButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press as handled stops it from reaching elements under the close button.
            e.Handled = true;
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
        private void Draw_Click(object sender, RoutedEventArgs e) // called from toolbar
        {
            ActiveTabView?.SetModeDraw();
        }
        private void SelectMove_Click(object sender, RoutedEventArgs e) // called from toolbar
        {
            ActiveTabView?.SetModeSelectMove();
        }
        private void AddChair_Click(object sender, RoutedEventArgs e) // called from toolbar
        {
            ActiveTabView?.AddChairFromToolbar();
        }

        /// <summary>
        /// Saving runs in stages. Names are gathered from every tab and any duplicate aborts the
        /// save. Each table name then gets a customer record. Last, each tab's table JSON and
        /// background image are written and the cached sale view is evicted.
        /// </summary>
        public async void SaveAll_Click(object sender, RoutedEventArgs e) // called from toolbar
        {
            this.dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            // 1. Check for duplicate names
            var allTabs = Tabs.Items.OfType<TabItem>().ToList();
            var tableNames = new List<string>();

            foreach (var tab in allTabs)
            {
                string tabName = tab.Header?.ToString();
                var view = tab.Content as TableLayoutTabView;
                if (view != null)
                {
                    // Collect all table names in this tab
                    tableNames.AddRange(view.GetTables().Select(x => x.Name));
                }
            }

            // Find duplicates (case-sensitive)
            if (tableNames.Count != tableNames.Distinct().Count())
            {
                // Only repeated names are reported, with their counts; for example T1, T2, T1
                // gives "T1 (x2)". The check is case-sensitive, unlike IsTableNameAvailable, so
                // "t1" and "T1" both pass here.
                var duplicates = tableNames
                    .GroupBy(x => x)
                    .Where(g => g.Count() > 1)
                    .Select(g => new { g.Key, Count = g.Count() })
                    .ToList();

                // Show error if duplicates found
                new MessageBoxCustom(
                  "Duplicated tables found:\n\n" +
                  string.Join("\n", duplicates.Select(d => $"{d.Key} (x{d.Count})")),
                   MessageType.Error, MessageButtons.Ok).ShowDialog();
                this.dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                return;
            }
            try
            {
            // Check If Table Exists On Customer If Not Add it [After Checkin Tables]
            foreach (var tableName in tableNames)
            {
                // A table name with no customer, or one whose Id is not positive, gets a new
                // customer named after it. This runs before any layout is written, so a failure
                // here leaves every layout unsaved.
                var customerModel = await _getData.CustomerByTableNameAsync(tableName);
                if (!(customerModel?.Id > 0))
                {
                    var customer = new CustomerModel()
                    {
                        Name = tableName,
                    };
                    await _addData.CustomerAsTableAsync(customer);
                }
            }
            foreach (TabItem tab in Tabs.Items)
            {
                var tabName = tab.Header?.ToString() ?? "";
                if (tab.Content is TableLayoutTabView view)
                {
                    var tables = view.GetTables();
                    // Compact JSON of the view's TableDto list, the same shape that
                    // LoadTabsFromDbAsync deserializes, stored under the tab header.
                    var json = JsonSerializer.Serialize(tables, new JsonSerializerOptions { WriteIndented = false });
                    var bg = view.BackgroundImageBytes;

                    await _updateData.RestaurantTableAsync(tabName, json, bg);
                }
            }
            }
            catch (Exception ex)
            {
                // Tabs written before the exception keep their new data.
                this.dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                new MessageBoxCustom("Failed to save tables:\n\n" + ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return;
            }
            // Drop the cached sale view so it is rebuilt with the new layout
            var salePage = GlobalInfo.UserControlsCache.FirstOrDefault(x => x.Uri.EndsWith(nameof(Pos_dk.View.Sale.DynamicSaleView)))?.UserControl as Pos_dk.View.Sale.DynamicSaleView;
            if (salePage != null)
            {
                Messenger.Unregister(salePage);
            }
            //  remove cache entry
            GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith(nameof(Pos_dk.View.Sale.DynamicSaleView)));

            // Only reached on success; both error paths close the progress dialog themselves.
            this.dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        public async Task LoadTabsFromDbAsync()
        {
            // Every tab is discarded and rebuilt from the database rows, so unsaved local edits
            // are lost.
            Tabs.Items.Clear();
            var tables = await _getData.RestaurantTableAsync();
            foreach (var tbl in tables)
            {
                List<TableDto> list = null;
                if (!string.IsNullOrWhiteSpace(tbl.Data))
                {
                    // Malformed JSON is swallowed, so the tab is still created, just with no
                    // tables.
                    try { list = JsonSerializer.Deserialize<List<TableDto>>(tbl.Data); } catch { list = null; }
                }
                CreateTab(tabName: tbl.TabName, tables: list, bgBytes: tbl.BgImage); // set bg byte
            }
            Tabs.SelectedIndex = 0;

            // Start/Refresh background check
            if (IsReadOnlyMode)
            {
                // Only starts when read-only at load time.
                UpdateTablesColorInBackground(_tableStatusCts.Token);
            }
        }

        private async void btnRenameTab_Click(object sender, RoutedEventArgs e)
        {
            if (ActiveTabView is null)
                return;

            var name = await Pos_dk.Helper.LinqUpdates.DialogService.PromptAsync("Rename", "New name", ActiveTabView.TabName, "RootDialog");
            if (string.IsNullOrWhiteSpace(name)) return;

            // The database rename is followed by a full reload, which rebuilds every tab from
            // stored data and drops unsaved edits on all tabs.
            await _updateData.RestaurantTabNameAsync(oldTabName: ActiveTabView.TabName, newTabName: name.Trim());

            await LoadTabsFromDbAsync();
        }

        /// <summary>
        /// Flattens all tables across the tabs in tab order. Any exception is swallowed and the
        /// tables collected so far are returned.
        /// </summary>
        public List<TableDto> GetAllTables()
        {
            var result = new List<TableDto>();

            try
            {
                var tabs = Tabs.Items.OfType<TabItem>().ToList();
                foreach (var tab in tabs)
                {
                    string tabName = tab.Header?.ToString();
                    if (tab.Content is TableLayoutTabView view)
                    {
                        // If GetTables returns null, fall back to empty list
                        var tables = view.GetTables() ?? new List<TableDto>();
                        if (tables != null)
                        {
                            result.AddRange(tables);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }
        // Checks if a table name is available across all tabs/views
        public bool IsTableNameAvailable(string? name, TableLayoutTabView? requester, string? oldName = null)
        {
            // A blank name is never available; otherwise the trimmed name is compared across every
            // tab, the requester's included.
            if (string.IsNullOrWhiteSpace(name)) return false;

            name = name.Trim();

            foreach (TabItem tab in Tabs.Items)
            {

                if (tab.Content is TableLayoutTabView view)
                {
                    var tables = view.GetTables();
                    foreach (var t in tables)
                    {
                        // allow the same component to keep its own name (skip comparing with oldName)
                        if (!string.IsNullOrWhiteSpace(oldName) && string.Equals(t.Name, oldName, StringComparison.OrdinalIgnoreCase))
                            continue;

                        if (string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
                            return false;
                    }
                }
            }

            return true;
        }

        // Returns next "T{n}" name based on the existing tables (parses numbers from table names)
        public string GetNextGlobalTableName()
        {
            int max = 0;
            foreach (TabItem tab in Tabs.Items)
            {
                if (tab.Content is TableLayoutTabView view)
                {
                    var tables = view.GetTables();
                    foreach (var t in tables)
                    {
                        if (string.IsNullOrWhiteSpace(t.Name)) continue;
                        // Case-insensitive, so "t5" also counts. For example, T1, T7, "Bar" and
                        // "TX" give a max of 7 and so "T8"; with no tables the result is "T1".
                        if (t.Name.StartsWith("T", StringComparison.OrdinalIgnoreCase) &&
                            int.TryParse(t.Name.Substring(1), out int num))
                        {
                            if (num > max) max = num;
                        }
                    }
                }
            }
            return "T" + (max + 1).ToString();
        }

        private void SetBackground_Click(object sender, RoutedEventArgs e) // called from toolbar
        {
            if (Tabs.Items.Count == 0) return;

            var view = ActiveTabView;
            if (view is null) return;

            // Only one file is chosen, and its path goes straight to the active view.
            OpenFileDialog dlg = new()
            {
                Title = "Choose background image",
                Filter = "Image Files|*.png;*.jpg;*.jpeg;*.bmp|All Files|*.*",
                Multiselect = false
            };
            if (dlg.ShowDialog() is true)
            {
                view.SetBackgroundImage(dlg.FileName);
            }
        }
        private void ClearBackground_Click(object sender, RoutedEventArgs e) // called from toolbar
        {
            if (Tabs.Items.Count == 0) return;
            ActiveTabView?.ClearBackgroundImage();
        }
        /// <summary>
        /// Drag state: the mouse position and toolbar margin at the start of the drag, against
        /// which each move is measured.
        /// </summary>
        private bool _toolbarDragging = false;
        private Point _toolbarDragStartMouse;
        private Thickness _toolbarDragStartMargin;

        private void FloatingToolbar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only start drag with LEFT button
            if (e.OriginalSource is DependencyObject d && FindParent<Button>(d) != null)
                return; // ignore if clicking a button inside

            _toolbarDragging = true;
            _toolbarDragStartMouse = e.GetPosition(Root);
            _toolbarDragStartMargin = FloatingToolbar.Margin;
            // Capturing the mouse keeps move and release events coming even when the pointer
            // leaves the toolbar.
            FloatingToolbar.CaptureMouse();
            e.Handled = true;
        }
        private static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null)
            {
                if (child is T parent)
                    return parent;
                child = VisualTreeHelper.GetParent(child);
            }
            return null;
        }
        private void FloatingToolbar_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_toolbarDragging) return;

            var p = e.GetPosition(Root);
            double dx = p.X - _toolbarDragStartMouse.X;
            double dy = p.Y - _toolbarDragStartMouse.Y;

            // The new position is the starting margin plus the drag delta, measured relative to
            // Root.
            double newLeft = _toolbarDragStartMargin.Left + dx;
            double newTop = _toolbarDragStartMargin.Top + dy;

            // bounds
            double maxLeft = Math.Max(0, Root.ActualWidth - FloatingToolbar.ActualWidth - 10);
            // Clamps keep a 10 px gap from the right and bottom edges. With Root 1000 wide and the
            // toolbar 300 wide, maxLeft is 690, so a start of 600 dragged by +200 ends at 690.
            double maxTop = Math.Max(0, Root.ActualHeight - FloatingToolbar.ActualHeight - 10);

            if (newLeft < 0) newLeft = 0; if (newTop < 0) newTop = 0;
            if (newLeft > maxLeft) newLeft = maxLeft; if (newTop > maxTop) newTop = maxTop;

            // Right and bottom margins are zeroed, so only left and top place the toolbar.
            FloatingToolbar.Margin = new Thickness(newLeft, newTop, 0, 0);
        }

        private void FloatingToolbar_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_toolbarDragging) return;

            _toolbarDragging = false;
            FloatingToolbar.ReleaseMouseCapture();
            e.Handled = true;
        }
        /// <summary>
        /// Polling loop. Each cycle fetches the table status lines and the tables with history,
        /// then updates every tab on the dispatcher. An error in one cycle is ignored and the loop
        /// keeps going. Cancelling the token during the wait ends the loop through
        /// OperationCanceledException.
        /// </summary>
        private async void UpdateTablesColorInBackground(CancellationToken token)
        {
            try
            {
                // The result of this call is not used.
                await _getData.ComputersAsync();

                while (!token.IsCancellationRequested)
                {
                    try
                    {
                    var lines = await _getData.RestaurantTableStatusAsync();
                    var tablesWithHistory = await _getData.TablesWithHistoryAsync();

                    this.Dispatcher.Invoke(() =>
                    {
                        foreach (TabItem tab in Tabs.Items)
                        {
                            if (tab.Content is TableLayoutTabView view)
                            {
                                foreach (var table in view.GetTables())
                                {
                                    // The selected table is skipped so its highlight is not
                                    // overwritten by the status color.
                                    if (table.Name == view.SelectedTableName)
                                        continue;

                                    var tableLine = lines.FirstOrDefault(x => x.Name == table.Name);
                                    // No status line, or a blank color, means White.
                                    var tableColor = tableLine is null || string.IsNullOrWhiteSpace(tableLine.BackgroundColor)
                                        ? SupportedTableColors.White.GetDisplayName()
                                        : tableLine.BackgroundColor;

                                    view.SetTableColor(table.Name, tableColor);

                                    // The date is null when the table has no status line.
                                    view.SetTableTimer(table.Name, tableLine?.Date);

                                    // Free is decided by comparing against White's display-name
                                    // string, so a status line whose color is that exact string
                                    // also counts as free.
                                    bool isFree = tableColor == SupportedTableColors.White.GetDisplayName();
                                    var hasHistory = tablesWithHistory.FirstOrDefault(x => x.Name == table.Name);
                                    // A badge shows only for a free table listed in the history
                                    // results, with its HistoryHeaderId or 0.
                                    view.SetTableHistory(table.Name, isFree && hasHistory is not null, hasHistory?.HistoryHeaderId ?? 0);
                                }
                            }
                        }
                    });
                    }
                    catch (Exception) { }

                    // Polls every 5 s when IsUpdateTableColorInBackground is true, otherwise every
                    // 30 s.
                    if (!GlobalInfo.CompanyInfo.IsUpdateTableColorInBackground)
                        await Task.Delay(30_000, token);
                    else
                        await Task.Delay(5_000, token);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception) { }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Releases capture on every tab view, then clears global mouse and stylus capture and
        /// focus.
        /// </summary>
        private void ReleaseAllCapturesAndFocus()
        {
            // Release captures on all tab canvases
            foreach (TabItem tab in Tabs.Items)
            {
                if (tab.Content is TableLayoutTabView view)
                {
                    view.ForceReleaseCapture();   // method on the canvas/tab view
                }
            }

            // Extra safety at Window root level
            Mouse.Capture(null);
            Stylus.Capture(null);
            FocusManager.SetFocusedElement(this, null);
            Keyboard.ClearFocus();
        }
        private void OnTableClickedFromTab(object sender, string tableName)
        {
            // Remembers the tab and table, then raises TableClicked with this control as the
            // sender and the tab name added.
            if (sender is not TableLayoutTabView view) return;
            SelectedTabName = view.TabName;      // track the tab
            SelectedTableName = tableName;         // track the table
            TableClicked?.Invoke(this, (view.TabName, tableName));
        }
        public void Cleanup()
        {
            // Stops the polling loop at its next token check or delay. A second call finds the
            // field null and skips the cancel and dispose.
            _tableStatusCts?.Cancel();
            _tableStatusCts?.Dispose();
            _tableStatusCts = null;
            foreach (TabItem tab in Tabs.Items)
            {
                if (tab.Content is TableLayoutTabView view)
                {
                    // Mouse, stylus and touch captures are released on every canvas element of
                    // every tab, and then globally.
                    foreach (UIElement item in view.ObjectsCanvas.Children)
                    {
                        item.ReleaseMouseCapture();
                        item.ReleaseStylusCapture();
                        item.ReleaseAllTouchCaptures();
                    }
                }
            }

            Mouse.Capture(null);
            Stylus.Capture(null);
        }
        private Point _touchStart;
        private bool _isSwiping = false;
        /// <summary>
        /// The horizontal distance a touch must travel to switch tabs.
        /// </summary>
        private const double SwipeThreshold = 120; // px

        private void Root_TouchDown(object sender, TouchEventArgs e)
        {
            _touchStart = e.GetTouchPoint(Root).Position;
            _isSwiping = true;
        }

        private void Root_TouchMove(object sender, TouchEventArgs e)
        {
            // Swiping only works in read-only mode and only while the touch started on Root has
            // not already switched a tab.
            if (!_isSwiping) return;

            if (!IsReadOnlyMode) // Edit mode is ON
                return;

            Point current = e.GetTouchPoint(Root).Position;
            double deltaX = current.X - _touchStart.X;
            double deltaY = current.Y - _touchStart.Y;

            // Ignore vertical swipes
            if (Math.Abs(deltaY) > Math.Abs(deltaX)) return;

            // For example, a start at x=500 and a current x=360 with dy=30 give deltaX=-140, which
            // passes -120 and moves to the next tab. Clearing _isSwiping allows one switch per
            // touch.
            if (deltaX < -SwipeThreshold)
            {
                // swipe left → next tab
                GoToNextTab();
                _isSwiping = false;
            }
            else if (deltaX > SwipeThreshold)
            {
                // swipe right → previous tab
                GoToPreviousTab();
                _isSwiping = false;
            }
        }

        private void Root_TouchUp(object sender, TouchEventArgs e)
        {
            _isSwiping = false;
        }

        private void GoToNextTab()
        {
            if (Tabs.Items.Count == 0) return;
            // Wraps to the first tab past the end, and a SelectedIndex of -1 also leads to 0.
            int nextIndex = Tabs.SelectedIndex + 1;
            if (nextIndex >= Tabs.Items.Count) nextIndex = 0; // wrap-around
            Tabs.SelectedIndex = nextIndex;
        }
        private void GoToPreviousTab()
        {
            if (Tabs.Items.Count == 0) return;
            // Wraps to the last tab before the start, and a SelectedIndex of -1 also leads to the
            // last tab.
            int prevIndex = Tabs.SelectedIndex - 1;
            if (prevIndex < 0) prevIndex = Tabs.Items.Count - 1; // wrap-around
            Tabs.SelectedIndex = prevIndex;
        }
        private bool _showRestoreButtons = false;

        private void ToggleRestore_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // Each press flips the flag, dims the button to 0.6 opacity when it is off, and pushes
            // the new state to every tab currently present.
            _showRestoreButtons = !_showRestoreButtons;

            btnToggleRestore.Opacity = _showRestoreButtons ? 1.0 : 0.6;

            foreach (TabItem tab in Tabs.Items)
                if (tab.Content is TableLayoutTabView v)
                    v.SetShowHistoryBadges(_showRestoreButtons);
        }
        /// <summary>
        /// Raised by each tab's restore request, with the tab's string and id passed through
        /// unchanged.
        /// </summary>
        public event EventHandler<(string tab, int id)> TableRestoreRequested;
    }
}
