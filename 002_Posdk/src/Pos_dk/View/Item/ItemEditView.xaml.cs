/*
 * Edits one item record in a WPF form. The Loaded handler runs LoadDataAsync once: it fills the
 * lookup lists (groups, taxes, units, touch headers, containers, colours, computers, printers and
 * more), then GetItemById copies the stored item and its links into the bound Item and the
 * observable collections. Beside each editable copy the form keeps what was read from the database
 * (dbImages, dbChildItems, dbItemColors, ItemForPriceChnage and the Old* snapshots). SaveItem
 * compares the two to decide which rows to insert, update or delete, running Validate, then
 * SaveLog, then the item row, then each linked table, then a form reset. History mode hides Save
 * and reads a history row; copy mode zeroes the ids so the next save inserts a new item.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Linq;
using System.Drawing.Printing;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.Restaurant;
using Pos_dk.Models.SAFT;
using Pos_dk.Models.User;
using Pos_dk.Repository;
using Pos_dk.Services.DALVARIO;
using Pos_dk.View.HelperView;

namespace Pos_dk.View.Item
{
    /// <summary>
    /// Interaction logic for ItemEditView.xaml
    /// </summary>
    public partial class ItemEditView : UserControl, INotifyPropertyChanged
    {
        // for price change
        ItemModel ItemForPriceChnage = new ItemModel();

        /// <summary>
        /// Data-access helpers created in the constructor: reads go through _getData, while
        /// inserts, updates and deletes, mostly in SaveItem, go through the other three.
        /// </summary>
        AddData _addData;
        UpdateData _updateData;
        DeleteData _deleteData;
        GetData _getData;
        ItemModel item = new ItemModel();
        private readonly DALVARIOApi _dalvaRioApi;
        bool _IsActive = true;
        int itemQuentity = 1;
        Visibility listVisibility = Visibility.Collapsed;
        /// <summary>
        /// These two flags guard the Loaded handler. WPF can raise Loaded again when the control
        /// re-enters the visual tree, and the flags stop LoadDataAsync from running twice or
        /// overlapping itself.
        /// </summary>
        bool _dataLoaded;
        bool _isLoading;
        /// <summary>
        /// Translated texts loaded at the start of LoadDataAsync. GetUnits looks up unit names here
        /// under the key "m" plus the unit name, so this must be filled before GetUnits runs.
        /// </summary>
        Dictionary<string, string> messageName;
        GlobalFunctions gf;
        /// <summary>
        /// Backs EnbalePrice, which decides whether the price fields can be edited. GetItemById
        /// sets it from the item number and ResetItem sets it back to true.
        /// </summary>
        bool enbalePrice = true;
        bool isEnabledUI = true;
        string imagePath = "";
        /// <summary>
        /// These three values are shared by every touch line SaveItem writes for this item.
        /// GetItemById takes them from the first stored touch line, falling back to "Transparent"
        /// and an empty name.
        /// </summary>
        string textColor = "";
        string backgroundColor = "";
        string touchButtonName = "";

        public event EventHandler SaveClicked;
        public event EventHandler CloseClicked;

        /// <summary>
        /// Rows as read from the database, kept apart from the edited lists. SaveItem deletes
        /// stored rows whose id is missing from the screen and inserts screen rows whose id is not
        /// among them.
        /// </summary>
        List<ImageModel> dbImages = new List<ImageModel>();
        List<ItemParentChildModel> dbChildItems = new List<ItemParentChildModel>();

        /// <summary>
        /// JSON copy of Item taken at the end of GetItemById and written by SaveLog. For a new item
        /// it stays a bare object, which serializes as {}.
        /// </summary>
        object OldItem = new object();
        /// <summary>
        /// Filtered view over Containers: FilterContainers decides which entries are visible, and
        /// the ContainerSearchText setter refreshes the view.
        /// </summary>
        private ICollectionView _containersView;
        private string containerSearchText;

        /// <summary>
        /// Colour links as stored. SaveItem deletes each link whose Id no longer appears as an
        /// ItemColorId in ItemColors. Copy mode empties this list so no link of the source item is
        /// deleted.
        /// </summary>
        List<ItemColorModel> dbItemColors = new List<ItemColorModel>();
        /// <summary>
        /// Options for the next child added in BtnAddItem_Click: whether the child takes its own
        /// price (otherwise 0) and whether it is flagged IsAutoAddItem. ResetItem sets them to
        /// false and true.
        /// </summary>
        bool isItemWithPrice = false;
        bool isAutoAddItem = false;

        /// <summary>
        /// True when the form shows a history row. GetItemById then reads
        /// ItemHistoryAsync(historyId) instead of the live item, and the constructor hides the Save
        /// button.
        /// </summary>
        public bool _showHistoryData { get; set; }
        /// <summary>
        /// barcode prefills the barcode for a new item; GetItemById overwrites it when it finds
        /// itemId. isCopyItem loads the item and then strips its ids. isEnabledUI is passed to
        /// IsEnabledUI for the bindings.
        /// </summary>
        public ItemEditView(string barcode, int itemId, bool isHistoryData = false, long historyId = 0, bool isEnabledUI = true, bool isCopyItem = false)
        {
            InitializeComponent();
            // In history mode Save is collapsed; otherwise it takes this control's current
            // Visibility. DataContext is the control itself, so the XAML bindings read the
            // properties declared in this class.
            SaveButton.Visibility = isHistoryData ? System.Windows.Visibility.Collapsed : this.Visibility; IsEnabledUI = isEnabledUI; _showHistoryData = isHistoryData; _addData = new AddData(); _updateData = new UpdateData(); _deleteData = new DeleteData(); _getData = new GetData(); _dalvaRioApi = new DALVARIOApi(); this.DataContext = this; gf = new GlobalFunctions();
            // The collections are created here, before Loaded fills them. Later code mostly adds
            // to them or clears them; the exception is Colors, which GetItemColors may replace.
            colors = new ObservableCollection<ColorModel>();
            itemColors = new ObservableCollection<ColorModel>();
            ColorsList = new ObservableCollection<ColorModel>();
            images = new ObservableCollection<ItemImageModel>();
            colorsList = new ObservableCollection<ColorModel>();
            Item = new ItemModel();
            nutritionalFacts = new ObservableCollection<NutritionalFactModel>();

            imagePath = gf.GetIEmptyImagePath();
            itemParentChilds = new ObservableCollection<ItemParentChildModel>();
            items = new ObservableCollection<string>();
            itemKitchenDisplays = new List<ItemKitchenDisplayModel>();
            itemKitchenPrinters = new List<ItemKitchenPrinterModel>();
            TouchHeaders = new ObservableCollection<TouchHeaderModel>();
            Containers = new ObservableCollection<ItemContainerLinkDto>();

            // TouchHeaders binds directly. Containers is shown through its default collection view
            // so FilterContainers can hide entries while the user searches the popup list.
            itemsControl.ItemsSource = TouchHeaders;
            _containersView = CollectionViewSource.GetDefaultView(Containers);
            _containersView.Filter = FilterContainers;
            containersControl.ItemsSource = _containersView;

            // A preview-level handler sees each click before child controls do, so
            // Window_PreviewMouseDown can close the popups when the user clicks outside them.
            PreviewMouseDown += Window_PreviewMouseDown;
            Loaded += async (_, _) =>
            {
                // Skips the load when it is already done or still running. _dataLoaded is set only
                // after LoadDataAsync returns normally, so a load that threw is tried again on the
                // next Loaded.
                if (_dataLoaded || _isLoading) return;
                _isLoading = true;
                try
                {
                    await LoadDataAsync(barcode, itemId, historyId, isCopyItem);
                    _dataLoaded = true;
                }
                finally
                {
                    _isLoading = false;
                }
            };

            // Unless the user holds an enabled ChangeItemUnit function right, the unit combobox is
            // disabled. The right is checked only once, at construction.
            if (!GlobalInfo.UserFunctionRights.Any(x => x.IsEnable && x.UserFunctionId == (int)SupportedUserFunctions.ChangeItemUnit))
            {
                comboBoxVareType.IsEnabled = false;
            }
        }

        /// <summary>
        /// Each set re-runs FilterContainers over all containers through Refresh. The ?. call
        /// tolerates a set made before the constructor has created the view.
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
        /// Empty or whitespace search text shows every container. Otherwise a container is shown
        /// when its name contains the text, ignoring case: "box" matches "Lunchbox". A null
        /// ContainerName gives null, which is not &gt;= 0, so that container is hidden.
        /// </summary>
        private bool FilterContainers(object obj)
        {
            if (string.IsNullOrWhiteSpace(ContainerSearchText))
                return true;

            if (obj is ItemContainerLinkDto container)
            {
                return container.ContainerName?.IndexOf(ContainerSearchText, StringComparison.OrdinalIgnoreCase) >= 0;
            }
            return false;
        }

        #region properties
        /// <summary>
        /// Moves the PropertyChanged subscription from the old model to the new one, so
        /// ChildObjectValueChanged always follows the current Item. Setting the same instance again
        /// does nothing.
        /// </summary>
        public ItemModel Item
        {
            get => item; set
            {
                if (value == item) return;
                item.PropertyChanged -= ChildObjectValueChanged;
                item = value;
                item.PropertyChanged += ChildObjectValueChanged;
                OnPropertyChanged(nameof(Item));
            }
        }

        public bool IsEnabledUI
        {
            get => isEnabledUI;
            set
            {
                if (value == isEnabledUI) return;
                isEnabledUI = value;
                OnPropertyChanged(nameof(IsEnabledUI));
            }
        }
        public bool IsActive
        {
            get => _IsActive;
            set
            {
                if (value != _IsActive)
                {
                    _IsActive = value;
                    OnPropertyChanged(nameof(IsActive));
                }
            }
        }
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

        string searchText;
        /// <summary>
        /// Backs the child-item search box. Null becomes an empty string, and an empty or
        /// whitespace value clears and hides the suggestions. A search starts only when
        /// shouldGetItems is true and the text begins with a non-digit: "cola" searches, "12" does
        /// not. GetItems is started without being awaited.
        /// </summary>
        public string SearchText
        {
            get => searchText;
            set
            {
                searchText = value ?? string.Empty;
                OnPropertyChanged(nameof(SearchText));
                if (string.IsNullOrWhiteSpace(searchText))
                {
                    Items.Clear();
                    ListVisibility = Visibility.Collapsed;
                }
                else
                {
                    if (shouldGetItems)
                    {
                        if (searchText.Length == 0 || (searchText?.Length > 0 && !char.IsDigit(searchText[0])))
                        {
                            GetItems(searchText);

                        }
                    }
                }
            }
        }
        public int ItemQuentity
        {
            get => itemQuentity;
            set
            {
                itemQuentity = value;
                OnPropertyChanged(nameof(ItemQuentity));
            }
        }
        public bool IsItemWithPrice
        {
            get { return isItemWithPrice; }
            set { isItemWithPrice = value; OnPropertyChanged(nameof(IsItemWithPrice)); }
        }
        public bool IsAutoAddItem
        {
            get { return isAutoAddItem; }
            set { isAutoAddItem = value; OnPropertyChanged(nameof(IsAutoAddItem)); }
        }

        string selectedTouchHeadersText;
        public string SelectedTouchHeadersText
        {
            get => selectedTouchHeadersText;
            set
            {
                selectedTouchHeadersText = value;
                OnPropertyChanged(nameof(SelectedTouchHeadersText));
            }
        }

        string selectedContainersText;
        public string SelectedContainersText
        {
            get => selectedContainersText;
            set
            {
                selectedContainersText = value;
                OnPropertyChanged(nameof(SelectedContainersText));
            }
        }

        bool isOpenTouhHeaderPopup = false;
        public bool IsOpenTouhHeaderPopup
        {
            get => isOpenTouhHeaderPopup;
            set
            {
                isOpenTouhHeaderPopup = value;
                OnPropertyChanged(nameof(IsOpenTouhHeaderPopup));
            }
        }

        bool isOpenContainerPopup = false;
        public bool IsOpenContainerPopup
        {
            get => isOpenContainerPopup;
            set
            {
                isOpenContainerPopup = value;
                OnPropertyChanged(nameof(IsOpenContainerPopup));
            }
        }

        ObservableCollection<ItemImageModel> images;
        public ObservableCollection<ItemImageModel> Images
        {
            get { return images; }
            set
            {
                images = value;
                OnPropertyChanged(nameof(Images));
            }
        }

        ItemImageModel selectedImage;
        public ItemImageModel SelectedImage
        {
            get { return selectedImage; }
            set
            {
                selectedImage = value;
                OnPropertyChanged(nameof(SelectedImage));
            }
        }
        ObservableCollection<ColorModel> colorsList;
        public ObservableCollection<ColorModel> ColorsList
        {
            get { return colorsList; }
            set
            {
                colorsList = value;
                OnPropertyChanged(nameof(ColorsList));
            }
        }
        ObservableCollection<ColorModel> colors;
        public ObservableCollection<ColorModel> Colors
        {
            get { return colors; }
            set
            {
                colors = value;
                OnPropertyChanged(nameof(Colors));
            }
        }
        ObservableCollection<ColorModel> itemColors;
        public ObservableCollection<ColorModel> ItemColors
        {
            get { return itemColors; }
            set
            {
                itemColors = value;
                OnPropertyChanged(nameof(ItemColors));
            }
        }

        ObservableCollection<NutritionalFactModel> nutritionalFacts;
        public ObservableCollection<NutritionalFactModel> NutritionalFacts
        {
            get { return nutritionalFacts; }
            set
            {
                nutritionalFacts = value;
                OnPropertyChanged(nameof(NutritionalFacts));
            }
        }

        ObservableCollection<ItemParentChildModel> itemParentChilds;
        public ObservableCollection<ItemParentChildModel> ItemParentChilds
        {
            get { return itemParentChilds; }
            set
            {
                itemParentChilds = value;
                OnPropertyChanged(nameof(ItemParentChilds));
            }
        }
        ObservableCollection<string> items;
        /// <summary>
        /// A null or empty list collapses the suggestion list by writing the field directly, so no
        /// ListVisibility change notification is raised here.
        /// </summary>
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
        public Visibility ListVisibility
        {
            get { return listVisibility; }
            set
            {
                listVisibility = value;
                OnPropertyChanged(nameof(ListVisibility));
            }
        }
        string selectedItem;
        public string SelectedItem
        {
            get => selectedItem;
            set
            {
                selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }
        private ColorModel selectedColor;
        public ColorModel SelectedColor
        {
            get => selectedColor;
            set
            {
                selectedColor = value;
                OnPropertyChanged(nameof(SelectedColor));
            }
        }
        private ColorModel selectedItemColor;
        public ColorModel SelectedItemColor
        {
            get => selectedItemColor;
            set
            {
                selectedItemColor = value;
                OnPropertyChanged(nameof(SelectedItemColor));
            }
        }
        public bool EnbalePrice
        {
            get => enbalePrice;
            set
            {
                enbalePrice = value;
                OnPropertyChanged(nameof(EnbalePrice));
            }
        }
        List<ItemKitchenDisplayModel> itemKitchenDisplays;
        public List<ItemKitchenDisplayModel> ItemKitchenDisplays
        {
            get => itemKitchenDisplays;
            set
            {
                itemKitchenDisplays = value;
                OnPropertyChanged(nameof(ItemKitchenDisplays));
            }
        }
        List<ItemKitchenPrinterModel> itemKitchenPrinters;
        public List<ItemKitchenPrinterModel> ItemKitchenPrinters
        {
            get => itemKitchenPrinters;
            set
            {
                itemKitchenPrinters = value;
                OnPropertyChanged(nameof(ItemKitchenPrinters));
            }
        }

        public string TextColor
        {
            get => textColor;
            set
            {
                textColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }

        public string BackgroundColor
        {
            get => backgroundColor;
            set
            {
                backgroundColor = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        public string TouchButtonName
        {
            get => touchButtonName;
            set
            {
                touchButtonName = value;
                OnPropertyChanged(nameof(TouchButtonName));
            }
        }
        #endregion properties

        /// <summary>
        /// Loads in a fixed order while the control is disabled. messageName comes first because
        /// GetUnits reads it. The lookup lists, location comboboxes, colours, computers and
        /// printers must all exist before GetItemById, which selects entries from them by id. Most
        /// Get* helpers catch and show their own errors; GetColors and the nutritional-facts read
        /// do not, and an exception there skips the remaining steps.
        /// </summary>
        private async Task LoadDataAsync(string barcode, int itemId, long historyId, bool isCopyItem)
        {
            try
            {
                IsEnabled = false;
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
                var Facts = await _getData.NutritionalFactsAsync();
                NutritionalFacts.AddRange(Facts);
                await GetBarcodeTypes();
                // This barcode survives only when no existing item is loaded, because GetItemById
                // replaces Stregkode from the stored row.
                Item.Stregkode = barcode;
                await GetComputers();
                GetPrinters();
                await GetItemById(itemId, historyId);
                // The two summary texts are rebuilt after GetItemById has ticked the stored touch
                // headers and containers.
                UpdateSummary();
                UpdateSelectedContainersText();
            }

            finally
            {
                // Runs even if loading threw. Clearing the ids turns the loaded item into a new
                // one for SaveItem: Id 0 takes the insert path, and ItemNumber 0 is below 999, so
                // a fresh number is drawn. " Copy" is appended to Modelnr so the name check in
                // Validate does not match the source item's name.
                if (isCopyItem)
                {
                    Item.Id = 0;
                    Item.ItemNumber = 0;
                    Item.Modelnr += " Copy";
                    // With the snapshots emptied and the link ids zeroed, SaveItem finds nothing
                    // of the source item to delete. It inserts the filled image slots, the
                    // colours, the non-zero nutritional facts (forced to IsChanged), the child
                    // links and the ticked containers again under the new item.
                    dbChildItems.Clear();
                    dbImages.Clear();
                    Images.Update(x => x.Id = 0);
                    dbItemColors.Clear();
                    ItemColors.Update(x => x.ItemColorId = 0);
                    NutritionalFacts.Update(x => x.ItemNutritionalFactId = 0);
                    NutritionalFacts.Update(x => x.IsChanged = true);
                    Containers.Update(x => x.Id = 0);
                }
                IsEnabled = true;
            }
        }

        /// <summary>
        /// Compares the price texts with the snapshot taken in GetItemById, in the order Price,
        /// then SpecialPrice1 to SpecialPrice10. It returns the first changed value as parsed by
        /// Return2DecimalFromText, or 0 when none differs. Example: only SpecialPrice2 edited from
        /// "10" to "12.5" returns 12.5. The comparison is on text, so "10" to "10.00" counts as a
        /// change, and a change to 0 returns 0, which SaveItem treats as no change.
        /// </summary>
        private decimal IsPriceChanged()
        {
            if (ItemForPriceChnage.Price != Item.Price)
                return TryParse.Return2DecimalFromText(Item.Price);
            if (ItemForPriceChnage.SpecialPrice1 != Item.SpecialPrice1)
                return TryParse.Return2DecimalFromText(Item.SpecialPrice1);
            if (ItemForPriceChnage.SpecialPrice2 != Item.SpecialPrice2)
                return TryParse.Return2DecimalFromText(Item.SpecialPrice2);
            if (ItemForPriceChnage.SpecialPrice3 != Item.SpecialPrice3)
                return TryParse.Return2DecimalFromText(Item.SpecialPrice3);
            if (ItemForPriceChnage.SpecialPrice4 != Item.SpecialPrice4)
                return TryParse.Return2DecimalFromText(Item.SpecialPrice4);
            if (ItemForPriceChnage.SpecialPrice5 != Item.SpecialPrice5)
                return TryParse.Return2DecimalFromText(Item.SpecialPrice5);
            if (ItemForPriceChnage.SpecialPrice6 != Item.SpecialPrice6)
                return TryParse.Return2DecimalFromText(Item.SpecialPrice6);
            if (ItemForPriceChnage.SpecialPrice7 != Item.SpecialPrice7)
                return TryParse.Return2DecimalFromText(Item.SpecialPrice7);
            if (ItemForPriceChnage.SpecialPrice8 != Item.SpecialPrice8)
                return TryParse.Return2DecimalFromText(Item.SpecialPrice8);
            if (ItemForPriceChnage.SpecialPrice9 != Item.SpecialPrice9)
                return TryParse.Return2DecimalFromText(Item.SpecialPrice9);
            if (ItemForPriceChnage.SpecialPrice10 != Item.SpecialPrice10)
                return TryParse.Return2DecimalFromText(Item.SpecialPrice10);
            return 0;

        }
        /// <summary>
        /// Moves the selected colour from the available list to the item's list. The database link
        /// is written only in SaveItem, where an ItemColorId of 0 marks it as new.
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
                GlobalInfo.WriteLog("BtnAddColor_Click", this.GetType().Name, ex.Message);
                var messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        /// <summary>
        /// Moves a colour back to the available list. SaveItem then deletes its stored link,
        /// because that link's Id no longer appears as an ItemColorId in ItemColors.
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
                GlobalInfo.WriteLog("BtnRemoveColor_Click", this.GetType().Name, ex.Message);
                var messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        /// <summary>
        /// Enter works like Tab: focus moves to the next control, and when the sender is a TextBox
        /// the text of the box being left is selected.
        /// </summary>
        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            Control control = sender as Control;
            var t = sender as TextBox;
            if (e.Key == Key.Return)
            {
                control.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                t?.SelectAll();
            }
        }
        private void textBoxModelNr_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled blocks any input that AreAllValidNumericCharsAndSymbol
            // rejects.
            e.Handled = !AreAllValidNumericCharsAndSymbol(e.Text);
            base.OnPreviewTextInput(e);
        }
        /// <summary>
        /// Checks one piece of typed text. It passes when it equals any of the current culture's
        /// currency, number or percent separators, its sign, infinity, percent or per-mille
        /// symbols, or when every character is a digit. "7" passes and "a" fails; an empty string
        /// passes because the loop never runs.
        /// </summary>
        static bool AreAllValidNumericCharsAndSymbol(string str)
        {
            bool ret = true;
            if (str == Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalSeparator
                || str == Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyGroupSeparator
                || str == Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencySymbol
                || str == Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeSign
                || str == Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeInfinitySymbol
                || str == Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator
                || str == Thread.CurrentThread.CurrentCulture.NumberFormat.NumberGroupSeparator
                || str == Thread.CurrentThread.CurrentCulture.NumberFormat.PercentDecimalSeparator
                || str == Thread.CurrentThread.CurrentCulture.NumberFormat.PercentGroupSeparator
                || str == Thread.CurrentThread.CurrentCulture.NumberFormat.PercentSymbol
                || str == Thread.CurrentThread.CurrentCulture.NumberFormat.PerMilleSymbol
                || str == Thread.CurrentThread.CurrentCulture.NumberFormat.PositiveInfinitySymbol
                || str == Thread.CurrentThread.CurrentCulture.NumberFormat.PositiveSign)
            {

                return ret;
            }
            else
            {
                int len = str.Length;
                for (int i = 0; i < len; i++)
                {
                    char ch = str[i];

                    ret &= char.IsDigit(ch);
                }
                return ret;
            }
        }
        /// <summary>
        /// Index 1 locks the volume and weight boxes and fills them with fixed text. Any other
        /// selection unlocks both and empties them, discarding what was typed there.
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
        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !AreAllValidNumericCharsAndDecimal(e.Text);
            base.OnPreviewTextInput(e);
        }
        /// <summary>
        /// Date input allows only digits or the culture's negative sign.
        /// </summary>
        private void textBoxDate_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !AreAllValidNumericCharsAndSymbolNigativ(e.Text);
            base.OnPreviewTextInput(e);
        }
        static bool AreAllValidNumericCharsAndSymbolNigativ(string str)
        {
            bool ret = true;
            if (str == Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeSign)
            {

                return ret;
            }
            else
            {
                int len = str.Length;
                for (int i = 0; i < len; i++)
                {
                    char ch = str[i];

                    ret &= char.IsDigit(ch);
                }
                return ret;
            }
        }
        /// <summary>
        /// Accepts an all-digit string, the culture's percent decimal separator, or its negative
        /// sign. The percent separator is the only decimal separator this filter checks.
        /// </summary>
        static bool AreAllValidNumericCharsAndDecimal(string str)
        {
            bool ret = true;
            if (str == Thread.CurrentThread.CurrentCulture.NumberFormat.PercentDecimalSeparator
                || str == Thread.CurrentThread.CurrentCulture.NumberFormat.NegativeSign)
            {

                return ret;
            }
            else
            {
                int len = str.Length;
                for (int i = 0; i < len; i++)
                {
                    char ch = str[i];

                    ret &= char.IsDigit(ch);
                }
                return ret;
            }
        }
        /// <summary>
        /// The progress dialog stays open for the whole save. SaveClicked is raised only when
        /// SaveItem returns true; on false the dialog closes and the message SaveItem left in
        /// ErrorSatus, if any, stays visible.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            if (await SaveItem())
                SaveClicked?.Invoke(this, EventArgs.Empty);
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }
        /// <summary>
        /// Single-file picker using the shared dialog filter; the chosen path goes to ImagePath.
        /// </summary>
        private void BtnBrowsDynamicImage_Click(object sender, RoutedEventArgs e)
        {
            using var ofd = new System.Windows.Forms.OpenFileDialog { Filter = GlobalInfo.DialogFilter, ValidateNames = true, Multiselect = false };
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                ImagePath = ofd.FileName;
            }
        }
        /// <summary>
        /// Ctrl+L opens LanguageView for this form's texts. Ctrl+Enter saves through the same
        /// handler as the button, passing null sender and args, which BtnSave_Click does not read.
        /// </summary>
        private void mainGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.L)
                {
                    var languageView = new LanguageView("VareOpretning", "ItemCreateView");
                    languageView.Show();
                }
            }
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.Return)
                {
                    BtnSave_Click(null, null);
                }
            }
        }
        private void ButtonCleare_Click(object sender, RoutedEventArgs e)
        {
            ResetItem();
        }
        /// <summary>
        /// Keeps exactly five image slots. When five already exist they are blanked in place and
        /// keep their Id; otherwise the list is rebuilt with five new empty slots. SaveItem treats
        /// a slot whose remove button is collapsed as empty.
        /// </summary>
        private void ImageInitialize()
        {
            int NumberOfImages = 5;
            if (Images.Count == NumberOfImages)
            {
                foreach (var image in Images)
                {
                    image.Image = gf.GetEmptyImage();
                    image.RemoveImageVisibility = Visibility.Collapsed;
                }
            }
            else
            {
                Images.Clear();
                for (int i = 0; i < NumberOfImages; i++)
                {
                    ItemImageModel newImg = new ItemImageModel();
                    newImg.Image = gf.GetEmptyImage();
                    newImg.RemoveImageVisibility = Visibility.Collapsed;
                    Images.Add(newImg);
                }
            }
        }

        #region Get Data

        /// <summary>
        /// Fills the slots in the order the rows are returned and stops at the last slot. With
        /// seven stored images, five fill the slots and the other two remain only in dbImages.
        /// </summary>
        private async Task GetItemImages(int itemId)
        {
            dbImages = await _getData.ItemImageByItemIdAsync(itemId);

            int ctrl = 0;
            if (dbImages.Count > 0)
            {
                foreach (var dbImage in dbImages)
                {
                    if (ctrl == Images.Count)
                        break;
                    Images[ctrl].Image = gf.GetImageFromDBImage(dbImage.Image);
                    Images[ctrl].RemoveImageVisibility = Visibility.Visible;
                    Images[ctrl].Id = dbImage.Id;
                    ctrl++;
                }
            }
        }

        /// <summary>
        /// Adds one unselected entry per computer. GetItemKitchenDisplays later ticks the linked
        /// ones, so it has to run after this.
        /// </summary>
        private async Task GetComputers()
        {
            try
            {
                var computersData = await _getData.ComputersAsync();
                foreach (var computer in computersData)
                {
                    ItemKitchenDisplays.Add(
                       new ItemKitchenDisplayModel
                       {
                           ComputerId = computer.Id,
                           ComputerName = computer.Name,
                           IsSelected = false
                       });
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetComputers", this.GetType().Name, ex.Message);
                var messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        /// <summary>
        /// Lists each printer installed on this machine, unselected. GetItemKitchenPrinters matches
        /// stored links by printer name, so a stored printer that is not installed here is not
        /// shown as ticked.
        /// </summary>
        private void GetPrinters()
        {
            try
            {
                var installedPrinters = PrinterSettings.InstalledPrinters;
                foreach (string printer in installedPrinters)
                {
                    ItemKitchenPrinters.Add(
                       new ItemKitchenPrinterModel
                       {
                           Printer = printer,
                           IsSelected = false
                       });
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetPrinters", this.GetType().Name, ex.Message);
                var messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }


        /// <summary>
        /// Ticks each display whose ComputerId has a stored link. A link to a computer that
        /// ComputersAsync did not return is ignored.
        /// </summary>
        private async Task GetItemKitchenDisplays(int itemId)
        {
            try
            {
                var computers = await _getData.ItemKitchenDisplaysAsync(itemId);
                if (computers.Count > 0)
                {
                    foreach (var computer in computers)
                    {
                        ItemKitchenDisplays.Where(x => x.ComputerId == computer.ComputerId).Update(x => x.IsSelected = true);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetItemKitchenDisplays", this.GetType().Name, ex.Message);
                var messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        private async Task GetItemKitchenPrinters(int itemId)
        {
            try
            {
                var Printers = await _getData.ItemKitchenPrintersAsync(itemId);
                if (Printers.Count > 0)
                {
                    foreach (var printer in Printers)
                    {
                        ItemKitchenPrinters.Where(x => x.Printer == printer.Printer).Update(x => x.IsSelected = true);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetItemKitchenPrinters", this.GetType().Name, ex.Message);
                var messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        /// <summary>
        /// Loads an existing item into the form; itemId 0 leaves the new-item form as it is. After
        /// ResetItem it reads the live row or, in history mode, the history row. It copies scalar
        /// fields, resolves each foreign key against the lookup lists, scales prices for weight
        /// items and snapshots them, then loads touch lines, containers, colours, images, kitchen
        /// links, nutritional facts and child items. Errors and a missing item go to ErrorSatus
        /// rather than a dialog.
        /// </summary>
        private async Task GetItemById(int itemId, long historyId)
        {
            if (itemId == 0) return;
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;
            try
            {
                ResetItem();
                ItemModel localItem = new ItemModel();
                if (_showHistoryData)
                {
                    var item = await _getData.ItemHistoryAsync(historyId);
                    localItem = item;
                }
                else
                {
                    var item = await _getData.ItemByIdAsync(itemId);
                    localItem = item;
                }
                // A result without a positive Id, including null, is treated as not found.
                if (localItem?.Id > 0)
                {
                    Item.Id = localItem.Id;
                    // Each selection is looked up by id in the lists loaded earlier. An id missing
                    // from its list leaves the selection null, and Validate then rejects a null
                    // group, unit or tax.
                    Item.SelectedGroup = this.Item.Groups.FirstOrDefault(x => x.Id == localItem.GroupId);
                    Item.SelectedUnit = this.Item.Units.FirstOrDefault(x => x.Id == localItem.UnitId);
                    Item.SelectedProducer = this.Item.Producers.FirstOrDefault(x => x.Id == localItem.ProducerId);
                    Item.SelectedCategory = this.Item.Categories.FirstOrDefault(x => x.Id == localItem.CategoryId);
                    Item.SelectedTax = this.Item.Taxes.FirstOrDefault(x => x.Id == localItem.TaxId);
                    Item.SelectedBarcodeType = this.Item.BarcodeTypes.FirstOrDefault(x => x.Id == localItem.BarcodeTypeId);
                    Item.IsVisibleInWebSite = localItem.IsVisibleInWebSite;
                    Item.ItemNumber = localItem.ItemNumber;

                    // Price fields are editable only when the item number is at least 105.
                    EnbalePrice = localItem.ItemNumber >= 105;
                    Item.Stregkode = localItem.Stregkode ?? string.Empty;
                    Item.Modelnr = localItem.Modelnr;
                    Item.Beskrivelse = localItem.Beskrivelse;
                    Item.Weight = localItem.Weight;
                    Item.VolumeLiter = localItem.VolumeLiter;
                    Item.OfferId = localItem.OfferId;
                    Item.Kommontar = localItem.Kommontar;
                    // For items whose unit is SupportedUnits.Weight, every stored price is
                    // multiplied by 1000 before display: a stored "0.125" becomes "125.00" for
                    // Price. Other units keep the factor 1.
                    int multiplyer = 1;

                    if (localItem.UnitId == (int)SupportedUnits.Weight)
                    {
                        multiplyer = 1000;
                    }

                    // Price is formatted with "F2", so it always shows two decimals. The special
                    // and cost prices use decimal's default formatting, which keeps whatever scale
                    // the rounded value has.
                    Item.Price = Math.Round((TryParse.ReturnDecimalFromText(localItem.Price ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString("F2");
                    Item.SpecialPrice1 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice1 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    Item.SpecialPrice2 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice2 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    Item.SpecialPrice3 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice3 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    Item.SpecialPrice4 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice4 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    Item.SpecialPrice5 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice5 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    Item.SpecialPrice6 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice6 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    Item.SpecialPrice7 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice7 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    Item.SpecialPrice8 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice8 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    Item.SpecialPrice9 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice9 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    Item.SpecialPrice10 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice10 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    Item.CostPrice = Math.Round((TryParse.ReturnDecimalFromText(localItem.CostPrice ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    //For price change
                    ItemForPriceChnage.Price = Math.Round((TryParse.ReturnDecimalFromText(localItem.Price ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString("F2");
                    // The snapshot is built with the same expressions as the displayed values, so
                    // an untouched field compares equal as text in IsPriceChanged. CostPrice is
                    // not in the snapshot and never triggers a price-change event.
                    ItemForPriceChnage.SpecialPrice1 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice1 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    ItemForPriceChnage.SpecialPrice2 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice2 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    ItemForPriceChnage.SpecialPrice3 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice3 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    ItemForPriceChnage.SpecialPrice4 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice4 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    ItemForPriceChnage.SpecialPrice5 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice5 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    ItemForPriceChnage.SpecialPrice6 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice6 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    ItemForPriceChnage.SpecialPrice7 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice7 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    ItemForPriceChnage.SpecialPrice8 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice8 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    ItemForPriceChnage.SpecialPrice9 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice9 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    ItemForPriceChnage.SpecialPrice10 = Math.Round((TryParse.ReturnDecimalFromText(localItem.SpecialPrice10 ?? "") * multiplyer), 2, MidpointRounding.AwayFromZero).ToString() ?? "";
                    // Each location part is copied only when present. A missing passage, or a row
                    // or column that does not parse to a positive number, clears that combobox
                    // instead.
                    if (!string.IsNullOrEmpty(localItem.Passage))
                    {
                        Item.Passage = localItem.Passage;
                        comboBoxPassage.SelectedValue = localItem.Passage;
                    }
                    else
                    {
                        comboBoxPassage.SelectedItem = null;
                    }
                    if (TryParse.ReturnIntFromText(localItem.Row?.ToString() ?? "") > 0)
                    {
                        comboBoxRow.SelectedValue = localItem.Row;
                        Item.Row = localItem.Row;
                    }
                    else
                    {
                        comboBoxRow.SelectedItem = null;
                    }

                    if (TryParse.ReturnIntFromText(localItem.Column?.ToString() ?? "") > 0)
                    {
                        comboBoxColumn.SelectedValue = localItem.Column;
                        Item.Column = localItem.Column;
                    }
                    else
                    {
                        comboBoxColumn.SelectedItem = null;
                    }

                    // Any one part is enough for the item to count as located; row 3 with no
                    // passage still counts. Validate clears all three parts when this flag is
                    // false.
                    Item.IsItemHasLocation =
                        Item.Column > 0
                        || Item.Row > 0
                        || !string.IsNullOrWhiteSpace(Item.Passage);

                    // Show on a touch header means linked to this item, and Queue takes the stored
                    // position from the touch line. The summary text is rebuilt after each line.
                    var touchLines = await _getData.TouchLineByItemIdAsync(Item.Id);
                    foreach (var touchLine in touchLines)
                    {
                        TouchHeaders.Where(x => x.Id == touchLine.TouchHeaderId).Update(x => x.Show = true);
                        TouchHeaders.Where(x => x.Id == touchLine.TouchHeaderId).Update(x => x.Queue = touchLine.Queue);
                        UpdateSummary();
                    }

                    // All touch lines of the item share one colour pair and name, so the first
                    // line supplies them.
                    TextColor = touchLines?.FirstOrDefault()?.TextColor ?? "Transparent";
                    BackgroundColor = touchLines?.FirstOrDefault()?.BackgroundColor ?? "Transparent";
                    TouchButtonName = touchLines?.FirstOrDefault()?.Name ?? "";

                    // For each stored link the matching container gets the link row's Id, which
                    // SaveItem passes back when saving and uses to delete unticked links. Show and
                    // Queue mark the container as ticked and set its order.
                    var itemContainers = await _getData.ItemContainerAsync(Item.Id);
                    foreach (var itemContainer in itemContainers)
                    {
                        Containers.Where(x => x.ContainerId == itemContainer.ContainerId).Update(x => x.Id = itemContainer.Id);
                        Containers.Where(x => x.ContainerId == itemContainer.ContainerId).Update(x => x.Show = true);
                        Containers.Where(x => x.ContainerId == itemContainer.ContainerId).Update(x => x.Queue = itemContainer.Queue);
                        UpdateSelectedContainersText();
                    }
                    // Only ticked containers load their price rows for this item; ContainerChanged
                    // loads them later for containers the user ticks.
                    foreach (var container in Containers.Where(x => x.Show))
                    {
                        var priceRows = await _getData.ContainerItemPriceAsync(container.ContainerId, Item.Id);
                        container.Items = new ObservableCollection<ContainerItemPriceDto>(priceRows);
                    }

                    // The change flag is cleared after the bulk copy, so only later edits mark
                    // Item as changed.
                    Item.IsChanged = false;
                    Item.Ingredients = localItem.Ingredients;
                    await GetItemColors(Item.Id);
                    await GetItemImages(Item.Id);
                    await GetItemKitchenDisplays(itemId);
                    await GetItemKitchenPrinters(itemId);
                    await GetItemNutritionalFacts(Item.Id);

                    // for log
                    OldItem = Clone(Item);
                    // The Old* snapshots for the log are JSON copies, each set only when its list
                    // has entries, so SaveLog skips empty kinds. Image slots whose source text
                    // ends with add_image.png are placeholders and are left out.
                    var projectedItemColors = ItemColors.Where(x => x.Id > 0);
                    if (projectedItemColors.Any())
                    {
                        OldItemColors = Clone(projectedItemColors);
                    }

                    var ecludeDefaultImage = Images.Where(x => !x.Image.ToString().EndsWith("add_image.png"));
                    if (ecludeDefaultImage.Any())
                    {
                        OldItemImages = Clone(ecludeDefaultImage);
                    }

                    var selectedKitchenDisplays = ItemKitchenDisplays.Where(x => x.IsSelected == true);
                    if (selectedKitchenDisplays.Any())
                    {
                        OldItemKitchenDisplays = Clone(selectedKitchenDisplays);
                    }

                    var selectedPrinters = ItemKitchenPrinters.Where(x => x.IsSelected == true);
                    if (selectedPrinters.Any())
                    {
                        OldItemKitchenPrinters = Clone(selectedPrinters);
                    }

                    var selectedNutritionalFacts = NutritionalFacts.Where(x => x.Value > 0);
                    if (selectedNutritionalFacts.Any())
                    {
                        OldItemNutritionalFacts = Clone(selectedNutritionalFacts);
                    }

                    // Writes a Price_Look_Up event with the item id and its displayed price. item
                    // here is the field behind Item, so it is the same object.
                    var eventModel = new EventModel
                    {
                        EventText = item.Id.ToString() ?? "",
                        EventTypeID = (int)SupportedSAFTEventTypes.Price_Look_Up,
                        EventAmount = TryParse.Return2DecimalFromText(item.Price)
                    };

                    // The form edits clones of the child rows. dbChildItems therefore keeps the
                    // stored quantity, price and IsAutoAddItem that SaveItem compares against.
                    dbChildItems = await _getData.ItemParentChildAsync(item.Id);
                    ItemParentChilds.AddRange(dbChildItems.Select(x => x.Clone()));
                    await _addData.EventAsync(eventModel);
                }
                else
                {
                    ErrorSatus.Text = "Item not found";
                }

            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetItemById", this.GetType().Name, ex.Message);
                ErrorSatus.Text = ex.Message;
            }
        }
        /// <summary>
        /// Deep-copies by a JSON round trip. Json.NET deserializing to object yields a JToken tree,
        /// not the original type, so the copy serves only to be serialized again in SaveLog.
        /// </summary>
        object Clone(object item)
        {
            var strItem = JsonConvert.SerializeObject(item);
            return JsonConvert.DeserializeObject<object>(strItem);
        }
        /// <summary>
        /// For an item, copies each stored value into the fact with the matching Id and keeps the
        /// link row id; for itemId 0 every fact is zeroed. AcceptChanges runs after the values are
        /// set, so they become the starting point. SaveItem writes only facts with IsChanged set.
        /// </summary>
        private async Task GetItemNutritionalFacts(int itemId)
        {
            try
            {
                if (itemId > 0)
                {
                    var dbNutritionalFacts = await _getData.ItemNutritionalFactsAsync(itemId);
                    foreach (var nutrition in dbNutritionalFacts)
                    {
                        NutritionalFacts.Where(x => x.Id == nutrition.NutritionalFactId).Update(x => x.StringValue = nutrition.Value.ToString());
                        NutritionalFacts.Where(x => x.Id == nutrition.NutritionalFactId).Update(x => x.ItemNutritionalFactId = nutrition.Id);
                    }
                }
                else
                {
                    NutritionalFacts.Update(x => x.Value = 0);
                    NutritionalFacts.Update(x => x.StringValue = "0");
                }
                NutritionalFacts.Update(x => x.AcceptChanges());
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetItemNutritionalFacts", this.GetType().Name, ex.Message);
                var messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        /// <summary>
        /// Splits ColorsList into the item's colours and the remaining available ones. Each stored
        /// link finds its colour by ColorId, takes the link Id as ItemColorId and joins ItemColors;
        /// the same ColorModel instance stays in ColorsList. Every colour whose Id is not in
        /// ItemColors then goes to Colors. With no links, Colors becomes a copy of the whole list.
        /// ItemColors is not cleared here; ResetItem does that.
        /// </summary>
        private async Task GetItemColors(int itemId)
        {
            try
            {
                Colors.Clear();
                dbItemColors = await _getData.ItemColorAsync(itemId);
                if (dbItemColors.Count > 0)
                {
                    ColorModel localColor = new ColorModel();
                    foreach (var dbItemColor in dbItemColors)
                    {
                        localColor = ColorsList.Where(c => c.Id == dbItemColor.ColorId).FirstOrDefault();
                        localColor.ItemColorId = dbItemColor.Id;
                        ItemColors.Add(localColor);
                    }
                    foreach (var item in ColorsList)
                    {
                        if (!ItemColors.Any(i => i.Id == item.Id))
                        {
                            Colors.Add(item);
                        }
                    }
                }
                else
                {
                    Colors = new ObservableCollection<ColorModel>(ColorsList);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetItemColors", this.GetType().Name, ex.Message);
                var messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        /// <summary>
        /// Fills the master colour list. This method has no try/catch, so a failure here propagates
        /// to LoadDataAsync.
        /// </summary>
        private async Task GetColors()
        {
            foreach (var item in await _getData.ColorsAsync())
            {
                // Handle special colors with direct color names
                if (item.Name == "Mix" || item.Name == "White")
                {
                    item.Hex = item.Name; // Set the hex to the color name itself
                }

                ColorsList.Add(item);
            }
        }
        /// <summary>
        /// The category, producer, tax, group and unit loaders each clear their list on Item, copy
        /// id and name, and preselect the first entry as the default for a new item.
        /// </summary>
        private async Task GetCategories()
        {
            try
            {
                var categories = await _getData.CategoriesAsync("");
                this.Item.Categories.Clear();
                foreach (var item in categories)
                {
                    this.Item.Categories.Add(new CategoryModel { Id = item.Id, Name = item.Name });
                }
                Item.SelectedCategory = Item.Categories?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetCategories", this.GetType().Name, ex.Message);
                var messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        private async Task GetProducers()
        {
            try
            {
                var producers = await _getData.ProducersAsync();
                this.Item.Producers.Clear();
                foreach (var item in producers)
                {
                    this.Item.Producers.Add(new ProducerModel { Id = item.Id, Name = item.Name });
                }
                Item.SelectedProducer = Item.Producers?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetProducers", this.GetType().Name, ex.Message);
                var messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        private async Task GetTaxs()
        {
            try
            {
                var taxs = await _getData.TaxsAsync();
                this.Item.Taxes.Clear();
                foreach (var item in taxs)
                {
                    this.Item.Taxes.Add(new TaxModel { Id = item.Id, Name = item.Name });
                }
                Item.SelectedTax = Item.Taxes?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetTaxs", this.GetType().Name, ex.Message);
                var messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        private async Task GetTouchHeaders()
        {
            try
            {
                var touchHeaders = await _getData.TouchHeaderSearchAsync(string.Empty);
                // Only headers the search marks Show are offered. Show and Queue are then cleared,
                // so they can mean linked to this item and its position, which GetItemById fills
                // in.
                TouchHeaders.AddRange(touchHeaders.Where(x => x.Show));
                TouchHeaders.Update(x => x.Show = false);
                TouchHeaders.Update(x => x.Queue = 0);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetTouchHeaders", this.GetType().Name, ex.Message);
                var messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        /// <summary>
        /// Every container becomes an unticked link entry with Id 0; GetItemById fills Id, Show and
        /// Queue for the stored links. Errors are logged under "ItemCreateView".
        /// </summary>
        private async Task GetContainers()
        {
            try
            {
                var containers = await _getData.ContainerAsync("");
                foreach (var container in containers)
                {
                    var full = new ItemContainerLinkDto
                    {
                        ContainerId = container.Id,
                        ContainerName = container.Name,
                    };
                    Containers.Add(full);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetContainers", "ItemCreateView", ex.Message);
                var messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        /// <summary>
        /// Groups with a positive id come first, sorted by name, then groups with a negative id,
        /// sorted by name. Id 0 and any group named "Offer" are left out. Ids 4 "Bread", 2 "Apples"
        /// and -1 "Misc" give Apples, Bread, Misc, and Apples becomes the default.
        /// </summary>
        private async Task GetGroups()
        {
            try
            {
                var groups = await _getData.GroupsAsync("");
                this.Item.Groups.Clear();

                var pGroups = groups.Where(x => x.Id > 0).OrderBy(x => x.Name);
                foreach (var item in pGroups)
                {
                    if (item.Name != "Offer")
                    {
                        this.Item.Groups.Add(new GroupModel { Id = item.Id, Name = item.Name });
                    }
                }

                var nGroups = groups.Where(x => x.Id < 0).OrderBy(x => x.Name);
                foreach (var item in nGroups)
                {
                    if (item.Name != "Offer")
                    {
                        this.Item.Groups.Add(new GroupModel { Id = item.Id, Name = item.Name });
                    }
                }
                Item.SelectedGroup = Item.Groups?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetGroups", this.GetType().Name, ex.Message);
                var messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        /// <summary>
        /// Name shows the text stored under "m" plus the unit name when messageName has it, else
        /// the raw name, which is also kept in DanishName. A unit "Box" uses messageName["mBox"]
        /// when present.
        /// </summary>
        private async Task GetUnits()
        {
            try
            {
                var units = await _getData.UnitsAsync();
                this.Item.Units.Clear();
                foreach (var item in units)
                {
                    this.Item.Units.Add(new UnitModel
                    {
                        Id = item.Id,
                        DanishName = item.Name,
                        Name = messageName.ContainsKey("m" + item.Name) ? messageName["m" + item.Name] : item.Name
                    });
                }
                Item.SelectedUnit = Item.Units?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetUnits", this.GetType().Name, ex.Message);
                var messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }
        /// <summary>
        /// Uses the returned list directly and preselects its first type. ChildObjectValueChanged
        /// resets to this first entry whenever the unit changes.
        /// </summary>
        private async Task GetBarcodeTypes()
        {
            try
            {
                Item.BarcodeTypes = await _getData.BarcodeTypesAsync();
                Item.SelectedBarcodeType = Item.BarcodeTypes?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetBarcodeTypes", this.GetType().Name, ex.Message);
                var messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }

        #endregion Get Data
        /// <summary>
        /// Passage offers one letter per entry from EnglishAlphabetProvider, row offers 1 to 20 and
        /// column 1 to 999. GetItemById selects stored values by SelectedValue, so a stored row
        /// above 20 matches no entry.
        /// </summary>
        private void FillAllLocationComBo()
        {
            comboBoxPassage.Items.Clear();
            comboBoxRow.Items.Clear();
            comboBoxColumn.Items.Clear();
            var alphabet = EnglishAlphabetProvider.GetAlphabet();
            foreach (var c in alphabet)
                comboBoxPassage.Items.Add(c.ToString());

            for (int i = 1; i < 21; i++)
                comboBoxRow.Items.Add(i);

            for (int i = 1; i < 1000; i++)
                comboBoxColumn.Items.Add(i);
        }
        /// <summary>
        /// Returns the form to a blank new-item state: nutritional facts zeroed, status texts
        /// cleared, Item's simple and selected fields reset, image slots blanked, and colour and
        /// child lists emptied. It also clears the location selection, sets the child-entry options
        /// back to quantity 1, no price and auto-add on, and unticks all kitchen displays and
        /// printers. TouchHeaders and Containers are left as they are.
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
            IsAutoAddItem = true;
            SearchText = "";
            ItemKitchenDisplays.Update(x => x.IsSelected = false);
            ItemKitchenPrinters.Update(x => x.IsSelected = false);
        }
        /// <summary>
        /// Checks the form before anything is written and stops at the first problem, shown in
        /// ErrorSatus. In order it clears the location when the item has none, then requires a
        /// group, unit, tax and name. It checks that the name is free and differs from the barcode,
        /// and drops an OfferId whose offer lookup returns Id 0. Last it checks that the location
        /// is free and that each barcode has a valid length and is not taken.
        /// </summary>
        private async Task<bool> Validate()
        {
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;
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
            if (string.IsNullOrWhiteSpace(this.Item.Modelnr))
            {
                ErrorSatus.Text = "type Name";
                return false;
            }
            var ItemByName = await _getData.ItemByIdentityAsync(this.Item.Modelnr);
            // A conflict is more than one match, or exactly one match that belongs to another
            // item. One match with this item's own Id passes, which lets an existing item keep its
            // name.
            if (ItemByName.TotalRows > 1 || (ItemByName.TotalRows == 1 && ItemByName.Id > 0 && ItemByName.Id != this.Item.Id))
            {
                ErrorSatus.Text = "The Name is used!";
                return false;
            }

            if (!string.IsNullOrWhiteSpace(this.Item.Modelnr?.Trim()))
            {
                ItemByName = await _getData.ItemByIdAsync(this.Item.Id);
                // This looks the item up by its own Id. It fails on more than one row, or on a
                // positive Id that differs from Item.Id.
                if (ItemByName.TotalRows > 1 || ItemByName.Id > 0 && ItemByName.Id != this.Item.Id)
                {
                    ErrorSatus.Text = "The Name is used!";
                    return false;
                }
            }

            // An exact, case-sensitive text comparison.
            if (this.Item.Stregkode == this.Item.Modelnr)
            {
                ErrorSatus.Text = "The Name and Barcode must be different";
                return false;
            }

            // clear offer id if it is invalid
            if (this.Item.OfferId > 0)
            {
                // A null lookup gives a null offerId, which is not equal to 0, so OfferId is kept.
                // Only a result with Id 0 clears it.
                int? offerId = (await _getData.OfferByIdAsync(this.Item.OfferId))?.Id;
                if (offerId == 0) this.Item.OfferId = 0;
            }

            // The location is read back from the comboboxes and checked only when a passage is
            // selected. A row or column without a passage skips this check.
            if (!string.IsNullOrEmpty(comboBoxPassage?.SelectedValue?.ToString()))
            {
                this.Item.Passage = !string.IsNullOrEmpty(comboBoxPassage?.SelectedValue?.ToString()) ? comboBoxPassage.SelectedValue.ToString() : null;
                this.Item.Row = !string.IsNullOrEmpty(comboBoxRow?.SelectedValue?.ToString()) ? TryParse.ReturnIntFromText(comboBoxRow.SelectedValue?.ToString()) : null;
                this.Item.Column = !string.IsNullOrEmpty(comboBoxColumn?.SelectedValue?.ToString()) ? TryParse.ReturnIntFromText(comboBoxColumn.SelectedValue?.ToString()) : null;

                var item = await _getData.ItemCheckLocationAsync(this.Item.Id, this.Item.Passage, this.Item.Row, this.Item.Column);
                if (item.Id > 0 && item.Id != this.Item.Id)
                {
                    ErrorSatus.Text = "The location is use for item:" + item.ItemNumber + ", " + item.Modelnr;
                    return false;
                }
            }
            if (this.Item.Stregkode?.Length > 0)
            {
                IEnumerable<string> barcodes;
                try
                {
                    // GetBarcode throws for a barcode that is too short, and its message becomes
                    // the error text.
                    barcodes = GetBarcode(this.Item.Stregkode).Split(',').Distinct();
                }
                catch (Exception ex)
                {
                    ErrorSatus.Text = ex.Message;
                    return false;
                }
                string barcode = "";
                foreach (var b in barcodes)
                {
                    barcode = b;
                    // Type Id 1 accepts any length. For other types each barcode must be
                    // BarcodeLength or BarcodeTypeLength long, and is then right-padded with '0'
                    // to BarcodeTypeLength before the lookup. With lengths 5 and 12, "12345" is
                    // checked as "123450000000".
                    if (this.Item.SelectedBarcodeType.Id > 1 && barcode.Length != Item.SelectedBarcodeType.BarcodeTypeLength && barcode.Length != Item.SelectedBarcodeType.BarcodeLength)
                    {
                        ErrorSatus.Text = "The barcode length for: " + barcode + ", must be : " + Item.SelectedBarcodeType.BarcodeLength + " or  " + Item.SelectedBarcodeType.BarcodeTypeLength + " digits";
                        return false;
                    }
                    if (this.Item.SelectedBarcodeType.Id > 1)
                    {
                        barcode = b.PadRight(Item.SelectedBarcodeType.BarcodeTypeLength, '0');
                    }

                    // A count above 0 is reported as a barcode already in use; the lookup also
                    // receives this item's Id.
                    if (await _getData.ItemGetBarcodeCountAsync(barcode, this.Item.SelectedBarcodeType.Id, this.Item.Id) > 0)
                    {
                        ErrorSatus.Text = "The Barecode is used!";
                        return false;
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Normalises a comma-separated barcode list: one trailing comma is dropped and duplicates
        /// are removed. For type Id 1 each entry is only trimmed. For other types each entry is cut
        /// to its first BarcodeLength characters, and an entry shorter than that, including an
        /// empty one, throws. Type Id 1 turns "123,456,123," into "123,456"; with BarcodeLength 4,
        /// "12345,12" throws "Barcode length of:12, must be &gt; 3".
        /// </summary>
        private string GetBarcode(string input)
        {
            var retBarcode = "";
            int barcodeLength = Item.SelectedBarcodeType.Id == 1 ? 0 : Item.SelectedBarcodeType.BarcodeLength;

            if (input.Trim().EndsWith(","))
                input = input.Substring(0, input.Length - 1);

            var barcodes = input.Split(',').Distinct();

            foreach (var barcode in barcodes)
            {
                if (barcodeLength > barcode.Length)
                {
                    throw new Exception(string.Format("Barcode length of:{0}, must be > {1}", barcode, barcodeLength - 1));
                }
                if (barcode.Length > 0 && barcodeLength > 0)
                    retBarcode = retBarcode + barcode.Trim().Substring(0, barcodeLength) + ",";
                else if (barcode.Length > 0 && barcodeLength == 0)
                    retBarcode = retBarcode + barcode.Trim() + ",";

            }
            if (retBarcode.EndsWith(","))
                retBarcode = retBarcode.Substring(0, retBarcode.Length - 1);
            // This last Distinct removes entries that became equal only after trimming or cutting:
            // with BarcodeLength 4, "12345" and "12346" both give "1234".
            retBarcode = string.Join(",", retBarcode.Split(',').Distinct());
            return retBarcode;
        }
        /// <summary>
        /// Writes the item and all its links, returning false when anything stops the save. After
        /// Validate and the log, it saves the item row, then child links, a price event, images,
        /// colours, touch lines, containers, nutritional facts and kitchen links. Then it resets
        /// the form and tells the item list to refresh.
        /// </summary>
        private async Task<bool> SaveItem()
        {
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;
            if (!await Validate()) return false;
            // The log of the state at open is written after Validate passes but before the
            // binding-error check, so a save stopped by that check has already been logged.
            await SaveLog();
            var errors = Validator.GetErrors(this);
            // Shows the first collected error's ErrorContent as text.
            if (errors.Count > 0)
            {
                ErrorSatus.Text = (string)errors[0].ErrorContent;
                return false;
            }
            // The location is taken from the comboboxes again. It stays null for an item without a
            // location because Validate also cleared the combobox selections in that case.
            this.Item.Passage = !string.IsNullOrEmpty(comboBoxPassage?.SelectedValue?.ToString()) ? comboBoxPassage?.SelectedValue?.ToString() : null;
            this.Item.Row = !string.IsNullOrEmpty(comboBoxRow?.SelectedValue?.ToString()) ? TryParse.ReturnIntFromText(comboBoxRow?.SelectedValue?.ToString()) : null;
            this.Item.Column = !string.IsNullOrEmpty(comboBoxColumn?.SelectedValue?.ToString()) ? TryParse.ReturnIntFromText(comboBoxColumn?.SelectedValue?.ToString()) : null;
            try
            {
                if (string.IsNullOrWhiteSpace(Item.Stregkode))
                {
                    Item.Stregkode = string.Empty;
                }
                if (string.IsNullOrWhiteSpace(Item.Passage))
                {
                    Item.Passage = null;
                }

                // The normalised list is what gets stored: no duplicates and no trailing comma.
                // Unlike the check in Validate, it is not zero-padded.
                Item.Stregkode = GetBarcode(Item.Stregkode);
                // Only unit id 2 keeps the chosen barcode type; any other unit saves with type id
                // 1. This matches ChildObjectValueChanged, which shows the barcode-type box only
                // for unit 2.
                if (Item.SelectedUnit.Id != 2)
                {
                    Item.SelectedBarcodeType.Id = 1;
                }
                // Items numbered below 999, including the 0 of a new item, get a number from
                // gf.GetId. Results from 1 to 999 are discarded by asking again, so results 998
                // then 1000 give 1000. A 0 result aborts the save.
                if (Item.ItemNumber < 999)
                {
                    var id = await gf.GetId("Varelager", "Varenr");
                    while (id > 0 && id < 1000)
                        id = await gf.GetId("Varelager", "Varenr");
                    if (id == 0)
                        return false;
                    Item.ItemNumber = id;
                }
                // A new item first takes an id from GetId and then whatever ItemAsync returns. An
                // existing item gets a new HistoryId before UpdateData.ItemAsync runs. A 0 from
                // the id source or from the write stops the save.
                if (Item.Id == 0)
                {
                    var itemId = await gf.GetId("Varelager", "VareId");
                    if (itemId == 0)
                        return false;
                    Item.Id = itemId;
                    Item.Id = await _addData.ItemAsync(Item);
                }
                else
                {
                    var historyId = await gf.GetId("Varelager_History", "HistoryId");
                    if (historyId == 0)
                        return false;
                    Item.HistoryId = historyId;
                    Item.Id = await _updateData.ItemAsync(Item);
                }

                if (Item.Id == 0)
                    return false;

                // Child links are handled in three passes. Stored links no longer listed are
                // deleted, listed links whose Id the snapshot lacks are inserted with a new id,
                // and links whose quantity, price or auto-add flag differ from the snapshot are
                // updated.
                foreach (var child in dbChildItems)
                {
                    if (!ItemParentChilds.Any(x => x.Id == child.Id))
                    {
                        await _deleteData.ItemParentChildByIdAsync(child.Id);
                    }
                }

                foreach (var child in ItemParentChilds)
                {
                    var id = 0;
                    if (!dbChildItems.Any(x => x.Id == child.Id))
                    {
                        id = await gf.GetId("ItemParentChild", "Id");
                        if (id < 1) return false;
                        await _addData.ItemParentChildAsync(id, Item.Id, child.ChildId, child.Quantity, child.Price, child.IsAutoAddItem);
                    }
                }

                foreach (var child in ItemParentChilds)
                {
                    if (dbChildItems.FirstOrDefault(x => x.Id == child.Id && (x.IsAutoAddItem != child.IsAutoAddItem || x.Price != child.Price || x.Quantity != child.Quantity)) != null)
                    {
                        await _updateData.ItemParentChildAsync(child);
                    }
                }

                //For Price change event
                if (Item.Id > 0 && (IsPriceChanged() > 0))
                {
                    // IsPriceChanged is evaluated again for the amount. EventText starts as fixed
                    // text and is replaced by the item id before the event is written.
                    var eventModel = new EventModel
                    {
                        EventText = "Pris ændring",
                        EventTypeID = (int)SupportedSAFTEventTypes.Price_Change,
                        EventAmount = IsPriceChanged()
                    };
                    eventModel.EventText = Item.Id.ToString() ?? "";
                    await _addData.EventAsync(eventModel);
                }

                // locaImage ends up null exactly when no slot holds an image, and the touch lines
                // below set RemoveImage from that.
                byte[] locaImage = null;

                // A stored image whose Id is in no slot is deleted. This includes stored images
                // beyond the fifth, which GetItemImages never placed in a slot.
                foreach (var img in dbImages)
                {
                    if (!Images.Any(x => x.Id == img.Id))
                    {
                        await _deleteData.ItemImageByIdAsync(img.Id);
                    }
                }

                // Filled slots with Id 0 are new: each gets an id from Item_Image and is inserted
                // as image bytes.
                foreach (var img in Images.Where(x => x.RemoveImageVisibility == Visibility.Visible && x.Id == 0))
                {
                    locaImage = gf.GetByteFromBitmapImage(img.Image);
                    var localid = await gf.GetId("Item_Image", "Id");
                    if (localid == 0)
                        return false;
                    await _addData.ItemImageAsync(localid, Item.Id, img.ImageName, locaImage);
                }

                // Stored colour links missing from ItemColors are deleted. Entries with
                // ItemColorId 0 are inserted with a new id, and a 0 id aborts the save.
                foreach (var itemCol in dbItemColors)
                {
                    if (!ItemColors.Any(x => x.ItemColorId == itemCol.Id))
                    {
                        await _deleteData.ItemColorByIdAsync(itemCol.Id);
                    }
                }

                foreach (var itemCol in ItemColors)
                {
                    if (itemCol.ItemColorId == 0)
                    {
                        var id = await gf.GetId("ItemColor", "Id");
                        if (id == 0)
                            return false;
                        await _addData.ItemColorAsync(id, Item.Id, itemCol.Id);
                        Colors.Add(itemCol);
                    }
                }

                // The first filled slot supplies the touch-button image.
                if (Images.Where(x => x.RemoveImageVisibility == Visibility.Visible).Count() > 0)
                {
                    locaImage = gf.GetByteFromBitmapImage(Images.Where(x => x.RemoveImageVisibility == Visibility.Visible).FirstOrDefault().Image);
                }

                // Inserts one touch line per ticked header with a fresh id, the shared name
                // (TouchButtonName, else Modelnr), the colours and the image. Lines under unticked
                // headers are then deleted for this item.
                foreach (var localTouchHeader in TouchHeaders.Where(x => x.Show))
                {
                    var id = await gf.GetId("TouchLine", "Id");
                    if (id == 0) return false;
                    var touchLine = new TouchLineModel
                    {
                        Id = id,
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

                foreach (var localTouchHeader in TouchHeaders.Where(x => !x.Show))
                {
                    await _deleteData.TouchlineByHeaderIdAndItemIdAsync(item.Id, localTouchHeader.Id);
                }

                // Queues are reset for the item first. Each ticked container link is then written
                // with its Id (0 for a link not yet stored) and its queue, followed by its price
                // rows. Unticked containers that have a stored link Id are deleted.
                await _updateData.ItemContainerResetQueueAsync(Item.Id);
                foreach (var localContainer in Containers.Where(x => x.Show))
                {
                    var itemContainer = new ItemContainerLinkDto
                    {
                        Id = localContainer.Id,
                        ItemId = Item.Id,
                        ContainerId = localContainer.ContainerId,
                        Queue = localContainer.Queue,
                    };
                    await _addData.ItemContainerAsync(itemContainer);
                    foreach (var priceRow in localContainer.Items)
                    {
                        await _updateData.SaveContainerItemPriceAsync(Item.Id, priceRow.ContainerItemId, priceRow.Price);
                    }

                }
                foreach (var container in Containers.Where(x => !x.Show && x.Id > 0))
                {
                    await _deleteData.ItemContainerAsync(container.Id);
                }

                // Only facts with IsChanged are written. New non-zero values are inserted,
                // non-zero values with a link row are updated, and values set to 0 with a link row
                // are deleted. A new fact with value 0 writes nothing.
                if (NutritionalFacts.Any(x => x.IsChanged))
                {
                    foreach (var fact in NutritionalFacts.Where(x => x.IsChanged && x.Value > 0 && x.ItemNutritionalFactId == 0))
                    {
                        var id = await gf.GetId("Item_NutritionalFact", "Id");
                        if (id == 0) return false;

                        await _addData.ItemNutritionalFactAsync(id, Item.Id, fact.Id, fact.Value);
                    }

                    foreach (var fact in NutritionalFacts.Where(x => x.IsChanged && x.Value > 0 && x.ItemNutritionalFactId > 0))
                    {
                        await _updateData.ItemNutritionalFactAsync(fact.ItemNutritionalFactId, fact.Value);
                    }

                    foreach (var fact in NutritionalFacts.Where(x => x.IsChanged && x.Value == 0 && x.ItemNutritionalFactId > 0))
                    {
                        await _deleteData.ItemNutritionalFactByIdAsync(fact.ItemNutritionalFactId);
                    }
                }
                // After the item data is written, the SaleView registration is dropped and every
                // cached control whose Uri ends in SaleView is removed.
                Messenger.UnregisterUserControl("SaleView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));

                // Kitchen displays and printers are replaced as a whole: all of the item's links
                // are deleted, then one is added per ticked entry.
                await _deleteData.ItemKitchenDisplayAsync(Item.Id);
                foreach (var display in ItemKitchenDisplays.Where(x => x.IsSelected))
                {
                    await _addData.ItemKitchenDisplayAsync(Item.Id, display.ComputerId);
                }

                await _deleteData.ItemKitchenPrinterAsync(Item.Id);
                foreach (var printer in ItemKitchenPrinters.Where(x => x.IsSelected))
                {
                    await _addData.ItemKitchenPrinterAsync(Item.Id, printer.Printer);
                }

                // After a successful save the form is reset for a new entry and "RefreshItemList"
                // is sent through Messenger.
                TextBlockModelnr.Focus();
                ResetItem();
                Messenger.Send<string>("RefreshItemList", null);
                ErrorSatus.Text = "";
                SucsessedSatus.Text = "Item saved successfully";

            }
            catch (Exception ex)
            {
                // Any exception ends the save with false; writes made before it are not undone.
                GlobalInfo.WriteLog("SaveItem", this.GetType().Name, ex.Message);
                ErrorSatus.Text = ex.Message;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reacts only to unit changes. The barcode-type box is visible only for unit id 2, and the
        /// barcode type resets to the first entry on each unit change.
        /// </summary>
        private void ChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(ItemModel.SelectedUnit))
            {
                cbBarcodeType.Visibility = Item.SelectedUnit?.Id == 2 ? Visibility.Visible : Visibility.Collapsed;
                Item.SelectedBarcodeType = Item.BarcodeTypes.FirstOrDefault();
            }
        }
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CommandParameter holds the child item id. The first child with that ChildId is removed
        /// from the list only; SaveItem deletes its stored row. Errors are only logged.
        /// </summary>
        private void BtnDeleteChild_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button senderButton = (Button)sender;

                if (senderButton != null)
                {
                    var id = int.Parse(senderButton.CommandParameter.ToString());
                    var localItem = ItemParentChilds.FirstOrDefault(x => x.ChildId == id);
                    if (localItem != null)
                    {
                        ItemParentChilds.Remove(localItem);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnDeleteChild_Click", this.GetType().Name, ex.Message);
            }
        }
        /// <summary>
        /// Counter behind the GetItems debounce; only the call holding the latest value may fill
        /// Items.
        /// </summary>
        int getItemsVersion;
        /// <summary>
        /// Each call bumps the version, waits KeyUpWaitingTime and quits if a newer call has
        /// started. Typing "c", "co", "col" quickly leaves only the "col" call running. The search
        /// is queued onto the UI thread from a new thread, and the version is checked again after
        /// the await, so results of an older query are dropped.
        /// </summary>
        private async Task GetItems(string itemNo)
        {
            var version = ++getItemsVersion;
            if (string.IsNullOrWhiteSpace(itemNo))
            {
                Items.Clear();
            }

            await Task.Delay(GlobalInfo.KeyUpWaitingTime);
            if (version != getItemsVersion) return;

            var WorkerThread = new Thread(() =>
            {
                this.Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        Items.Clear();
                        if (!string.IsNullOrEmpty(itemNo))
                        {
                            var items = await _getData.ItemsSearchAsync(itemNo);
                            if (version != getItemsVersion) return;
                            Items.AddRange(items);
                        }
                        ListVisibility = Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("GetItems", this.GetType().Name, ex.Message);
                    }
                });

            });
            WorkerThread.Start();
        }
        /// <summary>
        /// Enter on a list entry takes that entry; Escape hides the list.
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
        /// A double-click counts only when it starts on a TextBlock inside an entry and an entry is
        /// selected.
        /// </summary>
        private void ResultListbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is TextBlock && !string.IsNullOrWhiteSpace(SelectedItem))
            {
                GetSelectedRow();
            }
        }
        /// <summary>
        /// Off while GetSelectedRow rewrites SearchText, so those writes start no search.
        /// </summary>
        bool shouldGetItems = true;
        /// <summary>
        /// A suggestion entry is split on '|', and the first part, trimmed, becomes the search
        /// text: "1042 | Cola" leaves "1042". The list is then cleared and focus moves to the
        /// quantity box. An entry without '|' throws at index 1, and the catch logs it.
        /// </summary>
        private void GetSelectedRow()
        {
            try
            {
                shouldGetItems = false;
                SearchText = SelectedItem.Split('|')[1]?.Trim();
                string itemnr = SelectedItem.Split('|')[0]?.Trim();
                SearchText = itemnr;
                shouldGetItems = true;
                Items.Clear();
                ListVisibility = Visibility.Collapsed;
                tbItemQuentity.Focus();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetSelectedRow", this.GetType().Name, ex.Message);
            }
        }
        private void tbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                tbItemQuentity.Focus();
            }
        }
        /// <summary>
        /// The Down arrow moves from the search box into the suggestion list and selects its first
        /// entry. Keys already coming from a list entry are ignored.
        /// </summary>
        private void tbInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down && Items.Count > 0 && !(e.OriginalSource is ListBoxItem))
            {
                ResultListbox.Focus();
                ResultListbox.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Looks up the search text as an item identity and adds that item as a child with
        /// ItemQuentity. If its Id equals Item.Id the click does nothing, so an item cannot be its
        /// own child. A child already listed only has its quantity replaced: adding it again with 3
        /// sets it to 3. Price is the child's own price only when IsItemWithPrice is on.
        /// </summary>
        private async void BtnAddItem_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(SearchText)) return;
            ItemModel localItem = await _getData.ItemByIdentityAsync(SearchText);

            if (Item.Id == localItem.Id) return;
            decimal price = IsItemWithPrice ? TryParse.Return2DecimalFromText(localItem.Price) : 0;
            if (ItemParentChilds.Any(x => x.ChildId == localItem.Id))
            {
                ItemParentChilds.Where(x => x.ChildId == localItem.Id).Update(x => x.Quantity = ItemQuentity);
            }
            else
            {
                ItemParentChilds.Add(new ItemParentChildModel { ChildId = localItem.Id, Price = price, ChildName = localItem.DescriptionOrModelNo, Quantity = ItemQuentity, ItemNumber = localItem.ItemNumber, IsAutoAddItem = IsAutoAddItem });
            }

            SearchText = "";
        }

        /// <summary>
        /// Enter in the barcode box shows a warning when an item already matches the typed text. It
        /// blocks nothing; the blocking check happens in Validate.
        /// </summary>
        private async void tbBarcode_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                ErrorSatus.Text = "";
                var itemByName = await _getData.ItemByIdentityAsync(Item.Stregkode);
                if (itemByName?.Id > 0)
                {
                    ErrorSatus.Text = "The Barecode is used!";
                }
            }
        }
        /// <summary>
        /// Shows the on-screen keyboard when the main window is a Master; otherwise nothing
        /// happens.
        /// </summary>
        private void Keyboard_Click(object sender, RoutedEventArgs e)
        {
            var mWindow = Application.Current.MainWindow as Master;
            mWindow?.ShowKeyboard();
        }
        /// <summary>
        /// Writes the state captured when the item was opened, one OpenEditItem log entry per part,
        /// each tied to Item.Id. The item entry is always written; the others only when GetItemById
        /// set their snapshot.
        /// </summary>
        private async Task SaveLog()
        {
            await _addData.LogAsync(new LogModel
            {
                Class = this.GetType().Name,
                FunctionName = "Item",
                Event = SupportedLogEvents.OpenEditItem.ToString(),
                Data = JsonConvert.SerializeObject(OldItem),
                Comment = "Open Edit ItemId: " + Item.Id.ToString(),
                DataId = Item.Id
            });
            if (OldItemKitchenDisplays != null)
            {
                await _addData.LogAsync(new LogModel
                {
                    Class = this.GetType().Name,
                    FunctionName = "ItemKitchenDisplay",
                    Event = SupportedLogEvents.OpenEditItem.ToString(),
                    Data = JsonConvert.SerializeObject(OldItemKitchenDisplays),
                    Comment = "Open Edit ItemId: " + Item.Id.ToString(),
                    DataId = Item.Id
                });
            }
            if (OldItemImages != null)
            {
                await _addData.LogAsync(new LogModel
                {
                    Class = this.GetType().Name,
                    FunctionName = "ItemImages",
                    Event = SupportedLogEvents.OpenEditItem.ToString(),
                    Data = JsonConvert.SerializeObject(OldItemImages),
                    Comment = "Open Edit ItemId: " + Item.Id.ToString(),
                    DataId = Item.Id
                });
            }
            if (OldItemColors != null)
            {
                await _addData.LogAsync(new LogModel
                {
                    Class = this.GetType().Name,
                    FunctionName = "ItemColors",
                    Event = SupportedLogEvents.OpenEditItem.ToString(),
                    Data = JsonConvert.SerializeObject(OldItemColors),
                    Comment = "Open Edit ItemId: " + Item.Id.ToString(),
                    DataId = Item.Id
                });
            }
            if (OldItemKitchenPrinters != null)
            {
                await _addData.LogAsync(new LogModel
                {
                    Class = this.GetType().Name,
                    FunctionName = "ItemKitchenPrinters",
                    Event = SupportedLogEvents.OpenEditItem.ToString(),
                    Data = JsonConvert.SerializeObject(OldItemKitchenPrinters),
                    Comment = "Open Edit ItemId: " + Item.Id.ToString(),
                    DataId = Item.Id
                });
            }


            if (OldItemNutritionalFacts != null)
            {
                await _addData.LogAsync(new LogModel
                {
                    Class = this.GetType().Name,
                    FunctionName = "ItemNutritionalFacts",
                    Event = SupportedLogEvents.OpenEditItem.ToString(),
                    Data = JsonConvert.SerializeObject(OldItemNutritionalFacts),
                    Comment = "Open Edit (nutritional facts) ItemId: " + Item.Id.ToString(),
                    DataId = Item.Id
                });
            }
        }

        /// <summary>
        /// JSON snapshots from GetItemById. Each stays null when the item had nothing of that kind,
        /// and SaveLog skips null ones.
        /// </summary>
        object OldItemKitchenDisplays;
        object OldItemKitchenPrinters;
        object OldItemColors;
        object OldItemImages;
        object OldItemNutritionalFacts;

        private void btnCloseSearchListPopUp_Click(object sender, RoutedEventArgs e)
        {
            ListVisibility = Visibility.Collapsed;
        }

        #region Container & TouchHeaders

        public ObservableCollection<TouchHeaderModel> TouchHeaders { get; set; }

        public ObservableCollection<ItemContainerLinkDto> Containers { get; set; }

        /// <summary>
        /// The colour button that opened the picker. Its Tag tells ColorPickerControl_ColorSelected
        /// which colour property to set.
        /// </summary>
        Button currentButton;

        #region TouchHeaders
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
            IsOpenTouhHeaderPopup = false;
            UpdateSummary();
        }
        /// <summary>
        /// Joins the ticked headers as "Name (Queue)" with ", ", for example "Drinks (1), Food
        /// (2)". The bare name is used only when Queue's text is empty or whitespace.
        /// </summary>
        private void UpdateSummary()
        {
            var touchLinesAsString = TouchHeaders.Where(x => x.Show).Select(
                x => string.IsNullOrWhiteSpace(x.Queue.ToString() ?? "")
                    ? $"{x.Name}"
                    : $"{x.Name} ({x.Queue})");
            SelectedTouchHeadersText = string.Join(", ", touchLinesAsString);
        }

        /// <summary>
        /// Accepts input only when every character is 0 to 9.
        /// </summary>
        private void NumberOnly_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Regex.IsMatch(e.Text, "^[0-9]+$");
        }

        /// <summary>
        /// Closes the popups on clicks outside them. Nothing happens while both are closed or when
        /// the click is on either summary textbox. A click inside the touch-header popup keeps both
        /// open. Otherwise the touch-header popup closes, and the container popup closes unless the
        /// click falls inside the visual tree that hosts containersControl, which for a popup is
        /// its own root.
        /// </summary>
        private void Window_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!IsOpenTouhHeaderPopup && !IsOpenContainerPopup)
                return;

            if (SelectedTouchHeadersTextBox.IsMouseOver
                || SelectedContainersTextBox.IsMouseOver)
                return;

            if (TouchHeaderPopupBorder.Child is FrameworkElement f && f.IsMouseOver)
                return;

            IsOpenTouhHeaderPopup = false;
            if (!(PresentationSource.FromVisual(containersControl)?.RootVisual is UIElement containerRoot && containerRoot.IsMouseOver))
                IsOpenContainerPopup = false;
        }

        private void SelectedTouchHeadersTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            IsOpenTouhHeaderPopup = true;
        }

        private void SelectedContainersTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            IsOpenContainerPopup = true;
        }

        private void ContainerQueueChanged(object sender, TextChangedEventArgs e)
        {
            UpdateSelectedContainersText();
        }

        /// <summary>
        /// Builds the container summary the same way as UpdateSummary: "Name (Queue)" joined with
        /// ", ".
        /// </summary>
        private void UpdateSelectedContainersText()
        {
            var containersAsString = Containers.Where(x => x.Show).Select(
                x => string.IsNullOrWhiteSpace(x.Queue.ToString() ?? "")
                    ? $"{x.ContainerName}"
                    : $"{x.ContainerName} ({x.Queue})");
            SelectedContainersText = string.Join(", ", containersAsString);
        }

        private void ContainerDone_Click(object sender, RoutedEventArgs e)
        {
            IsOpenContainerPopup = false;
        }

        #endregion TouchHeaders

        /// <summary>
        /// Opens the picker for the text colour, starting from this button's Background. TextColor
        /// takes that value at once, and ColorPickerControl_ColorSelected later replaces it with
        /// the picked colour. A button without a Background starts at Transparent.
        /// </summary>
        private void TextColorButton_Click(object sender, RoutedEventArgs e)
        {
            currentButton = sender as Button;
            gridCheckPrice.Visibility = Visibility.Visible;
            if (!string.IsNullOrEmpty(currentButton.Background?.ToString()))
            {
                var txtcolor = (Color)ColorConverter.ConvertFromString(currentButton.Background.ToString());
                ColorPickerControl.ColorPicker.Color = txtcolor;
                TextColor = currentButton.Background.ToString();
            }
            else
            {
                ColorPickerControl.ColorPicker.Color = System.Windows.Media.Colors.Transparent;
                TextColor = "Transparent";
            }
        }
        /// <summary>
        /// Same as TextColorButton_Click, but for the background colour.
        /// </summary>
        private void BgColorButton_Click(object sender, RoutedEventArgs e)
        {
            currentButton = sender as Button;
            gridCheckPrice.Visibility = Visibility.Visible;
            if (!string.IsNullOrEmpty(currentButton.Background?.ToString()))
            {
                var bgcolor = (Color)ColorConverter.ConvertFromString(currentButton.Background.ToString());
                ColorPickerControl.ColorPicker.Color = bgcolor;
                BackgroundColor = currentButton.Background.ToString();
            }
            else
            {
                ColorPickerControl.ColorPicker.Color = System.Windows.Media.Colors.Transparent;
                BackgroundColor = "Transparent";
            }
        }
        /// <summary>
        /// The picked colour is stored as the #AARRGGBB text from Color.ToString. The Tag of the
        /// button that opened the picker decides which property receives it; any other Tag changes
        /// nothing.
        /// </summary>
        private void ColorPickerControl_ColorSelected(object sender, RoutedEventArgs e)
        {
            gridCheckPrice.Visibility = Visibility.Collapsed;
            var tncolor = ColorPickerControl.ColorPicker.Color.ToString();

            // if transparent then save text 'transparent' in db table column
            if (tncolor == "#00FFFFFF")
            {
                tncolor = "Transparent";
            }

            if (currentButton.Tag.ToString() == "backgroundColor")
            {
                BackgroundColor = tncolor;
            }
            else if (currentButton.Tag.ToString() == "textColor")
            {
                TextColor = tncolor;
            }
        }

        private void btngCloseCheckPricePopUp_Click(object sender, RoutedEventArgs e)
        {
            gridCheckPrice.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Opening one expander closes its sibling expanders in the same Panel. Handled stops the
        /// Expanded event from bubbling further up the tree.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            e.Handled = true;

            if (sender is not Expander exp) return;
            if (VisualTreeHelper.GetParent(exp) is not Panel parent) return;
            var allExpanders = parent.Children.OfType<Expander>();
            foreach (var expander in allExpanders)
            {
                if (expander != exp)
                {
                    expander.IsExpanded = false;
                }
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            CloseClicked?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Handling the boundary feedback stops the window from being dragged when a touch scroll
        /// reaches the end of the list.
        /// </summary>
        private void TouchLineScroll_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        #endregion Container & TouchHeaders

        /// <summary>
        /// Refreshes only the summary text and loads no price rows.
        /// </summary>
        private void ContainerChangedOld(object sender, RoutedEventArgs e)
        {
            UpdateSelectedContainersText();
        }

        /// <summary>
        /// Refreshes the summary. When a container is ticked, its price rows for this item are
        /// loaded, replacing any loaded before. Unticking keeps the rows in memory, but SaveItem
        /// writes rows only for ticked containers.
        /// </summary>
        private async void ContainerChanged(object sender, RoutedEventArgs e)
        {
            UpdateSelectedContainersText();

            if (sender is CheckBox checkBox &&
                checkBox.DataContext is ItemContainerLinkDto container &&
                container.Show)
            {
                var priceRows = await _getData.ContainerItemPriceAsync(container.ContainerId, Item.Id);
                container.Items = new ObservableCollection<ContainerItemPriceDto>(priceRows);
            }
        }
    }
}
