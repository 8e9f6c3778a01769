/*
 * Drives the item list screen. It loads the group, category and producer filter lists, runs
 * debounced item searches through the GetData repository into the bound Items collection, and
 * totals inventory value from the results. Every filter setter, the search box, the Messenger
 * refresh message and the delete handler funnel into GetItems, which shares one
 * CancellationTokenSource so only the newest search may publish results and clear IsSearching.
 * Edit, copy and history views are shown inside OverlayHost, and the caller awaits a
 * TaskCompletionSource that CloseEditOverlay completes. Column visibility is read per ComputerId
 * at construction, toggled through a lazily built checkbox popup, and saved back through AddData.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Controls.Primitives;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;

namespace Pos_dk.View.Item
{
    public partial class ItemListView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Repository objects created once in the constructor; _getData serves every read (items,
        /// filter lists, histories, column settings), _deleteData only item deletion and _addData
        /// only column-visibility saves.
        /// </summary>
        GetData _getData;
        DeleteData _deleteData;
        AddData _addData;
        private bool _isRegistered;
        GlobalFunctions gf;
        /// <summary>
        /// Replaced in LoadDataAsync with the result of GetUserLanguage for the "VareOpretning"
        /// control.
        /// </summary>
        Dictionary<string, string> messageName = new Dictionary<string, string>();

        /// <summary>
        /// Bound item rows; GetItems clears and refills this same instance rather than assigning a
        /// new collection, so the grid binding keeps pointing at it.
        /// </summary>
        private ObservableCollection<ItemModel> items = new ObservableCollection<ItemModel>();
        public ObservableCollection<ItemModel> Items
        {
            get { return items; }
            set { items = value; OnPropertyChanged("Items"); }
        }

        /// <summary>
        /// Total cost of stocked items from the last filtered search that ran with the Quantity
        /// column visible; a search with the column hidden, or a number lookup, leaves the previous
        /// total untouched.
        /// </summary>
        private decimal inventoryValue;
        public decimal InventoryValue
        {
            get { return inventoryValue; }
            set { inventoryValue = value; OnPropertyChanged("InventoryValue"); }
        }

        /// <summary>
        /// Text that starts with a non-digit starts a name search at once; digit-first text is
        /// searched as a barcode or item number only when Enter is pressed.
        /// </summary>
        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Null is normalised to an empty string so the length and first-character test
                // below and the repository calls never see null.
                searchText = value ?? string.Empty;
                OnPropertyChanged("SearchText");
                // Empty text does not start a search here, so clearing the box leaves the current
                // rows in place; for example "cola" searches, while "5701" and "" do not.
                if (searchText?.Length > 0 && !char.IsDigit(searchText[0]))
                {
                    _ = GetItems(isInputNumber: false);
                }
            }
        }

        private List<GroupModel> groups = new List<GroupModel>();
        public List<GroupModel> Groups
        {
            get { return groups; }
            set { groups = value; OnPropertyChanged("Groups"); }
        }

        /// <summary>
        /// Each filter setter starts a search immediately; the loaders below write the backing
        /// fields directly, so selecting the default "All" entries during load does not start three
        /// searches.
        /// </summary>
        private GroupModel selectedGroup = new GroupModel();
        public GroupModel SelectedGroup
        {
            get { return selectedGroup; }
            set
            {
                selectedGroup = value;
                OnPropertyChanged("SelectedGroup");
                _ = GetItems(isInputNumber: false);
            }
        }

        private List<ProducerModel> producers = new List<ProducerModel>();
        public List<ProducerModel> Producers
        {
            get { return producers; }
            set { producers = value; OnPropertyChanged("Producers"); }
        }

        private ProducerModel selectedProducer = new ProducerModel();
        public ProducerModel SelectedProducer
        {
            get { return selectedProducer; }
            set
            {
                selectedProducer = value;
                OnPropertyChanged("SelectedProducer");
                _ = GetItems(isInputNumber: false);
            }
        }

        private List<CategoryModel> categories = new List<CategoryModel>();
        public List<CategoryModel> Categories
        {
            get { return categories; }
            set { categories = value; OnPropertyChanged("Categories"); }
        }

        private CategoryModel selectedCategory = new CategoryModel();
        public CategoryModel SelectedCategory
        {
            get { return selectedCategory; }
            set
            {
                selectedCategory = value;
                OnPropertyChanged("SelectedCategory");
                _ = GetItems(isInputNumber: false);
            }
        }

        private bool isChanging = false;
        /// <summary>
        /// Loaded can fire again when the control is re-added to the visual tree; these two flags
        /// make the first successful load run once and stop overlapping loads.
        /// </summary>
        bool _dataLoaded;
        bool _isLoading;
        /// <summary>
        /// Shared by every GetItems call: each call cancels the previous source and installs its
        /// own, so only the latest call holds an uncancelled token.
        /// </summary>
        CancellationTokenSource _cts;
        /// <summary>
        /// Completed by CloseEditOverlay; the awaiting Show...Async call resumes with true for save
        /// and false for close.
        /// </summary>
        private TaskCompletionSource<bool> _editOverlayTcs;
        private ItemEditView _itemEditViewOverlay;
        private ItemHistoryView _itemHistoryViewOverlay;

        /// <summary>
        /// True while a search that got past its debounce delay is running; only the newest search
        /// clears it.
        /// </summary>
        private bool isSearching;
        public bool IsSearching
        {
            get => isSearching;
            set { isSearching = value; OnPropertyChanged(nameof(IsSearching)); }
        }

        private int resultCount;
        public int ResultCount
        {
            get => resultCount;
            set { resultCount = value; OnPropertyChanged(nameof(ResultCount)); }
        }

        private string searchElapsed;
        public string SearchElapsed
        {
            get => searchElapsed;
            set { searchElapsed = value; OnPropertyChanged(nameof(SearchElapsed)); }
        }


        /// <summary>
        /// Debounced search shared by all triggers. With isInputNumber true it does an exact
        /// barcode or item number lookup; with false it does a filtered search by text, group,
        /// producer and category. A call arriving within KeyUpWaitingTime of the previous one
        /// cancels it, so typing "abc" quickly runs one search for "abc" instead of three.
        /// </summary>
        private async Task GetItems(bool isInputNumber)
        {
            // cancel the previous search
            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            try
            {
                // debounce: wait; if cancelled in meantime, exit
                await Task.Delay(Pos_dk.Helper.GlobalInfo.KeyUpWaitingTime, token);

                // Set only after the delay, so calls cancelled while waiting never flip the busy
                // flag.
                IsSearching   = true;
                var stopwatch = Stopwatch.StartNew();

                // Rows are cleared before the repository call, so the grid stays empty while
                // results load.
                Items.Clear();

                if (isInputNumber)
                {
                    var list = await _getData.ItemByBarcodeOrItemNoAsync(SearchText);
                    // The repository call receives no token, so a newer search cannot abort it;
                    // this check throws away its results instead of appending them to the newer
                    // search's rows.
                    if (!token.IsCancellationRequested)
                    {
                        Items.AddRange(list);
                        // Selecting the search text lets the next typed entry replace the old one.
                        textBoxSearchItem.SelectAll();
                        ResultCount = list.Count;
                    }
                }
                else
                {
                    // Matched on Header, not Key, so renaming the "Quantity" header in
                    // ToggleableColumns changes this lookup. The column's visibility is what gets
                    // passed to the repository as showQuantity.
                    var quantityColumn = ToggleableColumns.FirstOrDefault(x => x.Header == "Quantity");
                    var showQuantity = false;
                 
                    if (quantityColumn.Item2.Visibility == Visibility.Visible)
                    {
                        showQuantity = true;
                    }

                    // Null selections pass a null Id; the "All" entries pass Id 0.
                    var list = await _getData.VarelagerFilterAsync(
                        SearchText ?? string.Empty,
                        SelectedGroup?.Id,
                        SelectedProducer?.Id,
                        SelectedCategory?.Id,
                        showQuantity);

                    if (!token.IsCancellationRequested)
                    {
                        Items.AddRange(list);
                        ResultCount = list.Count;

                        if (showQuantity)
                        {
                            // A parse failure is swallowed; if it happens in the second sum,
                            // InventoryValue keeps the non-weight total already assigned.
                            try
                            {
                                // Rows with zero or negative quantity are left out. Non-weight
                                // rows count quantity times cost price, and weight rows divide the
                                // cost price by 1000. For example, 3 pieces at 10 give 30 and 2500
                                // weight units at 40 give 2500 × 40 / 1000 = 100, so
                                // InventoryValue ends at 130. Cost price goes through ToString and
                                // decimal.Parse, with null read as 0.
                                InventoryValue = list
                                    .Where(x => x.Quantity > 0 && x.UnitId != (int)Enums.SupportedUnits.Weight)
                                    .Sum(x => (decimal)x.Quantity * decimal.Parse(x.CostPrice?.ToString() ?? "0"));

                                InventoryValue += list
                                    .Where(x => x.Quantity > 0 && x.UnitId == (int)Enums.SupportedUnits.Weight)
                                    .Sum(x => (decimal)x.Quantity * (decimal.Parse(x.CostPrice?.ToString() ?? "0") / 1000));
                            }
                            catch (Exception)
                            {
                            }
                        }


                    }
                }

                if (!token.IsCancellationRequested)
                {
                    // The time covers clearing, fetching and totalling but not the debounce delay,
                    // shown with two decimals; for example 1.234 seconds shows as "1.23 s".
                    SearchElapsed = $"{stopwatch.Elapsed.TotalSeconds:0.00} s";
                }
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
            catch (Exception ex)
            {
                // Other errors are only logged; the grid keeps whatever had already been added.
                GlobalInfo.WriteLog("GetItems", "ItemListView", ex.Message);
            }
            finally
            {
                // A cancelled call leaves IsSearching alone, because the newer call that cancelled
                // it now owns the flag.
                if (!token.IsCancellationRequested)
                {
                    IsSearching = false;
                }
            }
        }

        /// <summary>
        /// Builds the repositories, starts loading column visibility without awaiting it,
        /// subscribes to Messenger string messages and binds to itself; the filter lists load on
        /// the first Loaded event.
        /// </summary>
        public ItemListView()
        {
            InitializeComponent();
            this._getData = new Repository.GetData();
            this._deleteData = new Repository.DeleteData();
            this._addData = new Repository.AddData();
            searchText = string.Empty;
            gf = new GlobalFunctions();
            // Not awaited, so columns may change visibility after the first render, and an
            // exception from this load is not observed here.
            _ = ApplySavedColumnVisibility();
            if (!_isRegistered)
            {
                // Any string message reaches RereshItemList, which reacts only to
                // "RefreshItemList".
                Helper.Messenger.Register<string>(this, RereshItemList);
                _isRegistered = true;
            }
            // The control is its own DataContext, which is why the properties above raise
            // PropertyChanged.
            DataContext = this;

            Loaded += async (_, _) =>
            {
                if (_dataLoaded || _isLoading) return;
                _isLoading = true;
                try
                {
                    await LoadDataAsync();
                    // Set only after success, so if LoadDataAsync throws, the next Loaded event
                    // tries again.
                    _dataLoaded = true;
                }
                finally
                {
                    _isLoading = false;
                }
            };
        }

        /// <summary>
        /// Runs the debounced filtered search, so a refresh message arriving while the user types
        /// merges with that search.
        /// </summary>
        private async void RereshItemList(string obj)
        {
            if (obj == "RefreshItemList")
            {
                await GetItems(false);
            }
        }

        /// <summary>
        /// Disables the whole control while the language texts and the three filter lists load, and
        /// re-enables it even if loading throws. The lists load one after another; each Get method
        /// catches and logs its own errors, so one failed list does not stop the others.
        /// </summary>
        private async Task LoadDataAsync()
        {
            try
            {
                IsEnabled = false;
                this.messageName = await Helper.Language.GetUserLanguage(
                    userControl: this,
                    ucName: "VareOpretning",
                    userlanguage: "");

                await GetGroups();
                await GetCategories();
                await GetProducers();

            }
            finally
            {
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Search routine with the same debounce and cancellation pattern as GetItems, but it does
        /// not update IsSearching, ResultCount or SearchElapsed, and it computes InventoryValue for
        /// every filtered result set whatever the Quantity column shows.
        /// </summary>
        private async Task GetItemsOld(bool isInputNumber)
        {

            _cts?.Cancel();
            _cts = new CancellationTokenSource();
            var token = _cts.Token;

            try
            {
                await Task.Delay(Pos_dk.Helper.GlobalInfo.KeyUpWaitingTime, token);

                Items.Clear();

                if (isInputNumber)
                {
                    var list = await _getData.ItemByBarcodeOrItemNoAsync(SearchText);
                    if (!token.IsCancellationRequested)
                    {
                        Items.AddRange(list);
                        textBoxSearchItem.SelectAll();
                    }
                    return;
                }
                else
                {
                    var quantityColumn = ToggleableColumns.FirstOrDefault(x => x.Header == "Quantity");
                    var showQuantity = false;

                    if (quantityColumn.Item2.Visibility == Visibility.Visible)
                    {
                        showQuantity = true;
                    }

                    var list = await _getData.VarelagerFilterAsync(SearchText ?? string.Empty, SelectedGroup?.Id, SelectedProducer?.Id, SelectedCategory?.Id, showQuantity);
                    if (!token.IsCancellationRequested)
                    {
                        Items.AddRange(list);

                        try
                        {
                            this.InventoryValue = list.Where(x => x.Quantity > 0 && x.UnitId != (int)Enums.SupportedUnits.Weight).Sum(x => (decimal)x.Quantity * decimal.Parse(x.CostPrice.ToString()));
                            this.InventoryValue += list.Where(x => x.Quantity > 0 && x.UnitId == (int)Enums.SupportedUnits.Weight).Sum(x => (decimal)x.Quantity * (decimal.Parse(x.CostPrice.ToString()) / 1000));
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
            catch (OperationCanceledException) { /* ignored */ }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetItems", "ItemListView", ex.Message);
            }
        }

        /// <summary>
        /// Fetches first and only then rebuilds Groups, so a failed fetch leaves the previous list.
        /// "All" (Id 0) comes first, then every repository group except one named "Offer", and
        /// "All" is selected through the backing field so no search starts.
        /// </summary>
        private async Task GetGroups()
        {
            try
            {
                var lst = await _getData.GroupsAsync("");

                this.Groups.Clear();

                this.Groups.Add(new GroupModel() { Id = 0, Name = "All" });
                foreach (var item in lst)
                {
                    if (item.Name != "Offer")
                    {
                        this.Groups.Add(new GroupModel() { Id = item.Id, Name = item.Name });
                    }

                }
                this.selectedGroup = this.Groups?.FirstOrDefault();
                OnPropertyChanged("SelectedGroup");
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetGroups", "ItemListView", ex.Message);
            }
        }

        /// <summary>
        /// Clears before fetching, so if ProducersAsync throws, the list holds only the "All" entry
        /// and the selection is not reset.
        /// </summary>
        async Task GetProducers()
        {
            try
            {
                Producers.Clear();

                Producers.Add(new ProducerModel() { Id = 0, Name = "All" });


                foreach (var item in await _getData.ProducersAsync())
                {
                    Producers.Add(new ProducerModel() { Id = item.Id, Name = item.Name });
                }

                this.selectedProducer = this.Producers?.FirstOrDefault();
                OnPropertyChanged("SelectedProducer");
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetProducers", "ItemListView", ex.Message);
            }
        }

        /// <summary>
        /// Same shape as GetProducers: "All" with Id 0 first, repository categories after, and a
        /// failed fetch leaves only "All".
        /// </summary>
        async Task GetCategories()
        {
            try
            {

                Categories.Clear();

                Categories.Add(new CategoryModel() { Id = 0, Name = "All" });

                foreach (var item in await _getData.CategoriesAsync(""))
                {
                    Categories.Add(new CategoryModel() { Id = item.Id, Name = item.Name });
                }

                this.selectedCategory = this.Categories?.FirstOrDefault();
                OnPropertyChanged("SelectedCategory");
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetCategories", "ItemListView", ex.Message);
            }
        }

        /// <summary>
        /// Blocked only when an "Item" rights entry exists with Tab1 false; with no such entry, the
        /// null-conditional comparison is false and editing goes ahead.
        /// </summary>
        private async void btnEditItem_Click(object sender, RoutedEventArgs e)
        {
            var rights = GlobalInfo.UserRights.FirstOrDefault(x => x.MenuName == "Item");

            if (rights?.Tab1 == false)
            {
                MessageBoxCustom messageBoxCustom = new MessageBoxCustom("You don’t have access rights to edit item", MessageType.Warning, MessageButtons.Ok);
                messageBoxCustom.ShowDialog();

                return;
            }

            // Hides the main window's on-screen keyboard, when that window is a Master, before the
            // overlay covers the list.
            var master = Application.Current.MainWindow as Master;
            master?.HideKeyboard();

            var btn = (sender as Button);
            // The row's item Id arrives through CommandParameter and is converted with
            // TryParse.ReturnIntFromText.
            var id = btn.CommandParameter.ToString();

            // The awaited saved-or-closed result is not used by this handler.
            await ShowEditItemOverlayAsync("", TryParse.ReturnIntFromText(id), isCopyItem: false);
        }

        /// <summary>
        /// Shows one overlay at a time. OverlayHost is emptied, the edit view is added and made
        /// visible, and the returned task finishes only when the view raises SaveClicked (true) or
        /// CloseClicked (false). The empty barcode and isHistoryData false are passed straight to
        /// ItemEditView.
        /// </summary>
        private async Task<bool> ShowEditItemOverlayAsync(string barcode,int itemId, bool isCopyItem)
        {
            _editOverlayTcs = new TaskCompletionSource<bool>();

            _itemEditViewOverlay = new ItemEditView(barcode, itemId, isHistoryData: false, 0, true, isCopyItem);
            _itemEditViewOverlay.SaveClicked += (_, _) => CloseEditOverlay(true);
            _itemEditViewOverlay.CloseClicked += (_, _) => CloseEditOverlay(false);

            OverlayHost.Children.Clear();
            OverlayHost.Children.Add(_itemEditViewOverlay);
            OverlayHost.Visibility = Visibility.Visible;

            return await _editOverlayTcs.Task;
        }

        /// <summary>
        /// History variant of the overlay: the view only raises CloseClicked, so its task completes
        /// with false.
        /// </summary>
        private async Task<bool> ShowItemHistoryViewlayAsync(List<ItemModel> histories)
        {
            _editOverlayTcs = new TaskCompletionSource<bool>();

            _itemHistoryViewOverlay = new ItemHistoryView(histories);
            _itemHistoryViewOverlay.CloseClicked += (_, _) => CloseEditOverlay(false);

            OverlayHost.Children.Clear();
            OverlayHost.Children.Add(_itemHistoryViewOverlay);
            OverlayHost.Visibility = Visibility.Visible;

            return await _editOverlayTcs.Task;
        }

        /// <summary>
        /// Shared close path for both overlays. It empties and collapses the host, drops both view
        /// references and completes the pending task. TrySetResult does not throw if the task is
        /// already complete, and clearing the field leaves the next overlay to create a fresh
        /// source.
        /// </summary>
        private void CloseEditOverlay(bool saved)
        {
            OverlayHost.Children.Clear();
            OverlayHost.Visibility = Visibility.Collapsed;

            _itemEditViewOverlay = null;
            _itemHistoryViewOverlay = null;
            _editOverlayTcs?.TrySetResult(saved);
            _editOverlayTcs = null;
        }

        /// <summary>
        /// A left click opens the image's own context menu, normally opened by right click, and
        /// marks the event handled so it stops routing.
        /// </summary>
        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                var image  = sender as Image;
                image.ContextMenu.IsOpen = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// The names passed in must match the property names exactly, or bound controls do not
        /// refresh.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Needs two permissions: Tab1 on the "Item" menu rights and an enabled DeleteItem user
        /// function; if either is missing, a warning is shown and the handler stops. After Yes, the
        /// item is deleted by Id and the list reloads through the debounced filtered search. Any
        /// exception is logged and shown in an error box.
        /// </summary>
        private async void btnDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                var rights = GlobalInfo.UserRights.FirstOrDefault(x => x.MenuName == "Item");


                if (rights.Tab1 == false)
                {
                    MessageBoxCustom messageBoxCustom1 = new MessageBoxCustom("You don’t have access rights to delete item", MessageType.Warning, MessageButtons.Ok);
                    messageBoxCustom1.ShowDialog();

                    return;
                }

                var checkRights = GlobalInfo.UserFunctionRights.Any(x => x.IsEnable == true && x.UserFunctionId == (int)Enums.SupportedUserFunctions.DeleteItem);
                if (!checkRights)
                {
                    MessageBoxCustom messageBoxCustom1 = new MessageBoxCustom("You don’t have access rights to delete item", MessageType.Warning, MessageButtons.Ok);
                    messageBoxCustom1.ShowDialog();

                    return;
                }

                var btn = (sender as Button);
                var id = btn.CommandParameter.ToString();

                // The row is looked up in the current Items only to put its Modelnr in the
                // confirmation text.
                var item = Items.FirstOrDefault(x => x.Id == TryParse.ReturnIntFromText(id));

                var window = new MessageBoxCustom(messageBoxText: "Are you sure you want to delete (" + item.Modelnr + ")?_", messageBoxType: MessageType.Confirmation, button: MessageButtons.YesNo).ShowDialog();
                if (window.Value == true)
                {
                    await this._deleteData.ItemAsync(TryParse.ReturnIntFromText(id));
                    await GetItems(false);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("btnDeleteItem_Click", "ItemListView", ex.Message);
                MessageBoxCustom messageBoxCustom = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBoxCustom.ShowDialog();
            }
        }

        /// <summary>
        /// Enter runs the exact barcode or item number lookup on whatever is in the box, including
        /// text the setter would search by name.
        /// </summary>
        private async void textBoxSearchItem_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                await GetItems(true);
            }
        }

        /// <summary>
        /// Loads the histories of the clicked item; an empty or null result shows a plain message
        /// box instead of an empty overlay.
        /// </summary>
        private async void BtnGetLogData_Click(object sender, RoutedEventArgs e)
        {
            var btn = (sender as Button);
            var id = btn.CommandParameter.ToString();

            var lst = await _getData.ItemHistoriesAsync(TryParse.ReturnIntFromText(id));
            if (lst == null || !lst.Any())
            {
                MessageBox.Show("No logs to display.");
                return;
            }

            await ShowItemHistoryViewlayAsync(lst);
        }

        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Runs the filtered search through the same debounce delay, even for digit-first text.
            await GetItems(false);
        }

        private void textBoxSearchItem_GotFocus(object sender, RoutedEventArgs e)
        {
            // Selection is deferred at Background priority so the mouse click that gave focus is
            // processed first; selecting at once would be undone when the click places the caret.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ((TextBox)sender).SelectAll();
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// On touch, the first tap only focuses the box and is marked handled so it does not also
        /// place the caret; later taps behave normally.
        /// </summary>
        private void TextBox_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            var tb = (TextBox)sender;
            if (!tb.IsKeyboardFocusWithin)
            {
                e.Handled = true;
                tb.Focus();
            }
        }

        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Selects all after keyboard focus, deferred at Input priority so the focus change
            // finishes first.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ((TextBox)sender).SelectAll();
            }), System.Windows.Threading.DispatcherPriority.Input);
        }

        /// <summary>
        /// A new array is built on each access. Key is the name saved per computer and stored in
        /// the checkbox Tag, Column is the grid column from XAML, and Header is the chooser label;
        /// GetItems looks up the quantity column by Header.
        /// </summary>
        private (string Key, DataGridColumn Column, string Header)[] ToggleableColumns => new[]
        {
            ("Barcode", (DataGridColumn)DataGridTextColumnBarcode, "Barcode"),
            ("ModelNo", DataGridTextColumnModelNo, "Name"),
            ("Description", DataGridTextColumnDescription, "Description"),
            ("CostPrice", DataGridTextColumnCostPrice, "Cost price"),
            ("Price", DataGridTextColumnPrice, "Price"),
            ("Quantity", DataGridTextColumnQuantity, "Quantity"),
            ("Weight", DataGridTextColumnWeight, "Weight"),
            ("VolumeLiter", DataGridTextColumnVolumeLiter, "Volume (L)"),
            ("Comment", DataGridTextColumnComment, "Comment"),
            ("Ingredients", DataGridTextColumnIngredients, "Ingredients"),
            ("Passage", DataGridTextColumnPassage, "Passage"),
            ("Row", DataGridTextColumnRow, "Row"),
            ("ColumnNo", DataGridTextColumnColumnNo, "Column"),
            ("GroupName", DataGridTextColumnGroupName, "Group"),
            ("CategoryName", DataGridTextColumnCategoryName, "Category"),
            ("ProducerName", DataGridTextColumnProducerName, "Producer"),
            ("UnitName", DataGridTextColumnUnitName, "Unit"),
            ("TaxPercent", DataGridTextColumnTaxPercent, "Tax %"),
            ("OfferId", DataGridTextColumnOfferId, "Offer Id"),
            ("SpecialPrice1", DataGridTextColumnSpecialPrice1, "Special price 1"),
            ("SpecialPrice2", DataGridTextColumnSpecialPrice2, "Special price 2"),
            ("SpecialPrice3", DataGridTextColumnSpecialPrice3, "Special price 3"),
            ("SpecialPrice4", DataGridTextColumnSpecialPrice4, "Special price 4"),
            ("SpecialPrice5", DataGridTextColumnSpecialPrice5, "Special price 5"),
            ("SpecialPrice6", DataGridTextColumnSpecialPrice6, "Special price 6"),
            ("SpecialPrice7", DataGridTextColumnSpecialPrice7, "Special price 7"),
            ("SpecialPrice8", DataGridTextColumnSpecialPrice8, "Special price 8"),
            ("SpecialPrice9", DataGridTextColumnSpecialPrice9, "Special price 9"),
            ("SpecialPrice10", DataGridTextColumnSpecialPrice10, "Special price 10"),
            ("Dato", DataGridTextColumnDato, "Created"),
            ("IsUploadedToCloud", DataGridCheckBoxColumnIsUploadedToCloud, "Uploaded")
        };

        /// <summary>
        /// Reads saved visibility for this ComputerId and applies it by Key; columns with no saved
        /// row keep their XAML visibility. ToDictionary throws if the repository returns the same
        /// ColumnName twice.
        /// </summary>
        private async Task ApplySavedColumnVisibility()
        {
            var computerId = GlobalInfo.ComputerId;
            var savedVisibilities = await _getData.ItemListColumnVisibilityAsync(computerId);
            var visibilityLookup = savedVisibilities.ToDictionary(s => s.ColumnName, s => s.IsVisible);

            foreach (var entry in ToggleableColumns)
            {
                if (!visibilityLookup.TryGetValue(entry.Key, out var visible))
                {
                    continue;
                }

                entry.Column.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Builds the checkbox list on the first click only, then toggles the popup on every click.
        /// IsChecked is set in the initializer before the Changed handlers are attached, so
        /// building the list saves nothing.
        /// </summary>
        private void BtnColumnChooser_Click(object sender, RoutedEventArgs e)
        {
            if (stackPanelColumnChooser.Children.Count == 0)
            {
                foreach (var entry in ToggleableColumns)
                {
                    var checkBox = new CheckBox
                    {
                        Content = entry.Header,
                        IsChecked = entry.Column.Visibility == Visibility.Visible,
                        Margin = new Thickness(4),
                        Tag = entry.Key
                    };
                    checkBox.Checked += ColumnCheckBox_Changed;
                    checkBox.Unchecked += ColumnCheckBox_Changed;
                    stackPanelColumnChooser.Children.Add(checkBox);
                }
            }

            popupColumnChooser.IsOpen = !popupColumnChooser.IsOpen;
        }

        /// <summary>
        /// Applies the change to the grid and saves it for this ComputerId. Showing or hiding
        /// Quantity does not rerun the search, so quantities and InventoryValue catch up on the
        /// next search.
        /// </summary>
        private async void ColumnCheckBox_Changed(object sender, RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;
            var key = (string)cb.Tag;
            var entry = ToggleableColumns.First(c => c.Key == key);

            entry.Column.Visibility = cb.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            await _addData.SaveItemListColumnVisibilityAsync(GlobalInfo.ComputerId, key, cb.IsChecked == true);
        }     

        /// <summary>
        /// Checks only the "Item" Tab1 right and asks for confirmation using the item's Modelnr,
        /// adding a barcode reminder when the source item has a barcode. It then opens the edit
        /// overlay with isCopyItem true.
        /// </summary>
        private async void btnCopyItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var rights = GlobalInfo.UserRights.FirstOrDefault(x => x.MenuName == "Item");

                if (rights.Tab1 == false)
                {
                    MessageBoxCustom messageBoxCustom = new MessageBoxCustom("You don’t have access rights to copy item", MessageType.Warning, MessageButtons.Ok);
                    messageBoxCustom.ShowDialog();

                    return;
                }

                var btn = (sender as Button);
                var id = btn.CommandParameter.ToString();


                var item = Items.FirstOrDefault(x => x.Id == TryParse.ReturnIntFromText(id));

                var barcodeMessage = string.IsNullOrWhiteSpace(item.Stregkode)
                        ? ""
                        : "Please remember to change the item barcode for the new item.";

                var window = new MessageBoxCustom(
                    messageBoxText: "Do you want to copy item (" + item.Modelnr + ")?\n\n" + barcodeMessage,
                    messageBoxType: MessageType.Confirmation,
                    button: MessageButtons.YesNo).ShowDialog();

                // Only a true dialog result continues; false or null stop here.
                if (window == true)
                {
                    var master = Application.Current.MainWindow as Master;
                    master?.HideKeyboard();

                    await ShowEditItemOverlayAsync("", TryParse.ReturnIntFromText(id), isCopyItem: true);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("btnCopyItem_Click", "ItemListView", ex.Message);
                MessageBoxCustom messageBoxCustom = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBoxCustom.ShowDialog();
            }
        }
    }
}
