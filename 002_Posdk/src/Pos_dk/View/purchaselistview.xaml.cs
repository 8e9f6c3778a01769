/*
 * Lists recorded purchase invoices and narrows them by supplier, payment method, account and
 * search text. The constructor fills the three filter lists once through GetDataAsync, which ends
 * by loading the rows. After that, every filter property change and every "PurchaseList" string
 * sent through Messenger reruns GetItems. GetItems uses the shared isChanging flag so that only
 * one refresh is pending at a time, and it marks each row by whether the purchase folder holds a
 * file named after the invoice. Edit hands the row id to the registration tab, while delete
 * removes the record and its file and then reloads.
 */
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.View
{
    /// <summary>
    /// Interaction logic for PurchaseListView.xaml
    /// </summary>
    public partial class PurchaseListView : UserControl, INotifyPropertyChanged
    {
        private GetData _getData;
        private DeleteData _deleteData;
        private bool _isRegistered = false;

        /// <summary>
        /// Filled with the user's translations for "Indkobsregistrering" during GetDataAsync.
        /// </summary>
        private Dictionary<string, string> messageName = new Dictionary<string, string>();
        private string searchText = string.Empty;
        private List<PaymentModel> payments;
        private List<SupplierModel> suppliers;
        private List<AccountModel> accounts;
        private PaymentModel selectedPayment;
        private SupplierModel selectedSupplier;
        private AccountModel selectedAccount;
        /// <summary>
        /// Bound to the grid; GetItems clears and refills this same instance rather than replacing
        /// it.
        /// </summary>
        private ObservableCollection<PurchaseHeaderModel> items;
        /// <summary>
        /// True from the start of a refresh until its rows are added or it fails; GetItems calls
        /// that arrive in between return at once and set reloadPending, so the refresh runs once
        /// more when it ends.
        /// </summary>
        private bool isChanging = false;
        private bool reloadPending;

        public PurchaseListView()
        {
            InitializeComponent();

            _getData = new GetData();
            _deleteData = new DeleteData();

            if (!_isRegistered)
            {
                // Every string sent through Messenger arrives here; RereshPurchaseList acts only
                // on "PurchaseList", so other messages such as "TabItemPurchase" pass through
                // without effect.
                Messenger.Register<string>(this, RereshPurchaseList);
                _isRegistered = true;
            }

            this.items = new ObservableCollection<PurchaseHeaderModel>();
            this.payments = new List<PaymentModel>();
            this.suppliers = new List<SupplierModel>();
            this.accounts = new List<AccountModel>();

            // Non-null selections let GetItems read each Id before the user has picked anything.
            this.selectedSupplier = new SupplierModel();
            this.selectedPayment = new PaymentModel();
            this.selectedAccount = new AccountModel();

            // Returns at once, because the loading is handed to another thread that queues it on
            // the dispatcher.
            GetDataAsync();
            this.DataContext = this;
        }

        private void RereshPurchaseList(string obj)
        {
            if (obj == "PurchaseList")
                GetItems();
        }

        #region events

        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Null becomes empty so that GetItems can call Trim on it.
                searchText = value ?? string.Empty;
                OnPropertyChanged("SearchText"); GetItems();
            }
        }

        public List<PaymentModel> Payments
        {
            get { return payments; }
            set { payments = value; OnPropertyChanged("Payments"); }
        }

        public List<SupplierModel> Suppliers
        {
            get { return suppliers; }
            set { suppliers = value; OnPropertyChanged("Suppliers"); }
        }

        public List<AccountModel> Accounts
        {
            get { return accounts; }
            set { accounts = value; OnPropertyChanged("Accounts"); }
        }

        /// <summary>
        /// Each selected-filter setter reruns GetItems, so choosing a combo box entry refreshes the
        /// grid.
        /// </summary>
        public PaymentModel SelectedPayment
        {
            get { return selectedPayment; }
            set { selectedPayment = value; OnPropertyChanged("SelectedPayment"); GetItems(); }
        }

        public SupplierModel SelectedSupplier
        {
            get { return selectedSupplier; }
            set { selectedSupplier = value; OnPropertyChanged("SelectedSupplier"); GetItems(); }
        }

        public AccountModel SelectedAccount
        {
            get { return selectedAccount; }
            set { selectedAccount = value; OnPropertyChanged("SelectedAccount"); GetItems(); }
        }

        public ObservableCollection<PurchaseHeaderModel> Items
        {
            get { return items; }
            // Replacing the collection also reloads the rows into the new instance.
            set { items = value; OnPropertyChanged("Items"); GetItems(); }
        }

        public double DataGridFontSize
        {
            // A configured size above 6 is used as is, and anything else falls back to 12. For
            // example, 14 gives 14 and 5 gives 12. A missing CompanyInfo or Computer makes the
            // lifted comparison false, which also gives 12.
            get { return GlobalInfo.CompanyInfo?.Computer?.DataGridSize > 6 ? (double)GlobalInfo.CompanyInfo?.Computer?.DataGridSize : 12; }
            set { OnPropertyChanged("DataGridFontSize"); }
        }


        #endregion

        public event PropertyChangedEventHandler PropertyChanged;


        #region methods

        private void GetDataAsync()
        {
            // The thread only passes the work back to the UI dispatcher, so the list filling and
            // every await run on the UI thread.
            System.Threading.Thread t = new System.Threading.Thread(() =>
            {
                Dispatcher.Invoke(async () =>
                {
                    messageName = await Helper.Language.GetUserLanguage(this, "Indkobsregistrering");

                    //Payments
                    Payments.Add(new PaymentModel
                    {
                        Id = -1,
                        Name = "-"
                    });

                    // Payments begin with a "-" entry of Id -1. Only methods flagged
                    // IsActiveInPurchase follow it, each copied down to Id and Name.
                    var temp = await _getData.PaymentAsync();

                    foreach (var Payment in temp.Where(x => x.IsActiveInPurchase))
                        Payments.Add(new PaymentModel
                        {
                            Id = Payment.Id,
                            Name = Payment.Name
                        });

                    //Supplier
                    var v = await _getData.SuppliersAsync(string.Empty);

                    // Suppliers and accounts use Id 0 for their "-" entry, unlike payments, which
                    // use -1; the selected entry's Id is passed to the filter query unchanged.
                    Suppliers.Add(new SupplierModel
                    {
                        Id = 0,
                        Name = "-"
                    });
                    foreach (var supplier in v)
                        Suppliers.Add(new SupplierModel
                        {
                            Id = supplier.Id,
                            Name = supplier.Name
                        });

                    //Account
                    var temp2 = await _getData.AccountAsync();

                    Accounts.Add(new AccountModel
                    {
                        Id = 0,
                        Name = "-"
                    });
                    // Accounts are added as the repository returns them, not copied.
                    Accounts.AddRange(temp2);

                    // The first load of rows waits until all three filter lists are filled.
                    await GetItems();
                });
            });
            t.Start();
        }

        private async Task GetItems()
        {
            // Example: typing three letters within KeyUpWaitingTime causes only one query. The
            // first call waits out the delay, the next two return here, and the query then reads
            // whatever SearchText holds.
            if (isChanging)
            {
                reloadPending = true;
                return;
            }

            isChanging = true;

            await Task.Delay(GlobalInfo.KeyUpWaitingTime);
            reloadPending = false;

            System.Threading.Thread t = new System.Threading.Thread(() =>
            {
                Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        // The rows are cleared before the query, so the grid stays empty while it
                        // runs.
                        Items.Clear();
                        var temp = await _getData.PurchaseHeadersFilterAsync(SelectedSupplier.Id, SelectedPayment.Id, SelectedAccount.Id, SearchText.Trim() ?? string.Empty);

                        foreach (var data in temp)
                        {
                            // A row counts as having a file when any file in the purchase folder
                            // has the invoice name with any extension; for example, invoice name
                            // "A12" matches "A12.pdf".
                            var sg = Directory.GetFiles(GlobalInfo.CompanyInfo.PurchaseFolder, data.InvoiceName + ".*");

                            Items.Add(new PurchaseHeaderModel
                            {
                                Id = data.Id,
                                Amount = data.Amount,
                                Comment = data.Comment,
                                CurrencyValue = data.CurrencyValue,
                                InvoiceDate = data.InvoiceDate,
                                PaymentDate = data.PaymentDate,
                                IsIncludeTax = data.IsIncludeTax,
                                TaxValue = data.TaxValue ?? "",
                                Weight = data.Weight,
                                ExternalInvoiceNo = data.ExternalInvoiceNo,
                                InvoiceName = data.InvoiceName,
                                IsIncludeFile = sg.Length > 0
                            });
                        }
                        // The flag is reset on both the success path and the failure path;
                        // otherwise every later GetItems call would return at once.
                        isChanging = false;
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("GetItems", this.GetType().Name, ex.Message);
                        isChanging = false;
                    }
                    if (reloadPending)
                    {
                        reloadPending = false;
                        await GetItems();
                    }
                });
            });
            t.Start();
        }

        private void btnEditItem_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            // CommandParameter is bound to the row's Id.
            string id = b.CommandParameter.ToString();

            Dictionary<string, string> dicSend = new Dictionary<string, string>();
            dicSend.Add("ItemPurchase", id);

            // The string message makes PurchaseView select the registration tab. The dictionary
            // then carries the id under the key "ItemPurchase" to whatever subscribes to
            // dictionaries.
            Messenger.Send<string>("TabItemPurchase");
            Messenger.Send<Dictionary<string, string>>(dicSend);
        }

        private async void btnDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button b = sender as Button;
                int Id = TryParse.ReturnIntFromText(b.CommandParameter.ToString());
                await _deleteData.PurchaseHeaderAsync(Id);
                // The invoice name must be read from Items before GetItems runs, because the
                // refresh clears the rows.
                string[] sg = Directory.GetFiles(GlobalInfo.CompanyInfo.PurchaseFolder, Items.FirstOrDefault(x => x.Id == Id).InvoiceName + ".*");
                // Only the first matching file is deleted.
                if (sg.Length > 0)
                    File.Delete(sg[0]);

                await GetItems();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("btnDeleteItem_Click", this.GetType().Name, ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void btnShowFile_Click(object sender, RoutedEventArgs e)
        {
            // CommandParameter is bound to the row's InvoiceName, so the same
            // name-plus-any-extension match used in GetItems finds the file.
            string[] sg = Directory.GetFiles(GlobalInfo.CompanyInfo.PurchaseFolder, ((Button)sender).CommandParameter?.ToString() + ".*");
            if (sg.Length > 0)
            {
                // The file opens through the shell's default handler for its type; when nothing
                // matches, the click does nothing.
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = sg[0];
                p.Start();
            }
        }

        #endregion




    }
}
