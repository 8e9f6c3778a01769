/*
 * Builds and edits an item offer: a quantity, an offer price, a date range, the items it covers
 * and, on restaurant installations, weekly time slots. Items are added by typing into the search
 * box, which fills a suggestion list, picking a row or typing a number, and then pressing Enter or
 * the add button, which looks the item up and appends it to Items. Messenger messages can load an
 * existing offer into the form or open an item editor over the page. Save validates the form,
 * inserts or updates the offer, rewrites its schedules and links every listed item to it, then
 * clears the form and broadcasts "RefreshOfferList". The field _editOfferId is shared by these
 * steps and decides between insert and update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.Item;
using Pos_dk.Repository;

namespace Pos_dk.View.Item
{
    /// <summary>
    /// Interaction logic for OfferView.xaml
    /// </summary>
    public partial class OfferView : UserControl, INotifyPropertyChanged
    {
        GetData _getData;
        AddData _addData;
        UpdateData _updateData;
        GlobalFunctions gf;
        private bool _isRegistered;
        /// <summary>
        /// _dataLoaded and _isLoading stop the Loaded handler from loading twice, since WPF raises
        /// Loaded again each time the control is reattached to the visual tree.
        /// </summary>
        private bool _dataLoaded;
        private bool _isLoading;
        int quantity = 1;
        /// <summary>
        /// Id of the offer loaded for editing; 0 means Save inserts a new offer. It is set only by
        /// ItemsSearchByOfferId and reset to 0 after a save or a clear.
        /// </summary>
        int _editOfferId;
        /// <summary>
        /// Language texts for the "Tilbud" screen, filled by LoadDataAsync.
        /// </summary>
        Dictionary<string, string> messageName;
        TrulyObservableCollection<OfferModel> items;
        OfferModel selectedOffer;
        DateTime startDate = DateTime.Today;
        DateTime minDate = DateTime.Today;
        /// <summary>
        /// A new offer defaults to a one-week range, from today to seven days after today.
        /// </summary>
        DateTime endDate = DateTime.Today.AddDays(7);
        string searchText = string.Empty;
        string price;
        string itemNo;
        Visibility listVisibility = Visibility.Collapsed;
        /// <summary>
        /// Text of the highlighted suggestion row, split by GetSelectedRow at '|' into item number
        /// and display text.
        /// </summary>
        string selectedItem = string.Empty;
        ObservableCollection<string> searchItems;

        /// <summary>
        /// Weekly time slots the offer is valid for.
        /// Only relevant for restaurant POS installations.
        /// </summary>
        public ObservableCollection<OfferScheduleModel> Schedules { get; } = new ObservableCollection<OfferScheduleModel>();

        /// <summary>Days of week available when building the list of active days.</summary>
        public List<DayOfWeek> Days { get; } = Enum.GetValues(typeof(DayOfWeek)).Cast<DayOfWeek>().ToList();

        /// <summary>
        /// Default inputs for the next schedule slot; the two times are parsed by BtnAddSchedule
        /// only when a slot is added.
        /// </summary>
        DayOfWeek scheduleDay = DayOfWeek.Monday;
        string scheduleFrom = "12:00";
        string scheduleTo = "15:00";

        /// <summary>Initializes a new instance of the <see cref="OfferView"/> class.</summary>
        public OfferView()
        {
            InitializeComponent();
            _getData = new GetData();
            _addData = new AddData();
            _updateData = new UpdateData();
            gf = new GlobalFunctions();
            // String messages go to ItemsSearchByOfferId and dictionary messages go to
            // ItemEditByBarcode.
            if (!_isRegistered)
            {
                Messenger.Register<string>(this, ItemsSearchByOfferId);
                Messenger.Register<Dictionary<string, string>>(this, ItemEditByBarcode);
                _isRegistered = true;
            }
            items = new TrulyObservableCollection<OfferModel>();
            Items = new TrulyObservableCollection<OfferModel>();
            messageName = new Dictionary<string, string>();
            // The backing field must be non-null before the SelectedOffer setter runs, because the
            // setter unsubscribes from the current selectedOffer first.
            selectedOffer = new OfferModel();
            SelectedOffer = new OfferModel();
            searchItems = new ObservableCollection<string>();
            // The control is its own binding source, so XAML bindings resolve against these
            // properties and their PropertyChanged notifications.
            this.DataContext = this;

            Loaded += async (_, _) =>
            {
                // _dataLoaded is set only when LoadDataAsync finishes without throwing, so a
                // failed load is retried on the next Loaded event. The finally block clears
                // _isLoading either way.
                if (_dataLoaded || _isLoading) return;
                _isLoading = true;
                try
                {
                    await LoadDataAsync();
                    _dataLoaded = true;
                }
                finally { _isLoading = false; }
            };

            // Offer scheduling is a restaurant feature only.
            if (!GlobalInfo.CompanyInfo.Computer.IsRestaurant)
                cardSchedules.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Acts only on messages prefixed "TabItemCreateOffer-", whose remainder is the offer id;
        /// for example "TabItemCreateOffer-42" loads offer 42, while "RefreshOfferList" is ignored.
        /// Each returned row is one item of the offer, and the header values come from the first
        /// row. If nothing is found, the form is left empty and _editOfferId stays 0, so the next
        /// save creates a new offer.
        /// </summary>
        private async void ItemsSearchByOfferId(string offer)
        {
            try
            {
                if (offer.StartsWith("TabItemCreateOffer-"))
                {
                    string offerId = offer.Replace("TabItemCreateOffer-", "");
                    var l_Offer = await _getData.VarelagerOfferAsync("", offerId);
                    // The item list, the schedules and the edit id are cleared before the result
                    // is checked, so nothing from the previous offer stays mixed in.
                    Items.Clear();
                    Schedules.Clear();
                    _editOfferId = 0;
                    if (l_Offer.Count > 0)
                    {
                        // The id is parsed only after rows were found. Text that is not an integer
                        // throws here, and the catch below logs the error and shows it.
                        _editOfferId = int.Parse(offerId);
                        MinDate = DateTime.Today;
                        StartDate = l_Offer.FirstOrDefault().StartDate;
                        EndDate = l_Offer.FirstOrDefault().EndDate;
                        Quantity = l_Offer.FirstOrDefault().Quantity;
                        // The price is formatted with two decimals and then passes through the
                        // Price setter, which swaps '.' for ','.
                        Price = $"{l_Offer.FirstOrDefault().OfferPrice:0.00}";

                        foreach (var item in l_Offer)
                        {
                            // Id stays 0 on these rows; the link to the stock item is carried by
                            // ItemId, which is what Save and delete use. A blank description falls
                            // back to the item name.
                            Items.Add(new OfferModel
                            {
                                Id = 0,
                                Barcode = item.Barcode,
                                ItemNo = item.ItemNo ?? "",
                                Name = item.Name,
                                Description = string.IsNullOrWhiteSpace(item.Description) ? item.Name : item.Description,
                                ItemPrice = item.ItemPrice,
                                ItemId = item.ItemId
                            });
                        }

                        Schedules.Clear();
                        foreach (var schedule in await _getData.OfferScheduleAsync(_editOfferId))
                            Schedules.Add(schedule);

                        // Switches to the create tab so the loaded offer is shown for editing.
                        tabControl.SelectedValue = TabItemCreateOffer;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ItemsSearchByOfferId", "OfferView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Opens the item whose barcode the offer list sends under the key "item" in ItemEditView
        /// over the page. Save hides it and reloads the list; Close only hides it. Other
        /// dictionaries, and a barcode that matches no item, open nothing.
        /// </summary>
        private async void ItemEditByBarcode(Dictionary<string, string> keyValue)
        {
            if (!keyValue.ContainsKey("item"))
            {
                return;
            }

            try
            {
                var item = await _getData.ItemByIdentityAsync(keyValue["item"]);
                // An Id of 0 or less means no item matched the barcode, and the method returns
                // without any message.
                if (item.Id <= 0)
                {
                    return;
                }

                var itemEditView = new ItemEditView("", item.Id, false, 0L, true, false);
                itemEditView.SaveClicked += (_, _) => { CloseEditOverlay(); Messenger.Send<string>("RefreshOfferList"); };
                itemEditView.CloseClicked += (_, _) => CloseEditOverlay();
                // Clearing first keeps at most one editor in the overlay host.
                OverlayHost.Children.Clear();
                OverlayHost.Children.Add(itemEditView);
                OverlayHost.Visibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ItemEditByBarcode", "OfferView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Shared by the editor's Save and Close handlers; it removes the editor and hides the
        /// host.
        /// </summary>
        private void CloseEditOverlay()
        {
            OverlayHost.Children.Clear();
            OverlayHost.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Gets or sets the item offers.
        /// </summary>
        /// <value>The item offers.</value>
        public TrulyObservableCollection<OfferModel> Items
        {
            get
            {
                return items;
            }
            set
            {
                // A notification is raised only when a different collection instance is assigned;
                // changes inside the collection are reported by the collection itself.
                if (items != value)
                {
                    items = value;
                    RaisePropertyChanged("Items");
                }
            }
        }

        /// <summary>
        /// Gets or sets the selectd offer.
        /// </summary>
        /// <value>The selectd offer.</value>
        public OfferModel SelectedOffer
        {
            get
            {
                return selectedOffer;
            }
            set
            {
                // Null is ignored. The PropertyChanged subscription moves from the old offer to
                // the new one, so only the current offer's Id changes reach
                // SelectedOfferChildObjectValueChanged.
                if (selectedOffer != value && value != null)
                {
                    selectedOffer.PropertyChanged -= SelectedOfferChildObjectValueChanged;
                    selectedOffer = value;
                    selectedOffer.PropertyChanged += SelectedOfferChildObjectValueChanged;
                    RaisePropertyChanged("SelectedOffer");
                }
            }
        }

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>The start date.</value>
        public DateTime StartDate
        {
            get
            {
                return startDate;
            }
            set
            {
                startDate = value;
                RaisePropertyChanged("StartDate");
            }
        }

        /// <summary>
        /// Gets or sets the minimum date.
        /// </summary>
        /// <value>The minimum date.</value>
        public DateTime MinDate
        {
            get
            {
                return minDate;
            }
            set
            {
                minDate = value;
                RaisePropertyChanged("MinDate");
            }
        }

        /// <summary>
        /// Gets or sets the end date.
        /// </summary>
        /// <value>The end date.</value>
        public DateTime EndDate
        {
            get
            {
                return endDate;
            }
            set
            {
                endDate = value;
                RaisePropertyChanged("EndDate");
            }
        }

        /// <summary>
        /// Gets or sets the price.
        /// </summary>
        /// <value>The price.</value>
        public string Price
        {
            get
            {
                return price;
            }
            set
            {
                // Null becomes an empty string. Any other text has '.' replaced with ',' and is
                // passed together with the previous price to TryParse.AcceptDecimal, whose result
                // is stored.
                if (value == null)
                {
                    price = "";
                }
                else
                {
                    price = TryParse.AcceptDecimal(price, value?.Replace('.', ','));
                }
                RaisePropertyChanged("Price");
            }
        }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>The quantity.</value>
        public int Quantity
        {
            get
            {
                return quantity;
            }
            set
            {
                quantity = value;
                RaisePropertyChanged("Quantity");
            }
        }

        /// <summary>
        /// Gets or sets the item no.
        /// </summary>
        /// <value>The item no.</value>
        public string ItemNo
        {
            get
            {
                return itemNo;
            }
            set
            {
                itemNo = value;
                RaisePropertyChanged("ItemNo");
            }
        }

        /// <summary>
        /// Gets or sets the search text.
        /// </summary>
        /// <value>The search text.</value>
        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                // Runs only when the text changes. Suggestions are fetched only when the text
                // starts with a non-digit: "cola" searches, while "5701" does not and waits for
                // Enter to be added directly. Empty or whitespace text clears and hides the list.
                if (searchText != value)
                {
                    searchText = value;
                    if (value != "" && value?.Length > 0 && !char.IsDigit(value[0]))
                        ItemSearch();

                    if (string.IsNullOrWhiteSpace(value))
                    {
                        SearchItems.Clear();
                        ListVisibility = Visibility.Collapsed;
                    }
                    RaisePropertyChanged("SearchText");
                }
            }
        }

        /// <summary>
        /// Gets or sets the list visibility.
        /// </summary>
        /// <value>The list visibility.</value>
        public Visibility ListVisibility
        {
            get
            {
                return listVisibility;
            }
            set
            {
                listVisibility = value;
                RaisePropertyChanged("ListVisibility");
            }
        }

        /// <summary>
        /// Gets or sets the selected item.
        /// </summary>
        /// <value>The selected item.</value>
        public string SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Gets or sets the search items.
        /// </summary>
        /// <value>The search items.</value>
        public ObservableCollection<string> SearchItems
        {
            get
            {
                return searchItems;
            }
            set
            {
                searchItems = value;
                RaisePropertyChanged("SearchItems");
                // Assigning an empty collection also hides the suggestion list.
                if (SearchItems.Count == 0)
                {
                    ListVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Gets or sets the size of the data grid font.
        /// </summary>
        /// <value>The size of the data grid font.</value>
        public double DataGridFontSize
        {
            get
            {
                // The configured grid size is used only when it is above 6; otherwise, or when
                // company or computer info is missing, the size is 12. For example, 5 gives 12 and
                // 14 gives 14.
                double size = (GlobalInfo.CompanyInfo?.Computer?.DataGridSize > 6) ? GlobalInfo.CompanyInfo?.Computer?.DataGridSize ?? 12 : 12;
                return size;
            }
            set
            {
                // The setter ignores the value and only raises the notification, so bindings read
                // the getter again.
                RaisePropertyChanged("DataGridFontSize");
            }
        }

        /// <summary>Loads the language texts and applies the user rights to the tabs.</summary>
        private async Task LoadDataAsync()
        {
            try
            {
                // If either step throws, the finally block still enables the control, and the
                // exception reaches the Loaded handler, which leaves _dataLoaded false.
                messageName = await Helper.Language.GetUserLanguage(this, "Tilbud", "");
                gf.ApplyUserRightsToTabs(tabControl, SupportedMenus.Offer);
            }
            finally { this.IsEnabled = true; }
        }

        private int SaveOffer()
        {
            try
            {
                return 0;
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return 0;
            }
        }

        /// <summary>Validates the inserted data.</summary>
        /// <returns>true if all data is inserted correctly. Else return false</returns>
        private bool Validate()
        {
            // Both status texts are cleared first, and then the rules are checked in order, with
            // the first failure setting the message. An end date of yesterday reports the end-date
            // rule even when the price is also 0. The start date may lie in the past; only the end
            // date is checked against today.
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;
            if (EndDate < DateTime.Today)
            {
                ErrorSatus.Text = "End date should be equal or greater than today";
                return false;
            }
            if (EndDate < StartDate)
            {
                ErrorSatus.Text = "End date should be equal or greater than start date";
                return false;
            }
            if (TryParse.Return2DecimalFromText(Price) <= 0)
            {
                ErrorSatus.Text = "The offer Price should be greater than 0";
                return false;
            }
            if (Quantity < 1)
            {
                ErrorSatus.Text = "Quantity should be greater than 0";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Check if UI is ready for submitting.
        /// </summary>
        /// <returns></returns>
        bool CanSave()
        {
            // Returns false when a message is already shown. Otherwise the first error returned by
            // Validator.GetErrors for this control becomes the message.
            if (!string.IsNullOrWhiteSpace(ErrorSatus.Text)) return false;
            var validationErrors = Validator.GetErrors(this);
            if (validationErrors.Count > 0)
            {
                ErrorSatus.Text = (string)validationErrors[0].ErrorContent;
                return false;
            }
            return true;
        }

        #region Button click events

        /// <summary>
        /// Handles the KeyDown event of the MainGrid control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void MainGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+L, with either Ctrl key, opens the language editor for this screen's texts.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.L)
                {
                    LanguageView view = new LanguageView("Tilbud", "OfferView");
                    view.Show();
                }
            }
        }

        /// <summary>
        /// Handles the Click event of the BtnSave control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The progress dialog opens before validation, and each early return closes it
                // again.
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                if (!Validate())
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    return;
                }

                OfferModel offer = new OfferModel
                {
                    Quantity = Quantity,
                    OfferPrice = Price,
                    StartDate = StartDate,
                    EndDate = EndDate
                };

                int offerId;
                // In edit mode a failed update becomes -1 and ends in the error branch. On success
                // the stored schedules are deleted so that the loop below re-adds exactly the
                // current Schedules, which makes removed slots disappear. In new mode
                // AddData.OfferAsync returns the new id, and 0 or less counts as failure.
                if (_editOfferId > 0)
                {
                    offerId = _editOfferId;
                    if (!await _updateData.OfferAsync(offerId, offer))
                        offerId = -1;
                    else
                        await _updateData.OfferScheduleDeleteAsync(offerId);
                }
                else
                    offerId = await _addData.OfferAsync(offer);
                if (offerId > 0)
                {
                    // Schedules are inserted one at a time, and then each listed item is linked to
                    // the offer through its ItemId.
                    foreach (var schedule in Schedules)
                        await _addData.OfferScheduleAsync(offerId, schedule);
                    foreach (var item in Items)
                        await _updateData.ItemOfferAsync(item.ItemId, offerId);
                }
                else
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    ErrorSatus.Text = "Error, offer could not be readted";
                    return;
                }
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                // After a successful save the items, schedules, edit id, quantity and price are
                // reset; the dates keep their values, unlike ButtonCleare_Click.
                Items.Clear();
                Schedules.Clear();
                _editOfferId = 0;
                Quantity = 1;
                Price = "0";
                SucsessedSatus.Text = "Item offer saved successfully";
                Messenger.Send<string>("RefreshOfferList");
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnSave_Click", "OfferView", ex.Message);
                ErrorSatus.Text = ex.Message;
            }
        }

        /// <summary>
        /// Handles the Click event of the BtnAddItem control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void BtnAddItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ErrorSatus.Text = "";
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                // The item is first looked up by ItemNo. When ItemNo is not numeric by
                // LinqUpdates.IsNumeric, the filter search must return exactly one match, whose
                // fields then overwrite the lookup result. When it is numeric, TotalRows above 1
                // means the number is ambiguous and Id 0 means no match. In both cases an item
                // already in Items by ItemId is rejected.
                ItemModel item = await _getData.ItemByIdentityAsync(ItemNo ?? "");
                if (!LinqUpdates.IsNumeric(ItemNo))
                {
                    List<ItemLightModel> item_ = await _getData.VarelagerLightFilterAsync(ItemNo ?? "", 0, 0, 0);
                    if (item_.Count() > 1)
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                        ErrorSatus.Text = "There is multi items same item number/barcode!";
                        return;
                    }

                    if (item_.Count() == 0)
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                        ErrorSatus.Text = "No Item found!";
                        return;
                    }

                    if (Items.Any(x => x.ItemId == item_.FirstOrDefault().Id))
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                        ErrorSatus.Text = $"The item {item_.FirstOrDefault().Name} already exists!";
                        return;
                    }

                    // The single match supplies the name, barcode, number, price formatted with
                    // two decimals, and id that are used for the new row.
                    item.DescriptionOrModelNo = item_.FirstOrDefault().Name;
                    item.Stregkode = item_.FirstOrDefault().Barcode;
                    item.ItemNumber = item_.FirstOrDefault().Number;
                    item.Price = item_.FirstOrDefault().Price.ToString("F2");
                    item.Id = item_.FirstOrDefault().Id;
                }
                else
                {
                    if (item?.TotalRows > 1)
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                        ErrorSatus.Text = "There is multi items same item number/barcode!";
                        return;
                    }

                    if (item?.Id == 0)
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                        ErrorSatus.Text = "No Item found!";
                        return;
                    }

                    if (Items.Any(x => x.ItemId == item?.Id))
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                        ErrorSatus.Text = $"The item {item?.DescriptionOrModelNo} already exists!";
                        return;
                    }
                }

                // The stored ItemPrice is the item's price text parsed to two decimals by
                // TryParse.Return2DecimalFromText.
                Items.Add(new OfferModel()
                {
                    Id = 0,
                    Barcode = item.Stregkode,
                    ItemNo = item.ItemNumber.ToString() ?? "",
                    Description = item.DescriptionOrModelNo,
                    ItemPrice = TryParse.Return2DecimalFromText(item.Price),
                    ItemId = item.Id
                });

                // The search box is cleared and refocused with its text selected, ready for the
                // next item.
                SearchText = string.Empty;
                SucsessedSatus.Text = string.Empty;
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;

                this.tbSearch.Focus();
                this.tbSearch.SelectAll();
                ListVisibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnAddItem_Click", "OfferView", ex.Message);
                ErrorSatus.Text = ex.Message;
            }
        }

        /// <summary>
        /// Updates the item offers.
        /// </summary>
        /// <returns></returns>
        private async Task UpdateItemOfer()
        {
            // Called when the selected offer's Id changes. A positive Id must match an existing
            // offer; OfferByIdAsync returning Id 0 means it does not. A null Id becomes 0 through
            // GetValueOrDefault, the same value the delete button sends to detach an item.
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;
            if (SelectedOffer.Id > 0 && (await _getData.OfferByIdAsync((int)SelectedOffer.Id)).Id == 0)
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                ErrorSatus.Text = "Offer Id: " + SelectedOffer.Id + ", not exists";
                return;
            }

            await _updateData.ItemOfferAsync(SelectedOffer.ItemId, SelectedOffer.Id.GetValueOrDefault());
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            SucsessedSatus.Text = "Offer Id: " + SelectedOffer.Id + ", for item: " + SelectedOffer.Description + ", updated successfully";
            SearchText = string.Empty;
        }

        /// <summary>
        /// Handles the Click event of the btnDeleteItemOffer control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void btnDeleteItemOffer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                Button button = sender as Button;
                // The button's CommandParameter carries the item's ItemId. Its offer link is set
                // to 0 in the data store, and the row is then removed from Items.
                int itemId = int.Parse(button.CommandParameter.ToString());
                OfferModel item = Items.FirstOrDefault(x => x.ItemId == itemId);
                await _updateData.ItemOfferAsync(itemId, 0);
                Items.Remove(item);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("btnDeleteItemOffer_Click", "OfferView", ex.Message);
                ErrorSatus.Text = ex.Message;
            }
            finally
            {
                // The progress dialog closes whether the removal succeeded or threw.
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
        }

        /// <summary>
        /// Items the search.
        /// </summary>
        private async void ItemSearch()
        {
            // ItemNo is cleared so a number from an earlier selection is not reused. The query is
            // captured before the await; if SearchText has changed by the time results arrive,
            // they are discarded. For example, a slow reply for "co" arriving after "col" was
            // typed is dropped.
            ItemNo = "";
            string query = SearchText;
            List<string> list = new List<string>();
            if (!string.IsNullOrWhiteSpace(query))
            {
                list = await _getData.ItemsSearchAsync(query);
                if (query != SearchText) return;
            }
            SearchItems.Clear();
            foreach (string text in list)
            {
                SearchItems.Add(text);
            }

            ListVisibility = (SearchItems.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Handles the PreviewKeyDown event of the tbInput control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void tbInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Down arrow in the text box moves focus to the first suggestion; keys that already
            // come from a list item are left alone.
            if (e.Key == Key.Down && SearchItems.Count > 0 && !(e.OriginalSource is ListBoxItem))
            {
                ResultListbox.Focus();
                ResultListbox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Handles the KeyDown event of the ResultListbox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void ResultListbox_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Enter picks the row only when it comes from a list item and a row is selected;
                // Escape just hides the list.
                case Key.Return when e.OriginalSource is ListBoxItem && !string.IsNullOrWhiteSpace(SelectedItem):
                    GetSelectedRow();
                    break;
                case Key.Escape:
                    ListVisibility = Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Handles the MouseDoubleClick event of the ResultListbox control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="MouseButtonEventArgs"/> instance containing the event data.</param>
        private void ResultListbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click on the row text (a TextBlock) picks the row.
            if (e.OriginalSource is TextBlock && !string.IsNullOrWhiteSpace(SelectedItem))
            {
                GetSelectedRow();
            }
        }

        /// <summary>
        /// Gets the selected row.
        /// </summary>
        private void GetSelectedRow()
        {
            try
            {
                // Rows have the form "number|text": the first part becomes ItemNo and the second
                // is shown in the box. The backing field is written directly so the SearchText
                // setter does not start a new search. A row without '|' makes row[1] throw, and
                // the exception is only logged.
                char splitter = '|';
                string[] row = SelectedItem.Split(splitter);
                ItemNo = row[0]?.Trim();
                searchText = row[1]?.Trim();
                RaisePropertyChanged("SearchText");
                this.tbSearch.Focus();
                this.tbSearch.SelectAll();
                ListVisibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetSelectedRow", "OfferView", ex.Message);
            }
        }

        /// <summary>
        /// Handles the KeyDown event of the tbSearch control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
        private void tbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter copies the box text into ItemNo and runs the add handler, so a typed
                // number or barcode is added directly. After a suggestion is picked, the box holds
                // the row's second part, and that text becomes ItemNo.
                ItemNo = SearchText;
                BtnAddItem_Click(sender, e);
            }
        }
        #endregion

        #region PropertyChanged eventhandler

        // selectedOffer details has been modified
        private async void SelectedOfferChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only Id changes on the selected offer trigger a database update; other property
            // changes are ignored.
            if (args.PropertyName == "Id")
            {
                await UpdateItemOfer();
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Handles the Click event of the ButtonCleare control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void ButtonCleare_Click(object sender, RoutedEventArgs e)
        {
            // Resets the whole form, including the dates, and leaves edit mode so the next save
            // inserts.
            Items.Clear();
            Schedules.Clear();
            _editOfferId = 0;
            Quantity = 1;
            Price = "0";
            StartDate = DateTime.Today;
            MinDate = DateTime.Today;
            EndDate = DateTime.Today.AddDays(7);
        }

        private void btnCloseSearchListPopUp_Click(object sender, RoutedEventArgs e)
        {
            // Returns focus to the search box so typing can continue.
            ListVisibility = Visibility.Collapsed;
            this.tbSearch.Focus();
        }

        #region Offer schedules (restaurant)

        /// <summary>Day selected for the schedule being added.</summary>
        public DayOfWeek ScheduleDay
        {
            get { return scheduleDay; }
            set { scheduleDay = value; RaisePropertyChanged("ScheduleDay"); }
        }

        /// <summary>Start time (hh:mm) of the schedule being added.</summary>
        public string ScheduleFrom
        {
            get { return scheduleFrom; }
            set { scheduleFrom = value; RaisePropertyChanged("ScheduleFrom"); }
        }

        /// <summary>End time (hh:mm) of the schedule being added.</summary>
        public string ScheduleTo
        {
            get { return scheduleTo; }
            set { scheduleTo = value; RaisePropertyChanged("ScheduleTo"); }
        }

        private void BtnAddSchedule_Click(object sender, RoutedEventArgs e)
        {
            // Both times are parsed with TimeSpan.TryParse, so "12:00" becomes 12 hours. To must
            // be later than From, which means a slot crossing midnight, such as 22:00 to 02:00, is
            // rejected.
            if (!TimeSpan.TryParse(ScheduleFrom, out TimeSpan from) || !TimeSpan.TryParse(ScheduleTo, out TimeSpan to) || to <= from)
            {
                ErrorSatus.Text = "Time slot is not valid (From must be before To)";
                return;
            }

            // Prevent duplicate / overlapping slots on the same day.
            bool overlaps = Schedules.Any(s => s.DayOfWeek == (int)ScheduleDay && from < s.EndTime && to > s.StartTime);
            // Slots are compared as half-open ranges on the same day, so 12:00–15:00 and
            // 15:00–17:00 may coexist because 15:00 < 15:00 is false, while 14:00–16:00 overlaps
            // 12:00–15:00.
            if (overlaps)
            {
                ErrorSatus.Text = "Time slot overlaps an existing one";
                return;
            }

            ErrorSatus.Text = "";
            // The day is stored as the DayOfWeek integer, where Sunday is 0 and Monday is 1.
            Schedules.Add(new OfferScheduleModel { DayOfWeek = (int)ScheduleDay, StartTime = from, EndTime = to });
        }

        private void BtnRemoveSchedule_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the schedule row to remove; any other sender or Tag is
            // ignored.
            if (sender is Button button && button.Tag is OfferScheduleModel schedule)
                Schedules.Remove(schedule);
        }

        #endregion
    }
}
