/*
 * Lets a user look up a customer by text, pick one, and then list, add, edit or delete that
 * customer's sale-header payments. The control is its own binding source. Typing into SearchText
 * starts Search, which fills Items with suggestion strings. Picking a suggestion rebuilds
 * SearchText in "id|name" form, which selects the customer, and that selection loads the payments
 * through GetCustomerAndPayments. Version counters drop async results that arrive after a newer
 * request has started. The constructor starts GetDataAsync, which fills the payment methods and
 * customer list used by the save and edit buttons.
 */
using Pos_dk.Models;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Pos_dk.Helper;
using System.ComponentModel;
using Pos_dk.View.User;
using System.Threading.Tasks;

namespace Pos_dk.View
{
    public partial class SaleHeaderPaymentView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Data-access helpers created once in the constructor and shared by every handler below.
        /// </summary>
        private GetData _getData;
        private UpdateData _updateData;
        private AddData _addData;
        private DeleteData _deleteData;
        Visibility listVisibility = Visibility.Collapsed;
        /// <summary>
        /// Bumped by each Search call; a lookup result is applied only while it still holds the
        /// value it had when that lookup started.
        /// </summary>
        int searchVersion;
        /// <summary>
        /// Same guard as searchVersion, but for payment loads from GetCustomerAndPayments.
        /// </summary>
        int paymentsVersion;
        Dictionary<string, string> messageName;
        List<PriceLevelModel> PriceLevels;

        TrulyObservableCollection<SaleHeaderPaymentModel> saleHeaderPayments;
        SaleHeaderPaymentModel saleHeaderPayment;
        List<string> items;
        List<CustomerModel> customers;
        CustomerModel selectedCustomer;
        List<PaymentModel> paymets;
        PaymentModel selectedPaymet;
        string searchText;
        string sucsessedSatus;
        string errorSatus;
      
        bool canSave;
        bool isChanging;
        public SaleHeaderPaymentView()
        {
            InitializeComponent();
            _getData = new GetData();
            _updateData = new UpdateData();
            _addData = new AddData();
            _deleteData = new DeleteData();
            SaleHeaderPayments = new TrulyObservableCollection<SaleHeaderPaymentModel>();
            SaleHeaderPayment = new SaleHeaderPaymentModel();
            Items = new List<string>();
            // A new payment defaults to today's date; Clear_Click restores the same default.
            SaleHeaderPayment.Date = DateTime.Today;
            Paymets= new List<PaymentModel>();
            SelectedPaymet = new PaymentModel();
            Customers = new List<CustomerModel>();
            messageName = new Dictionary<string, string>();
            // The control binds to itself, so XAML bindings resolve to the properties declared
            // here.
            this.DataContext = this;
            // Returns at once, so Paymets and Customers may still be empty when the view first
            // shows.
            GetDataAsync();
        }

        public TrulyObservableCollection<SaleHeaderPaymentModel> SaleHeaderPayments
        {
            get { return saleHeaderPayments; }
            set
            {
                saleHeaderPayments = value;
                OnPropertyChanged("SaleHeaderPayments");
            }
        }

