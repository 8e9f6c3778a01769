/*
 * Serves as the purchase-invoice entry screen and as its own binding source, so the header fields,
 * item entry row, line grid and totals bind straight to this control's properties. The constructor
 * registers for Messenger dictionaries and starts loading payments, suppliers and accounts into
 * PurchaseHeader. Items reach PurchaseLines through the suggestion list, the Return-key lookup or
 * CSV import, and every change to the lines is followed by UpdateFooter. Saving validates, writes
 * the header, re-inserts all lines with price updates, copies or deletes the attached invoice
 * file, then clears the form.
 */
using ClosedXML.Excel;
using iTextSharp.text.pdf.parser;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using Pos_dk.View.Item;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Clipboard = System.Windows.Clipboard;
using DataGrid = System.Windows.Controls.DataGrid;
using Path = System.IO.Path;
using TextBox = System.Windows.Controls.TextBox;

namespace Pos_dk.View
{
    /// <summary>
    /// PurchaseCreateView interaction logic
    /// </summary>
    public partial class PurchaseCreateView : UserControl, INotifyPropertyChanged
    {
        #region ==================== Fields ====================

        private GetData _getData;
        private UpdateData _updateData;
        private DeleteData _deleteData;
        private AddData _addData;
        /// <summary>
        /// Guard for the one-time Messenger registration made in the constructor.
        /// </summary>
        private bool _isRegistered = false;
        private GlobalFunctions gf;
        /// <summary>
        /// Replaced by the dictionary returned from Language.GetUserLanguage during GetDataAsync.
        /// </summary>
        private Dictionary<string, string> messageName;
        /// <summary>
        /// Backing field for PurchaseHeader; the setter unsubscribes from this instance before
        /// swapping, so it must never be null.
        /// </summary>
        private PurchaseHeaderModel purchaseHeader;
        private string itemNo;
        private int itemQuentity;
        private string itemName;
        private string price;
        private string salePrice;
        private string newSupplierName;
        /// <summary>
        /// Lines shown in the grid and written on save; LineId is set to Count + 1 when a line is
        /// added and is how the delete cell finds its line.
        /// </summary>
        private TrulyObservableCollection<PurchaseLineModel> purchaseLines;
        /// <summary>
        /// Suggestion texts bound to ResultListbox; each is a '|'-separated entry that
        /// GetSelectedRow splits into item number, name and sale price.
        /// </summary>
        private ObservableCollection<string> items;
        private string searchItemText = string.Empty;
        private Visibility listVisibility = Visibility.Collapsed;
        private string selectedItem;
        /// <summary>
        /// Set while a delayed search is pending or running; GetItems returns at once while it is
        /// true, keeping its term in pendingItemNo.
        /// </summary>
        private bool isChanging;
        private string pendingItemNo;
        /// <summary>
        /// Turned off while code writes SearchItemText itself, so that the write does not start a
        /// list search.
        /// </summary>
        private bool shouldGetItems = true;
        /// <summary>
        /// Completed by CloseEditOverlay with true on save and false on close;
        /// ShowEditItemOverlayAsync awaits it.
        /// </summary>
        private TaskCompletionSource<bool> _editOverlayTcs;
        private ItemEditView _itemEditViewOverlay;

        #endregion

        #region ==================== Constructor ====================

        public PurchaseCreateView()
        {
            InitializeComponent();
            _getData = new GetData();
            _deleteData = new DeleteData();
            _updateData = new UpdateData();
            _addData = new AddData();
            // ItemSearchById receives every Dictionary<string, string> message and filters for its
            // own key.
            if (!_isRegistered)
            {
                Messenger.Register<Dictionary<string, string>>(this, ItemSearchById);
                _isRegistered = true;
            }

            messageName = new Dictionary<string, string>();
            purchaseLines = new TrulyObservableCollection<PurchaseLineModel>();
            // The field gets a header first because the PurchaseHeader setter unsubscribes from
            // the current instance; assigning through the setter then attaches
            // ChildObjectValueChanged to the header the view actually uses.
            purchaseHeader = new PurchaseHeaderModel();
            PurchaseHeader = new PurchaseHeaderModel();
            items = new ObservableCollection<string>();
            // All XAML bindings resolve against this control, so they listen to its
            // PropertyChanged event.
            this.DataContext = this;
            ItemName = "";

            // Not awaited: the control shows at once and the payment, supplier and account lists
            // fill in as the loads complete.
            GetDataAsync();
            gf = new GlobalFunctions();
        }
        #endregion

        #region ==================== Properties ====================

