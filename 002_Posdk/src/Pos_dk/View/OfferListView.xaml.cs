/*
 * Lists item offers grouped per offer Id, with a free-text search and a past/current/future
 * filter. GetItems fetches the matching offers through GetData, keeps the flat rows in Items and
 * builds one OfferGroupModel per Id into the cached _allGroups. ApplyStatusFilter then projects
 * that cache into the bound Groups collection, so changing the filter never refetches. Fetches
 * start from the debounced SearchText setter, Enter in the search box, the search button, a
 * delete, or a "RefreshOfferList" message. A request made while a fetch is running sets
 * reloadPending, and the fetch runs once more when it ends.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input; // for mouse cursor

namespace Pos_dk.View
{
    #region OfferGroupModel
    /// <summary>
    /// One offer and its rows. The price and dates come from the first row of the group. Only
    /// IsExpanded raises change notifications; the other properties are set once when GetItems
    /// builds the group.
    /// </summary>
    public class OfferGroupModel : INotifyPropertyChanged
    {
        public int? Id { get; set; }
        public string OfferPrice { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public ObservableCollection<OfferModel> Items { get; set; } = new ObservableCollection<OfferModel>();
        private bool isExpanded;

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { isExpanded = value; RaisePropertyChanged("IsExpanded"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
    #endregion

    public partial class OfferListView : UserControl, INotifyPropertyChanged
    {
        #region Repositories

        private readonly GetData _getData;
        private readonly UpdateData _updateData;
        #endregion
        #region Search Handling
        /// <summary>
        /// Belongs to the most recent debounce wait; each new call to DebouncedSearch cancels it
        /// and installs its own.
        /// </summary>
        private CancellationTokenSource _searchDebounceCts;
        #endregion

        #region Registration / Loading
        private bool _isRegistered;
        private bool _dataLoaded;
        private bool _isLoading;
        #endregion





        public OfferListView()
        {
            InitializeComponent();
            _getData = new GetData();
            _updateData = new UpdateData();
            _searchText = string.Empty;
            if (!_isRegistered)
            {
                // Subscribes to string messages; RereshItemList reacts only to "RefreshOfferList"
                // and ignores any other text.
                Messenger.Register<string>(this, RereshItemList);
                _isRegistered = true;
            }
            messageName = new Dictionary<string, string>();
            this._items = new ObservableCollection<OfferModel>();
            Items = new ObservableCollection<OfferModel>();


            DataContext = this;
            // Loaded can fire again when the control is re-added to the visual tree, so the two
            // flags make the language load run once and never overlap. If LoadDataAsync throws,
            // _dataLoaded stays false and the next Loaded tries again; the finally block always
            // clears _isLoading.
            Loaded += async (s, e) =>
            {
                if (_dataLoaded || _isLoading)
                {
                    return;
                }
                _isLoading = true;
                try
                {
                    await LoadDataAsync();
                    _dataLoaded = true;
                }
                finally
                {
                    _isLoading = false;
                }
            };
        }
        private async void RereshItemList(string obj)
        {
            if (obj == "RefreshOfferList")
            {
                await GetItems();
            }
        }
        private Dictionary<string, string> messageName;
        #region Offer Items
        private ObservableCollection<OfferModel> _items;
        public ObservableCollection<OfferModel> Items
        {
            get => _items;
            set { _items = value; OnPropertyChanged(nameof(Items)); }
        }


        #endregion
        #region Search Text (with debounce)
        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set
            {
                // Null is stored as an empty string, so the checks below and GetItems never see
                // null.
                _searchText = value ?? string.Empty;
                OnPropertyChanged(nameof(SearchText));
                // Trigger debounce only if empty or not starting with a digit
                if (_searchText.Length == 0 || (_searchText.Length > 0 && !char.IsDigit(_searchText[0])))
                {
                    // For example, "milk" and an emptied box start the debounced search, while
                    // "123" does not and waits for Enter or the search button. The returned task
                    // is not awaited, so the setter returns at once.
                    _ = DebouncedSearch();
                }
            }
        }
        #endregion

        #region Font Size
        public double DataGridFontSize
        {
            get
            {
                // Uses the configured size only when it is above 6, otherwise 12. A setting of 14
                // gives 14 and 5 gives 12. A missing CompanyInfo or Computer makes the comparison
                // false and also gives 12.
                return GlobalInfo.CompanyInfo?.Computer?.DataGridSize > 6 ? GlobalInfo.CompanyInfo?.Computer?.DataGridSize ?? 12 : 12;
            }
            set
            {
                // The assigned value is ignored; setting the property only makes bindings read the
                // getter again.
                OnPropertyChanged(nameof(DataGridFontSize));
            }
        }

        #endregion

        #region Data Loading

        private async Task LoadDataAsync()
        {
            try
            {
                // The control is disabled while the "Tilbud" language texts load, and the finally
                // block re-enables it even on failure. Offers themselves are fetched only by
                // GetItems, not here.
                IsEnabled = false;
                this.messageName = await Helper.Language.GetUserLanguage(this, "Tilbud", "");

            }
            finally
            {
                IsEnabled = true;
            }
        }
        private async Task DebouncedSearch()
        {
            // Cancelling the previous source makes its pending Task.Delay throw, so only the
            // newest call survives the wait. For example, typing "a" then "b" within
            // KeyUpWaitingTime cancels the first wait, and only the second call fetches, with
            // SearchText "ab".
            _searchDebounceCts?.Cancel();
            var local = new CancellationTokenSource();
            _searchDebounceCts = local;
            try
            {
                await Task.Delay(GlobalInfo.KeyUpWaitingTime, local.Token);
            }
            catch (TaskCanceledException) { return; }
            // Catches a cancellation that arrives just as the delay completes.
            if (local.Token.IsCancellationRequested) return;
            await GetItems();
        }
        private bool isChanging = false;
        private bool reloadPending;
        private async Task GetItems()
        {

            // Re-entry guard: a call made while a fetch is in progress returns at once, and the
            // fetch runs once more when it ends, so the latest SearchText is read.
            if (isChanging)
            {
                reloadPending = true;
                return;
            }
            isChanging = true;
            reloadPending = false;
            Mouse.OverrideCursor = Cursors.Wait; // show wait cursor
            try
            {


            // Clearing before the await leaves the flat list empty while the fetch runs.
            this.Items.Clear(); // flush current rows


            // The search text goes first and an empty string second. Items then receives every
            // returned row, regardless of the status filter.
            var itemsFromDb = await _getData.VarelagerOfferAsync(SearchText ?? string.Empty, "");
            Items.AddRange(itemsFromDb);
            // Groups sort future first (key 0), then current (1), then past (2), and by start date
            // within each. With today the 10th, an offer starting the 15th, one running from the
            // 1st to the 20th and one that ended the 5th come out in that order. All rows with a
            // null Id form a single group. Each group's expansion starts from IsAllGroupsExpanded.
            DateTime today = DateTime.Today;
            // Grupper deres varer efter Tilbuds-Id og sorter efter status
            _allGroups = itemsFromDb
                .GroupBy(o => o.Id)
                .Select(g => new OfferGroupModel
                {
                    Id = g.Key,
                    OfferPrice = g.First().OfferPrice,
                    StartDate = g.First().StartDate,
                    EndDate = g.First().EndDate,
                    IsExpanded = IsAllGroupsExpanded,
                    Items = new ObservableCollection<OfferModel>(g)
                })
                .OrderBy(gr => gr.StartDate.Date > today ? 0 : (gr.EndDate.Date < today ? 2 : 1))
                .ThenBy(gr => gr.StartDate)
                .ToList();
            // Updates Groups from the fresh cache using whichever filter is currently selected.
            ApplyStatusFilter();
            }
            finally
            {
                isChanging = false;
                Mouse.OverrideCursor = null; // restore cursor
            }
            if (reloadPending)
            {
                reloadPending = false;
                await GetItems();
            }
        }
        #endregion

        private ObservableCollection<OfferGroupModel> groups = new ObservableCollection<OfferGroupModel>();
        /// <summary>
        /// Unfiltered groups from the last fetch; ApplyStatusFilter reads this cache each time the
        /// filter changes.
        /// </summary>
        private List<OfferGroupModel> _allGroups = new List<OfferGroupModel>();

        public ObservableCollection<OfferGroupModel> Groups
        {
            get => groups;
            set { groups = value; OnPropertyChanged(nameof(Groups)); }
        }



        private void ApplyStatusFilter()
        {


            // Default: all
            System.Collections.Generic.IEnumerable<OfferGroupModel> filtered = _allGroups;
            // All skips the Where entirely. The others compare whole days only, with both ends
            // inclusive for Current. An offer ending today is Current, not Old, and one starting
            // tomorrow is Future.
            if (Offer_FilterType != OfferFilterType.All)
            {
                DateTime today = DateTime.Today;
                filtered = filtered.Where(gr =>
                {
                    switch (Offer_FilterType)
                    {
                        case OfferFilterType.Old:
                            return gr.EndDate.Date < today; // gamle kun afsluttede tilbud
                        case OfferFilterType.Current:
                            return gr.StartDate.Date <= today && gr.EndDate.Date >= today;
                        case OfferFilterType.Future:
                            return gr.StartDate.Date > today;
                        default:
                            return true;
                    }
                });
            }
            // A new collection is assigned rather than the old one being edited, so the Groups
            // setter raises PropertyChanged and the view rebinds. The collection constructor also
            // runs the deferred Where at this point.
            this.Groups = new ObservableCollection<OfferGroupModel>(filtered);
        }



        private void btnEditItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string s = (sender as Button).CommandParameter.ToString();
            // Sends the button's CommandParameter under the key "item", on no channel.
            Messenger.Send<Dictionary<string, string>>(new Dictionary<string, string>
            {{"item" ,s }}, channel: null);
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left click opens the image's context menu, which otherwise opens on right click;
            // setting Handled stops the click from routing further.
            if (e.ChangedButton == MouseButton.Left)
            {
                (sender as Image).ContextMenu.IsOpen = true;
                e.Handled = true;
            }
        }
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion





        private async void textBoxSearchItem_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {

                // Enter fetches at once for any text, including text starting with a digit,
                // without waiting for the debounce.
                await GetItems();
            }
        }
        private async void btnDeleteItemOffer_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            // The id comes from the button's CommandParameter. ItemOfferAsync is called with that
            // id and 0, and the list is reloaded while the progress dialog is open.
            int id = int.Parse((sender as Button).CommandParameter.ToString());
            await _updateData.ItemOfferAsync(id, 0);
            await GetItems();
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        private void btnEditItemOffer_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            int id = int.Parse((sender as Button).CommandParameter.ToString());
            // For example, id 42 sends "TabItemCreateOffer-42". Parsing to int first means the
            // message always carries a plain integer.
            Messenger.Send<string>("TabItemCreateOffer-" + id.ToString());
        }


        /// <summary>
        /// The enum values for the filter selector to bind to.
        /// </summary>
        public Array OfferFilterOptions => Enum.GetValues(typeof(OfferFilterType));
        public enum OfferFilterType { All, Old, Current, Future }
        private OfferFilterType offer_FilterType;
        public OfferFilterType Offer_FilterType
        {
            get => offer_FilterType;
            set
            {
                offer_FilterType = value;
                OnPropertyChanged(nameof(Offer_FilterType));
                // Refilters the cached groups with no new fetch; the default value All shows
                // everything.
                ApplyStatusFilter();
            }
        }
        /// <summary>
        /// New groups built by GetItems take this value; existing groups change only through
        /// CheckBoxExpandAll_CheckedChanged.
        /// </summary>
        private bool isAllGroupsExpanded = true;
        public bool IsAllGroupsExpanded
        {
            get => isAllGroupsExpanded;
            set { isAllGroupsExpanded = value; OnPropertyChanged(nameof(IsAllGroupsExpanded)); }
        }

        private void CheckBoxExpandAll_CheckedChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // Only the visible groups change. Groups hidden by the filter keep their old state
            // until the next fetch rebuilds them.
            foreach (OfferGroupModel gr in Groups)
            {
                gr.IsExpanded = IsAllGroupsExpanded;
            }
        }

        private void GroupDataGrid_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // The inner grid would otherwise consume the wheel. Marking it handled and re-raising
            // MouseWheel on the visual parent lets the parent element do the scrolling.
            e.Handled = true;
            var parent = System.Windows.Media.VisualTreeHelper.GetParent(sender as System.Windows.DependencyObject) as System.Windows.UIElement;
            if (parent != null)
                parent.RaiseEvent(new System.Windows.Input.MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
                {
                    RoutedEvent = System.Windows.UIElement.MouseWheelEvent,
                    Source = sender
                });
        }

        private async void btnSearch_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same immediate fetch as pressing Enter in the search box.
            await GetItems();
        }
    }
}
