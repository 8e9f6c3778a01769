/*
 * A WPF form for entering a new item. On the first Loaded it fills lookup lists for groups, taxes,
 * units, categories, producers, colours, touch headers, containers, barcode types, kitchen
 * computers and printers, and binds them through the ItemModel in Item and its own notifying
 * properties, since the control is its own DataContext. Saving runs Validate and then asks
 * gf.GetId for ids. It inserts the item and then its child lines, images, colours, touch lines,
 * container links and prices, nutritional facts and kitchen links, and clears the form. A
 * debounced search picks child items, and popups choose touch headers, containers and button
 * colours.
 */
using Microsoft.Win32;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.Restaurant;
using Pos_dk.Models.SAFT;
using Pos_dk.Repository;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Linq;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace Pos_dk.View.Item
{
    /// <summary>
    /// Interaction logic for ItemCreateView.xaml
    /// </summary>
    public partial class ItemCreateView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Repository objects for inserts, deletes, reads and updates. Each is created once in the
        /// constructor and used for all database work in this view.
        /// </summary>
        AddData _addData;
        DeleteData _deleteData;
        GetData _getData;
        UpdateData _updateData;
        /// <summary>
        /// Guards the Messenger registration in the constructor so that RefreshContainers is
        /// subscribed once.
        /// </summary>
        private bool _isRegistered = false;
        /// <summary>
        /// Default view over Containers, created in the constructor. Its Filter is
        /// FilterContainers, so refreshing the view reapplies ContainerSearchText.
        /// </summary>
        private ICollectionView _containersView;
        private string containerSearchText;
        /// <summary>
        /// Setting the text refreshes the container view at once. The null-conditional call covers
        /// a set made before the constructor has created the view.
        /// </summary>
        public string ContainerSearchText
        {
            get => containerSearchText;
            set
            {
                containerSearchText = value;
                OnPropertyChanged(nameof(ContainerSearchText));
                _containersView?.Refresh();
            }
        }
        /// <summary>
        /// Keeps every container while the search box is blank. Otherwise it keeps an
        /// ItemContainerLinkDto whose ContainerName contains the text, ignoring case: "bag" keeps
        /// "Paper Bag". A container with a null name is dropped, because comparing the null index
        /// with 0 gives false.
        /// </summary>
        private bool FilterContainers(object obj)
        {
            if (string.IsNullOrWhiteSpace(ContainerSearchText))
                return true;

            var x = obj as ItemContainerLinkDto;
            return x != null &&
                   x.ContainerName?.IndexOf(ContainerSearchText, StringComparison.OrdinalIgnoreCase) >= 0;
        }
        /// <summary>
        /// _dataLoaded and _isLoading make the Loaded handler load lookup data at most once per
        /// control. They also skip a second Loaded that arrives while the first load is still
        /// awaiting.
        /// </summary>
        private bool _dataLoaded;
        private bool _isLoading;

        /// <summary>
        /// Translated texts for the "VareOpretning" screen, filled in LoadDataAsync before
        /// GetUnits. GetUnits looks up unit names here under the key "m" followed by the unit name.
        /// </summary>
        Dictionary<String, String> messageName = new Dictionary<String, String>();
        GlobalFunctions gf;

        private ItemModel ItemForPriceChnage = new ItemModel();
        private ItemModel item = new ItemModel();
        /// <summary>
        /// The item being entered. The setter moves the PropertyChanged subscription from the old
        /// model to the new one, so ChildObjectValueChanged always follows the current Item.
        /// Setting the same instance again does nothing.
        /// </summary>
        public ItemModel Item
        {
            get { return item; }
            set
            {
                if (value == item)
                    return;
                item.PropertyChanged -= this.ChildObjectValueChanged;
                item = value;
                item.PropertyChanged += this.ChildObjectValueChanged;
                OnPropertyChanged(nameof(Item));
            }
        }

        private bool _IsActive = true;
        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                if (value != _IsActive)
                {
                    _IsActive = value;
                    OnPropertyChanged(nameof(IsActive));
                }
            }
        }
        /// <summary>
        /// Path of the file picked in the browse dialog. It holds gf.GetIEmptyImagePath() when no
        /// file is picked, and btnAddImage_Click treats that value as nothing to add.
        /// </summary>
        private string imagePath;
        public string ImagePath
        {
            get { return imagePath; }
            set
            {
                if (imagePath != value)
                {
                    imagePath = value;
                    OnPropertyChanged(nameof(ImagePath));
                }
            }
        }

        /// <summary>
        /// Drives the child-item search, and null is stored as an empty string. A blank value
        /// empties the result list and hides it. A non-blank value starts GetItems only while
        /// shouldGetItems is true and the text does not begin with a digit, so "Cola" searches
        /// while "123" does not.
        /// </summary>
        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value ?? string.Empty;
                OnPropertyChanged(nameof(SearchText));

                if (string.IsNullOrWhiteSpace(searchText))
                {
                    Items.Clear();
                    ListVisibility = Visibility.Collapsed;
                }
                else if (shouldGetItems)
                {
                    if (searchText.Length == 0 ||
                        (searchText?.Length > 0 && !Char.IsDigit(searchText[0])))
                    {
                        GetItems(searchText);
                    }
                }

            }
        }

        /// <summary>
        /// Quantity that BtnAddItem_Click puts on a new or existing child line. ResetItem sets it
        /// back to 1.
        /// </summary>
        private int itemQuentity = 1;
        public int ItemQuentity
        {
            get { return itemQuentity; }
            set { itemQuentity = value; OnPropertyChanged(nameof(ItemQuentity)); }
        }

        /// <summary>
        /// When true, BtnAddItem_Click copies the child's own parsed price into the new child line.
        /// Otherwise the line gets 0.
        /// </summary>
        bool isItemWithPrice;
        public bool IsItemWithPrice
        {
            get { return isItemWithPrice; }
            set { isItemWithPrice = value; OnPropertyChanged(nameof(IsItemWithPrice)); }
        }

        /// <summary>
        /// Comma-separated summary of ticked touch headers, built by UpdateSummary and shown in the
        /// box that opens the header popup.
        /// </summary>
        private string selectedTouchHeadersText;

        public string SelectedTouchHeadersText
        {
            get { return selectedTouchHeadersText; }
            set
            {
                selectedTouchHeadersText = value;

                string.IsNullOrWhiteSpace(value);
                OnPropertyChanged(nameof(SelectedTouchHeadersText));
            }
        }

        /// <summary>
        /// Summary of ticked containers in the same "Name (Queue)" form, built by
        /// UpdateSelectedContainersText.
        /// </summary>
        private string selectedContainersText;

        public string SelectedContainersText
        {
            get => selectedContainersText;
            set
            {
                selectedContainersText = value;
                OnPropertyChanged(nameof(SelectedContainersText));
            }
        }

        /// <summary>
        /// Open state of the touch-header popup. Focus on its text box sets it, and Done_Click or a
        /// click outside in Window_PreviewMouseDown clears it.
        /// </summary>
        private bool isOpenTouhHeaderPopup;

        public bool IsOpenTouhHeaderPopup
        {
            get { return isOpenTouhHeaderPopup; }
            set { isOpenTouhHeaderPopup = value; OnPropertyChanged(nameof(IsOpenTouhHeaderPopup)); }
        }

        /// <summary>
        /// Open state of the container popup. Focus on its summary box opens it, and
        /// ContainerDone_Click or a click outside closes it.
        /// </summary>
        private bool isOpenContainerPopup;

        public bool IsOpenContainerPopup
        {
            get => isOpenContainerPopup;
            set { isOpenContainerPopup = value; OnPropertyChanged(nameof(IsOpenContainerPopup)); }
        }


        /// <summary>
        /// Image slots for the item, kept at five placeholders by ImageInitialize. An entry whose
        /// RemoveImageVisibility is Visible counts as a real picture when saving.
        /// </summary>
        private ObservableCollection<ItemImageModel> images;
        public ObservableCollection<ItemImageModel> Images
        {
            get { return images; }
            set
            {
                images = value;
                OnPropertyChanged(nameof(Images));
            }
        }

        private ItemImageModel selectedImage;
        public ItemImageModel SelectedImage
        {
            get { return selectedImage; }
            set
            {
                selectedImage = value;
                OnPropertyChanged(nameof(SelectedImage));
            }
        }

        /// <summary>
        /// Full colour catalogue from GetColors. Colors and ItemColors are both drawn from it.
        /// </summary>
        private ObservableCollection<ColorModel> colorsList;
        public ObservableCollection<ColorModel> ColorsList
        {
            get { return colorsList; }
            set
            {
                colorsList = value;
                OnPropertyChanged(nameof(ColorsList));
            }
        }
        /// <summary>
        /// Colours still free to pick. BtnAddColor_Click moves a colour from here to ItemColors,
        /// and BtnRemoveColor_Click moves it back.
        /// </summary>
        private ObservableCollection<ColorModel> colors;
        public ObservableCollection<ColorModel> Colors
        {
            get { return colors; }
            set
            {
                colors = value;
                OnPropertyChanged(nameof(Colors));
            }
        }

        /// <summary>
        /// Colours assigned to the item. SaveItem writes one ItemColor row for each.
        /// </summary>
        private ObservableCollection<ColorModel> itemColors;
        public ObservableCollection<ColorModel> ItemColors
        {
            get { return itemColors; }
            set
            {
                itemColors = value;
                OnPropertyChanged(nameof(ItemColors));
            }
        }

        /// <summary>
        /// Every nutritional fact from the database. SaveItem stores only the entries whose Value
        /// is above zero.
        /// </summary>
        private ObservableCollection<NutritionalFactModel> nutritionalFacts;
        public ObservableCollection<NutritionalFactModel> NutritionalFacts
        {
            get { return nutritionalFacts; }
            set
            {
                nutritionalFacts = value;
                OnPropertyChanged(nameof(NutritionalFacts));
            }
        }

        /// <summary>
        /// Child items attached to this item, with quantity and price. BtnAddItem_Click builds them
        /// and SaveItem writes them as ItemParentChild rows.
        /// </summary>
        private ObservableCollection<ItemParentChildModel> itemParentChilds;
        public ObservableCollection<ItemParentChildModel> ItemParentChilds
        {
            get { return itemParentChilds; }
            set
            {
                itemParentChilds = value;
                OnPropertyChanged(nameof(ItemParentChilds));
            }
        }

        /// <summary>
        /// Search results as display strings. GetSelectedRow splits a chosen entry on '|'.
        /// </summary>
        private ObservableCollection<string> items;
        public ObservableCollection<string> Items
        {
            get { return items; }
            set
            {
                items = value;
                OnPropertyChanged(nameof(Items));

                if (items == null || items.Count == 0)
                {
                    listVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Visibility of the search result list. GetItems shows it only when results exist.
        /// </summary>
        private Visibility listVisibility = Visibility.Collapsed;
        public Visibility ListVisibility
        {
            get { return listVisibility; }
            set
            {
                listVisibility = value; OnPropertyChanged(nameof(ListVisibility));
            }
        }


        /// <summary>
        /// The result-list entry currently selected, read by GetSelectedRow and the list's key and
        /// mouse handlers.
        /// </summary>
        private string selectedItem;
        public string SelectedItem
        {
            get { return selectedItem; }
            set { selectedItem = value; OnPropertyChanged(nameof(SelectedItem)); }
        }

        private ColorModel selectedColor;
        public ColorModel SelectedColor
        {
            get { return selectedColor; }
            set { selectedColor = value; OnPropertyChanged(nameof(SelectedColor)); }
        }



        private ColorModel selectedItemColor;
        public ColorModel SelectedItemColor
        {
            get { return selectedItemColor; }
            set { selectedItemColor = value; OnPropertyChanged(nameof(SelectedItemColor)); }
        }

        private bool enbalePrice = true;
        public bool EnbalePrice
        {
            get { return enbalePrice; }
            set { enbalePrice = value; OnPropertyChanged(nameof(EnbalePrice)); }
        }

        /// <summary>
        /// Stored on each new child line and passed to ItemParentChildAsync when saving. The
        /// constructor sets it to true.
        /// </summary>
        private bool isAutoAddItem = false;
        public bool IsAutoAddItem
        {
            get { return isAutoAddItem; }
            set { isAutoAddItem = value; OnPropertyChanged(nameof(IsAutoAddItem)); }
        }

        /// <summary>
        /// One entry per computer, from GetComputers. Selected entries become kitchen-display links
        /// for the item.
        /// </summary>
        private List<ItemKitchenDisplayModel> itemKitchenDisplays;
        public List<ItemKitchenDisplayModel> ItemKitchenDisplays
        {
            get { return itemKitchenDisplays; }
            set
            {
                itemKitchenDisplays = value;
                OnPropertyChanged(nameof(ItemKitchenDisplays));
            }
        }

        /// <summary>
        /// One entry per locally installed printer. Selected entries become kitchen-printer links
        /// for the item.
        /// </summary>
        private List<ItemKitchenPrinterModel> itemKitchenPrinters;
        public List<ItemKitchenPrinterModel> ItemKitchenPrinters
        {
            get { return itemKitchenPrinters; }
            set
            {
                itemKitchenPrinters = value;
                OnPropertyChanged(nameof(ItemKitchenPrinters));
            }
        }

        /// <summary>
        /// Text and background colours for the touch buttons created on save. Each holds the colour
        /// picker's text or "Transparent".
        /// </summary>
        private string textColor = "";
        public string TextColor
        {
            get { return textColor; }
            set { textColor = value; OnPropertyChanged(nameof(TextColor)); }
        }

        private string backgroundColor = "";
        public string BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; OnPropertyChanged(nameof(BackgroundColor)); }
        }

        /// <summary>
        /// Caption for the touch buttons. When it is blank, SaveItem uses Item.Modelnr instead.
        /// </summary>
        private string touchButtonName = "";

        public string TouchButtonName
        {
            get { return touchButtonName; }
            set { touchButtonName = value; OnPropertyChanged(nameof(TouchButtonName)); }
        }


        /// <summary>
        /// Returns Item.Price parsed by TryParse.Return2DecimalFromText. SaveItem records a price
        /// event only when the result is above zero, so a price of 0 logs nothing.
        /// </summary>
        private decimal IsPriceChanged()
        {
            return TryParse.Return2DecimalFromText(Item.Price);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name. Every binding on this control depends on it,
        /// because the control is its own DataContext.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Builds the repositories and empty collections, wires the container filter and both
        /// summaries, and sets DataContext to this control. Lookup data is loaded later by the
        /// Loaded handler, not here.
        /// </summary>
        public ItemCreateView()
        {
            InitializeComponent();
            _addData = new AddData();
            _deleteData = new DeleteData();
            _getData = new GetData();
            _updateData = new UpdateData();
            IsAutoAddItem = true;

            textBoxModelnr.Focus();

            // Removing any earlier registrations for this instance before registering leaves a
            // single RefreshContainers handler for string messages.
            Messenger.Unregister(this);
            if (!_isRegistered)
            {
                Messenger.Register<string>(this, RefreshContainers);
                _isRegistered = true;
            }

            gf = new GlobalFunctions();

            // Backing fields are filled here directly, without change notifications. The bindings
            // read them when DataContext is set at the end of the constructor.
            colors = new ObservableCollection<ColorModel>();
            itemColors = new ObservableCollection<ColorModel>();
            ColorsList = new ObservableCollection<ColorModel>();
            images = new ObservableCollection<ItemImageModel>();
            colorsList = new ObservableCollection<ColorModel>();
            // Assigning through the property subscribes ChildObjectValueChanged to the new
            // ItemModel. Without this, a unit change would not toggle the barcode type box.
            Item = new ItemModel();
            nutritionalFacts = new ObservableCollection<NutritionalFactModel>();
            imagePath = gf.GetIEmptyImagePath();
            itemParentChilds = new ObservableCollection<ItemParentChildModel>();
            items = new ObservableCollection<string>();
            itemKitchenDisplays = new List<ItemKitchenDisplayModel>();
            itemKitchenPrinters = new List<ItemKitchenPrinterModel>();
            TouchHeaders = new ObservableCollection<TouchHeaderModel>();
            Containers = new ObservableCollection<ItemContainerLinkDto>();

            // WPF can raise Loaded again when the control re-enters a visual tree, so the flags
            // limit loading to the first successful run. _isLoading is cleared in finally, and
            // _dataLoaded stays false after a failed load, so the next Loaded tries again.
            Loaded += async (_, _) =>
            {
                if (_dataLoaded || _isLoading)
                    return;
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
            // The touch-header list binds TouchHeaders directly, while the container list binds
            // the filtered view. ContainerSearchText therefore narrows only the containers.
            itemsControl.ItemsSource = TouchHeaders;
            _containersView = CollectionViewSource.GetDefaultView(Containers);
            _containersView.Filter = FilterContainers;
            containersControl.ItemsSource = _containersView;
            // Both summaries are computed while the collections are still empty, giving empty text
            // until data arrives.
            UpdateSummary(); // Initial header text
            UpdateSelectedContainersText();
            DataContext = this;
            // The preview handler closes open popups when the user clicks outside them.
            PreviewMouseDown += Window_PreviewMouseDown;
        }

        /// <summary>
        /// Messenger callback for string messages. Only the text "RefreshContainers" reloads the
        /// container list, and any other message is ignored.
        /// </summary>
        private async void RefreshContainers(string obj)
        {
            if (obj == "RefreshContainers")
                await GetContainers();
        }

        #region[Event-Initialize]

        /// <summary>
        /// Parses a price and divides it by 1000 when the selected unit has Id 2; otherwise the
        /// value is returned unchanged. For example, "1500" with unit 2 gives 1.5. It reads
        /// Item.SelectedUnit, so a unit must already be selected.
        /// </summary>
        decimal GetPrice(string price)
        {
            decimal dPrice = TryParse.ReturnDecimalFromText(price);
            int convert = this.Item.SelectedUnit.Id == 2 ? 1000 : 1;
            dPrice = dPrice / convert;
            return dPrice;
        }

        /// <summary>
        /// Loads the lookup data one step at a time with the control disabled, and re-enables it in
        /// finally even if a step throws. messageName must precede GetUnits for the translated unit
        /// names. GetColors must precede GetItemColors, which reads ColorsList. GetBarcodeTypes
        /// runs after GetUnits, so its default barcode type is the last one set.
        /// </summary>
        async Task LoadDataAsync()
        {
            try
            {
                IsEnabled = false;
                gf.ApplyUserRightsToTabs(tabControl1, SupportedMenus.Item);
                messageName = await Helper.Language.GetUserLanguage(this, "VareOpretning");
                await GetGroups();
                await GetTaxs();
                await GetTouchHeaders();
                await GetContainers();
                await GetUnits();
                await GetCategories();
                await GetProducers();
                FillAllLocationComBo();
                await GetColors();
                await GetItemColors(0);
                ImageInitialize();
                await GetItemNutritionalFacts(0);
                // The fact list is then replaced by the full catalogue from the database.
                NutritionalFacts.Clear();
                NutritionalFacts.AddRange(await _getData.NutritionalFactsAsync());

                await GetBarcodeTypes();
                await GetComputers();
                // Printers come from the local machine rather than the database, so this step is
                // not awaited.
                GetPrinters();
            }
            finally
            {
                IsEnabled = true;
            }
        }

        /// <summary>
        /// For an item id above zero, copies each stored value into StringValue of the matching
        /// fact and leaves the other facts untouched. For 0 or less, every fact gets Value 0 and
        /// StringValue "0", which is how the form is cleared after a save. Errors are logged and
        /// shown in a message box.
        /// </summary>
        async Task GetItemNutritionalFacts(int itemId)
        {
            try
            {
                if (itemId > 0)
                {
                    foreach (var col in await _getData.ItemNutritionalFactsAsync(itemId))
                    {
                        // ONLY UI-BOUND OPERATION
                        NutritionalFacts.Where(x => x.Id == col.NutritionalFactId)
                           .Update(x => x.StringValue = col.Value.ToString());
                    }
                    return;
                }

                NutritionalFacts.Update(x => x.Value = 0.0M);
                NutritionalFacts.Update(x => x.StringValue = "0");
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetItemNutritionalFacts", "ItemCreateView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Splits ColorsList into ItemColors (assigned to itemId) and Colors (the rest). When the
        /// item has no colours, Colors becomes a new collection holding the whole catalogue, set
        /// through the property so bindings are notified. ColorsList must already be loaded.
        /// </summary>
        async Task GetItemColors(int itemId)
        {
            try
            {
                Colors.Clear();
                ItemColors.Clear();
                var ItemColors_ = await _getData.ItemColorAsync(itemId);

                if (ItemColors_.Count > 0)
                {
                    var itemRow = new ColorModel();
                    foreach (var col in ItemColors_)
                    {
                        itemRow = ColorsList.Where(c => c.Id == col.ColorId).FirstOrDefault();
                        ItemColors.Add(itemRow);
                    }

                    foreach (var item in ColorsList)
                    {
                        bool contains = ItemColors.Any(i => i.Id == item.Id);
                        if (!contains)
                        {
                            Colors.Add(item);
                        }

                    }
                    return;
                }

                Colors = new ObservableCollection<ColorModel>(ColorsList);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetItemColors", "ItemCreateView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }

        }

        /// <summary>
        /// Reloads the colour catalogue. Entries named "Mix" or "White" get their name copied into
        /// Hex, so those two carry their name in place of the stored Hex value.
        /// </summary>
        async Task GetColors()
        {
            ColorsList.Clear();
            var CategoryList = await _getData.ColorsAsync();
            foreach (var f in CategoryList)
            {
                if (f.Name == "Mix" || f.Name == "White")
                {
                    f.Hex = f.Name;
                }
                ColorsList.Add(f);
            }

        }

        private async Task<bool> ValidateOLD()
        {
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;

            if (!Item.IsItemHasLocation)
            {
                comboBoxPassage.SelectedItem = null;
                comboBoxRow.SelectedItem = null;
                comboBoxColumn.SelectedItem = null;
            }

            if (Item.SelectedGroup == null
                || Item.SelectedUnit == null
                || Item.SelectedTax == null
                || string.IsNullOrWhiteSpace(Item.Modelnr))
            {
                return false;
            }


            if (!string.IsNullOrWhiteSpace(Item.Modelnr?.Trim()))
            {
                var modelNr = await _getData.ItemByIdentityAsync(Item.Modelnr.Trim());
                if (modelNr.TotalRows > 0)
                {
                    ErrorSatus.Text = "Modelnr findes allered, varen har et varenr:" + modelNr.ItemNumber.ToString() + " og Description er " + modelNr.Beskrivelse;
                    return false;
                }
            }

            if (!string.IsNullOrWhiteSpace(Item.Stregkode?.Trim()))
            {
                var Barcode = await _getData.ItemByIdentityAsync(Item.Stregkode.Trim());
                if (Barcode.TotalRows > 1)
                {
                    ErrorSatus.Text = "Barcode findes allered, varenr:" + Barcode.ItemNumber.ToString() + " og Description er " + Barcode.Beskrivelse;
                    return false;
                }
            }

            if (Item.Stregkode == Item.Modelnr)
            {
                ErrorSatus.Text = "Modelnr og stregkode skal være forskellige";
                return false;
            }

            return true;

        }

        /// <summary>
        /// Checks the form before saving, writes the first problem to ErrorSatus and returns false.
        /// The checks run in this order: location clearing, required group, unit, tax and name,
        /// name uniqueness, name differing from barcode, stale offer id, free location, then each
        /// barcode's length and count. It can change Item.OfferId and the location fields as a side
        /// effect.
        /// </summary>
        private async Task<bool> Validate()
        {
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;


            // When the item has no location, the three combo boxes and the stored location are
            // cleared, so the location check below is skipped.
            if (!Item.IsItemHasLocation)
            {
                comboBoxPassage.SelectedItem = null;
                comboBoxRow.SelectedItem = null;
                comboBoxColumn.SelectedItem = null;
                Item.Passage = null;
                Item.Row = null;
                Item.Column = null;
            }

            if (Item.SelectedGroup == null)
            {
                ErrorSatus.Text = "Select Group";
                return false;
            }

            if (Item.SelectedUnit == null)
            {
                ErrorSatus.Text = "Select Unit";
                return false;
            }

            if (Item.SelectedTax == null)
            {
                ErrorSatus.Text = "Select Tax";
                return false;
            }

            if (string.IsNullOrWhiteSpace(Item.Modelnr))
            {
                ErrorSatus.Text = "Missing item name";
                return false;
            }

            // The name conflicts when several items match, or when a single match has a positive
            // id other than this item's. For a new item with Id 0, any match with Id 57 gives the
            // error.
            var modelNr = await _getData.ItemByIdentityAsync(Item.Modelnr);
            if (modelNr.TotalRows > 1 || (modelNr.TotalRows == 1 && modelNr.Id > 0 && modelNr.Id != Item.Id))
            {
                ErrorSatus.Text = "The Name is used!";
                return false;
            }

            // A second lookup reads the item by its own Id. It rejects the form when more than one
            // row comes back, or when the returned record has a positive Id different from
            // Item.Id.
            if (!string.IsNullOrWhiteSpace(Item.Modelnr?.Trim()))
            {
                modelNr = await _getData.ItemByIdAsync(Item.Id);
                if (modelNr.TotalRows > 1 || (modelNr.Id > 0 && modelNr.Id != Item.Id))
                {
                    ErrorSatus.Text = "The Name is used!";
                    return false;
                }
            }

            // A barcode equal to the name is rejected, since this view looks items up by either
            // value through ItemByIdentityAsync.
            if (Item.Stregkode == Item.Modelnr)
            {
                ErrorSatus.Text = "The Name and Barcode must be different";
                return false;
            }

            // An offer id whose lookup returns Id 0 is reset to 0 rather than failing validation.
            if (Item.OfferId > 0)
            {
                var offer = await _getData.OfferByIdAsync(Item.OfferId);
                if (offer.Id == 0)
                {
                    Item.OfferId = 0;
                }
            }

            // The location is checked only when a passage is chosen; row and column are parsed
            // from their combo values and can stay null. A location already held by another item
            // blocks saving.
            if (!string.IsNullOrEmpty(comboBoxPassage?.SelectedValue?.ToString()))
            {
                Item.Passage = !string.IsNullOrEmpty(comboBoxPassage?.SelectedValue?.ToString()) ? comboBoxPassage.SelectedValue.ToString() : null;
                Item.Row = !string.IsNullOrEmpty(comboBoxRow?.SelectedValue?.ToString()) ? TryParse.ReturnIntFromText(comboBoxRow.SelectedValue?.ToString()) : null;
                Item.Column = !string.IsNullOrEmpty(comboBoxColumn?.SelectedValue?.ToString()) ? TryParse.ReturnIntFromText(comboBoxColumn.SelectedValue?.ToString()) : null;

                var location = await _getData.ItemCheckLocationAsync(Item.Id, Item.Passage, Item.Row, Item.Column);
                if (location.Id > 0 && location.Id != Item.Id)
                {
                    ErrorSatus.Text = "The location is use for item:" + location.ItemNumber.ToString() + ", " + location.Modelnr;
                    return false;
                }
            }


            // The barcode list is first normalised by GetBarcode, and its exception message
            // becomes the error. Example: a type with BarcodeLength 7 and BarcodeTypeLength 13
            // turns "2001234567890" into "2001234". That passes the length test and is padded with
            // zeros to "2001234000000" before the count query. Barcode type Id 1 skips both the
            // length test and the padding.
            if (Item.Stregkode?.Length > 0)
            {
                IEnumerable<string> stregkode;
                try
                {
                    stregkode = GetBarcode(Item.Stregkode).Split(',').Distinct();
                }
                catch (Exception ex)
                {
                    ErrorSatus.Text = ex.Message;
                    return false;
                }
                string barcode = ""; // FULL barcode with length
                foreach (var item in stregkode)
                {
                    barcode = item;
                    if (Item.SelectedBarcodeType.Id > 1 && barcode.Length != Item.SelectedBarcodeType.BarcodeTypeLength && barcode.Length != Item.SelectedBarcodeType.BarcodeLength)
                    {
                        ErrorSatus.Text = "The barcode length for: " + barcode + ", must be : " + Item.SelectedBarcodeType.BarcodeLength + " or  " + Item.SelectedBarcodeType.BarcodeTypeLength + " digits";
                        return false;
                    }
                    else if (Item.SelectedBarcodeType.Id > 1)
                    {
                        int barcodeTypeLength = Item.SelectedBarcodeType.BarcodeTypeLength;
                        barcode = item.PadRight(barcodeTypeLength, '0');
                    }

                    // Counts stored barcodes with this value and barcode type, passing Item.Id.
                    // Any count above zero rejects the form.
                    var barcodeCount = await _getData.ItemGetBarcodeCountAsync(barcode, Item.SelectedBarcodeType.Id, Item.Id);
                    if (barcodeCount > 0)
                    {
                        ErrorSatus.Text = "The Barecode is used!";
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Normalises a comma-separated barcode list. It drops one trailing comma, removes
        /// duplicates and trims each entry, and for types other than Id 1 cuts each entry to
        /// BarcodeLength. An entry shorter than BarcodeLength throws with the minimum in the
        /// message, and with a length set that includes an empty entry. Example with BarcodeLength
        /// 4: "123456,123499," gives "1234" in the end; with type Id 1 it gives "123456,123499".
        /// </summary>
        private string GetBarcode(string input)
        {
            string barcode = "";

            int barcodeLength = Item.SelectedBarcodeType.Id == 1 ? 0 : Item.SelectedBarcodeType.BarcodeLength;

            // Remove trailing comma if exists
            if (input.Trim().EndsWith(","))
                input = input.Substring(0, input.Length - 1);

            string[] stregkode = input.Split(',').Distinct().ToArray();


            // Process each input barcode
            foreach (string inputBarcode in stregkode)
            {
                if (barcodeLength > inputBarcode.Length)
                {
                    throw new Exception($"Barcode length of:{inputBarcode}, must be > {barcodeLength - 1}");
                }

                if (inputBarcode.Length > 0 && barcodeLength > 0)
                {
                    barcode += inputBarcode.Trim().Substring(0, barcodeLength) + ",";
                }
                else if (inputBarcode.Length > 0 && barcodeLength == 0)
                {
                    barcode += inputBarcode.Trim() + ",";
                }
            }

            // Remove trailing comma if exists
            if (barcode.EndsWith(","))
                barcode = barcode.Substring(0, barcode.Length - 1);


            // The second Distinct removes duplicates that appear only after cutting, as
            // "1234,1234" does in the example above.
            barcode = String.Join(",", barcode.Split(',').Distinct().ToArray());

            return barcode;
        }


        /// <summary>
        /// Saves a new item with all its related rows, then clears the form. When an id from
        /// gf.GetId or the insert comes back as 0, the method stops at that point. Rows already
        /// written stay, and the form keeps its contents. Exceptions inside the try block are
        /// logged and shown in ErrorSatus.
        /// </summary>
        private async Task SaveItem()
        {
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;

            bool isValid = await Validate();
            if (!isValid)
            {
                return;
            }

            // Errors collected by Validator.GetErrors for this control are checked after Validate,
            // and only the first one is shown.
            IList<ValidationError> validationErrors = Validator.GetErrors(this);
            if (validationErrors.Count > 0)
            {
                ErrorSatus.Text = (string)validationErrors[0].ErrorContent;
                return;
            }

            // The item id and the item number both come from gf.GetId for the given table and
            // column. A 0 ends the save before anything is written.
            int itemId = await gf.GetId("Varelager", "VareId");
            if (itemId == 0)
            {
                return;
            }
            Item.Id = itemId;

            // Item numbers from 1 to 999 are skipped by asking again, so a saved number is at
            // least 1000. A sequence returning 998, 999, 1000 ends with 1000. A 0 stops the loop
            // and aborts the save.
            int itemNo = await gf.GetId("Varelager", "Varenr");
            while (itemNo > 0 && itemNo < 1000)
            {
                itemNo = await gf.GetId("Varelager", "Varenr");
            }
            if (itemNo == 0)
            {
                return;
            }

            Item.ItemNumber = itemNo;

            // The location is read from the combo boxes again here, because Validate sets it only
            // when a passage is selected.
            Item.Passage = !string.IsNullOrEmpty(comboBoxPassage?.SelectedValue?.ToString()) ? comboBoxPassage.SelectedValue.ToString() : null;
            Item.Row = !string.IsNullOrEmpty(comboBoxRow?.SelectedValue?.ToString()) ? TryParse.ReturnIntFromText(comboBoxRow.SelectedValue?.ToString()) : null;
            Item.Column = !string.IsNullOrEmpty(comboBoxColumn?.SelectedValue?.ToString()) ? TryParse.ReturnIntFromText(comboBoxColumn.SelectedValue?.ToString()) : null;

            try
            {
                // Blank barcode text becomes "" and a blank passage becomes null before GetBarcode
                // normalises the barcode list.
                if (string.IsNullOrWhiteSpace(Item.Stregkode))
                {
                    Item.Stregkode = string.Empty;
                }

                if (string.IsNullOrWhiteSpace(Item.Passage))
                {
                    Item.Passage = null;
                }

                Item.Stregkode = GetBarcode(Item.Stregkode);

                // Only unit Id 2 keeps the chosen barcode type, and every other unit saves with
                // barcode type 1. This matches the barcode type box, which ChildObjectValueChanged
                // shows only for unit 2.
                if (Item.SelectedUnit.Id != 2)
                {
                    Item.SelectedBarcodeType.Id = 1;
                }

                // ItemAsync returns the stored id. A 0 is treated as a failed insert and ends the
                // save before any related rows are written.
                Item.Id = await _addData.ItemAsync(Item);

                if (Item.Id == 0)
                {
                    return;
                }

                // Each child line gets its own ItemParentChild id from gf.GetId. The form's
                // current IsAutoAddItem value is passed for every line, not the value stored on
                // the line.
                foreach (var child in ItemParentChilds)
                {
                    var itemParentchildId = await gf.GetId("ItemParentChild", "Id");
                    if (itemParentchildId < 1)
                    {
                        return;
                    }

                    await _addData.ItemParentChildAsync(itemParentchildId, Item.Id, child.ChildId, child.Quantity, child.Price, IsAutoAddItem);
                }
                // A price above zero is recorded as an event of type 19, with the parsed price as
                // its amount.
                if (Item.Id > 0 && IsPriceChanged() > 0)
                {
                    var eventModel = new EventModel();
                    eventModel.EventText = "Pris ændring";
                    eventModel.EventTypeID = 19;
                    eventModel.EventAmount = IsPriceChanged();
                    eventModel.EventText = Item.Id.ToString() ?? "";
                    await _addData.EventAsync(eventModel);
                }


                //Images

                byte[] locaImage = null;
                // Only slots whose remove button is visible hold a picture to store. Each gets its
                // own Item_Image id and has its bitmap converted to bytes.
                foreach (ItemImageModel img in Images.Where(x => x.RemoveImageVisibility == Visibility.Visible))
                {
                    locaImage = gf.GetByteFromBitmapImage(img.Image);
                    int imageId = await gf.GetId("Item_Image", "Id");

                    if (imageId == 0)
                    {
                        return;
                    }

                    await _addData.ItemImageAsync(imageId, Item.Id, img.ImageName, locaImage);
                }

                // Each assigned colour is written with its own ItemColor id.
                foreach (ColorModel itemCol in ItemColors)
                {
                    var itemColorId = await gf.GetId("ItemColor", "Id");
                    if (itemColorId == 0)
                    {
                        return;
                    }

                    await _addData.ItemColorAsync(itemColorId, Item.Id, itemCol.Id);
                    Colors.Add(itemCol);
                }

                //get default image
                if (Images.Count(x => x.RemoveImageVisibility == Visibility.Visible) > 0)
                {
                    // After the image loop, locaImage holds the last stored picture; this line
                    // replaces it with the first one, which becomes the touch button image. With
                    // no stored pictures it stays null, and the touch lines are saved with
                    // RemoveImage true.
                    locaImage = gf.GetByteFromBitmapImage(Images.Where(x => x.RemoveImageVisibility == Visibility.Visible).FirstOrDefault().Image);
                }


                // One touch line is created for each header ticked in the popup. It uses that
                // header's Queue plus the caption and colours from this form.
                foreach (TouchHeaderModel localTouchHeader in TouchHeaders.Where(x => x.Show))
                {
                    int touchLineId = await gf.GetId("TouchLine", "Id");
                    if (touchLineId == 0)
                    {
                        return;
                    }

                    TouchLineModel touchLine = new TouchLineModel()
                    {
                        Id = touchLineId,
                        VareId = Item.Id,
                        Name = !string.IsNullOrWhiteSpace(TouchButtonName) ? TouchButtonName : Item.Modelnr,
                        RemoveImage = locaImage == null,
                        Image = locaImage,
                        TouchHeaderId = localTouchHeader.Id,
                        TextColor = TextColor,
                        BackgroundColor = BackgroundColor,
                        Queue = localTouchHeader.Queue,
                    };
                    await _addData.TouchLineAsync(touchLine);
                }

                // Each ticked container gets a link row with its Queue. The per-item prices that
                // ContainerChanged loaded into its Items are then saved.
                foreach (var localContainer in Containers.Where(x => x.Show))
                {
                    ItemContainerLinkDto itemContainer = new ItemContainerLinkDto
                    {
                        ItemId = Item.Id,
                        ContainerId = localContainer.ContainerId,
                        Queue = localContainer.Queue
                    };

                    await _addData.ItemContainerAsync(itemContainer);

                    foreach (var item in localContainer.Items)
                    {
                        await _updateData.SaveContainerItemPriceAsync(Item.Id, item.ContainerItemId, item.Price);
                    }
                }

                // Facts whose Value is zero or below are not written.
                foreach (NutritionalFactModel fact in NutritionalFacts.Where(x => x.Value > 0.0M))
                {
                    var itemNutritionalFactId = await gf.GetId("Item_NutritionalFact", "Id");
                    if (itemNutritionalFactId == 0)
                    {
                        return;
                    }

                    await _addData.ItemNutritionalFactAsync(itemNutritionalFactId, Item.Id, fact.Id, fact.Value);
                }


                // The cached sale screen and its Messenger registrations are dropped, so that
                // screen is not reused from the cache after this item was added.
                Messenger.UnregisterUserControl("SaleView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));

                // Kitchen Display
                await _deleteData.ItemKitchenDisplayAsync(Item.Id);

                // Kitchen display and printer links are replaced. The item's existing links are
                // deleted first, then one row is added for each selected computer or printer.
                foreach (var kitchenDisplay in ItemKitchenDisplays.Where(x => x.IsSelected))
                {
                    await _addData.ItemKitchenDisplayAsync(Item.Id, kitchenDisplay.ComputerId);
                }

                // Kitchen Printer
                await _deleteData.ItemKitchenPrinterAsync(Item.Id);

                foreach (var kitchenPrinter in ItemKitchenPrinters.Where(x => x.IsSelected))
                {
                    await _addData.ItemKitchenPrinterAsync(Item.Id, kitchenPrinter.Printer);
                }

                // ResetItem clears both status texts before its first await returns, so the
                // success message is written after calling it.
                await GetItemNutritionalFacts(0);
                TextBlockModelnr.Focus();
                ResetItem();
                ErrorSatus.Text = "";
                SucsessedSatus.Text = "Item saved successfully";
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SaveItem", "ItemCreateView", ex.Message);
                ErrorSatus.Text = ex.Message;
            }
        }

        /// <summary>
        /// Reacts to changes on Item. A new unit shows the barcode type box only for unit Id 2 and
        /// resets the barcode type to the first entry of BarcodeTypes.
        /// </summary>
        private void ChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "SelectedUnit")
            {
                cbBarcodeType.Visibility = this.Item.SelectedUnit?.Id == 2 ? Visibility.Visible : Visibility.Collapsed;
                this.Item.SelectedBarcodeType = this.Item.BarcodeTypes.FirstOrDefault();
            }
        }

        #endregion[Event-Initialize]

        #region[Methods-Logic]

        #endregion[Methods-Logic]

        #region[Event-Control]
        /// <summary>
        /// Moves the selected colour from the free list to the item's list. Nothing happens when no
        /// colour is selected.
        /// </summary>
        private void BtnAddColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SelectedColor != null)
                {
                    ItemColors.Add(SelectedColor);
                    Colors.Remove(SelectedColor);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnAddColor_Click", "ItemCreateView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Moves the selected assigned colour back to the free list.
        /// </summary>
        private void BtnRemoveColor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (SelectedItemColor != null)
                {
                    Colors.Add(SelectedItemColor);
                    ItemColors.Remove(SelectedItemColor);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnRemoveColor_Click", "ItemCreateView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Removes the image whose Id equals the button's CommandParameter. Single throws when no
        /// slot, or more than one slot, has that Id, and the message is shown in ErrorSatus.
        /// </summary>
        private void BtnRemoveImage_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            int imageId = 0;
            if (button != null)
            {
                imageId = int.Parse(button.CommandParameter.ToString());
            }

            try
            {
                Images.Remove(Images.Single(x => x.Id == imageId));
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnRemoveImage_Click", "ItemCreateView", ex.Message);
                ErrorSatus.Text = ex.Message;
            }
        }

        /// <summary>
        /// Enter moves focus to the next control, as Tab does, and selects the text of the next box
        /// when the sender is a TextBox.
        /// </summary>
        private void textBox_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            Control _control = sender as Control;
            TextBox textBox = sender as TextBox;
            if (e.Key == Key.Return)
            {
                _control.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                textBox?.SelectAll();
            }
        }

        /// <summary>
        /// Setting Handled blocks typed text that AreAllValidNumericCharsAndSymbol rejects.
        /// </summary>
        private void textBoxModelNr_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            e.Handled = !AreAllValidNumericCharsAndSymbol(e.Text);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Accepts the text when it equals one of the current culture's number, currency, percent
        /// or infinity symbols, or when every character is a digit. "7" and "-" pass, "a" fails,
        /// and "1-2" fails because it matches no symbol and holds a non-digit. Empty text passes.
        /// </summary>
        private static bool AreAllValidNumericCharsAndSymbol(string str)
        {
            bool ret = true;
            if (str == System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator ||
                str == System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator ||
                str == System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol ||
                str == System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign ||
                str == System.Globalization.NumberFormatInfo.CurrentInfo.NegativeInfinitySymbol ||
                str == System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator ||
                str == System.Globalization.NumberFormatInfo.CurrentInfo.NumberGroupSeparator ||
                str == System.Globalization.NumberFormatInfo.CurrentInfo.PercentDecimalSeparator ||
                str == System.Globalization.NumberFormatInfo.CurrentInfo.PercentGroupSeparator ||
                str == System.Globalization.NumberFormatInfo.CurrentInfo.PercentSymbol ||
                str == System.Globalization.NumberFormatInfo.CurrentInfo.PerMilleSymbol ||
                str == System.Globalization.NumberFormatInfo.CurrentInfo.PositiveInfinitySymbol ||
                str == System.Globalization.NumberFormatInfo.CurrentInfo.PositiveSign)
            {
                return ret;
            }

            int len = str.Length;
            for (int i = 0; i < len; i++)
            {
                char Char = str[i];
                ret &= Char.IsDigit(Char);
            }
            return ret;
        }

        /// <summary>
        /// Selection index 1 locks the volume and weight boxes and fills them with fixed text. Any
        /// other choice unlocks and empties them.
        /// </summary>
        public void comboBoxVareType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxVareType.SelectedIndex == 1)
            {
                textBoxVolume.IsReadOnly = true;
                textBoxVolume.Focusable = false;
                textBoxVolume.Text = "Ingen volume";
                textBoxVaegt.IsReadOnly = true;
                textBoxVaegt.Focusable = false;
                textBoxVaegt.Text = "Ingen vægt";
            }
            else
            {
                textBoxVaegt.IsReadOnly = false;
                textBoxVaegt.Focusable = true;
                textBoxVaegt.Text = "";
                textBoxVolume.IsReadOnly = false;
                textBoxVolume.Focusable = true;
                textBoxVolume.Text = "";
            }
        }

        /// <summary>
        /// Numeric input that also lets through the minus sign and the current culture's percent
        /// decimal separator.
        /// </summary>
        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !AreAllValidNumericCharsAndDecimal(e.Text);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Digits and the culture's negative sign only.
        /// </summary>
        private void textBoxDate_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !AreAllValidNumericCharsAndSymbolNigativ(e.Text);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Same rule as AreAllValidNumericCharsAndSymbol, except that the negative sign is the only
        /// symbol accepted.
        /// </summary>
        private static bool AreAllValidNumericCharsAndSymbolNigativ(string str)
        {
            bool ret = true;
            if (str == System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign)
            {
                return ret;
            }

            int len = str.Length;
            for (int i = 0; i < len; i++)
            {
                char Char = str[i];
                ret &= Char.IsDigit(Char);
            }
            return ret;
        }

        /// <summary>
        /// Accepts the whole text when it equals the percent decimal separator or the negative
        /// sign; otherwise it must be all digits.
        /// </summary>
        private static bool AreAllValidNumericCharsAndDecimal(string str)
        {
            bool ret = true;
            if (str == System.Globalization.NumberFormatInfo.CurrentInfo.PercentDecimalSeparator ||
                str == System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign)
            {
                return ret;
            }

            int len = str.Length;
            for (int i = 0; i < len; i++)
            {
                char Char = str[i];
                ret &= Char.IsDigit(Char);
            }
            return ret;
        }

        /// <summary>
        /// Shows the progress dialog while SaveItem runs and hides it once SaveItem returns.
        /// Ctrl+Enter reaches this handler too, with null arguments.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            await SaveItem();
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }


        /// <summary>
        /// Bruger OpenFileDialog til at vælge billede fil
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnBrowsDynamicImage_Click(object sender, RoutedEventArgs e)
        {
            // Single-file picker filtered by GlobalInfo.DialogFilter. Only a confirmed choice
            // updates ImagePath, and btnAddImage_Click adds the picture later.
            using (System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog
            {
                Filter = GlobalInfo.DialogFilter,
                ValidateNames = true,
                Multiselect = false
            })
            {
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    this.ImagePath = dlg.FileName;
                }
            }
        }
        /// <summary>
        /// Reads the chosen file into a new image entry, appends it to Images and resets ImagePath
        /// to the placeholder. The new Id is the current count plus one, so it is 6 when the five
        /// placeholder slots exist. A blank or placeholder path adds nothing.
        /// </summary>
        private void btnAddImage_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(ImagePath) || ImagePath == gf.GetIEmptyImagePath())
            {
                return;
            }

            byte[] locaImage = System.IO.File.ReadAllBytes(ImagePath);
            ItemImageModel newImage = new ItemImageModel();
            newImage.Id = Images.Count + 1;
            newImage.ItemId = 0;
            newImage.ImageName = "";
            newImage.Image = gf.GetBitmapImageFromByte(locaImage);

            Images.Add(newImage);
            ImagePath = gf.GetIEmptyImagePath();
        }


        /// <summary>
        /// Ctrl+L opens the translation editor for this screen's texts, and Ctrl+Enter runs the
        /// same save as the Save button.
        /// </summary>
        private void mainGrid_KeyDown(object sender, KeyEventArgs e)
        {

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'KeyboardInputTranslator' is unsupported on: 'macos', 'maccatalyst', 'ios', 'tvos'
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {

                if (e.Key == Key.L)
                {
                    LanguageView lv = new LanguageView("VareOpretning", "ItemCreateView");
                    lv.Show();
                    return;
                }
            }


            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {

                if (e.Key == Key.Return)
                {
                    BtnSave_Click(null, null);
                }
            }
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'KeyboardInputTranslator' is unsupported on: 'macos', 'maccatalyst', 'ios', 'tvos'


        }

        private void ButtonCleare_Click(object sender, RoutedEventArgs e)
        {
            ResetItem();
        }

        /// <summary>
        /// Keeps five image slots. When exactly five exist they are blanked in place; otherwise the
        /// list is rebuilt with five empty slots whose remove buttons are hidden.
        /// </summary>
        void ImageInitialize()
        {
            int imageCount = 5;
            if (Images.Count == imageCount)
            {
                foreach (ItemImageModel img in Images)
                {
                    img.Image = gf.GetEmptyImage();
                    img.RemoveImageVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                Images.Clear();
                for (int i = 0; i < imageCount; i++)
                {
                    ItemImageModel imageModel = new ItemImageModel();
                    imageModel.Image = gf.GetEmptyImage();
                    imageModel.RemoveImageVisibility = Visibility.Collapsed;
                    Images.Add(imageModel);
                }
            }
        }

        /// <summary>
        /// Fills the slots in order with the item's stored pictures and shows their remove buttons.
        /// Pictures beyond the slot count are ignored, so with seven stored only the first five
        /// appear.
        /// </summary>
        async void GetItemImages(int itemId)
        {
            List<ImageModel> data = await _getData.ItemImageByItemIdAsync(itemId);
            int cnt = 0;
            foreach (ImageModel img in data)
            {
                if (cnt == images.Count)
                    break;
                Images[cnt].Image = gf.GetImageFromDBImage((Binary)img.Image);
                Images[cnt].RemoveImageVisibility = Visibility.Visible;
                cnt++;
            }
        }

        #endregion[Event-Control]

        #region[Event-Firing]

        /// <summary>
        /// Copies categories into Item.Categories and selects the first one. An empty list leaves
        /// no selection.
        /// </summary>
        async Task GetCategories()
        {
            try
            {
                var l_categories = await _getData.CategoriesAsync("");
                Item.Categories.Clear();

                foreach (var c in l_categories)
                {
                    Item.Categories.Add(new CategoryModel
                    {
                        Id = c.Id,
                        Name = c.Name
                    });
                }

                Item.SelectedCategory = Item.Categories?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetCategories", "ItemCreateView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Producers follow the same pattern: copy Id and Name, then select the first.
        /// </summary>
        async Task GetProducers()
        {
            try
            {
                var l_Producers = await _getData.ProducersAsync();
                Item.Producers.Clear();

                foreach (var p in l_Producers)
                {
                    Item.Producers.Add(new ProducerModel
                    {
                        Id = p.Id,
                        Name = p.Name
                    });
                }

                Item.SelectedProducer = Item.Producers?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetProducers", "ItemCreateView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Copies tax rates as Id and Name and preselects the first, so Validate's tax check passes
        /// unless the list is empty.
        /// </summary>
        async Task GetTaxs()
        {
            try
            {
                List<TaxModel> l_taxes = await _getData.TaxsAsync();
                Item.Taxes.Clear();
                foreach (TaxModel t in l_taxes)
                {
                    Item.Taxes.Add(new TaxModel
                    {
                        Id = t.Id,
                        Name = t.Name
                    });
                }

                Item.SelectedTax = Item.Taxes?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetTaxs", "ItemCreateView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Keeps only the headers whose Show flag is true in the database. It then resets Show and
        /// Queue on the copies, so from here on Show means ticked for this item and Queue starts at
        /// 0.
        /// </summary>
        async Task GetTouchHeaders()
        {
            try
            {
                TouchHeaders.Clear();
                var allHeaders = await _getData.TouchHeaderSearchAsync(string.Empty);

                TouchHeaders.AddRange(allHeaders.Where(x => x.Show == true));
                TouchHeaders.Update(x => x.Show = false);
                TouchHeaders.Update(x => x.Queue = 0);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetTouchHeaders", "ItemCreateView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Rebuilds the container list with one link per container, carrying only its id and name.
        /// Prices are fetched later, when a container is ticked.
        /// </summary>
        async Task GetContainers()
        {
            try
            {
                Containers.Clear();
                var l_Containers = await _getData.ContainerAsync("");

                foreach (var item in l_Containers)
                {
                    ItemContainerLinkDto itemContainer = new ItemContainerLinkDto
                    {
                        ContainerId = item.Id,
                        ContainerName = item.Name,
                    };
                    Containers.Add(itemContainer);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetContainers", "ItemCreateView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Lists groups with positive ids first and then negative ids, each part sorted by name. Id
        /// 0 and any group named "Offer" are left out. Ids 3 "Bread", 1 "Apples" and -2 "Misc" give
        /// Apples, Bread, Misc, with Apples preselected.
        /// </summary>
        async Task GetGroups()
        {
            try
            {
                List<GroupModel> l_Group = await _getData.GroupsAsync("");
                Item.Groups.Clear();

                foreach (GroupModel gr in l_Group.Where(x => x.Id > 0).OrderBy(x => x.Name))
                {
                    if (gr.Name != "Offer")
                    {
                        Item.Groups.Add(new GroupModel()
                        {
                            Id = gr.Id,
                            Name = gr.Name
                        });
                    }
                }

                foreach (GroupModel gr in l_Group.Where(x => x.Id < 0).OrderBy(x => x.Name))
                {
                    if (gr.Name != "Offer")
                    {
                        Item.Groups.Add(new GroupModel()
                        {
                            Id = gr.Id,
                            Name = gr.Name
                        });
                    }
                }

                Item.SelectedGroup = Item.Groups?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetGroups", "ItemCreateView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Each unit keeps its stored name in DanishName and shows a translation from messageName
        /// when the key "m" plus the name exists. A unit named "Kg" looks up "mKg" and falls back
        /// to "Kg".
        /// </summary>
        async Task GetUnits()
        {
            try
            {
                List<UnitModel> l_unit = await _getData.UnitsAsync();

                Item.Units.Clear();
                foreach (UnitModel unit in l_unit)
                {
                    Item.Units.Add(new UnitModel()
                    {
                        Id = unit.Id,
                        DanishName = unit.Name,
                        Name = messageName.ContainsKey("m" + unit.Name) ? messageName["m" + unit.Name] : unit.Name
                    });
                }

                Item.SelectedUnit = Item.Units?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetUnits", "ItemCreateView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }


        /// <summary>
        /// Replaces the barcode type list and selects its first entry as the default.
        /// </summary>
        async Task GetBarcodeTypes()
        {
            try
            {
                Item.BarcodeTypes = await _getData.BarcodeTypesAsync();
                Item.SelectedBarcodeType = Item.BarcodeTypes?.FirstOrDefault(); // Just to make 1 be default
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetBarcodeTypes", "ItemCreateView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// One kitchen display entry per computer, each starting unselected.
        /// </summary>
        async Task GetComputers()
        {
            try
            {
                ItemKitchenDisplays.Clear();
                var computers = await _getData.ComputersAsync();

                foreach (var computer in computers)
                {
                    ItemKitchenDisplays.Add(new ItemKitchenDisplayModel
                    {
                        ComputerId = computer.Id,
                        ComputerName = computer.Name,
                        IsSelected = false
                    });
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetComputers", "ItemCreateView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Lists the printers installed on this machine from PrinterSettings.InstalledPrinters,
        /// each starting unselected.
        /// </summary>
        void GetPrinters()
        {
            try
            {
                ItemKitchenPrinters.Clear();
                foreach (string strPrinter in PrinterSettings.InstalledPrinters)
                {
                    ItemKitchenPrinters.Add(new ItemKitchenPrinterModel
                    {
                        Printer = strPrinter,
                        IsSelected = false
                    });
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetPrinters", "ItemEditView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Fills the location pickers: passages as one-letter strings from EnglishAlphabetProvider,
        /// rows 1 to 20 and columns 1 to 999.
        /// </summary>
        void FillAllLocationComBo()
        {
            comboBoxPassage.Items.Clear();
            comboBoxRow.Items.Clear();
            comboBoxColumn.Items.Clear();
            IEnumerable<char> alphabet = EnglishAlphabetProvider.GetAlphabet();

            foreach (char item in alphabet)
            {
                comboBoxPassage.Items.Add(item.ToString());
            }

            for (int i = 1; i < 21; i++)
            {
                comboBoxRow.Items.Add(i);
            }

            for (int i = 1; i < 1000; i++)
            {
                comboBoxColumn.Items.Add(i);
            }
        }


        /// <summary>
        /// Clears the form for the next item and keeps the lookup lists. It is async void, so
        /// callers do not wait for it. Setting SearchText to "" also empties and hides the search
        /// results.
        /// </summary>
        private async void ResetItem()
        {
            await GetItemNutritionalFacts(0);
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;
            Item.ResetSimpleProperties();
            Item.ResetSelectedProperties();
            ImageInitialize();
            ItemColors.Clear();
            ItemParentChilds.Clear();
            EnbalePrice = true;
            comboBoxPassage.SelectedIndex = -1;
            comboBoxRow.SelectedIndex = -1;
            comboBoxColumn.SelectedIndex = -1;
            ItemQuentity = 1;
            IsItemWithPrice = false;
            SearchText = "";
            TouchButtonName = "";
            ItemKitchenDisplays.Update(x => x.IsSelected = false);
            ItemKitchenPrinters.Update(x => x.IsSelected = false);
        }

        /// <summary>
        /// Removes the child line whose ChildId equals the button's CommandParameter. A missing
        /// line is ignored, and a parse failure is only logged.
        /// </summary>
        private void BtnDeleteChild_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = (Button)sender;
                if (button != null)
                {
                    int id = int.Parse(button.CommandParameter.ToString());
                    var child = ItemParentChilds.FirstOrDefault(x => x.ChildId == id);
                    if (child != null)
                    {
                        ItemParentChilds.Remove(child);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnDeleteChild_Click", "ItemCreateView", ex.Message);
            }
        }

        /// <summary>
        /// Version counter for GetItems. Each call takes the next number and drops its work once a
        /// later call has started.
        /// </summary>
        int getItemsVersion;
        /// <summary>
        /// Waits GlobalInfo.KeyUpWaitingTime and searches only if no newer call came in: typing
        /// "C", "Co", "Col" quickly gives versions 1, 2 and 3, and only version 3 queries. A new
        /// thread posts the work back to the UI thread through the Dispatcher. The version is
        /// checked again after the query, so a late result cannot replace newer ones.
        /// </summary>
        private async Task GetItems(string itemNo)
        {
            var version = ++getItemsVersion;
            if (string.IsNullOrWhiteSpace(itemNo))
            {
                Items.Clear();
            }

            await Task.Delay(Pos_dk.Helper.GlobalInfo.KeyUpWaitingTime);
            if (version != getItemsVersion) return;

            Thread loaderThread = new Thread(() =>
            {
                this.Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        Items.Clear();
                        if (!string.IsNullOrEmpty(itemNo))
                        {
                            var result = await _getData.ItemsSearchAsync(itemNo);
                            if (version != getItemsVersion) return;
                            Items.AddRange(result);
                        }

                        ListVisibility = Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("GetItems", "ItemCreateView", ex.Message);
                    }
                });
            });

            loaderThread.Start();
        }

        /// <summary>
        /// Enter on a list entry applies the selection, and Escape hides the list.
        /// </summary>
        private void ResultListbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                if (e.OriginalSource is ListBoxItem && !string.IsNullOrWhiteSpace(SelectedItem))
                {
                    GetSelectedRow();
                }
            }
            else if (e.Key == Key.Escape)
            {
                ListVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// A double click counts only when it lands on a TextBlock inside the list while an entry
        /// is selected.
        /// </summary>
        private void ResultListbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is TextBlock && !string.IsNullOrWhiteSpace(SelectedItem))
            {
                GetSelectedRow();
            }
        }

        /// <summary>
        /// Lets GetSelectedRow set SearchText without starting a new search.
        /// </summary>
        private bool shouldGetItems = true;
        /// <summary>
        /// Moves the chosen result into SearchText with searching turned off. The second assignment
        /// wins, so SearchText ends as the trimmed text before the first '|': "1042 | Cola" gives
        /// "1042". An entry without '|' throws on the index 1 access, and the error is logged.
        /// Focus then moves to the quantity box.
        /// </summary>
        private void GetSelectedRow()
        {
            try
            {
                shouldGetItems = false;
                SearchText = SelectedItem.Split('|')[1]?.Trim();

                string col = SelectedItem.Split('|')[0]?.Trim();
                SearchText = col;
                shouldGetItems = true;

                Items.Clear();
                ListVisibility = Visibility.Collapsed;
                tbItemQuentity.Focus();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetSelectedRow", "ItemCreateView", ex.Message);
            }
        }

        /// <summary>
        /// Enter in the search box jumps straight to the quantity box.
        /// </summary>
        private void tbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                tbItemQuentity.Focus();
            }
        }



        /// <summary>
        /// Down arrow moves focus from the search box into the result list and selects its first
        /// entry, but only when results exist.
        /// </summary>
        private void tbInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Down)
            {
                if (Items.Count > 0 && !(e.OriginalSource is ListBoxItem))
                {
                    ResultListbox.Focus();
                    ResultListbox.SelectedIndex = 0;
                }

            }
        }

        /// <summary>
        /// Adds the item found for SearchText as a child line, or updates the line that already has
        /// that child; a match on the current item's id is skipped. An existing line has its
        /// quantity replaced, not increased: a line with 2 becomes 5 when ItemQuentity is 5. The
        /// price is the child's parsed price only when IsItemWithPrice is ticked.
        /// </summary>
        private async void BtnAddItem_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                return;
            }

            ItemModel foundItem = await _getData.ItemByIdentityAsync(SearchText);
            var localItem = foundItem;
            if (Item.Id == localItem.Id)
            {
                return;
            }

            decimal price = IsItemWithPrice == true
                            ? TryParse.Return2DecimalFromText(localItem.Price)
                            : 0.00M;

            if (ItemParentChilds.Any(x => x.ChildId == localItem.Id))
            {
                //MODIFY EXSISTING
                ItemParentChilds.Where(x => x.ChildId == localItem.Id).Update(x => x.Quantity = ItemQuentity);
            }
            else
            {
                ItemParentChilds.Add(new ItemParentChildModel()
                {
                    ChildId = localItem.Id,
                    Price = price,
                    ChildName = localItem.DescriptionOrModelNo,
                    Quantity = ItemQuentity,
                    ItemNumber = localItem.ItemNumber,
                    IsAutoAddItem = IsAutoAddItem
                });
            }
            SearchText = "";
        }

        /// <summary>
        /// Enter in the barcode box warns early when ItemByIdentityAsync finds an item for the
        /// barcode. Saving still runs the full check in Validate.
        /// </summary>
        private async void tbBarcode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ErrorSatus.Text = "";
                var ean = await _getData.ItemByIdentityAsync(Item.Stregkode);
                if (ean?.Id > 0)
                {
                    ErrorSatus.Text = "The Barecode is used!";
                }
            }
        }

        private void btnCloseSearchListPopUp_Click(object sender, RoutedEventArgs e)
        {
            ListVisibility = Visibility.Collapsed;
        }



        #endregion[Event-Firing]

        #region[Touch-Header]

        /// <summary>
        /// Headers that can carry a touch button. Show marks the ones ticked in the popup.
        /// </summary>
        public ObservableCollection<TouchHeaderModel> TouchHeaders { get; set; }

        /// <summary>
        /// Ticking a header or editing its queue rebuilds the summary at once.
        /// </summary>
        private void ItemChanged(object sender, RoutedEventArgs e)
        {
            UpdateSummary();
        }

        private void QueueChanged(object sender, TextChangedEventArgs e)
        {
            UpdateSummary();
        }

        private void Done_Click(object sender, RoutedEventArgs e)
        {
            // Close the popup
            IsOpenTouhHeaderPopup = false;
            UpdateSummary(); // Update header before closing popup
        }

        /// <summary>
        /// Joins ticked headers as "Name (Queue)", separated by commas. A header whose Queue turns
        /// into empty text shows its name alone. Drinks with Queue 2 and Food with Queue 0 give
        /// "Drinks (2), Food (0)".
        /// </summary>
        private void UpdateSummary()
        {
            var summary = TouchHeaders
                .Where(x => x.Show == true)
                .Select(x => string.IsNullOrWhiteSpace(x.Queue + "") ? x.Name : $"{x.Name} ({x.Queue})");

            SelectedTouchHeadersText = string.Join(", ", summary);
        }

        /// <summary>
        /// Same summary for ticked containers, built from ContainerName and Queue.
        /// </summary>
        private void UpdateSelectedContainersText()
        {
            var summary = Containers
              .Where(x => x.Show)
              .Select(x => string.IsNullOrWhiteSpace(x.Queue + "") ? x.ContainerName : $"{x.ContainerName} ({x.Queue})");

            SelectedContainersText = string.Join(", ", summary);
        }

        /// <summary>
        /// Accepts only text made of the ASCII digits 0 to 9.
        /// </summary>
        private void NumberOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !System.Text.RegularExpressions.Regex.IsMatch(e.Text, "^[0-9]+$");
        }
        private void SelectedTouchHeadersTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            IsOpenTouhHeaderPopup = true;
        }

        /// <summary>
        /// Closes open popups on a click outside them. A click on either summary box, or inside the
        /// header popup content, leaves both popups as they are. Otherwise the header popup closes,
        /// and the container popup closes unless the mouse is over the root visual that hosts
        /// containersControl.
        /// </summary>
        private void Window_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!IsOpenTouhHeaderPopup && !IsOpenContainerPopup) return;

            if (SelectedTouchHeadersTextBox.IsMouseOver ||
                SelectedContainersTextBox.IsMouseOver)
                return;

            if (TouchHeaderPopupBorder.Child is FrameworkElement content &&
                content.IsMouseOver)
                return;

            IsOpenTouhHeaderPopup = false;
            if (!(PresentationSource.FromVisual(containersControl)?.RootVisual is UIElement containerRoot && containerRoot.IsMouseOver))
                IsOpenContainerPopup = false;

        }
        #endregion

        #region[Container]

        /// <summary>
        /// Containers that can be linked to the item. Show marks the ticked ones, and Items holds
        /// the per-item prices.
        /// </summary>
        public ObservableCollection<ItemContainerLinkDto> Containers { get; set; }

        /// <summary>
        /// Refreshes the summary, and when a container is ticked it loads that container's price
        /// lines for the current Item.Id into container.Items, replacing any earlier list.
        /// Unticking keeps prices already loaded.
        /// </summary>
        private async void ContainerChanged(object sender, RoutedEventArgs e)
        {
            UpdateSelectedContainersText();

            if (sender is CheckBox cb &&
                cb.DataContext is ItemContainerLinkDto container &&
                container.Show)
            {
                var itemContainerPrice = await _getData.ContainerItemPriceAsync(container.ContainerId, Item.Id);
                container.Items = new ObservableCollection<ContainerItemPriceDto>(itemContainerPrice);
            }
        }

        private void ContainerQueueChanged(object sender, TextChangedEventArgs e)
        {
            UpdateSelectedContainersText();
        }


        private void SelectedContainersTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            IsOpenContainerPopup = true;
        }

        /// <summary>
        /// Closes the container popup and clears keyboard focus, so focusing the summary box again
        /// raises GotFocus and reopens it.
        /// </summary>
        private void ContainerDone_Click(object sender, RoutedEventArgs e)
        {
            IsOpenContainerPopup = false;
            Keyboard.ClearFocus();
        }

        #endregion

        /// <summary>
        /// Opens the colour picker for the text colour, starting from the clicked button's
        /// background; a button without a background starts at Transparent. The button is kept in
        /// currentButton so ColorPickerControl_ColorSelected knows where the chosen colour goes.
        /// </summary>
        private void TextColorButton_Click(object sender, RoutedEventArgs e)
        {
            currentButton = sender as Button;
            gridCheckPrice.Visibility = Visibility.Visible;
            if (!string.IsNullOrEmpty(currentButton.Background?.ToString()))
            {
                ColorPickerControl.ColorPicker.Color = (Color)ColorConverter.ConvertFromString(currentButton.Background.ToString());
                TextColor = currentButton.Background.ToString();
            }
            else
            {
                ColorPickerControl.ColorPicker.Color = System.Windows.Media.Colors.Transparent;
                TextColor = "Transparent";
            }

        }

        /// <summary>
        /// Same flow for the background colour.
        /// </summary>
        private void BgColorButton_Click(object sender, RoutedEventArgs e)
        {
            currentButton = sender as Button;
            gridCheckPrice.Visibility = Visibility.Visible;
            if (!string.IsNullOrEmpty(currentButton.Background?.ToString()))
            {
                ColorPickerControl.ColorPicker.Color = (Color)ColorConverter.ConvertFromString(currentButton.Background.ToString());
                BackgroundColor = currentButton.Background.ToString();
            }
            else
            {
                ColorPickerControl.ColorPicker.Color = System.Windows.Media.Colors.Transparent;
                BackgroundColor = "Transparent";
            }

        }

        /// <summary>
        /// The button that opened the picker. Its Tag, "backgroundColor" or "textColor", decides
        /// which property gets the chosen colour.
        /// </summary>
        private Button currentButton;

        /// <summary>
        /// Hides the picker and stores the chosen colour as its ARGB text. "#00FFFFFF", fully
        /// transparent white as WPF writes Colors.Transparent, is saved as the name "Transparent".
        /// A Tag with any other value changes nothing.
        /// </summary>
        private void ColorPickerControl_ColorSelected(object sender, RoutedEventArgs e)
        {
            gridCheckPrice.Visibility = Visibility.Collapsed;
            string strColor = ColorPickerControl.ColorPicker.Color.ToString();
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'KeyboardInputTranslator' is unsupported on: 'macos', 'maccatalyst', 'ios', 'tvos'
            if (strColor == "#00FFFFFF")
            {
                strColor = "Transparent";
            }
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'KeyboardInputTranslator' is unsupported on: 'macos', 'maccatalyst', 'ios', 'tvos'


            if (currentButton.Tag.ToString() == "backgroundColor")
            {
                BackgroundColor = strColor;
            }
            else if (currentButton.Tag.ToString() == "textColor")
            {
                TextColor = strColor;
            }



        }

        /// <summary>
        /// Closes the colour picker panel without applying a colour.
        /// </summary>
        private void btngCloseCheckPricePopUp_Click(object sender, RoutedEventArgs e)
        {
            gridCheckPrice.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Makes sibling expanders in the same panel behave as an accordion, so opening one closes
        /// the others. Setting Handled stops the event from bubbling to enclosing expanders. An
        /// expander whose parent is not a Panel is left alone.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Expander expander = sender as Expander;
            if (expander == null) return;

            DependencyObject parent = VisualTreeHelper.GetParent(expander);
            if (!(parent is Panel panel)) return;

            foreach (Expander sibling in panel.Children.OfType<Expander>())
            {
                if (!ReferenceEquals(sibling, expander))
                {
                    sibling.IsExpanded = false;
                }
            }
        }

        /// <summary>
        /// Marking the boundary feedback as handled stops the window from shifting when touch
        /// scrolling reaches the end of the list.
        /// </summary>
        private void TouchLineScroll_ManipulationBoundaryFeedback(object sender,
                                                            ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

    }
}
