/*
 * Backs the customer screen and serves as its own DataContext, so the XAML binds to NewItem for
 * the edit form, Items for the grid and SumTotalCredit for the footer. GetItems reloads Items from
 * the repository whenever SearchText changes and after a save or deactivation, then raises
 * SumTotalCredit so the footer recomputes. Save inserts NewItem when its Id is 0 and goes through
 * Update otherwise, then swaps in a fresh CustomerModel. Every fresh model must be given the
 * shared PriceLevels list and its first entry, or the combo box is empty and Validate rejects it.
 * Deleting a customer only clears IsActive on a clone of the row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.CVR_DK;
using Pos_dk.Repository;

namespace Pos_dk.View
{
    /// <summary>
    /// Interaktionslogik for CustomerView.xaml
    /// </summary>
    public partial class CustomerView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Repository helpers for reading, updating and inserting customers, created once in the
        /// constructor and reused for every call.
        /// </summary>
        private GetData _getData;
        private UpdateData _updateData;
        private AddData _addData;

        /// <summary>
        /// Used in the constructor to apply the user's rights to the tab control.
        /// </summary>
        private GlobalFunctions gf;

        //Sprog
        Dictionary<string, string> messageName;

        //DatagridPriceLevel
        List<PriceLevelModel> PriceLevels;

        /// <summary>
        /// Backing field for NewItem; it starts as a placeholder so the first NewItem setter has an
        /// object to detach its handler from.
        /// </summary>
        private CustomerModel newItem;

        /// <summary>
        /// Rows shown in the grid; GetItems clears and refills this same instance rather than
        /// replacing it.
        /// </summary>
        private TrulyObservableCollection<CustomerModel> items;
        private string searchText;

        private string sucsessedSatus;

        private string errorSatus;

        /// <summary>
        /// Drives the Save button's IsEnabled; it is recomputed when the current NewItem's Name
        /// changes and when a row is loaded for editing.
        /// </summary>
        private bool canSave;

        private bool isChanging;

        private int loadVersion;

        public event PropertyChangedEventHandler PropertyChanged;

        public CustomerView()
        {
            InitializeComponent();
            _getData = new GetData();
            _updateData = new UpdateData();
            _addData = new AddData();
            gf = new GlobalFunctions();

            gf.ApplyUserRightsToTabs(customerTabControl, SupportedMenus.Customer);

            // Must come before the NewItem assignment below, because that setter unhooks its
            // handler from the current newItem.
            newItem = new CustomerModel();

            NewItem = new CustomerModel();

            // Assigned before GetItems runs, since GetItems clears and fills it.
            items = new TrulyObservableCollection<CustomerModel>();

            // Placeholder until GetDataAsync replaces it with the loaded texts.
            messageName = new Dictionary<string, string>();
            // Bindings in the XAML resolve against this control's own properties.
            DataContext = this;
            GetDataAsync();

            //PriceLevel lav et objekt som indeholder 
            PriceLevels = new List<PriceLevelModel>();
            // Eleven levels with Ids 0 to 10, each Id equal to its list index; the first entry is
            // the default for every new form.
            PriceLevels.Add(new PriceLevelModel()
            {
                Id = 0,
                Name = "amount"
            });
            PriceLevels.Add(new PriceLevelModel()
            {
                Id = 1,
                Name = "Special amount 1"
            });
            PriceLevels.Add(new PriceLevelModel()
            {
                Id = 2,
                Name = "Special amount 2"
            });
            PriceLevels.Add(new PriceLevelModel()
            {
                Id = 3,
                Name = "Special amount 3"
            });
            PriceLevels.Add(new PriceLevelModel()
            {
                Id = 4,
                Name = "Special amount 4"
            });
            PriceLevels.Add(new PriceLevelModel()
            {
                Id = 5,
                Name = "Special amount 5"
            });
            PriceLevels.Add(new PriceLevelModel()
            {
                Id = 6,
                Name = "Special amount 6"
            });
            PriceLevels.Add(new PriceLevelModel()
            {
                Id = 7,
                Name = "Special amount 7"
            });
            PriceLevels.Add(new PriceLevelModel()
            {
                Id = 8,
                Name = "Special amount 8"
            });
            PriceLevels.Add(new PriceLevelModel()
            {
                Id = 9,
                Name = "Special amount 9"
            });

            PriceLevels.Add(new PriceLevelModel()
            {
                Id = 10,
                Name = "Special amount 10"
            });

            // The form's combo box binds to NewItem.PriceLevels, so the list has to be attached to
            // each new model, and selecting the first entry lets Validate pass once a name is
            // typed.
            NewItem.PriceLevels = PriceLevels;
            NewItem.SelectedPriceLevel = PriceLevels.First();

            // Not awaited, so the constructor finishes while the customer list is still loading.
            _ = GetItems();
        }

        #region Property

        /// <summary>
        /// Setting NewItem moves the Name-change listener from the old model to the new one, so
        /// CanSave follows only the model the form currently shows; a null value is ignored and
        /// keeps the current model.
        /// </summary>
        public CustomerModel NewItem
        {
            get
            {
                return newItem; ;
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                //Fjerne connection mellem objektet i Newitem og datagridview som det skrives ind i
                newItem.PropertyChanged -= NewSupplierChildObjectValueChanged;
                newItem = value;
                //Recreate connection mellem objektet i Newitem og datagridview som det skrives ind i

                newItem.PropertyChanged += NewSupplierChildObjectValueChanged;

                OnPropertyChanged("NewItem");
            }
        }

        public TrulyObservableCollection<CustomerModel> Items
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
                OnPropertyChanged("Items");
            }
        }

        /// <summary>
        /// Every change, including each keystroke in the search box, starts a new GetItems load
        /// without waiting for the previous one.
        /// </summary>
        public string SearchText
        {
            get
            {
                return searchText;
            }
            set
            {
                searchText = value;
                OnPropertyChanged("SearchText");
                _ = GetItems();
            }
        }

        public string SucsessedSatus
        {
            get
            {
                return sucsessedSatus;
            }
            set
            {
                sucsessedSatus = value;
                OnPropertyChanged("SucsessedSatus");
            }
        }

        public string ErrorSatus
        {
            get
            {
                return errorSatus;
            }
            set
            {
                errorSatus = value;
                OnPropertyChanged("ErrorSatus");
            }
        }

        public bool CanSave
        {
            get
            {
                return canSave;
            }
            set
            {
                canSave = value;
                OnPropertyChanged("CanSave");
            }
        }

        /// <summary>
        /// Computed from the current rows on each read; with no rows the sum is 0, and the setter
        /// does nothing. GetItems raises its change notification so the footer updates.
        /// </summary>
        public decimal SumTotalCredit
        {
            get
            {
                if (Items == null)
                {
                    return 0;
                }

                return Items.Sum(x => x.TotalCredit); ;
            }
            set { }
        }

        public double DataGridFontSize
        {
            get
            {
                // Uses the computer's configured grid size when it is above 6 and 12 otherwise; a
                // missing company or computer makes the comparison false and also gives 12.
                // Example: 5 gives 12, 14 gives 14.
                return GlobalInfo.CompanyInfo?.Computer?.DataGridSize > 6 ? (int)GlobalInfo.CompanyInfo?.Computer?.DataGridSize : 12;
            }
            set
            {
                OnPropertyChanged(nameof(DataGridFontSize));
            }
        }

        #endregion Property

        /// <summary>
        /// Loads the translated label texts for this screen. The new thread immediately hands the
        /// work back to the UI thread, because the text blocks can only be touched there; Invoke
        /// returns at the first await, so the texts arrive later.
        /// </summary>
        private void GetDataAsync()
        {
            var thread = new Thread(() =>
            {
                Dispatcher.Invoke(async () =>
                {
                    // Every key read below must exist in the returned dictionary.
                    messageName = await Helper.Language.GetUserLanguage(this, "Kunder", "");

                    //Textblock
                    TextBlockCity.Text = messageName["m31"];
                    TextBlockName.Text = messageName["m32"];
                    TextBlockAddress.Text = messageName["m33"];
                    TextBlockPost.Text = messageName["m34"];
                    TextBlockTlf.Text = messageName["m35"];
                    TextBlockVatNo.Text = messageName["m37"];
                    TextBlockEmail.Text = messageName["m38"];
                    TextBlockWebsite.Text = messageName["m39"];
                });
            });
            thread.Start();
        }

        /// <summary>
        /// Started from a click handler. Failures are only logged, and the progress dialog is
        /// closed on every path once the try block ends.
        /// </summary>
        private async void Save()
        {
            try
            {
                //validate
                if (Validate(NewItem))
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    // Id 0 marks a customer that has not been stored yet.
                    if (NewItem.Id == 0)
                    {
                        await _addData.CustomerAsync(NewItem);
                    }
                    else
                    {
                        await Update(NewItem);
                    }

                    //Ryddning op
                    NewItem = new CustomerModel();

                    //reset pricelevel
                    NewItem.PriceLevels = PriceLevels;
                    NewItem.SelectedPriceLevel = PriceLevels.First();

                    //reset searchbox search with name
                    searchText = string.Empty;
                    // Clears the backing field and raises the notification directly, so the search
                    // box empties without the setter starting its own load.
                    OnPropertyChanged("SearchText");

                    //Opdatere listview
                    await GetItems();
                    SearchText = string.Empty;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Save", "CustomerView", ex.Message);
            }
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        /// <summary>
        /// Empties the rows, fetches the customers matching SearchText with the price-level list
        /// passed along, appends them, then notifies SumTotalCredit because the footer total is
        /// read from the rows.
        /// </summary>
        private async Task GetItems()
        {
            int version = ++loadVersion;
            // Clearing happens before the await, so the grid is empty while the fetch runs.
            Items.Clear();

            var list = await _getData.CustomersAsync(SearchText, PriceLevels);

            if (version != loadVersion)
            {
                return;
            }

            Items.AddRange(list);

            OnPropertyChanged("SumTotalCredit");
        }

        /// <summary>
        /// Clears both status messages, then accepts the model only when it is not null, its name
        /// is not blank and a price level is selected. Example: a Name of two spaces fails, and
        /// Name "A" with no selected level also fails.
        /// </summary>
        private bool Validate(CustomerModel model)
        {
            ErrorSatus = string.Empty;
            SucsessedSatus = string.Empty;

            if (string.IsNullOrWhiteSpace(model?.Name))
            {
                return false;
            }

            if (model.SelectedPriceLevel == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes the edit only when at least one compared field differs from the row in Items with
        /// the same Id; otherwise nothing is sent.
        /// </summary>
        private async Task Update(CustomerModel customer)
        {
            try
            {
                // Null and new customers with Id 0 are ignored here, because Save handles inserts.
                if (customer == null || customer.Id == 0)
                {
                    return;
                }

                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

                // The grid row is the baseline for the change check; the form's model was taken
                // from it through Clone in BtnEdit_Click.
                var oldData = Items.FirstOrDefault(x => x.Id == customer.Id);

                if (oldData == null
                    || oldData.Name != customer.Name
                    || oldData.Address != customer.Address
                    || oldData.City != customer.City
                    || oldData.PostalCode != customer.PostalCode
                    || oldData.PhoneNo != customer.PhoneNo
                    || oldData.PersonalId != customer.PersonalId
                    || oldData.WebSite != customer.WebSite
                    || oldData.Comment != customer.Comment
                    || oldData.Email != customer.Email
                    || oldData.MaxCredit != customer.MaxCredit
                    || oldData.CardId != customer.CardId
                    || oldData.Password != customer.Password
                    || oldData.SelectedPriceLevel.Id != customer.SelectedPriceLevel.Id
                    )
                {
                    // The combo box only sets SelectedPriceLevel, so its Id is copied into
                    // PriceLevel before sending.
                    customer.PriceLevel = customer.SelectedPriceLevel.Id;
                    await _updateData.CustomerAsync(customer);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Update", "CustomerView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                throw;
            }
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        /// <summary>
        /// Ctrl+L anywhere in the control opens a LanguageView for the "Kunder" texts of this view.
        /// </summary>
        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            // Check if CTRL and L are pressed
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.L)
                {
                    LanguageView languageView = new LanguageView("Kunder", "CustomerView");
                    languageView.Show();
                }
            }
        }

        /// <summary>
        /// Deactivates the customer: the Id comes from the button, a clone of the matching row is
        /// sent as an update with IsActive set to false, and then the list reloads.
        /// </summary>
        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button button)
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    // CommandParameter is bound to the row's Id in the grid template.
                    int id = int.Parse(button.CommandParameter.ToString());
                    var c = Items.FirstOrDefault(x => x.Id == id).Clone();
                    c.IsActive = false;
                    await _updateData.CustomerAsync(c);

                    //Oppdatere listiview
                    await GetItems();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnDelete_Click", "CustomerView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        /// <summary>
        /// The button is enabled only through CanSave, and Save validates again anyway.
        /// </summary>
        private void BtnCreate_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        /// <summary>
        /// Listens on the current NewItem only and re-checks CanSave when Name changes, so edits to
        /// other fields, the price level included, do not update it.
        /// </summary>
        private void NewSupplierChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Name")
            {
                CanSave = Validate(NewItem);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Discards the form by swapping in a fresh model with the default price level, the same
        /// reset Save performs.
        /// </summary>
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            //Clear

            NewItem = new CustomerModel();
            NewItem.PriceLevels = PriceLevels;
            NewItem.SelectedPriceLevel = PriceLevels.First();
        }

        /// <summary>
        /// Loads a clone of the clicked row into the form and opens the expander; PriceLevels is
        /// reattached so the combo box has its items, while SelectedPriceLevel keeps the clone's
        /// value.
        /// </summary>
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ErrorSatus = string.Empty;
                var button = (Button)sender;
                if (button != null)
                {
                    int id = int.Parse(button.CommandParameter.ToString());
                    var suppliers = Items.FirstOrDefault(x => x.Id == id).Clone();
                    NewItem = suppliers;
                    NewItem.PriceLevels = PriceLevels;
                    CanSave = Validate(NewItem);
                }
                customerExpander.IsExpanded = true;
            }
            catch (Exception ex)
            {
                Pos_dk.Helper.GlobalInfo.WriteLog("BtnEdit_Click", "CustomerView", ex.Message);
                ErrorSatus = ex.Message;
            }
        }

        /// <summary>
        /// On Enter, looks the typed name up in the public business registry and fills the form
        /// from the result. The download blocks the UI until the reply arrives. The form is reset
        /// before filling, so other fields typed earlier are replaced, and null values become empty
        /// strings except Name and PersonalId. Network or parse failures are only logged and leave
        /// the form unchanged.
        /// </summary>
        private void TextBoxCustomerName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {
                    using (WebClient w = new WebClient())
                    {
                        w.Headers["User-Agent"] = "EvmeBexPos";

                        // The name is URL-escaped, and a null name is searched as an empty string.
                        var json = w.DownloadString($"http://cvrapi.dk/api?search={Uri.EscapeDataString(NewItem.Name ?? string.Empty)}&country=dk");

                        var jsSerializer = new JavaScriptSerializer();
                        var cvr_ApiResult = jsSerializer.Deserialize<CVR_ApiResult>(json);

                        // Assigning a new model moves the Name listener, so setting Name below
                        // re-runs the CanSave check.
                        NewItem = new CustomerModel();
                        NewItem.PriceLevels = PriceLevels;
                        NewItem.SelectedPriceLevel = PriceLevels.First();

                        if (cvr_ApiResult != null)
                        {
                            NewItem.Name = cvr_ApiResult.Name;
                            NewItem.Address = cvr_ApiResult.Address ?? "";
                            NewItem.City = cvr_ApiResult.City ?? "";
                            NewItem.PostalCode = cvr_ApiResult.Zipcode ?? "";
                            NewItem.Email = cvr_ApiResult.Email ?? "";
                            NewItem.PhoneNo = cvr_ApiResult.Phone ?? "";
                            NewItem.PersonalId = cvr_ApiResult.VAT;
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("TextBoxCustomerName_KeyDown", "CustomerView", ex.Message);
                }
            }
        }
    }
}
