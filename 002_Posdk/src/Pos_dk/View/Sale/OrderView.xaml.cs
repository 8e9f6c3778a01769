/*
 * Code-behind for a WPF view that searches saved orders and acts on them, and serves as its own
 * binding source. Each change of SearchText refreshes a customer suggestion list through
 * CustomerSearch. Return or the search button runs SearchHeader, which fills SaleHeaders, and
 * picking a suggestion rewrites the search text into the form SearchHeader splits. Selecting a
 * header loads its lines and copies its totals into the amount properties, which also drive the
 * visibility of each total. Most buttons then act on SelectedSaleHeader: print, email as PDF,
 * export to CSV, delete after a rights check, or send it to the sale tab once its lines have
 * loaded; a CSV import saves the rows it reads as a new order.
 */
using Caliburn.Micro;
using Dapper;
using DocumentFormat.OpenXml.Office2010.Excel;
using DocumentFormat.OpenXml.Spreadsheet;
using Pos_dk.Common.MessengerClasses;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.SAFT;
using Pos_dk.Repository;
using Pos_dk.Services.Email;
using Pos_dk.Services.Print;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for OrderView.xaml
    /// </summary>
    public partial class OrderView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Data-access helpers created in the constructor; the searches, deletes, event logging and
        /// kitchen-state update below go through them.
        /// </summary>
        AddData _addData;
        DeleteData _deleteData;
        GetData _getData;
        UpdateData _updateData;
        private readonly EmailService _emailService;
        private readonly PrintServices _printServices;

        /// <summary>
        /// Public field behind Customer; SearchLines replaces it for each selected header, and the
        /// CSV import passes it to SaveOrder.
        /// </summary>
        public CustomerModel customer;
        private string? searchText;

        /// <summary>
        /// SaleHeaders holds the results of the last SearchHeader; SaleLines holds the rows of
        /// SelectedSaleHeader, including generated comment rows.
        /// </summary>
        private ObservableCollection<SaleHeaderModel> saleHeaders;

        private ObservableCollection<SaleLineModel> saleLines;
        private SaleHeaderModel? selectedSaleHeader;
        private Visibility listVisibility = Visibility.Collapsed;
        private bool btnEnable;

        private ObservableCollection<string> items;

        private string selectedItem;

        /// <summary>
        /// Totals shown for the selected header. GetPaymentDetails fills them from the header, and
        /// ResetPaymentDetails zeroes them before each search and each line load.
        /// </summary>
        private decimal amount;
        private decimal afrundetAmount;
        private decimal moms;
        private decimal netto;
        private decimal tilbage;
        private decimal kontant;
        private decimal dankort;
        private decimal gaveKort;
        private decimal kredit;
        private int totalItems;
        private decimal discountPercentage;
        private decimal discount;
        /// <summary>
        /// Incremented by each CustomerSearch call, so a reply that arrives after a newer search
        /// has started can be recognised and dropped.
        /// </summary>
        private int customerSearchVersion;

        /// <summary>
        /// Used only by the CSV import, to save the imported lines as an order.
        /// </summary>
        private Pos_dk.Helper.DBConnection dbconnection = new Pos_dk.Helper.DBConnection();

        /// <summary>
        /// Initialises the XAML part first, then the services and collections, then sets
        /// DataContext to this instance so the XAML bindings resolve against the properties below.
        /// </summary>
        public OrderView()
        {
            InitializeComponent();
            _emailService = new EmailService();
            _addData = new AddData();
            _deleteData = new DeleteData();
            _getData = new GetData();
            _updateData = new UpdateData();
            _printServices = new PrintServices();
            SaleItemsList = new ObservableCollection<SaleLineModel>();
            saleHeaders = new ObservableCollection<SaleHeaderModel>();
            saleLines = new ObservableCollection<SaleLineModel>();
            items = new ObservableCollection<string>();
            // Assigned to the field rather than to SearchText, so the default of today's date does
            // not start a customer lookup when the view is built.
            searchText = DateTime.Today.ToShortDateString();
            Customer = new CustomerModel();
            DataContext = this;
            // The refresh column of the header grid appears only when the computer has the kitchen
            // display turned on; its click handler resets the completion state of red orders.
            if (GlobalInfo.CompanyInfo.Computer.IsKitchenDisplayActive)
            {
                DataGridTextColumnRefreshOrder.Visibility = Visibility.Visible;
            }
            // The language lookup is queued onto the UI dispatcher from a worker thread. The
            // thread does not wait for the lookup to finish, so the texts may be applied after the
            // view is already shown.
            Thread getLanguage = new Thread(() =>
            {
                Dispatcher.Invoke(async () =>
                 {
                     await Helper.Language.GetUserLanguage(this, "SearchInvoice", "");
                 });
            });
            getLanguage.Start();
        }

        public CustomerModel Customer
        {
            get
            {
                return customer;
            }
            set
            {
                customer = value;
                OnPropertyChanged(nameof(Customer));
            }
        }

        /// <summary>
        /// True while a header with a positive Id is selected; only the SelectedSaleHeader setter
        /// sets it.
        /// </summary>
        public bool BtnEnable
        {
            get
            {
                return btnEnable;
            }
            set
            {
                btnEnable = value;
                OnPropertyChanged(nameof(BtnEnable));
            }
        }

        public ObservableCollection<SaleHeaderModel> SaleHeaders
        {
            get
            {
                return saleHeaders;
            }
            set
            {
                if (saleHeaders != value)
                {
                    saleHeaders = value;

                    OnPropertyChanged(nameof(SaleHeaders));
                }
            }
        }

        public ObservableCollection<SaleLineModel> SaleLines
        {
            get
            {
                return saleLines;
            }
            set
            {
                if (saleLines != value)
                {
                    saleLines = value;

                    OnPropertyChanged(nameof(SaleLines));
                }
            }
        }

        public SaleHeaderModel? SelectedSaleHeader
        {
            get
            {
                return selectedSaleHeader;
            }
            set
            {
                // Setting the same header again does nothing, so its lines are not reloaded.
                if (selectedSaleHeader != value)
                {
                    selectedSaleHeader = value;
                    // A header with Id above zero starts SearchLines without awaiting it, so
                    // SaleLines is cleared at once and filled later. Null or a non-positive Id
                    // clears the lines instead. SendOrderToSale_Click depends on this delayed
                    // fill.
                    if (value?.Id > 0)
                    {
                        SearchLines();
                        BtnEnable = true;
                    }
                    else
                    {
                        SaleLines.Clear();
                        BtnEnable = false;
                    }

                    OnPropertyChanged(nameof(SelectedSaleHeader));
                    // Any change of selection also hides the date picker panel.
                    gbDate.Visibility = Visibility.Collapsed;
                }
            }
        }

        public string? SearchText
        {
            get { return searchText; }
            set
            {
                if (searchText != value)
                {
                    searchText = value;

                    // Blank text clears both grids. Any other text only refreshes the customer
                    // suggestion list; the order search itself runs from Return or the search
                    // button.
                    if (String.IsNullOrWhiteSpace(value))
                    {
                        SaleHeaders.Clear();
                        SaleLines.Clear();
                    }
                    else
                    {
                        CustomerSearch();
                    }
                    OnPropertyChanged(nameof(SearchText));
                }
            }
        }

        public ObservableCollection<string> Items
        {
            get { return items; }
            set
            {
                items = value; OnPropertyChanged(nameof(Items));
            }
        }

        public string SelectedItem
        {
            get { return selectedItem; }
            set { selectedItem = value; OnPropertyChanged(nameof(SelectedItem)); }
        }

        public Visibility ListVisibility
        {
            get
            {
                return listVisibility;
            }
            set
            {
                listVisibility = value;
                OnPropertyChanged(nameof(ListVisibility));
            }
        }

        /// <summary>
        /// Each visibility property is computed from its amount, showing the field when the amount
        /// is non-zero and collapsing it at zero. They have no backing field, so each amount setter
        /// below raises the change for its visibility as well.
        /// </summary>
        public Visibility AmountVisibility
        {
            get
            {

                if (Amount != 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility RefundVisibility
        {
            get
            {

                if (Tilbage != 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility TaxVisibility
        {
            get
            {

                if (Moms != 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility CashVisibility
        {
            get
            {

                if (Kontant != 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility CardVisibility
        {
            get
            {

                if (Dankort != 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility GiftcardVisibility
        {
            get
            {

                if (GaveKort != 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility CreditVisibility
        {
            get
            {

                if (Kredit != 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public decimal Amount
        {
            get { return amount; }
            set
            {
                amount = value;
                OnPropertyChanged(nameof(AmountVisibility));
                OnPropertyChanged(nameof(Amount));
            }
        }

        public decimal Moms
        {
            get { return moms; }
            set
            {
                moms = value;
                OnPropertyChanged(nameof(TaxVisibility));
                OnPropertyChanged(nameof(Moms));
            }
        }

        public decimal Netto
        {
            get { return netto; }
            set
            {
                netto = value;
                OnPropertyChanged(nameof(Netto));
            }
        }

        public decimal AfrundetAmount
        {
            get { return afrundetAmount; }
            set
            {
                afrundetAmount = value;
                OnPropertyChanged(nameof(AfrundetAmount));
            }
        }

        public decimal Tilbage
        {
            get { return tilbage; }
            set
            {
                tilbage = value;
                OnPropertyChanged(nameof(RefundVisibility));
                OnPropertyChanged(nameof(Tilbage));
            }
        }

        public decimal Kontant
        {
            get { return kontant; }
            set
            {
                kontant = value;
                OnPropertyChanged(nameof(CashVisibility));
                OnPropertyChanged(nameof(Kontant));
            }
        }

        public decimal Dankort
        {
            get { return dankort; }
            set
            {
                dankort = value;
                OnPropertyChanged(nameof(CardVisibility));
                OnPropertyChanged(nameof(Dankort));
            }
        }

        public decimal GaveKort
        {
            get { return gaveKort; }
            set
            {
                gaveKort = value;
                OnPropertyChanged(nameof(GiftcardVisibility));
                OnPropertyChanged(nameof(GaveKort));
            }
        }

        public decimal Kredit
        {
            get { return kredit; }
            set
            {
                kredit = value;
                OnPropertyChanged(nameof(CreditVisibility));
                OnPropertyChanged(nameof(Kredit));
            }
        }

        public int TotalItems
        {
            get { return totalItems; }
            set
            {
                totalItems = value;
                OnPropertyChanged(nameof(TotalItems));
            }
        }

        public decimal DiscountPercentage
        {
            get { return discountPercentage; }
            set
            {
                discountPercentage = value;
                OnPropertyChanged(nameof(DiscountPercentage));
            }
        }

        public decimal Discount
        {
            get { return discount; }
            set
            {
                discount = value;
                OnPropertyChanged(nameof(Discount));
            }
        }

        /// <summary>
        /// Uses the computer's grid size when it is above 6, and falls back to 12 otherwise,
        /// including when any part of the chain is null. For example, 10 gives 10 and 5 gives 12.
        /// The setter stores nothing and only asks bindings to read the value again.
        /// </summary>
        public double DataGridFontSize { get => (GlobalInfo.CompanyInfo?.Computer?.DataGridSize > 6) ? GlobalInfo.CompanyInfo?.Computer?.DataGridSize ?? 6 : 12; set => OnPropertyChanged(nameof(DataGridFontSize)); }

        private string searchStatus;

        public string SearchStatus
        {
            get { return searchStatus; }
            set
            {
                searchStatus = value;
                OnPropertyChanged(nameof(SearchStatus));
            }
        }

        private string ordersAmount;

        public string OrdersAmount
        {
            get { return ordersAmount; }
            set
            {
                ordersAmount = value;
                OnPropertyChanged(nameof(OrdersAmount));
            }
        }

        /// <summary>
        /// Clears both grids and the totals, then searches headers by the second '|'-separated part
        /// when a '|' is present, and by the whole text otherwise. For example, 'Name|123' searches
        /// '123', which is the form GetSelectedRow writes after a suggestion is picked.
        /// </summary>
        public async Task SearchHeader()
        {
            try
            {
                SaleHeaders.Clear();
                SaleLines.Clear();
                ResetPaymentDetails();
                var input = SearchText ?? "";
                input = input.Contains("|") ? input.Split('|')[1] : input;

                var items = await _getData.ImmediateBilagHeaderSearchAsync(input.Trim());
                if (items.Any())
                {

                    SaleHeaders.AddRange(items);
                    // Headers whose boolean paid flag is set get their IsOrderPayedInWP visibility
                    // collapsed.
                    SaleHeaders.Where(x => x.IsOrderPayedInWPBoolean).Update(x => x.IsOrderPayedInWP = Visibility.Collapsed);
                    // Results with CustomerId above 300 get the Id appended to the name. For
                    // example, CustomerId 412 with Name 'Shop' becomes 'Shop (412)'. This runs on
                    // the returned items after AddRange.
                    items.Where(x => x.CustomerId > 300).Update(x => x.Name += " (" + x.CustomerId + ")");
                }

                // Status and total are set even when nothing is found. That gives 'Result: 0' and
                // an amount of 0 formatted with two decimals in the current culture.
                SearchStatus = "Result: " + items.Count();
                OrdersAmount = "Amount " + items.Sum(x => x.Amount).ToString("N2");

            }
            catch (Exception ex)
            {
                // Failures are only logged; the grids stay cleared.
                GlobalInfo.WriteLog("SearchHeader", "OrderView", ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds SaleLines for SelectedSaleHeader from the stored lines. It is async void and is
        /// called from the setter without awaiting, so it catches its own errors, logging them and
        /// showing a message box. The customer is reset to a new model that carries only the
        /// header's name.
        /// </summary>
        private async void SearchLines()
        {
            try
            {
                SaleLines.Clear();
                ResetPaymentDetails();
                Customer = new CustomerModel();
                Customer.Name = SelectedSaleHeader.Name;

                var lines = await _getData.ImmediateBilagLinesAsync(SelectedSaleHeader.Id);

                foreach (var line in lines)
                {
                    SaleLineModel? newSaleLine = new SaleLineModel();
                    newSaleLine.HeaderId = line.HeaderId;
                    newSaleLine.ItemId = line.ItemId;
                    newSaleLine.Quantity = line.Quantity;
                    newSaleLine.UnitQuantity = line.UnitQuantity;
                    newSaleLine.Modelnr = line.ItemNumber.ToString() ?? "";
                    newSaleLine.Barcode = line.Barcode;
                    newSaleLine.Description = line.Description;
                    newSaleLine.PriceAsIs = string.Format("{0:0.00}", line.PriceAsIs);
                    newSaleLine.TotalPriceAsIs = line.TotalPriceAsIs;
                    newSaleLine.VatValue = line.VatValue;
                    newSaleLine.TotalTaxValue = line.TotalTaxValue;
                    newSaleLine.PriceWithTax = line.PriceWithTax;
                    // The line total is recomputed as Quantity times PriceWithTax rather than read
                    // from the stored line.
                    newSaleLine.TotalPriceWithTax = line.Quantity * line.PriceWithTax;
                    newSaleLine.UnitId = line.UnitId;
                    newSaleLine.IsItemIncluded = true;
                    newSaleLine.OfferId = line.OfferId;
                    // Row Ids are positions in SaleLines counted from 1, not the stored line Ids.
                    newSaleLine.Id = SaleLines.Count + 1;
                    newSaleLine.Weight = line.Weight;
                    newSaleLine.Volume = line.Volume;
                    newSaleLine.TaxId = line.TaxId;
                    newSaleLine.TaxPercent = line.TaxPercent;
                    newSaleLine.GroupId = line.GroupId;
                    newSaleLine.IsCompleted = line.IsCompleted;
                    newSaleLine.IsPrinted = line.IsPrinted;
                    SaleLines.Add(newSaleLine);
                    // A stored comment becomes its own row right after its line, with ItemId 0 and
                    // IsComment set. For example, line A with a comment followed by line B gives
                    // rows 1 A, 2 comment, 3 B.
                    if (!string.IsNullOrEmpty(line.Comment))
                    {
                        SaleLineModel newComment = new SaleLineModel();
                        newComment.ItemId = 0;
                        newComment.IsItemIncluded = true;
                        newComment.IsComment = true;
                        newComment.Description = line.Comment;
                        newComment.Id = SaleLines.Count + 1;
                        SaleLines.Add(newComment);
                    }
                }

                // The selection is read again, null-safely, after the await and before totals are
                // filled from it.
                if (SelectedSaleHeader?.Id > 0)
                {
                    GetPaymentDetails();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SearchLines", "OrderView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Copies the totals from SelectedSaleHeader and counts TotalItems as the sum of
        /// UnitQuantity over all rows, comment rows included. The gift card amount is parsed from
        /// the header's Kommentar2 text. Netto, Kredit and AfrundetAmount are not set here, so they
        /// keep the zero from ResetPaymentDetails.
        /// </summary>
        private void GetPaymentDetails()
        {
            Amount = (decimal)(SelectedSaleHeader.Amount);

            TotalItems = SaleLines.Sum(x => x.UnitQuantity);
            Dankort = (decimal)(SelectedSaleHeader.Dankort);
            Kontant = (decimal)(SelectedSaleHeader.Kontant);
            Tilbage = (decimal)(SelectedSaleHeader.Refund);
            Moms = (decimal)(SelectedSaleHeader.VatAmount);
            DiscountPercentage = (decimal)SelectedSaleHeader.DiscountPercent;
            Discount = (decimal)SelectedSaleHeader.Discount;
            GaveKort = TryParse.Return2DecimalFromText(SelectedSaleHeader.Kommentar2);
        }

        /// <summary>
        /// Zeroes every total; each setter also collapses the matching visibility.
        /// </summary>
        private void ResetPaymentDetails()
        {

            Amount = 0;
            GaveKort = 0;
            TotalItems = 0;
            Moms = 0;
            Netto = 0;
            Dankort = 0;
            Kontant = 0;
            Discount = 0;
            DiscountPercentage = 0;
            Kredit = 0;
            Tilbage = 0;
            AfrundetAmount = 0;
        }

        /// <summary>
        /// Refreshes the suggestion list for SearchText. Items is cleared before the await, and a
        /// result is dropped if another call started in the meantime. For example, typing 'a' then
        /// 'ab' gives versions 1 and 2, and the late reply for 'a' is ignored. The list is shown
        /// only when it ends up with entries.
        /// </summary>
        private async void CustomerSearch()
        {
            var version = ++customerSearchVersion;
            Items.Clear();
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                var cutomersSearchResoult = await _getData.CustomersAsync(SearchText);
                if (version != customerSearchVersion)
                {
                    return;
                }
                foreach (var customer in cutomersSearchResoult)
                {
                    Items.Add(customer);
                }
            }
            ListVisibility = Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            await SearchHeader();
        }

        /// <summary>
        /// Return on the text 'd' replaces it with today's short date, which only refreshes
        /// suggestions; a second Return then searches orders. Return on any other text searches at
        /// once.
        /// </summary>
        private async void tbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && SearchText == "d")
            {
                SearchText = DateTime.Today.ToShortDateString();
            }
            else if (e.Key == Key.Return)
            {
                await SearchHeader();
            }
        }

        private void btDate_Click(object sender, RoutedEventArgs e)
        {
            gbDate.Visibility = Visibility.Visible;
        }

        private void calendar1_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared calendar selection gives null, which the SearchText setter treats as blank
            // and clears both grids.
            SearchText = calendar1.SelectedDate?.ToShortDateString();
            gbDate.Visibility = Visibility.Collapsed;
        }

        private void btnPrintA4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no header selected, Id 0 is passed to the print service; PrintThermo below
                // does the same.
                _printServices.PrintA4(SelectedSaleHeader?.Id ?? 0, SupportedPrint.Order);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("btnPrintA4_Click", "OrderView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private async void PrintThermo(object sender, RoutedEventArgs e)
        {
            try
            {
                await _printServices.Print80(SelectedSaleHeader?.Id ?? 0, SupportedPrint.Order);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("PrintThermo", "OrderView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Writes the rows of the selected order as a semicolon-separated file named after the
        /// header Id into a chosen folder, overwriting any file of that name. The columns are
        /// quantity, barcode, price and description. btnImportOrder_Click reads this layout back,
        /// taking quantity from column 0, barcode from column 1 and description from column 3.
        /// </summary>
        private async void btnExportCSV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var fileName = "";
                System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
                dlg.ShowDialog();
                fileName = dlg.SelectedPath + "\\" + SelectedSaleHeader.Id.ToString()+".csv";

                // A cancelled folder dialog leaves SelectedPath empty, which ends the export with
                // an error box.
                if (string.IsNullOrEmpty(dlg.SelectedPath))
                {
                    var dialogMessage = new MessageBoxCustom("Error", MessageType.Error, MessageButtons.Ok).ShowDialog();
                    return;
                }


                if(SaleLines.Count() > 0)
                {
                    StringBuilder builder = new StringBuilder();
                    string string_delimeter = ";";
                    builder.AppendLine("Quantity" + string_delimeter + "Barecode" + string_delimeter + "amount" + string_delimeter + "Description");
                    // Comment rows are exported too, with their description and whatever quantity
                    // and price the row holds.
                    foreach (var input in SaleLines)
                    {
                        builder.AppendLine(input.Quantity.ToString() + string_delimeter + input.Barcode + string_delimeter + input.PriceAsIs + string_delimeter + input.Description);
                        
                    }
                    File.WriteAllText(fileName, builder.ToString());
                    var dialogMessage = new MessageBoxCustom("Saved into folder: " + fileName, MessageType.Info, MessageButtons.Ok).ShowDialog();

                    // The event is logged only after the file has been written.
                    EventModel? _event = new EventModel
                    {
                        EventText = "Export odre csv",
                        EventTypeID = 18,
                    };
                    await _addData.EventAsync(_event);
                }
                else
                {
                    var dialogMessage = new MessageBoxCustom("No data" + fileName, MessageType.Warning, MessageButtons.Ok).ShowDialog();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("btnExportCSV_Click", "OrderView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// The Down arrow moves focus from the search box into the suggestions and selects the
        /// first entry. Keys that come from a list item are left alone, so arrow movement inside
        /// the list is not reset to the top.
        /// </summary>
        private void tbInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down && Items.Count > 0 && !(e.OriginalSource is ListBoxItem))
            {
                ResultListbox.Focus();
                ResultListbox.SelectedIndex = 0;
            }
        }

        private void ResultListbox_KeyDown(object sender, KeyEventArgs e)
        {
            // Return picks the highlighted suggestion only when the key came from a list item and
            // a suggestion is selected; Escape just hides the list.
            if (e.Key == Key.Return)
            {
                if (e.OriginalSource is ListBoxItem && !String.IsNullOrWhiteSpace(SelectedItem))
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
        /// Writes the first two '|' parts of the picked suggestion into SearchText. For example,
        /// 'A|7|B' becomes 'A|7', so SearchHeader later searches '7'. A suggestion without a '|'
        /// throws on temp[1]; that is logged, and nothing else changes.
        /// </summary>
        private void GetSelectedRow()
        {
            try
            {
                char delimiter = '|';
                var temp = SelectedItem.Split(delimiter);
                SearchText = temp[0] + "|" + temp[1];
                tbSearch.Focus();
                tbSearch.SelectAll();
                ListVisibility = Visibility.Collapsed;
                Items.Clear();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetSelectedRow", "OrderView", ex.Message);
            }

        }

        private void ResultListbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            if (!string.IsNullOrWhiteSpace(SelectedItem))
            {
                GetSelectedRow();
            }
        }

        /// <summary>
        /// Deleting needs an enabled DeleteOrder right for the user and then a Yes in the
        /// confirmation. After the delete it reruns SearchHeader, which clears the lines and totals
        /// and reloads the list.
        /// </summary>
        private async void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!GlobalInfo.UserFunctionRights.Any(x => x.IsEnable && x.UserFunctionId == (int)SupportedUserFunctions.DeleteOrder))
                {
                    new MessageBoxCustom("You do not have permission to delete order", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    return;
                }
                var result = new MessageBoxCustom("Are sure you want to delete " + SelectedSaleHeader.Id + " ?", MessageType.Confirmation, MessageButtons.YesNo).ShowDialog();
                if (result.Value)
                {
                    await _deleteData.ImmediateBilagAsync(SelectedSaleHeader.Id);
                    await SearchHeader();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("btnDelete_Click", "OrderView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }

        }

        /// <summary>
        /// Reads a semicolon CSV, turns each data row into a line in SaleItemsList, and saves the
        /// lines as a new order through dbconnection.SaveOrder before searching again. Rows whose
        /// barcode matches no item are added as the item looked up by identity 102, with its
        /// description swapped for text from the row.
        /// </summary>
        private async void btnImportOrder_Click(object sender, RoutedEventArgs e)
        {
            // SaleItemsList is the staging list for this import and is emptied before each run.
            SaleItemsList.Clear();
            var briketItem = await _getData.ItemByIdentityAsync(102.ToString()??"");
            SaleLineModel DiversItem = new SaleLineModel(briketItem);
            string DiversItemDescription = DiversItem.Description;
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Filter = "csv files (*.csv)| *.csv";

            try
            {
                dlg.ShowDialog();
                try
                {
                    // A cancelled dialog gives an empty FileName and ends without saving; the
                    // finally block still disposes the dialog.
                    if (String.IsNullOrEmpty(dlg.FileName))
                    {
                        return;
                    }
                    using StreamReader reader = new StreamReader(File.OpenRead(dlg.FileName));
                    int qty = 0;
                    string barecode = "";
                    bool headerline = true;
                    while (!reader.EndOfStream)
                    {

                        var line = reader.ReadLine();
                        var values = line.Split(';');
                        // The first line is always treated as a header and skipped, matching the
                        // header row that btnExportCSV_Click writes.
                        if (headerline)
                        {
                            headerline = false;
                            continue;
                        }
                        // Rows with fewer than two fields are skipped. For example,
                        // '2;ABC;9.95;Bolt' gives quantity 2 and looks up 'ABC'; the price column
                        // is not read.
                        if (values.Length >= 2)
                        {
                            qty = TryParse.ReturnIntFromText(values[0]);
                            barecode = values[1];
                            var item = await _getData.ItemByIdentityAsync(barecode);
                            if (item?.Id > 0)
                            {
                                SaleLineModel saleItem = new SaleLineModel(item);
                                AddItem(saleItem, qty);
                            }
                            else
                            {
                                // An unmatched row is described by its barcode text. If the
                                // barcode is empty and the row has at least four fields, column 3
                                // is used instead; otherwise the description is empty.
                                if (!String.IsNullOrEmpty(barecode))
                                {
                                    DiversItem.Description = barecode;
                                }
                                else if (values.Length > 3)
                                {
                                    DiversItem.Description = values[3];
                                }
                                else
                                {
                                    DiversItem.Description = "";
                                }
                                AddItem(DiversItem, qty);
                                // The original description is restored after each use, so the next
                                // unmatched row starts from it.
                                DiversItem.Description = DiversItemDescription;
                            }
                        }
                    }
                    reader.Close();
                    // The payment amounts are the Kontant and Dankort text boxes parsed as
                    // two-decimal values. The saved text falls back to 'Order' when the language
                    // entry holds null.
                    await dbconnection.SaveOrder(TryParse.Return2DecimalFromText(textBoxKontant.Text), TryParse.Return2DecimalFromText(textBoxDankort.Text), Customer, SaleItemsList, "", GlobalInfo.CountryLanguage["SavedAttachment"] ?? "Order", 0, false, false);
                    await SearchHeader();

                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("btnImportOrder_Click", "OrderView", ex.Message);
                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                }
            }
            finally
            {
                dlg.Dispose();
            }
        }

        private ObservableCollection<SaleLineModel> saleItemsList;

        public ObservableCollection<SaleLineModel> SaleItemsList
        {
            get
            {
                return saleItemsList;
            }

            set
            {
                // Null assignments are ignored, so the list cannot be replaced by null through
                // this property.
                if (value == null)
                {
                    return;
                }
                saleItemsList = value;
                OnPropertyChanged(nameof(SaleItemsList));
            }
        }

        /// <summary>
        /// Builds a new line from the given item with the CSV quantity, the display number chosen
        /// by ShowModelNo and the prices from SetItemPrice, which reads the item's PriceAsIs text
        /// as the price. The row Id is the next position in SaleItemsList, starting at 1. Errors
        /// are logged and shown, and the row is not added.
        /// </summary>
        private void AddItem(SaleLineModel item, int antal)
        {
            SaleLineModel saleLineModel = new SaleLineModel(item);
            try
            {
                if (saleLineModel == null)
                {
                    return;
                }

                saleLineModel.Quantity = antal;

                saleLineModel.Modelnr = ShowModelNo(saleLineModel);

                saleLineModel.IsItemIncluded = true;
                saleLineModel.Weight = item.Weight;
                saleLineModel.Volume = item.Volume;
                saleLineModel = SetItemPrice(saleLineModel, item.PriceAsIs??"");
                saleLineModel.Id = SaleItemsList.Count + 1;
                SaleItemsList.Add(saleLineModel);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("AddItem", "OrderView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Picks the number shown for a line by comparing the company setting with enum member
        /// names. Varenr gives ItemNumber, Stregkode gives Barcode, and any other value keeps the
        /// existing Modelnr.
        /// </summary>
        private string ShowModelNo(SaleLineModel saleLineModel)
        {
            string input = string.Empty;
            if (GlobalInfo.CompanyInfo.VarenrStegkodeModelnr == VarenrStegkodeModelnr.Varenr.ToString())
            {
                input = saleLineModel.ItemNumber.ToString() ?? "";
            }
            else if (GlobalInfo.CompanyInfo.VarenrStegkodeModelnr == VarenrStegkodeModelnr.Stregkode.ToString())
            {
                input = saleLineModel.Barcode;
            }
            else
            {
                input = saleLineModel.Modelnr;
            }

            return input;
        }

        /// <summary>
        /// Derives unit and total prices and tax for a line from a price text and the line's
        /// TaxPercent. For item number 102 with Computer.Tax off, the text is treated as net and
        /// tax is added on top. For that item with it on, and for every other item, the text is
        /// treated as including tax, and the tax is extracted from it.
        /// </summary>
        private SaleLineModel SetItemPrice(SaleLineModel line, string stringPrice)
        {

            // Weight-unit lines show the unit price multiplied by 1000 in the non-102 PriceAsIs;
            // totals are not scaled. For example, 0.125 at 25% with Computer.Tax off shows
            // '100.00'.
            decimal factor = line.UnitId == (int)SupportedUnits.Weight ? 1000 : 1;

            decimal priceValue = TryParse.ReturnDecimalFromText(stringPrice);

            // For this branch with Computer.Tax off, text '100' at 25% tax and quantity 2 gives
            // PriceWithTax 125, TotalPriceWithTax 250, TotalPriceAsIs 200 and TotalTaxValue 50.
            // PriceAsIs keeps the text unformatted.
            if (line.ItemNumber == 102)
            {
                line.PriceAsIs = stringPrice??"";
                line.TotalPriceAsIs = priceValue * line.Quantity;

                if (!GlobalInfo.CompanyInfo.Computer.Tax)
                {
                    line.TotalPriceWithTax = line.Quantity * (AddTaxToAmount(line.TaxPercent, priceValue));
                    line.PriceWithTax = AddTaxToAmount(line.TaxPercent, priceValue);
                    line.TotalTaxValue = line.TotalPriceWithTax - line.TotalPriceAsIs;
                }
                else
                {
                    line.PriceWithTax = priceValue;
                    line.TotalPriceWithTax = priceValue * line.Quantity;
                    line.TotalTaxValue = GetTaxFromAmount(line.TaxPercent, priceValue * line.Quantity);
                }

                return line;
            }

            // Text '125' at 25% tax and quantity 2 gives TotalPriceWithTax 250 and TotalTaxValue
            // 50. With Computer.Tax off, PriceAsIs is '100.00' and TotalPriceAsIs is 200; with it
            // on, both stay gross at '125.00' and 250.
            line.TotalPriceWithTax = priceValue * line.Quantity;
            line.PriceWithTax = priceValue;
            line.TotalTaxValue = GetTaxFromAmount(line.TaxPercent, priceValue * line.Quantity);
            if (!GlobalInfo.CompanyInfo.Computer.Tax)
            {
                line.PriceAsIs = string.Format("{0:0.00}", GetAmountWithOutTax(line.TaxPercent, priceValue) * factor);
                line.TotalPriceAsIs = GetAmountWithOutTax(line.TaxPercent, line.TotalPriceWithTax);
            }
            else
            {
                line.PriceAsIs = string.Format("{0:0.00}", priceValue * factor);
                line.TotalPriceAsIs = priceValue * line.Quantity;
            }

            return line;

        }

        /// <summary>
        /// The tax helpers take the rate as a percent, so 25 means 0.25. Removing it from 125 gives
        /// 100, adding it to 100 gives 125, and the tax contained in 125 is 25. A rate of 0 leaves
        /// amounts unchanged and gives zero tax.
        /// </summary>
        private decimal GetAmountWithOutTax(decimal tax, decimal amount)
        {
            tax = tax / 100;
            return amount / (1 + tax);
        }

        private decimal AddTaxToAmount(decimal tax, decimal amount)
        {
            tax = tax / 100;
            return amount * (1 + tax);
        }

        private decimal GetTaxFromAmount(decimal tax, decimal amount)
        {
            tax = tax / 100;
            return amount - amount / (1 + tax);
        }

        /// <summary>
        /// Deletes the order whose Id is stored in the clicked cell's Tag, after the DeleteOrder
        /// right check and a confirmation. A Tag that is not an integer makes int.Parse throw,
        /// which is logged and shown.
        /// </summary>
        private async void DataGridCellDelete_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!GlobalInfo.UserFunctionRights.Any(x => x.IsEnable && x.UserFunctionId == (int)SupportedUserFunctions.DeleteOrder))
                {
                    new MessageBoxCustom("You do not have permission to delete order", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    return;
                }
                var source = sender as DataGridCell;
                if (source != null)
                {
                    var tag = source.Tag.ToString();

                    var result = new MessageBoxCustom("Are sure you want to delete order no:" + tag + " ?", MessageType.Confirmation, MessageButtons.YesNo).ShowDialog();
                    if (result.Value)
                    {
                        int input = int.Parse(tag);
                        await _deleteData.ImmediateBilagAsync(input);
                        await SearchHeader();
                    }

                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("DataGridCellDelete_PreviewMouseLeftButtonDown", "OrderView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private void btnCloseSearchListPopUp_Click(object sender, RoutedEventArgs e)
        {
            // Hides the suggestions, empties the search box and puts focus back into it.
            ListVisibility = Visibility.Collapsed;
            tbSearch.Text = String.Empty;
            tbSearch.Focus();
        }

        private async void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            // Prefills the recipient with the selected header's email, which may be empty, and
            // opens the recipient dialog; sending happens in btnSendEmail_Click.
            reseiverEmail.Text = SelectedSaleHeader?.CustomerEmail;
            reseiverEmailDialog.IsOpen = true;
        }

        /// <summary>
        /// Sends the selected order as a PDF attachment; with no recipient, nothing is sent.
        /// InvoiceOrOrder must name a SupportedPrint member or Enum.Parse throws, and a missing
        /// email text with Id 2 also throws; both are logged and shown. A blank PDF path skips
        /// sending without a message.
        /// </summary>
        private async void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                if (!String.IsNullOrEmpty(reseiverEmail.Text))
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        reseiverEmailDialog.IsOpen = false;
                        sendingEmailDialogBox.DialogHost.IsOpen = true;
                    });

                    SupportedPrint invOrOrder = (SupportedPrint)Enum.Parse(typeof(SupportedPrint), SelectedSaleHeader.InvoiceOrOrder);
                    var FileToEmailPath = await _printServices.CreateSaleInvoicePDF(SelectedSaleHeader.Id, invOrOrder);
                    if (!String.IsNullOrWhiteSpace(FileToEmailPath))
                    {
                        List<string> files = new List<string>() { FileToEmailPath };
                        EmailTextModel EmailText = (GlobalInfo.EmailTexts.FirstOrDefault(x => x.Id == 2));
                        await _emailService.Email_send(reseiverEmail.Text, files, EmailText.EmailBody, EmailText.EmailSubject + " " + SelectedSaleHeader.Id.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("btnSendEmail_Click", "OrderView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }

            // Runs whether sending worked or failed, so the recipient is cleared and the progress
            // dialog closed either way.
            this.Dispatcher.Invoke(() =>
            {
                reseiverEmail.Text = "";
                sendingEmailDialogBox.DialogHost.IsOpen = false;
            });
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            reseiverEmailDialog.IsOpen = false;
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A left click anywhere on the view hides the date picker panel.
            gbDate.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Only a header whose Color is 'Red' is affected: all its lines are marked not completed
        /// and the search reruns. Other colours do nothing. An Id missing from SaleHeaders throws
        /// on headerItem, which is logged and shown.
        /// </summary>
        private async void DataGridTextColumnRefreshOrder_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var source = sender as DataGridCell;
                if (source != null)
                {
                    var tag = source.Tag.ToString();
                    int id = int.Parse(tag);
                    var headerItem = SaleHeaders.FirstOrDefault(x => x.Id == id);
                    if (headerItem.Color == "Red")
                    {
                        await _updateData.ImmediateBilagLine_UpdateIsCompletedByHeaderIdAsync(id, false);
                        await SearchHeader();
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("DataGridTextColumnRefreshOrder_PreviewMouseLeftButtonDown", "OrderView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Same flow as the cell delete handler, with the header Id taken from the button's Tag. It
        /// deletes the whole order through ImmediateBilagAsync.
        /// </summary>
        private async void DeleteLineButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!GlobalInfo.UserFunctionRights.Any(x => x.IsEnable && x.UserFunctionId == (int)SupportedUserFunctions.DeleteOrder))
                {
                    new MessageBoxCustom("You do not have permission to delete order", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    return;
                }

                var button = sender as Button;
                if (button != null)
                {
                    var tag = button.Tag.ToString();

                    var result = new MessageBoxCustom("Are sure you want to delete order no:" + tag + " ?", MessageType.Confirmation, MessageButtons.YesNo).ShowDialog();
                    if (result.Value)
                    {
                        int input = int.Parse(tag);
                        await _deleteData.ImmediateBilagAsync(input);
                        await SearchHeader();
                    }

                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("DataGridCellDelete_PreviewMouseLeftButtonDown", "OrderView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Selects the order named by the button's Tag and waits for its lines. It then hands them
        /// to the sale screen through messages and logs an event.
        /// </summary>
        private async void SendOrderToSale_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var source = sender as Button;
                if (source != null)
                {
                    var tag = source.Tag.ToString();
                    int input = int.Parse(tag);
                    // Selecting a different header starts SearchLines, which empties SaleLines at
                    // once and refills it after the database call, so the lines are polled for
                    // below. If this header was already selected, the setter does nothing and the
                    // loop ends at once.
                    SelectedSaleHeader = SaleHeaders.FirstOrDefault(x => x.Id == input);

                    int count = 0;
                    // Polls once a second. With count running from 0 to 5 there are six waits, so
                    // after about six seconds without lines it returns without sending anything.
                    while (!SaleLines.Any())
                    {
                        if (count > 5) { return; }
                        await Task.Delay(1000);
                        count++;
                    }
                    // SaleLines is copied into a new list before sending. The messages go in this
                    // order: open the order, switch to the sale tab, then start the transaction.
                    Messenger.Send(new OpenOrderMessage(SaleLines.ToList(), SelectedSaleHeader));
                    Messenger.Send(new ChangeToSaleTabMessage());

                    Messenger.Send(new FiskalyStartTransactionMessage());
                    EventModel? _event = new EventModel
                    {
                        EventText = "Klikket på indkøbskurven",
                        TransID = SelectedSaleHeader.Id,
                        EventTypeID = 9,
                    };
                    await _addData.EventAsync(_event);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SendOrderToSale_Click", "OrderView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private async void btnPrintOrderWithLocation80mm_Click(object sender, RoutedEventArgs e)
        {
            // Prints the selected order's item list with locations on the 80 mm printer; the
            // handler below does the same on A4.
            await _printServices.PrintLocationItemList80mm(SelectedSaleHeader.Id, SupportedPrint.Order);
        }

        private async void btnPrintOrderWithLocationA4_Click(object sender, RoutedEventArgs e)
        {
            await _printServices.PrintLocationItemListA4(SelectedSaleHeader.Id, SupportedPrint.Order);
        }

    }
}