        public SaleHeaderPaymentModel SaleHeaderPayment
        {
            get { return saleHeaderPayment; }
            set
            {
                saleHeaderPayment = value;
                OnPropertyChanged("SaleHeaderPayment");
            }
        }
        public List<string> Items
        {
            get { return items; }
            set
            {
                items = value;
                OnPropertyChanged("Items");
            }
        }
        public List<CustomerModel> Customers
        {
            get { return customers; }
            set
            {
                customers = value;
                OnPropertyChanged("Customers");
            }
        }
        public CustomerModel SelectedCustomer
        {
            get { return selectedCustomer; }
            set
            {
                selectedCustomer = value;
                // Not awaited: the payment grid is cleared now and filled later, when the lookup
                // for this customer finishes.
                GetCustomerAndPayments();
                // True only for a customer whose CustomerId is above zero; a null customer gives
                // false, because a lifted comparison with null is false.
                CanSave = SelectedCustomer?.CustomerId > 0;
                OnPropertyChanged("SelectedCustomer");

            }
        }
        public List<PaymentModel> Paymets
        {
            get { return paymets; }
            set
            {
                paymets = value;
                OnPropertyChanged("Paymets");
            }
        }
        public PaymentModel SelectedPaymet
        {
            get { return selectedPaymet; }
            set
            {
                selectedPaymet = value;
                OnPropertyChanged("SelectedPaymet");

            }
        }
        public Visibility ListVisibility
        {
            get { return listVisibility; }
            set
            {

                listVisibility = value;

                OnPropertyChanged("ListVisibility");
            }
        }
        public string SearchText
        {
            get
            {

                return searchText;
            }
            set
            {
                // Null or whitespace input is stored as empty, so the Contains check below never
                // sees null.
                searchText = string.IsNullOrWhiteSpace(value) ? string.Empty : value;

                // A bar marks text built by GetSelectedRow. For example, "42|Name" splits to "42",
                // which is parsed and matched against Customers by CustomerId. If nothing matches,
                // SelectedCustomer becomes null, which empties the grid and disables saving.
                if (searchText.Contains("|"))
                {                 

                    int id = TryParse.ReturnIntFromText(searchText.Split('|')[0]);
                    SelectedCustomer = Customers.FirstOrDefault(x => x.CustomerId == id);
                }
                else
                {
                    // Free text: drop the old suggestions, start a new lookup, and reset the shown
                    // customer and payment grid.
                    Items.Clear();
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        // Not awaited; Search sets ListVisibility again when its results arrive.
                        Search(value);
                    }

                    // Evaluated right after the lookup starts, so it reflects Items before the new
                    // results come in.
                    ListVisibility = Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                    Customer = new CustomerModel();
                    SaleHeaderPayments.Clear();
                }
                OnPropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// Fetches customer suggestions for the input. Example: typing "a" and then "ab" gives
        /// versions 1 and 2. If the "a" reply arrives last, 1 differs from 2 and that reply is
        /// discarded.
        /// </summary>
        private async Task Search(string input)
        {
            int version = ++searchVersion;
            Items.Clear();

            if (!string.IsNullOrWhiteSpace(input))
            {
                var result = await _getData.CustomersAsync(input);
                if (version != searchVersion)
                {
                    return;
                }
                // Assigning a new list raises a change notification for Items; the earlier Clear
                // on a plain List raises none.
                Items = result;
            }



            ListVisibility = Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Starts from an empty Customer and copies the fetched fields only when the returned Id is
        /// above zero. A null id is sent as an empty string. Failures are logged and shown in an
        /// error box.
        /// </summary>
        private async Task GetCustomer(string id)
        {
            Customer = new CustomerModel();
            try
            {
                var item = await _getData.CustomerAsync(id ?? "");
                if (item?.Id > 0)
                {
                    Customer.Id = item.Id;
                    Customer.CustomerId = item.CustomerId;
                    Customer.Name = item.Name;
                    Customer.Email = item.Email;
                    Customer.TotalCredit = item.TotalCredit;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetCustomer", "SaleHeaderPaymentView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }

        }
        public string SucsessedSatus
        {
            get { return sucsessedSatus; }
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
            get { return canSave; }
            set { canSave = value; OnPropertyChanged("CanSave"); }
        }

        public double DataGridFontSize
        {
            // Uses the computer's configured grid size when it is above 6; otherwise 12.
            get { return GlobalInfo.CompanyInfo?.Computer?.DataGridSize > 6 ? (double)GlobalInfo.CompanyInfo?.Computer?.DataGridSize : 12; }
            set
            {

                OnPropertyChanged("DataGridFontSize");
            }
        }

        CustomerModel customer;
        public CustomerModel Customer
        {
            get { return customer; }
            set
            {
                customer = value;
                OnPropertyChanged("Customer");
            }
        }

        string selectedItem;
        public string SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");

            }
        }
        private void GetDataAsync()
        {
            // The thread immediately hands the work back to the UI dispatcher. Because the lambda
            // is async, Invoke returns at its first await, and the rest resumes on the UI thread.
            Thread dashboardThread = new(async () =>
            {
                Dispatcher.Invoke(async () =>
                {

                    //Get TextBox Names from Json File
                    messageName = await Pos_dk.Helper.Language.GetUserLanguage(this, "Kunder");

                    // Only non-credit payment methods are offered; they are appended in place, and
                    // List.Add raises no property change.
                    foreach (var item in GlobalInfo.ActivePayments.Where(x=>x.IsCredit==false))
                    {
                        Paymets.Add(new PaymentModel
                        {
                            Name = item.Name,
                            Id = item.Id
                            
                        });
                        
                    }
                    // An "All" entry with Id 0 heads the customer list; its CustomerId is not set
                    // here.
                    Customers.Add(new CustomerModel { Id = 0, Name = "All"});
                    Customers.AddRange(await _getData.CustomersAsync());
                });
            });
            dashboardThread.Start();


        }

        private async void Save()
        {
            try
            {
                // Passes only when Customer has a name and a price level. When it passes, the
                // progress dialog opens and the search is reset.
                if (Validate(Customer))
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    searchText = string.Empty;
                    OnPropertyChanged("SearchText");
                    // Running the setter with empty text takes its free-text branch, which clears
                    // suggestions, Customer and the payment grid.
                    SearchText = string.Empty;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Save", "SaleHeaderPaymentView", ex.Message);
            }
            // Closed on every path, including validation failure and exceptions.
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }
        private async Task GetCustomerAndPayments()
        {
            // The grid is cleared before the await, so a stale list never stays visible while a
            // newer load is running.
            int version = ++paymentsVersion;
            SaleHeaderPayments.Clear();
            if (SelectedCustomer == null) return;
            var payments = await _getData.PaleHeaderPaymentsAsync(SelectedCustomer.CustomerId);
            // A newer call has started since this one, so this result is stale and is dropped.
            if (version != paymentsVersion) return;
             SaleHeaderPayments.AddRange(payments);
           
        }

        private bool Validate(CustomerModel model)
        {
            // Status messages are cleared even when validation fails. A null model fails at the
            // name check through the null-conditional access.
            ErrorSatus = string.Empty;
            SucsessedSatus = string.Empty;
            if (string.IsNullOrWhiteSpace(model?.Name)) return false;
            if (model.SelectedPriceLevel == null) return false;


            return true;
        }

        private async Task Update(CustomerModel customer)
        {
            // Acts only on a non-null customer with a nonzero Id; otherwise it returns without
            // touching the dialog.
            if (customer != null && customer.Id != 0)
            {
                try
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("Update", "SaleHeaderPaymentView", ex.Message);
                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                }

                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
        }


    



        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {

            // Ctrl+L, with either Ctrl key, opens the language editor for the "Kunder" texts.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.L)
                {
                    LanguageView languageView = new("Kunder", "CustomerView");
                    languageView.Show();
                }


            }

        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is Button button)
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