        public PurchaseHeaderModel PurchaseHeader
        {
            get { return purchaseHeader; }
            set
            {
                // Reference comparison; assigning the same instance does nothing and so keeps a
                // single subscription.
                if (value != purchaseHeader)
                {
                    purchaseHeader.PropertyChanged -= ChildObjectValueChanged;
                    purchaseHeader = value;
                    purchaseHeader.PropertyChanged += ChildObjectValueChanged;
                    RaisePropertyChanged("PurchaseHeader");
                }
            }
        }
        public string ItemNo
        {
            get { return itemNo; }
            set
            {
                itemNo = value;
                RaisePropertyChanged("ItemNo");
            }
        }
        public int ItemQuentity
        {
            get { return itemQuentity; }
            set
            {
                itemQuentity = value;
                RaisePropertyChanged("ItemQuentity");
            }
        }
        public string ItemName
        {
            get { return itemName; }
            set
            {
                itemName = value;
                RaisePropertyChanged("ItemName");
                RaisePropertyChanged(nameof(AddOrEditItemIcon));
            }
        }
        public string Price
        {
            get { return price; }
            set
            {
                // AcceptDecimal receives the previous text and the new one and its result is
                // stored; the null guard gives it an empty previous value on first use.
                if (price == null)
                {
                    price = "";
                }

                price = TryParse.AcceptDecimal(price, value);
                RaisePropertyChanged("Price");
            }
        }
        public string SalePrice
        {
            get { return salePrice; }
            set
            {
                // Same filtering as Price, applied to the sale price entry.
                if (salePrice == null)
                {
                    salePrice = "";
                }

                salePrice = TryParse.AcceptDecimal(salePrice, value);
                RaisePropertyChanged("SalePrice");
            }
        }
        public string NewSupplierName
        {
            get { return newSupplierName; }
            set
            {
                newSupplierName = value;
                RaisePropertyChanged("NewSupplierName");
            }
        }
        public double DataGridFontSize
        {
            // Uses the configured data grid size when it is above 6, otherwise 12; a setting of 5
            // gives 12 and 14 gives 14. The setter ignores its value and only makes bindings read
            // this getter again.
            get { return GlobalInfo.CompanyInfo?.Computer?.DataGridSize > 6 && GlobalInfo.CompanyInfo != null ? GlobalInfo.CompanyInfo?.Computer?.DataGridSize ?? 12 : 12; }
            set
            {
                RaisePropertyChanged("DataGridFontSize");
            }
        }
        public int TotalItems
        {
            // Counts piece lines only: UnitId 2 lines are left out here and summed in
            // TotalWeightItems instead. Lines of 3 and 2 give 5.
            get { return purchaseLines.Where(x => x.UnitId != (int)Enums.SupportedUnits.Weight).Sum(x => x.Quantity); }
        }
        public string TotalAmount
        {
            get
            {
                // Quantity times buy price over non-weight lines; a line of 3 at "12.50" gives
                // 37.50, shown as "Amount 37.50 ".
                var totalAmount = purchaseLines.Where(x => x.UnitId != (int)Enums.SupportedUnits.Weight).Sum(x => x.Quantity * TryParse.Return2DecimalFromText(x.BuyPrice));
                return "Amount " + totalAmount.ToString("N2") + " ";
            }
        }
        public string TotalWeightItems
        {
            // UnitId 2 quantities are held in thousandths, so lines of 1500 and 250 give 1.75,
            // shown as "1.75 Kg".
            get { return purchaseLines.Where(x => x.UnitId == (int)Enums.SupportedUnits.Weight).Sum(x => x.Quantity / 1000.0M).ToString("N2") + " Kg"; }
        }
        public string TotalWeightItemsAmount
        {
            get
            {
                // Same thousandths scaling: a 1500 line at buy price 40 adds 1.5 × 40 = 60.00.
                var totalAmount = purchaseLines.Where(x => x.UnitId == (int)Enums.SupportedUnits.Weight).Sum(x => (x.Quantity / 1000.0M) * TryParse.Return2DecimalFromText(x.BuyPrice));
                return "Weight items Amount " + totalAmount.ToString("N2");
            }
        }
        public string AddOrEditItemIcon
        {
            // Returns PackIcon kind names for the button beside the name box: the edit icon when
            // an item name is shown, the add icon otherwise.
            get
            {
                if (!string.IsNullOrWhiteSpace(ItemName))
                {
                    return "Pencil";
                }
                return "Add";
            }
        }
        /// <summary>
        /// The totals are computed getters with no change tracking of their own, so every path that
        /// adds, removes or changes lines calls this afterwards.
        /// </summary>
        private void UpdateFooter()
        {
            RaisePropertyChanged("TotalAmount");
            RaisePropertyChanged("TotalItems");
            RaisePropertyChanged("TotalWeightItemsAmount");
            RaisePropertyChanged("TotalWeightItems");
        }
        public TrulyObservableCollection<PurchaseLineModel> PurchaseLines
        {
            get { return purchaseLines; }
            set
            {
                if (purchaseLines != value)
                {
                    purchaseLines = value;
                    RaisePropertyChanged("PurchaseLines");
                }
            }
        }
        public ObservableCollection<string> Items
        {
            get { return items; }
            set
            {
                items = value;
                RaisePropertyChanged("Items");
            }
        }
        public string SearchItemText
        {
            get { return searchItemText; }
            set
            {
                searchItemText = value ?? string.Empty;
                // The typed text doubles as the item number, so ItemNo follows the search box
                // unless code overwrites it afterwards.
                ItemNo = value ?? string.Empty;
                // Emptying the box also clears quantity, prices and name.
                if (string.IsNullOrWhiteSpace(searchItemText))
                {
                    ResetItemInfo();
                }

                RaisePropertyChanged("SearchItemText");

                // A list search runs only for empty text, which clears the list, or for text
                // starting with a non-digit; text starting with a digit is left for the Return-key
                // lookup in tbSearch_KeyDown.
                if (shouldGetItems && (searchItemText.Length == 0 || (searchItemText?.Length > 0 && !char.IsDigit(searchItemText[0]))))
                {
                    GetItems(searchItemText);
                }
            }
        }
        public Visibility ListVisibility
        {
            get { return listVisibility; }
            set
            {
                listVisibility = value;
                RaisePropertyChanged("ListVisibility");
            }
        }
        public string SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        #endregion

        #region ==================== Methodes ====================

