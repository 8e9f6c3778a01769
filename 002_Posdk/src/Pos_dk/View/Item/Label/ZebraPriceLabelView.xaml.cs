/*
 * Code-behind for a price-label screen: it lists stored item price labels, lets the user save,
 * delete and search them, and sends a chosen label to a Zebra print service. On first load it
 * fetches the language texts, countries, units and grades, then the items. It maps each item's
 * country, unit and grade ids onto those lookup lists. Each save, delete or search-text change
 * reloads the item list through GetItemsAsync. A version counter makes sure only the newest reload
 * writes to Items. The control is its own DataContext, so the XAML binds straight to these
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pos_dk.Models;
using Pos_dk.Repository;

namespace Pos_dk.View.Item.Label
{
    public partial class ZebraPriceLabelView : UserControl, INotifyPropertyChanged
    {
        private int quantity = 1;
        private GetData _getData;
        private AddData _addData;
        private DeleteData _deleteData;
        private UpdateData _updateData;

        /// <summary>
        /// _dataLoaded and _isLoading stop the Loaded handler from loading twice, whether the event
        /// fires again or arrives while a load is still running.
        /// </summary>
        private bool _dataLoaded = false;
        private bool _isLoading = false;
        /// <summary>
        /// Raised by each GetItemsAsync call, so a finished fetch can tell whether a newer one has
        /// started since.
        /// </summary>
        private int _itemsLoadVersion = 0;

        Dictionary<string, string> messageName;

        private ObservableCollection<ItemPriceLabelModel> items;
        public ObservableCollection<ItemPriceLabelModel> Items
        {
            get
            {
                return items;
            }
            set
            {
                if (items != value)
                {
                    items = value;
                    this.RaisePropertyChanged(nameof(Items));
                }
            }
        }


        private List<IdAndNameModel> countries;
        public List<IdAndNameModel> Countries
        {
            get
            {
                return countries;
            }
            set
            {
                countries = value;
                this.RaisePropertyChanged(nameof(Countries));
            }
        }


        private List<IdAndNameModel> grades;
        public List<IdAndNameModel> Grades
        {
            get
            {
                return grades;
            }
            set
            {
                grades = value;
                this.RaisePropertyChanged(nameof(Grades));
            }
        }


        private List<IdAndNameModel> units;
        public List<IdAndNameModel> Units
        {
            get
            {
                return units;
            }
            set
            {
                units = value;
                this.RaisePropertyChanged(nameof(Units));
            }
        }



        private ItemPriceLabelModel selectedItem;
        public ItemPriceLabelModel SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                // A null value is ignored, so clearing the grid selection keeps the previously
                // selected item in place.
                if (value != null)
                {
                    this.selectedItem = value;
                    this.RaisePropertyChanged("SelectedItem");
                }
            }
        }



        private int labelHeight;
        public int LabelHeight
        {
            get { return labelHeight; }
            set
            {
                labelHeight = value;
                this.RaisePropertyChanged(nameof(LabelHeight));
            }
        }


        private int labelWidth;
        public int LabelWidth
        {
            get { return labelWidth; }
            set
            {
                labelWidth = value;
                this.RaisePropertyChanged(nameof(LabelWidth));
            }
        }


        private string price;


        private string itemNo;



        private Visibility listVisibility = Visibility.Collapsed;
        public Visibility ListVisibility
        {
            get { return listVisibility; }
            set
            {
                listVisibility = value;
                this.RaisePropertyChanged("ListVisibility");
            }

        }


        private string searchText = "";
        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                searchText = value ?? string.Empty;
                this.RaisePropertyChanged(nameof(SearchText));
                // Not awaited, so each keystroke starts its own fetch; GetItemsAsync's version
                // check drops the replies that come back after a newer request.
                this.GetItemsAsync();
            }
        }


        public ZebraPriceLabelView()
        {
            InitializeComponent();

            _getData = new GetData();
            _addData = new AddData();
            _updateData = new UpdateData();
            _deleteData = new DeleteData();

            messageName = new Dictionary<string, string>();

            Countries = new List<IdAndNameModel>();
            Items = new ObservableCollection<ItemPriceLabelModel>();

            SelectedItem = new ItemPriceLabelModel();
            Units = new List<IdAndNameModel>();
            Grades = new List<IdAndNameModel>();

            // LabelHeight goes through its property and raises a change notification, while the
            // width is written to the backing field directly and raises none.
            LabelHeight = 70;
            labelWidth = 100;

            this.DataContext = this;

            // Loaded can fire each time the control is added to the visual tree again. _dataLoaded
            // is set only after a load succeeds, so a failed load is retried on the next Loaded
            // event.
            this.Loaded += async (_, __) =>
            {
                if (_dataLoaded || _isLoading) return;

                _isLoading = true;
                try
                {
                    await this.LoadDataAsync();
                    _dataLoaded = true;
                }
                finally
                {
                    _isLoading = false;
                }
            };
        }


        private async Task LoadDataAsync()
        {

            try
            {
                // The control stays disabled until the finally block, so the user can't save or
                // delete before the lookup lists exist.
                this.IsEnabled = false;
                this.messageName = await Helper.Language.GetUserLanguage(this, "xxx", "OfferView");

                // Countries are added to the existing list instead of replacing it, so its
                // reference does not change and no Countries notification is raised.
                foreach (var iten in await _getData.CountriesAsync())
                {
                    Countries.Add(new IdAndNameModel() { Id = iten.Id, Name = iten.Name });
                }


                Units = await _getData.ItemPriceLabelUnitAsync();
                Grades = await _getData.ItemPriceLabelGardeAsync();


                // Runs last because GetItemsAsync resolves each item's country, unit and grade
                // against the lists filled above; run earlier, those selections would come out
                // null.
                await GetItemsAsync();
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        private async Task GetItemsAsync()
        {
            // For example, typing "a" then "ab" starts versions 1 and 2. If the reply for "a"
            // comes back last, 1 differs from 2, so it is discarded and Items keeps the "ab"
            // results.
            int version = ++_itemsLoadVersion;
            var result = await _getData.ItemPriceLabelAsync(searchText);
            if (version != _itemsLoadVersion) return;

            // Items is cleared and refilled in place rather than replaced, so the bound
            // ObservableCollection reports each removal and addition.
            Items.Clear();
            foreach (var item in result)
            {
                Items.Add(new ItemPriceLabelModel()
                {
                    Id = item.Id,
                    SelectedCountry = Countries
                          .FirstOrDefault(x => x.Id == item.CountryId),
                    SelectedUnit = Units
                          .FirstOrDefault(x => x.Id == item.UnitId),
                    SelectedGrade = Grades
                          .FirstOrDefault(x => x.Id == item.GradeId),
                    Name = item.Name,
                    Price = item.Price,
                    Quantity = item.Quantity,
                    OfferPrice = item.OfferPrice,
                    OfferQuantity = item.OfferQuantity
                });
            }
        }


        private bool Validate()
        {
            // Empties both status texts and always returns true.
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;
            return true;
        }

        private bool CanSave()
        {
            // A message already in ErrorSatus blocks saving before the validator is asked.
            if (!string.IsNullOrWhiteSpace(this.ErrorSatus.Text))
                return false;

            var errors = Helper.Validator.GetErrors(this);
            if (errors.Count > 0)
            {
                // Only the first error is shown, cast to string; non-string content gives an empty
                // status.
                ErrorSatus.Text = errors[0].ErrorContent as string;
                return false;
            }

            return true;
        }


        private void MainGrid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+L, with either Ctrl key, opens the language editor window.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == System.Windows.Input.Key.L)
                {
                    LanguageView languageView = new LanguageView("Tilbud", "OfferView");
                    languageView.Show();

                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the handler is null and the call does nothing.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this,
                  new PropertyChangedEventArgs(propertyName));
            }
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {

            // A name of exactly "" stops the save. A null name gets past this check and is caught
            // below only when every quantity and price is also zero.
            if (SelectedItem == null || SelectedItem.Name == "")
            {
                return;
            }

            if (string.IsNullOrEmpty(SelectedItem.Name) &&
               SelectedItem.Quantity == 0 &&
               SelectedItem.Price == 0 &&
               SelectedItem.OfferQuantity == 0 &&
               SelectedItem.OfferPrice == 0)
            {
                return;
            }


            // The item is saved as edited, and the list is reloaded so the grid shows the stored
            // data.
            await _addData.ItemPriceLabelAsync(SelectedItem);
            await GetItemsAsync();



        }

        private async void btnDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            // The row's id comes from the button's CommandParameter, parsed by the helper.
            int id = Helper.TryParse.ReturnIntFromText((sender as Button).CommandParameter.ToString());
            await _deleteData.ItemPriceLabelAsync(id);
            await GetItemsAsync();
        }

        private void BrnCleare_Click(object sender, RoutedEventArgs e)
        {
            // A fresh empty model is not null, so the setter accepts it and the form bindings
            // clear.
            this.SelectedItem = new ItemPriceLabelModel();
        }


        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Prints the item currently in the form with the current label width and height.
            Services.Print.Zebra.ZebraPrintService
                           .ItemPriceLabelPrintZpl(SelectedItem, LabelWidth, LabelHeight, 203);
        }

        private async void btnDeleteItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var cell = sender as DataGridCell;
                if (cell != null)
                {
                    // The cell's Tag holds the row id. A missing or non-numeric Tag throws here
                    // and ends in the message box below.
                    int id = int.Parse(cell.Tag.ToString());
                    await _deleteData.ItemPriceLabelAsync(id);
                    await this.GetItemsAsync();
                }
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private void ListBtnPrint_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var cell = sender as DataGridCell;
                if (cell != null)
                {
                    int id = int.Parse(cell.Tag.ToString());
                    Services.Print.Zebra.ZebraPrintService
                           .ItemPriceLabelPrintZpl(Items
                           .FirstOrDefault(x => x.Id == id),
                           LabelWidth, LabelHeight, 203);
                }
            }
            catch (Exception ex)
            {
                // The failure is logged as well as shown, unlike the delete handler above, which
                // only shows it.
                Helper.GlobalInfo.WriteLog("ListBtnPrint_PreviewMouseLeftButtonDown", "ZebraPriceLabelView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }


    }
}