                    // The button's CommandParameter carries the payment id. A value that is not an
                    // integer throws, and the catch below logs it and shows it.
                    int id = int.Parse((button.CommandParameter.ToString()));
                   await _deleteData.SaleHeaderPaymentAsync(id);

                  // Reloads the selected customer's payments, so the deleted row disappears from
                  // the grid.
                  await GetCustomerAndPayments();
                }



            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnDelete_Click", "SaleHeaderPaymentView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;

        }

        

        private void BtnCreate_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        #region Events

        private void NewSupplierChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {

        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region Button Clear
        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // Resets only the entry form; the selected customer and the payment grid are kept.
            SaleHeaderPayment = new SaleHeaderPaymentModel();
            SaleHeaderPayment.Date = DateTime.Today;
            ErrorSatus = string.Empty;
            SucsessedSatus = string.Empty;

        }
        #endregion

        #region Button Edit Click
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                ErrorSatus = string.Empty;
                // A sender that is not a Button throws InvalidCastException here, and the catch
                // below reports it.
                Button? button = (Button)sender;
                if (button != null)
                {
                    int id = int.Parse(button.CommandParameter.ToString());
                    // Looks the row up by id in the currently loaded payments; an unknown id
                    // leaves the dialog closed.
                    var editItem = SaleHeaderPayments?.FirstOrDefault(x => x.Id == id);
                    if (editItem != null)
                    {


                        // The dialog gets the same payment-method list, and the method preselected
                        // by the row's PaymentId, or null when none matches.
                        editSalePaymentViewDialogBox.Paymets = Paymets;
                        editSalePaymentViewDialogBox.SelectedPaymet = Paymets.FirstOrDefault(x => x.Id == editItem.PaymentId);
                      editSalePaymentViewDialogBox.SaleHeaderPayment = editItem;
                        editSalePaymentViewDialogBox.DialogHost.IsOpen = true;
                    }



                }



            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnEdit_Click", "SaleHeaderPaymentView", ex.Message);
                ErrorSatus = ex.Message;

            }





        }
        #endregion

        #region Button Save
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SucsessedSatus = "";
                ErrorSatus = "";
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                // A payment method not yet chosen carries the default Id of the PaymentModel made
                // in the constructor.
                SaleHeaderPayment.PaymentId = SelectedPaymet.Id;
                // A positive return value counts as success; zero or less shows "Error".
                if (await _addData.SaleHeaderPaymentAsync(SaleHeaderPayment) > 0)
                {
                    SucsessedSatus = "Done";
                    await GetCustomerAndPayments();
                    // Date, payment method and customer are kept for the next entry; only Amount
                    // and SaleHeaderId are reset.
                    SaleHeaderPayment.Amount = 0;
                    SaleHeaderPayment.SaleHeaderId = 0;
                    
                }
                else ErrorSatus = "Error";


            }
            catch (Exception ex)
            {
                ErrorSatus = ex.Message;
                GlobalInfo.WriteLog("BtnSave_Click", "SaleHeaderPaymentView", ex.Message);
            }

            // Closes on success, failure and exception alike.
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        #endregion






        #region Button Email

        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion



        #region Button Print

        #region Print CustomerForm

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {

                  
          
        }
        #endregion

        private void btnCloseCustommerPopUp_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        #region Txt Search
        private void tbInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down && Items.Count > 0)
            {

                var first = e.OriginalSource as ListBoxItem;


            }
        }

        #endregion

        #region Listbox Items Search And Hand Ctrl C And Ctrl V


        private void ResultListbox_KeyDown(object sender, KeyEventArgs e)
        {

            // Enter selects a row only when the focused element is a ListBoxItem and an item is
            // selected; Escape just hides the list.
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

        private void ResultListbox_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(SelectedItem))
            {
                GetSelectedRow();
            }
        }

        /// <summary>
        /// Turns the chosen suggestion into "id|name" text and assigns it to SearchText, whose bar
        /// branch then selects the customer.
        /// </summary>
        private void GetSelectedRow()

        {
            try
            {
                var splitChar = '|';


                // For "42|Name|extra", res[0] is "42" and res[1] is "Name", giving "42|Name". With
                // fewer than two parts, res[1] throws, and the catch only logs it.
                var res = SelectedItem.Split(splitChar);
                SearchText = res[0]+'|'+res[1];
                ListVisibility = Visibility.Collapsed;
                // Cleared after the SearchText assignment, so suggestions from before the pick do
                // not stay listed.
                Items.Clear();

            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetSelectedRow", "SaleHeaderPaymentView", ex.Message);
            }

        }

        #endregion





        private void btnCloseSearchListPopUp_Click(object sender, RoutedEventArgs e)
        {
            ListVisibility = Visibility.Collapsed;
        }
    }
}