        /// <summary>
        /// Delayed lookup that fills Items for the suggestion list. The first call waits
        /// KeyUpWaitingTime with isChanging set, and calls arriving meanwhile return at once; the
        /// last such term is searched when that first search ends. The work is handed to the
        /// dispatcher because Items is bound to the ListBox and must change on the UI thread.
        /// </summary>
        private async void GetItems(string itemNo)
        {
            if (isChanging)
            {
                pendingItemNo = itemNo;
                return;
            }

            isChanging = true;
            await Task.Delay(GlobalInfo.KeyUpWaitingTime);
            var thread = new System.Threading.Thread(() =>
            {
                this.Dispatcher.Invoke(new Action(async () =>
                {
                    try
                    {
                        Items.Clear();
                        if (!string.IsNullOrEmpty(itemNo))
                        {
                            var itemNos = await _getData.ItemsSearchAsync(itemNo);
                            foreach (var item in itemNos)
                            {
                                Items.Add(item);
                            }
                        }

                        // The flag is cleared on both the success and the error path; left set,
                        // every later search would return at once.
                        isChanging = false;
                        // The list shows only when there are results; an empty term clears Items
                        // and so hides it.
                        ListVisibility = Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("GetItems", "PurchaseCreateView", ex.Message);
                        isChanging = false;
                    }
                    if (pendingItemNo != null)
                    {
                        var next = pendingItemNo;
                        pendingItemNo = null;
                        GetItems(next);
                    }
                }));
            });
            thread.Start();

        }
        private async void BtnCreate_Click(object sender, RoutedEventArgs e)
        {
            await SaveData();
        }
        /// <summary>
        /// Removes the line whose LineId matches the button's CommandParameter, then refreshes the
        /// totals.
        /// </summary>
        private void btnDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var id = TryParse.ReturnIntFromText(btn.CommandParameter.ToString());
            PurchaseLines.Remove(PurchaseLines.FirstOrDefault(x => x.LineId == id));
            UpdateFooter();
        }
        private async Task GetDataAsync()
        {
            // Task.Run followed by Dispatcher.Invoke<Task> runs the whole load on the UI thread,
            // because it adds to collections bound to the combo boxes; the returned Task is
            // awaited, so GetDataAsync completes only when the loads are done.
            await Task.Run(async () =>
            {
                await this.Dispatcher.Invoke<Task>(async () =>
                {
                    messageName = await Helper.Language.GetUserLanguage(this, "Indkobsregistrering", "");

                    var payments = await _getData.PaymentAsync();
                    // Only payments flagged for purchases are offered, as new models carrying just
                    // Id and Name.
                    foreach (var item in payments.Where(x => x.IsActiveInPurchase == true))
                    {
                        PurchaseHeader.Payments.Add(new PaymentModel { Id = item.Id, Name = item.Name });
                    }

                    var suppliers = await _getData.SuppliersAsync(string.Empty);
                    foreach (var item in suppliers)
                    {
                        PurchaseHeader.Suppliers.Add(new SupplierModel { Id = item.Id, Name = item.Name });
                    }

                    var accounts = await _getData.AccountAsync();
                    PurchaseHeader.Accounts.AddRange(accounts);
                    // Defaults to the first account; Cleare restores the same default.
                    PurchaseHeader.SelectedAccount = PurchaseHeader.Accounts.FirstOrDefault();
                });
            });
        }
        /// <summary>
        /// Save sequence: validate, write the header, write its lines, store or remove the invoice
        /// file, notify the purchase list and clear the form. The progress dialog stays open from
        /// after validation until the end, whichever way the save goes.
        /// </summary>
        private async Task SaveData()
        {
            ErrorSatus.Text = string.Empty;
            SucsessedSatus.Text = string.Empty;

            // Validation runs only for accounts with IsPurchase 1; other accounts are saved
            // without these checks.
            if (PurchaseHeader.SelectedAccount?.IsPurchase == 1 && !await Validate())
            {
                return;
            }

            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            try
            {
                // For an existing purchase all stored lines are deleted first, because AddLines
                // inserts every line in PurchaseLines again; without this an edit would double the
                // lines.
                if (PurchaseHeader.Id > 0)
                {
                    await _deleteData.PurchaseLinesAsync(PurchaseHeader.Id ?? 0);
                }

                // The PDF text is stored with the header; an empty path or a missing file yields
                // an empty string, and a read failure ends in the catch below.
                PurchaseHeader.InvoiceText = ExtractTextFromPdf(PurchaseHeader.InvoicePath);

                PurchaseHeaderModel purchaseHeader = null;
                // Id above 0 means the header was loaded by ItemSearchById and is updated;
                // otherwise a new one is added. Both return the saved header, whose Id is needed
                // to go on.
                if (PurchaseHeader.Id > 0)
                {
                    purchaseHeader = await _updateData.PurchaseHeaderAsync(PurchaseHeader, NewSupplierName);
                }
                else
                {
                    purchaseHeader = await _addData.PurchaseHeaderAsync(PurchaseHeader, NewSupplierName);
                }

                if (purchaseHeader?.Id > 0)
                {
                    // Uses the Id and InvoiceName returned by the save rather than the form's,
                    // since a new header only gets its Id here.
                    await AddLines(purchaseHeader.Id.Value);

                    AddOrDeleteInvoiceFile(purchaseHeader.InvoiceName ?? "");
                    Messenger.Send("PurchaseList");
                    // Clearing comes after the file step because AddOrDeleteInvoiceFile still
                    // reads InvoicePath and InvoiceName from the form.
                    Cleare();
                    SucsessedSatus.Text = "Done";
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                }
                else
                {
                    // A missing or zero Id leaves the form as it is so the user can retry.
                    ErrorSatus.Text = "Error";
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SaveData", "PurchaseCreateView", ex.Message);
                // The full exception text, stack included, is shown in the status line.
                ErrorSatus.Text = ex.ToString();
            }

            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }
        /// <summary>
        /// Writes every line that refers to a known item and, where a new sale price was entered,
        /// updates that item's sale and cost price. Lines without ItemId, such as CSV rows for
        /// items not found, are never written.
        /// </summary>
        private async Task AddLines(int headerId)
        {
            // For accounts whose IsPurchase is 0, positive quantities are turned negative before
            // writing, so 3 is stored as -3.
            if (PurchaseHeader.SelectedAccount.IsPurchase == 0)
            {
                PurchaseLines.Where(x => x.Quantity > 0).Update(x => x.Quantity = -1 * x.Quantity);
                PurchaseLines.Where(x => x.Quantity > 0).Update(x => x.Amount = (x.UnitId == (int)Enums.SupportedUnits.Weight) ? ((x.Quantity / 1000.0M) * TryParse.Return2DecimalFromText(x.BuyPrice)) : (x.Quantity * TryParse.Return2DecimalFromText(x.BuyPrice)));
            }

            foreach (var item in PurchaseLines.Where(x => x.ItemId > 0))
            {
                decimal price = 0;
                decimal costPrice = 0;
                // Weight items are priced per 1000 units of quantity on screen but stored per
                // unit, so both prices are divided by 1000: a sale price of 40 is written as 0.04.
                // Other items use the prices rounded to two decimals.
                if (item.UnitId == (int)Enums.SupportedUnits.Weight)
                {
                    price = TryParse.ReturnDecimalFromText(item.NewSalePrice) / 1000;
                    costPrice = TryParse.ReturnDecimalFromText(item.BuyPrice) / 1000;
                }
                else
                {
                    price = TryParse.Return2DecimalFromText(item.NewSalePrice);
                    costPrice = TryParse.Return2DecimalFromText(item.BuyPrice);
                }
                // For weight items costPrice is already the per-unit value here.
                await _addData.PurchaseLineAsync(headerId, item.ItemId ?? 0, item.Quantity, costPrice);

                // The item's prices change only when the new sale price is above 0; a blank or
                // zero entry leaves them as they are, while the line itself is still written.
                if (TryParse.Return2DecimalFromText(item.NewSalePrice) > 0)
                {
                    await _updateData.ItemPriceAsync(item.ItemId.Value, TryParse.NumberFormat(price), TryParse.NumberFormat(costPrice));
                }
            }

            UpdateFooter();
        }
        /// <summary>
        /// Checks run in order and stop at the first failure, whose message goes to ErrorSatus;
        /// true means the header may be saved.
        /// </summary>
        private async Task<bool> Validate()
        {
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;

            // A payment must be selected and its Id must not be negative.
            if (PurchaseHeader.SelectedPayment == null || PurchaseHeader.SelectedPayment.Id < 0)
            {
                ErrorSatus.Text = "Payment no is empty";
                return false;
            }
            if (string.IsNullOrWhiteSpace(PurchaseHeader.Amount))
            {
                ErrorSatus.Text = "amount must to be > 0";
                return false;
            }
            // An account with Id 0 counts as no account.
            if (PurchaseHeader.SelectedAccount == null || PurchaseHeader.SelectedAccount?.Id == 0)
            {
                ErrorSatus.Text = "account is empty";
                return false;
            }
            // A blank external invoice number is allowed; a filled one must not belong to another
            // stored header. Finding the current header's own Id, as when an edit is saved again,
            // passes.
            if (!string.IsNullOrWhiteSpace(PurchaseHeader.ExternalInvoiceNo))
            {
                var headerForNumberCheck = await _getData.PurchaseHeaderByExternalInvoiceNoAsync(PurchaseHeader.ExternalInvoiceNo);
                if (headerForNumberCheck.Id > 0 && headerForNumberCheck.Id != PurchaseHeader?.Id)
                {
                    ErrorSatus.Text = "The selected appendix number: " + PurchaseHeader.ExternalInvoiceNo + " is already in use. Please choose a different number.";
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Resets the form for a new purchase: removes all lines, sets Id to 0 so the next save
        /// adds rather than updates, restores the first account and blanks the other entries and
        /// the attachment. The loaded Accounts, Payments and Suppliers lists and both dates are
        /// kept.
        /// </summary>
        private void Cleare()
        {
            PurchaseLines.Clear();
            PurchaseHeader.Id = 0;
            PurchaseHeader.SelectedAccount = PurchaseHeader.Accounts.FirstOrDefault();
            PurchaseHeader.SelectedPayment = null;
            PurchaseHeader.SelectedSupplier = null;
            PurchaseHeader.ExternalInvoiceNo = "";
            PurchaseHeader.Amount = "0";
            // TaxValue is set after Amount, so a value ChildObjectValueChanged computed for the
            // new Amount is replaced by blank.
            PurchaseHeader.TaxValue = "";
            PurchaseHeader.CurrencyValue = "";
            PurchaseHeader.Comment = "";
            PurchaseHeader.Weight = "";
            PurchaseHeader.IsIncludeTax = true;
            PurchaseHeader.InvoiceName = string.Empty;
            PurchaseHeader.InvoicePath = string.Empty;
            attachedFileName.Text = string.Empty;
            attachmentPanel.Visibility = Visibility.Collapsed;
            UpdateFooter();
        }
        /// <summary>
        /// Messenger callback that loads a stored purchase for editing. It acts only on
        /// dictionaries holding the key "ItemPurchase", whose value is the header id as text. The
        /// form is cleared first, then account, payment and supplier are matched by Id in the lists
        /// loaded by GetDataAsync, so a selection stays null when its list does not hold that Id.
        /// </summary>
        private async void ItemSearchById(Dictionary<string, string> keyValue)
        {
            if (!keyValue.ContainsKey("ItemPurchase"))
            {
                return;
            }

            var headerId = keyValue.FirstOrDefault(x => x.Key == "ItemPurchase").Value;

            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;

            try
            {
                Cleare();
                var header = await _getData.PurchaseHeaderByIdAsync(TryParse.ReturnIntFromText(headerId));
                if (header == null)
                {
                    ErrorSatus.Text = "Appendix not found";
                    return;
                }

                PurchaseHeader.Id = header.Id;
                PurchaseHeader.SelectedAccount = PurchaseHeader.Accounts.FirstOrDefault(x => x.Id == header.AccountId);
                PurchaseHeader.SelectedPayment = PurchaseHeader.Payments.FirstOrDefault(x => x.Id == header.PaymentId);
                PurchaseHeader.SelectedSupplier = PurchaseHeader.Suppliers.FirstOrDefault(x => x.Id == header.SupplierId);
                PurchaseHeader.ExternalInvoiceNo = header.ExternalInvoiceNo;
                PurchaseHeader.InvoiceDate = header.InvoiceDate;
                // A PaymentDate equal to default(DateTime) is treated as unset and shown as today.
                PurchaseHeader.PaymentDate = header.PaymentDate != default(DateTime) ? header.PaymentDate : DateTime.Today;
                PurchaseHeader.Amount = header.Amount;
                PurchaseHeader.TaxValue = header.TaxValue ?? "";
                PurchaseHeader.CurrencyValue = header.CurrencyValue;
                PurchaseHeader.Comment = header.Comment;
                PurchaseHeader.Weight = header.Weight ?? "";
                PurchaseHeader.InvoiceName = header.InvoiceName;
                // The stored attachment is found by name with any extension in PurchaseFolder,
                // taking the first match. InvoicePath then points at the stored file itself, which
                // AddOrDeleteInvoiceFile recognises and does not copy again.
                var files = Directory.GetFiles(GlobalInfo.CompanyInfo.PurchaseFolder, header.InvoiceName + ".*");
                if (files.Length > 0)
                {
                    PurchaseHeader.InvoiceName = header.InvoiceName ?? "";
                    attachedFileName.Text = header.InvoiceName;
                    attachmentPanel.Visibility = Visibility.Visible;
                    PurchaseHeader.InvoicePath = files[0];
                }

                // Lines are fetched with the id from the message, the same header just loaded.
                var lines = await _getData.PurchaseLinesAsync(TryParse.ReturnIntFromText(headerId));
                if (lines.Count > 0)
                {
                    PurchaseLines.AddRange(lines);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ItemSearchById", "PurchaseCreateView", ex.Message);
                ErrorSatus.Text = ex.Message;
            }

            // Runs after both success and failure so the totals always match PurchaseLines.
            UpdateFooter();
        }
        /// <summary>
        /// Adds the entered item to PurchaseLines, or raises the quantity of the line already
        /// holding the same item number. Nothing happens without an item number or with quantity 0;
        /// an unknown or ambiguous number shows a warning and stops.
        /// </summary>
        private async void BtnAddItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(ItemNo) || ItemQuentity == 0)
                {
                    return;
                }

                var item = await _getData.ItemByIdentityAsync(ItemNo);

                // TotalRows is the match count reported by the lookup; 0, or an Id of 0, means no
                // item.
                if (item.TotalRows == 0 || item.Id == 0)
                {
                    new MessageBoxCustom("No item with: " + ItemNo, MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    return;
                }

                if (item?.TotalRows > 1)
                {
                    new MessageBoxCustom("There is more then one item with: " + ItemNo, MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    return;
                }

                // Lines are matched on ItemNo as stored on the line; for new lines that is the
                // first barcode of the item, as set below.
                if (PurchaseLines.Any(x => x.ItemNo == ItemNo))
                {
                    // The quantity is added first, then Amount is recomputed from the new total
                    // and the price now entered. A weight line at 1500 plus 500 with price 40
                    // gives 2000 / 1000 × 40 = 80, rounded to a whole number by decimal.Round.
                    PurchaseLines.Where(x => x.ItemNo == ItemNo).Update(x => x.Quantity += ItemQuentity);
                    PurchaseLines.Where(x => x.ItemNo == ItemNo).Update(x => x.Amount = item.UnitId == (int)Enums.SupportedUnits.Weight ? decimal.Round((x.Quantity / 1000.0M) * TryParse.Return2DecimalFromText(Price)) : (x.Quantity * TryParse.Return2DecimalFromText(Price)));
                }
                else
                {
                    // The line shows the first of the item's comma-separated barcodes, or the
                    // typed number when it has none: "111, 222" gives "111".
                    var barcode = string.IsNullOrWhiteSpace(item.Stregkode) ? ItemNo : item.Stregkode.Split(',')[0].Trim();
                    // Weight items show their stored per-unit sale price multiplied by 1000,
                    // matching how prices are entered, and their amount is rounded to a whole
                    // number: quantity 1250 at 3.50 gives 4.375, rounded to 4.
                    PurchaseLines.Add(new PurchaseLineModel
                    {
                        LineId = PurchaseLines.Count + 1,
                        ItemId = item.Id,
                        Quantity = ItemQuentity,
                        BuyPrice = TryParse.NumberFormat(Price),
                        SalePrice = item.UnitId == (int)Enums.SupportedUnits.Weight ? TryParse.NumberFormat(1000 * TryParse.Return2DecimalFromText(item.Price)) : TryParse.NumberFormat(item.Price),
                        NewSalePrice = TryParse.NumberFormat(SalePrice),
                        Name = item.Modelnr,
                        ItemNo = barcode,
                        UnitId = item.UnitId,
                        Amount = item.UnitId == (int)Enums.SupportedUnits.Weight ? decimal.Round((ItemQuentity / 1000.0M) * TryParse.Return2DecimalFromText(Price)) : (ItemQuentity * TryParse.Return2DecimalFromText(Price))
                    });
                }

                // Emptying the search box also empties ItemNo and, through the setter, starts an
                // empty search that clears the suggestion list.
                SearchItemText = "";
                ResetItemInfo();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnAddItem_Click", "PurchaseCreateView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            UpdateFooter();
        }
        /// <summary>
        /// Clears the entry row except the item number and returns focus to the search box;
        /// quantity 0 is what BtnAddItem_Click treats as nothing to add.
        /// </summary>
        private void ResetItemInfo()
        {
            ItemQuentity = 0;
            Price = "";
            SalePrice = "";
            ItemName = "";
            tbSearch.Focus();
            RaisePropertyChanged("AddOrEditItemIcon");
        }
        private void BtnBrowsInvoice_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            // One filter entry offers both PDF and image files.
            openFileDialog.Filter = "PDF files (*.pdf,*.jpg,*.png,*.jpeg)|*.pdf; *.jpg; *.png; *.jpeg;";

            // Get the user selected file(s).
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                // Only the chosen path is remembered; the file is copied into PurchaseFolder when
                // the purchase is saved.
                PurchaseHeader.InvoicePath = openFileDialog.FileName;
                PurchaseHeader.InvoiceName = System.IO.Path.GetFileName(openFileDialog.FileName);
                attachedFileName.Text = System.IO.Path.GetFileName(openFileDialog.FileName);
                attachmentPanel.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// With an attachment path set, copies the file to PurchaseFolder named invoiceName plus
        /// the source extension, overwriting any file of that name; folder "D:\Purchases\", name
        /// "INV7" and "scan.pdf" give "D:\Purchases\INV7.pdf". The folder text is joined directly,
        /// so it has to end with a separator. With no path but an InvoiceName, the first stored
        /// file with that name is deleted. Returns the destination path, or empty when nothing was
        /// copied.
        /// </summary>
        private string AddOrDeleteInvoiceFile(string invoiceName)
        {
            var destinationPath = "";
            if (!string.IsNullOrEmpty(PurchaseHeader.InvoicePath))
            {
                try
                {
                    string fileExtension = Path.GetExtension(PurchaseHeader.InvoicePath);
                    destinationPath = GlobalInfo.CompanyInfo.PurchaseFolder + invoiceName + fileExtension;
                    // A path already equal to the destination is the stored file loaded by
                    // ItemSearchById and is not copied onto itself.
                    if (PurchaseHeader.InvoicePath != destinationPath)
                    {
                        System.IO.File.Copy(PurchaseHeader.InvoicePath, destinationPath, true);
                    }
                }
                catch (Exception ex)
                {
                    // A failed copy is logged and shown but leaves the saved header as it is.
                    GlobalInfo.WriteLog("AddOrDeleteInvoiceFile", "PurchaseCreateView", ex.Message);
                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(PurchaseHeader.InvoiceName))
                {
                    string[] filesToDelete = Directory.GetFiles(GlobalInfo.CompanyInfo.PurchaseFolder, PurchaseHeader.InvoiceName + ".*");

                    if (filesToDelete.Length > 0)
                    {
                        System.IO.File.Delete(filesToDelete[0]);
                    }
                }
            }

            return destinationPath;
        }
        /// <summary>
        /// Concatenates the text of every page, without separators, through iTextSharp; pages are
        /// numbered from 1. An empty or missing path returns an empty string; a file PdfReader
        /// cannot read throws to the caller after any opened reader is closed.
        /// </summary>
        private string ExtractTextFromPdf(string pdfPath)
        {
            string text = "";

            if (string.IsNullOrEmpty(pdfPath) || !File.Exists(pdfPath))
            {
                return text;
            }

            iTextSharp.text.pdf.PdfReader reader = null;
            try
            {
                reader = new iTextSharp.text.pdf.PdfReader(pdfPath);
                for (int page = 1; page <= reader.NumberOfPages; page++)
                {
                    text += PdfTextExtractor.GetTextFromPage(reader, page);
                }
            }
            finally
            {
                reader?.Close();
            }

            return text;
        }
        private void DeleteFileButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the path is cleared; InvoiceName stays, so the next save finds no path and
            // deletes the stored file of that name.
            PurchaseHeader.InvoicePath = string.Empty;
            attachmentPanel.Visibility = Visibility.Collapsed;
        }

        #endregion

        #region ==================== Events ====================

        /// <summary>
        /// The XAML binds to this control, so every bound value is refreshed through this event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Attached to the current PurchaseHeader by its setter. A new Amount sets TaxValue to the
        /// tax part of a tax-inclusive amount, Amount − Amount / (1 + DefaultTaxProcent); with a
        /// rate value of 0.25, an amount of 125 gives 125 − 100 = 25.
        /// </summary>
        private void ChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Amount")
            {
                PurchaseHeader.TaxValue = (TryParse.Return2DecimalFromText(PurchaseHeader.Amount) - (TryParse.Return2DecimalFromText(PurchaseHeader.Amount) / (1 + GlobalInfo.CompanyInfo.DefaultTaxProcent))).ToString() ?? "";
            }
        }
        /// <summary>
        /// Return moves focus to the next control in tab order; in the buy price box it adds the
        /// item instead and puts focus on the search area.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var control = sender as Control;
                if ((sender as TextBox).Name == "tbItemPrice")
                {
                    BtnAddItem_Click(sender, e);
                    textBoxItemSearch.Focus();
                }
                else
                {
                    control.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)sender;
            // SelectAll is queued at Input priority so it runs after the focusing click is
            // processed; called at once, the click would place the caret and drop the selection.
            textBox.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                new Action(() => { textBox.SelectAll(); }));
        }
        /// <summary>
        /// Down arrow from the search box moves focus into the suggestion list and selects the
        /// entry at index 0; it does nothing with no suggestions or when the key comes from a list
        /// item.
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
        /// Return on a list item takes the selected suggestion; Escape hides the list without
        /// changing the entry.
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
        private void ResultListbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only double-clicks on an item's text take the suggestion.
            if (e.OriginalSource is TextBlock && !string.IsNullOrWhiteSpace(SelectedItem))
            {
                GetSelectedRow();
            }
        }
        /// <summary>
        /// Splits the chosen suggestion on '|': field 0 is the item number, field 1 the name and
        /// field 3 the sale price, so "1234 | Soap | x | 9.95" gives ItemNo "1234", name "Soap" and
        /// SalePrice "9.95". An entry with fewer than four fields throws and is only logged.
        /// </summary>
        private void GetSelectedRow()
        {
            try
            {
                // Searching is switched off while the name is written to the search box, so the
                // write does not start a new list search.
                shouldGetItems = false;
                SearchItemText = SelectedItem.Split('|')[1]?.Trim();
                // Set after SearchItemText because that setter copies the search text into ItemNo;
                // this puts the real item number back.
                ItemNo = SelectedItem.Split('|')[0]?.Trim();
                SalePrice = TryParse.NumberFormat(SelectedItem.Split('|')[3]?.Trim());
                tbItemName.Text = SelectedItem.Split('|')[1]?.Trim();
                shouldGetItems = true;
                ListVisibility = Visibility.Collapsed;
                Items.Clear();
                RaisePropertyChanged(nameof(AddOrEditItemIcon));
                tbItemQuentity.Focus();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetSelectedRow", "PurchaseCreateView", ex.Message);
            }
        }
        /// <summary>
        /// Return in the search box looks the text up as an item identity and fills the entry row
        /// from the found item.
        /// </summary>
        private async void tbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !string.IsNullOrWhiteSpace(SearchItemText))
            {
                shouldGetItems = false;
                var item = await _getData.ItemByIdentityAsync(SearchItemText);
                if (item?.Id > 0)
                {
                    ItemNo = item.ItemNumber.ToString() ?? "";

                    // Weight items store prices per unit, so they are shown multiplied by 1000: a
                    // stored 0.04 appears as 40. AddLines divides by 1000 again on save.
                    if (item.UnitId == (int)Enums.SupportedUnits.Weight)
                    {
                        SalePrice = TryParse.NumberFormat(TryParse.ReturnDecimalFromText(item.Price) * 1000);
                        Price = TryParse.NumberFormat(TryParse.ReturnDecimalFromText(item.CostPrice) * 1000);
                    }
                    else
                    {
                        SalePrice = TryParse.NumberFormat(item.Price);
                        Price = TryParse.NumberFormat(item.CostPrice);
                    }

                    ItemName = item.Modelnr;
                    shouldGetItems = true;
                    tbItemQuentity.Focus();
                    ListVisibility = Visibility.Collapsed;
                    Items.Clear();
                }
                else
                {
                    // ItemNo holds the typed text here, because the SearchItemText setter copied
                    // it.
                    new MessageBoxCustom("Item not exists: " + ItemNo, MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    SearchItemText = "";
                }

                // The not-found branch empties the box with searching still off, so no list search
                // starts; searching is switched back on here for both paths.
                shouldGetItems = true;
            }
        }
        private void ButtonCleare_Click(object sender, RoutedEventArgs e)
        {
            Cleare();
        }
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Wired only to cells of the delete column; their Tag is bound to the row's LineId,
            // and a click removes the first line with that id.
            var dataGridCell = sender as DataGridCell;
            if (dataGridCell != null)
            {
                int id = int.Parse(dataGridCell.Tag.ToString());
                PurchaseLines.Remove(PurchaseLines.FirstOrDefault(x => x.LineId == id));
                UpdateFooter();
            }

        }
        /// <summary>
        /// Empties the suggestion list, then appends the CSV rows to the current lines; read errors
        /// are logged and shown.
        /// </summary>
        private async void BtnBrowseCsv_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*"
            };

            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                try
                {
                    var filePath = openFileDialog.FileName;
                    Items.Clear();
                    await ReadCsvFile(filePath);
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("BtnBrowseCsv_Click", "PurchaseCreateView", ex.Message);
                    MessageBox.Show("Error reading CSV file: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Reads a semicolon-separated file whose first line is a header, as written by
        /// BtnDownloadCSVTemplet_Click: barcode, quantity, unit buy price, sale price. Rows with
        /// fewer than four fields are skipped, and each row becomes a new line without merging. For
        /// a piece item, quantity 3 and price 12.50 give amount 37.50; for a weight item, 1500 and
        /// 40 give 1500 / 1000 × 40 = 60.
        /// </summary>
        private async Task ReadCsvFile(string filePath)
        {
            var lines = System.IO.File.ReadAllLines(filePath);
            foreach (var line in lines.Skip(1)) // Skip header
            {
                var columns = line.Split(';');
                if (columns.Length >= 4)
                {
                    // Each row awaits its own lookup, so lines appear one at a time.
                    var item = await _getData.ItemByIdentityAsync(columns[0]);
                    if (item.Id > 0)
                    {
                        PurchaseLines.Add(new PurchaseLineModel
                        {
                            LineId = PurchaseLines.Count + 1,
                            ItemId = item.Id,
                            UnitId = item.UnitId,
                            Quantity = TryParse.ReturnIntFromText(columns[1].ToString()),
                            BuyPrice = TryParse.Return2DecimalFromText(columns[2].ToString()) + "",
                            NewSalePrice = TryParse.NumberFormat(columns[3].ToString()),
                            SalePrice = TryParse.Return2DecimalFromText(item.Price) + "",
                            Name = item.Modelnr,
                            ItemNo = item.ItemNumber.ToString(),
                            Amount = item.UnitId == (int)Enums.SupportedUnits.Weight ? decimal.Round((TryParse.ReturnDecimalFromText(columns[1].ToString()) / 1000.0M) * TryParse.Return2DecimalFromText(columns[2].ToString())) : (TryParse.ReturnIntFromText(columns[1].ToString()) * TryParse.Return2DecimalFromText(columns[2].ToString()))
                        });
                    }
                    else
                    {
                        // Unknown items still get a red row so the user sees them, but with no
                        // ItemId, which keeps AddLines from writing them.
                        PurchaseLines.Add(new PurchaseLineModel
                        {
                            LineId = PurchaseLines.Count + 1,
                            ItemNo = columns[0],
                            Quantity = TryParse.ReturnIntFromText(columns[1].ToString()),
                            BuyPrice = columns[2],
                            SalePrice = columns[3],
                            Name = "Item not exists!",
                            RowColor = "Red",
                            Amount = (TryParse.ReturnIntFromText(columns[1].ToString()) * TryParse.Return2DecimalFromText(columns[2].ToString()))
                        });
                    }
                }
            }
            UpdateFooter();
        }
        private void BtnDownloadCSVTemplet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The template is only the header row; import skips that row, so the byte order
                // mark that Encoding.UTF8 writes never reaches a data field.
                var csvData = "Barcode;Quantity(Pcs/KG);UnitBuyPrice;SalePrice";

                var saveFileDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*",
                    FileName = "Template.csv"
                };

                if (saveFileDialog.ShowDialog().GetValueOrDefault())
                {
                    System.IO.File.WriteAllText(saveFileDialog.FileName, csvData, Encoding.UTF8);
                    new MessageBoxCustom("Template CSV file downloaded successfully!", MessageType.Info, MessageButtons.Ok).ShowDialog();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnDownloadCSVTemplet_Click", "PurchaseCreateView", ex.Message);
                new MessageBoxCustom("Error downloading template: " + ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        private void btnCloseSearchListPopUp_Click(object sender, RoutedEventArgs e)
        {
            // Hides the suggestions and returns focus to the search box.
            ListVisibility = Visibility.Collapsed;
            tbSearch.Focus();
        }

        /// <summary>
        /// Opens the item editor for the item in ItemNo, or for a new item when ItemNo is blank,
        /// and waits until it is saved or closed. The item is then read again by ItemNo, and its
        /// name goes into the search box and name box with searching off, so no list search starts.
        /// </summary>
        private async void EnableItemName_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(ItemNo))
            {
                var item = await _getData.ItemByIdentityAsync(ItemNo);
                await ShowEditItemOverlayAsync("", item.Id);
            }
            else
            {
                await ShowEditItemOverlayAsync("", 0);
            }

            var changedItem = await _getData.ItemByIdentityAsync(ItemNo);
            shouldGetItems = false;
            SearchItemText = changedItem.Modelnr;
            ItemName = changedItem.Modelnr;
            RaisePropertyChanged(nameof(AddOrEditItemIcon));
            shouldGetItems = true;
        }

        /// <summary>
        /// Shows an ItemEditView inside OverlayHost and returns a task that completes with true on
        /// save or false on close. Clearing OverlayHost first keeps at most one editor on screen.
        /// </summary>
        private async Task<bool> ShowEditItemOverlayAsync(string barcode, int itemId)
        {
            _editOverlayTcs = new TaskCompletionSource<bool>();
            _itemEditViewOverlay = new ItemEditView(barcode, itemId, false, 0L, true, false);
            _itemEditViewOverlay.SaveClicked += (_, _) => CloseEditOverlay(true);
            _itemEditViewOverlay.CloseClicked += (_, _) => CloseEditOverlay(false);

            OverlayHost.Children.Clear();
            OverlayHost.Children.Add(_itemEditViewOverlay);
            OverlayHost.Visibility = Visibility.Visible;

            return await _editOverlayTcs.Task;
        }

        /// <summary>
        /// Hides the overlay and completes the pending task; TrySetResult and the null check let a
        /// second Save or Close event pass without error.
        /// </summary>
        private void CloseEditOverlay(bool saved)
        {
            OverlayHost.Children.Clear();
            OverlayHost.Visibility = Visibility.Collapsed;
            _itemEditViewOverlay = null;
            _editOverlayTcs?.TrySetResult(saved);
            _editOverlayTcs = null;
        }

        #endregion
    }
}
