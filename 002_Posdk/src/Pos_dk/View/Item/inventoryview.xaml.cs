/*
 * Runs a stock-count screen: the user scans or searches a barcode, enters a quantity, and lines
 * collect in Items until saving sends each line that has an item id to the repository. On first
 * load it checks the user's rights, loads localized messages and reads whether counting is open,
 * which sets the slider. The slider enables the input rows and, once loading is over, writes the
 * open or closed state back. Typing non-numeric text in the barcode box fills a pick list;
 * choosing an entry copies the text before the first '|' into the barcode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pos_dk.Repository;
using Pos_dk.Helper;
using Pos_dk.Models.User;
using Pos_dk.Models;

namespace Pos_dk.View.Item
{
    /// <summary>
    /// Interaction logic for InventoryView.xaml
    /// </summary>
    public partial class InventoryView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts empty and is replaced in LoadDataAsync; the save handler reads key "m15" from it.
        /// </summary>
        Dictionary<string, string> messageName = new Dictionary<string, string>();
        private readonly AddData _addData;
        private readonly UpdateData _updateData;
        private readonly DeleteData _deleteData;
        private readonly GetData _getData;
        /// <summary>
        /// Loaded can fire each time the control is put back into the visual tree; these flags make
        /// the load run once, and _isLoading also stops SliderValue from writing back while the
        /// stored state is being applied.
        /// </summary>
        private bool _dataLoaded;
        private bool _isLoading;


        public InventoryView() {
            InitializeComponent();
            _addData = new AddData();
            _updateData = new UpdateData();
            _deleteData = new DeleteData();
            _getData = new GetData();
            items = new System.Collections.ObjectModel.ObservableCollection<Models.InventoryModel>();
            selectedItem = new Models.ItemLightModel();

            this.Loaded += async (_, _) => {
                if (_dataLoaded || _isLoading)
                    return;

                _isLoading = true;
                try {
                    await LoadDataAsync();
                    // Set only after a successful load, so if LoadDataAsync throws, a later Loaded
                    // event tries again.
                    _dataLoaded = true;
                } finally {
                    _isLoading = false;
                }
            };

            this.DataContext = this;
        }

        private async Task LoadDataAsync() {
            try {
                // This only ever enables the save button and slider; without the right they keep
                // whatever state the XAML gives them.
                if (GlobalInfo.UserFunctionRights.Any(x => x.IsEnable && x.UserFunctionId == (int)Enums.SupportedUserFunctions.Invintory)) {
                    this.btnSave.IsEnabled = true;
                    this.sliderStartEndInventory.IsEnabled = true;
                }

                // Disables the whole control during the awaits below; the finally re-enables it
                // even when a call fails.
                IsEnabled = false;
                messageName = await Helper.Language.GetUserLanguage(this, "LagerStatus");

                LagerStatusStartEndModel status = await _getData.LagerStatusStartEndAsync();
                // Open maps to 0, which enables the input rows; _isLoading is still true here, so
                // the setter does not save this value back.
                SliderValue = status.IsOpen ? 0 : 1;
            } finally {
                IsEnabled = true;
            }
        }

        private ItemLightModel selectedItem { get; set; }

        public ItemLightModel SelectedItem {
            get => selectedItem;
            set {
                selectedItem = value;
                RaisePropertyChanged(nameof(SelectedItem));
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<Models.InventoryModel> Items {
            get => items;
            set {
                items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<Models.InventoryModel> items;

        private int _sliderValue;
        /// <summary>
        /// 0 means counting is open; any other value disables the three input rows.
        /// </summary>
        public int SliderValue {
            get { return _sliderValue; }
            set {
                _sliderValue = value;
                RaisePropertyChanged("SliderValue");

                try {
                    gridRow1.IsEnabled = value == 0;
                    gridRow2.IsEnabled  = value == 0;
                    gridRow3.IsEnabled = value == 0;

                    // The call is not awaited, so the setter returns at once and the catch only
                    // sees exceptions thrown before its first await.
                    if (!_isLoading)
                        _addData.LagerStatusStartEndAsync(value == 0);

                } catch (Exception ex) {
                    GlobalInfo.WriteLog("SliderValue", "InventoryView", ex.Message);
                }
            }
        }
        public double DataGridFontSize {
            // A configured size is used only when above 6, otherwise 12: a stored 5 gives 12, a
            // stored 14 gives 14.
            get => (GlobalInfo.CompanyInfo != null && (GlobalInfo.CompanyInfo.Computer?.DataGridSize ?? 0) > 6 ? GlobalInfo.CompanyInfo?.Computer?.DataGridSize : 12) ?? 12;
            // Ignores the incoming value and only raises the change notification.
            set {
                RaisePropertyChanged(nameof(DataGridFontSize));
            }
        }

        private void BtnAddItem_Click(object sender, RoutedEventArgs e) {
            InsertLine(DateTime.Now);
        }

        private async void InsertLine(DateTime date) {
            bool isExists = false;
            try {
                // Looks the item up by the typed barcode or identity text.
                var item = await _getData.ItemByIdentityAsync(SelectedItem.Barcode);

                // An Id of 0 means nothing matched; the line is rejected and the barcode text is
                // selected for retyping.
                if (item?.Id == 0) {
                    new MessageBoxCustom("The item does not exist in the system._", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    tbBarcode.Focus();
                    tbBarcode.SelectAll();
                    return;

                }

                // A repeated item adds to its existing line instead of a new one: item 7 counted
                // with 3 and then 2 gives one line of 5.
                if (item.Id > 0 && Items.Any(x => x.ItemId == item.Id)) {
                    Items.Where(x => x.ItemId == item.Id).Update(x => {
                        x.Quantity += this.SelectedItem.Quantity;
                    });
                    isExists = true;
                }

                if (!isExists && item != null) {
                    Items.Add(new Models.InventoryModel() {
                        Quantity = SelectedItem.Quantity,
                        Description = item.DescriptionOrModelNo,
                        Barcode = item.Stregkode,
                        ItemId = item.Id
                    });
                } else if(!isExists && item == null) {
                    Items.Add(new Models.InventoryModel() {
                        Quantity = SelectedItem.Quantity,
                        Description = "",
                        Barcode = SelectedItem.Barcode,
                        ItemId = 0
                    });
                }

                // Clears the inputs so the next scan starts fresh.
                SelectedItem.Barcode = "";
                SelectedItem.Quantity = 0;
                tbBarcode.Focus();

            } catch (Exception ex) {
                GlobalInfo.WriteLog("InsertLine", "InventoryView", ex.Message);
                MessageBox.Show(ex.Message);
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void tbBarcode_KeyDown(object sender, KeyEventArgs e) {
            // With the quantity handler below this gives a keyboard-only flow: scan, Enter,
            // quantity, Enter.
            if (e.Key == Key.Return) {
                tbQuantity.Focus();
                tbQuantity.SelectAll();
            }
        }

        private void tbQuantity_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                InsertLine(DateTime.Now);
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e) {
            int itemId = 0;
            Button btn = (Button)sender;
            if (btn != null) {
                // The button's CommandParameter carries the line's ItemId; only the first line
                // with that id is removed, and nothing happens when none matches.
                itemId = TryParse.ReturnIntFromText(btn.CommandParameter?.ToString());
                Items.Remove(Items.FirstOrDefault(x => x.ItemId == itemId));
            }
        }

        private void ButtonCleare_Click(object sender, RoutedEventArgs e) {
            Items.Clear();
        }

        private async void BtnSaveData_Click(object sender, RoutedEventArgs e) {
            if (Items.Count == 0)
                return;

            //opdatere lagerstatus og loggen
            foreach (var item in Items.Where(x => x.ItemId > 0)) {
                // A result of 0 counts as failure and stops the loop; earlier lines have already
                // been sent, and the list is kept unchanged.
                if (await _addData.LagerStatusTempAsync(item.ItemId, item.Quantity) == 0) {
                    new MessageBoxCustom("Error! could not update inventory_", MessageType.Info, MessageButtons.Ok).ShowDialog();
                    return;
                }
            }

            // Reached only when every line with an item id was stored.
            Items.Clear();
            new MessageBoxCustom(messageName["m15"], MessageType.Info, MessageButtons.Ok).ShowDialog();
        }

        private void ListboxItemAuto_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            try {
                char splitter = '|';
                // Pick-list entries are '|'-separated strings whose first field is the barcode.
                string rowText = (listboxItemAuto.Items.CurrentItem?.ToString() ?? "");
                string[] invArr = rowText.Split(splitter);
                try {
                    SelectedItem.Barcode = invArr[0];
                } catch (Exception ex) {
                    GlobalInfo.WriteLog("ListboxItemAuto_MouseDoubleClick", "InventoryView", ex.Message);
                    return;
                }
                // Hiding the grid and dropping the source closes the pick list.
                gridListbox.Visibility = Visibility.Hidden;
                listboxItemAuto.ItemsSource = null;
            } catch (Exception ex) {
                GlobalInfo.WriteLog("ListboxItemAuto_MouseDoubleClick", "InventoryView", ex.Message);
            }
        }

        private void ListboxAuto_KeyDown(object sender, KeyEventArgs e) {
            try {
                ListBox listboxAuto = sender as ListBox;
                // Only key presses coming from an entry of listboxItemAuto are handled: Enter
                // picks the entry, Escape closes the list.
                if (e.OriginalSource is ListBoxItem) {
                    var selectedItem = (e.OriginalSource as ListBoxItem).Content as string;
                    if (listboxAuto.Name == "listboxItemAuto") {
                        if (e.Key == Key.Return) {
                            char splitter = '|';
                            string[] invArr = selectedItem.Split(splitter);
                            try {
                                SelectedItem.Barcode = invArr[0];
                            } catch (Exception) {
                                return;
                            }
                            gridListbox.Visibility = Visibility.Hidden;
                            listboxItemAuto.ItemsSource = null;
                        } else if (e.Key == Key.Escape) {
                            gridListbox.Visibility = Visibility.Hidden;
                            listboxItemAuto.ItemsSource = null;
                        }
                    }
                }
            } catch (Exception ex) {
                GlobalInfo.WriteLog("ListboxAuto_KeyDown", "InventoryView", ex.Message);
            }
        }

        private void btnCloseSearchListPopUp_Click(object sender, RoutedEventArgs e) {
            gridListbox.Visibility = Visibility.Hidden;
            // Closing the list also throws away the half-entered barcode and quantity.
            SelectedItem.Barcode = "";
            SelectedItem.Quantity = 0;
            tbBarcode.Focus();
        }

        private async void TbInput_TextChanged(object sender, TextChangedEventArgs e) {
            TextBox txtInput = sender as TextBox;
            // Numeric text, such as a scanned barcode, does not search; only non-blank text that
            // IsNumeric rejects does.
            if (!txtInput.Text.IsNumeric() && !string.IsNullOrWhiteSpace(txtInput.Text)) {
                List<string> list = await _getData.ItemsSearchAsync(txtInput.Text);
                if (list?.Count > 0) {
                    gridListbox.Visibility = Visibility.Visible;
                } else {
                    // An empty or null result collapses the list; ItemsSource still gets the
                    // result, null included.
                    gridListbox.Visibility = Visibility.Collapsed;
                }
                listboxItemAuto.ItemsSource = list;
            }
        }

        private void TbInput_PreviewKeyDown(object sender, KeyEventArgs e) {
            // Down arrow moves focus from the text box to the first entry; events coming from a
            // list entry are left alone so normal list navigation still works.
            if (e.Key == Key.Down && listboxItemAuto.ItemsSource != null && !(e.OriginalSource is ListBoxItem)) {
                listboxItemAuto.Focus();
                listboxItemAuto.SelectedIndex = 0;
            }
        }

        private void tbQuantity_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            // Each typed chunk must be digits with at most a leading minus, so "5" and "-" pass
            // while "a" is blocked.
            e.Handled = !Regex.IsMatch(e.Text, @"^-?\d*$");
        }


    }
}
