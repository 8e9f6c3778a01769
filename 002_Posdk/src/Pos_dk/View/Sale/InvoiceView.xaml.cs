/*
 * Lets staff find past sales and credit (return) all or part of one. A search text, a date or a
 * scanned return label goes to SearchHeader, which fills SaleHeaders. Picking a header runs
 * SearchLines, which builds SaleLines with per-line CanCredit and IsItemIncluded flags, and
 * GetPaymentDetails recomputes the bound totals as lines are ticked. CreditInvoice_Click
 * validates, asks for a refund method and optionally registers the return with PosPlus. It then
 * either hands a card refund to one of several terminal integrations, whose success paths and
 * callbacks end in CreditFunc, or calls CreditFunc directly to save the credit, refresh and print.
 * Fields such as PaymentId, Amount, Kontant, Dankort, GiftCard and creditInvoiceDate carry values
 * between these steps, so the order of calls matters; the control also prints ZPL return labels
 * and exports or emails the invoice.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.Web.WebView2.Core;
using Pos_dk.Dankort;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Services.Email;
using Pos_dk.Services.MobilePay;
using Pos_dk.Services.PosPlus;
using Pos_dk.Services.Print;
using Pos_dk.Repository;
using Pos_dk.View.CashView;
using Pos_dk.View.Terminals;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.Parameters;
using Verifone.Vim.Api.Results;
using ZXing;

using System.IO;
using Newtonsoft.Json;
using Pos_dk.Models.CashDro;
using System.Net.Http.Headers;
using System.Security.Policy;
using Pos_dk.Models.SwitchIo;
using Pos_dk.Services.DALVARIO;
using Pos_dk.Models.VexelPay;
using Pos_dk.Services.DALVARIO.SwitchIo;
using Pos_dk.Models.FlatPay;
using QRCoder;
using RestSharp;
using Pos_dk.FlatPayApi;
using Dapper;
using Pos_dk.Models.Mobilepay;
using Pos_dk.Models.Mobilepay.Request;
using Pos_dk.Models.Mobilepay.Response;


namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for InvoiceView.xaml
    /// </summary>

    public partial class InvoiceView : UserControl, INotifyPropertyChanged
    {
        private readonly EmailService _emailService;
        /// <summary>
        /// Guards the Messenger registrations in the constructor; it is set once the three handlers
        /// are registered.
        /// </summary>
        private bool _isRegistered;
        /// <summary>
        /// Localized texts keyed by message id, loaded asynchronously at construction.
        /// CreditInvoice_Click reads the "m46" entry for its confirmation prompt, so that key must
        /// be present before a credit is attempted.
        /// </summary>
        Dictionary<string, string> messageName;
        DBConnection dbconnection;
        GlobalFunctions gf;
        PointWareEkspedient point;
        public CustomerModel customer;
        private string searchText;
        private ObservableCollection<SaleHeaderModel> saleHeaders;
        private ObservableCollection<SaleLineModel> saleLines;
        private SaleHeaderModel selectedSaleHeader;
        private readonly GetData _getData;
        private readonly AddData _addData;
        private readonly UpdateData _updateData;
        private readonly PosPlusApi _posPlusApi;
        private readonly PrintServices _printServices;
        private bool btnEnable;
        private bool btnCreditEnable;
        private SaleLineModel selectedSaleLine;
        private ObservableCollection<string> items;
        private string selectedItem;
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
        /// Incremented by every CustomerSearch call so that a lookup finishing after a newer one
        /// has started can tell its results are stale and drop them.
        /// </summary>
        private int customerSearchVersion;
        private Visibility listVisibility = Visibility.Collapsed;
        /// <summary>
        /// Replaced by a fresh watcher on each StartFileWatcher call; only the terminal path with
        /// TerminalId 2 uses it.
        /// </summary>
        private FileSystemWatcher watchanswer = new FileSystemWatcher();
        private bool isPosOpen;
        private string searchStatus;
        private string ordersAmount;
        /// <summary>
        /// Item number decoded from a scanned return label by SearchHeader; zero means a normal
        /// search. SearchLines uses it to restrict crediting to one unit of that item.
        /// </summary>
        private int ReturnLabelItemNumber;
        /// <summary>
        /// Expected unit price from the return label, in currency units. SearchLines may raise it
        /// by the following discount line's amount so it can be compared with the undiscounted
        /// PriceAsIs.
        /// </summary>
        private decimal ReturnLabelItemPrice;
        /// <summary>
        /// Last CashDro refund window, kept so the next cash refund can cancel its operation and
        /// close it before a new window opens.
        /// </summary>
        private CashDroPaymentWindow win;
        private long lastOperationId;
        /// <summary>
        /// Id of the PosPlus header created in PosPlusAddInvoice; PosPlusUpdate later links it to
        /// the saved credit invoice number.
        /// </summary>
        private int posPlusSaleHeaderId;
        /// <summary>
        /// Timestamp for the credit. A default DateTime means not yet fetched; CreditFunc reloads
        /// it unless the Swedish PosPlus path already set it in PosPlusAddInvoice.
        /// </summary>
        private DateTime creditInvoiceDate;

        /// <summary>
        /// Gift card data filled by OpenPayemntPopUp for payment ids 7 and 14 and consumed by
        /// CreateGiftCardAndSendToSale. It is replaced with an empty model after each credit and
        /// each new popup.
        /// </summary>
        private GiftCardModel GiftCard { get; set; } = new GiftCardModel();

        public InvoiceView()
        {
            InitializeComponent();

            _getData = new GetData();
            _addData = new AddData();
            _updateData = new UpdateData();
            saleHeaders = new ObservableCollection<SaleHeaderModel>();
            saleLines = new ObservableCollection<SaleLineModel>();
            selectedSaleLine = new SaleLineModel();
            selectedSaleHeader = new SaleHeaderModel();

            #region Messengers
            // The three handlers receive results from the terminal integration used when
            // TerminalId is 1: the final refund result, a failure, and text shown on the terminal
            // display.
            if (!_isRegistered)
            {
                Messenger.Register<TransactionResult>(this, GetTransactionResult);
                Messenger.Register<TransactionFailureResult>(this, GetTransactionFailureResult);
                Messenger.Register<DisplayRequestData>(this, GetDisplaydisplayRequest);
                _isRegistered = true;
            }
            #endregion

            items = new ObservableCollection<string>();
            // Assigned to the backing field, not the property, so no customer lookup runs during
            // construction; the box simply opens showing today's date.
            searchText = DateTime.Today.ToShortDateString();
            customer = new CustomerModel();
            DataContext = this;
            messageName = new Dictionary<string, string>();
            point = new PointWareEkspedient();
            dbconnection = new DBConnection();
            _emailService = new EmailService();
            gf = new GlobalFunctions();
            _printServices = new PrintServices();

            // The PosPlus client exists only for Swedish companies with PosPlus active.
            // PosPlusAddInvoice and PosPlusUpdate test the same condition before touching it.
            if (GlobalInfo.CompanyInfo.CountryId == (int)SupportedCountries.Sweden && GlobalInfo.CompanyInfo.Computer.IsPosPlusActive)
            {
                _posPlusApi = new PosPlusApi();
            }

            // The thread only marshals back onto the UI thread. Dispatcher.Invoke returns at the
            // first await of the async lambda, so isPosOpen and messageName can still hold their
            // defaults for a short time after the control is shown.
            var language = new Thread(() =>
            {
                Dispatcher.Invoke(async () =>
                {
                    isPosOpen = (await _getData.KasseAfstemningStatusAsync()).Status;
                    messageName = await Pos_dk.Helper.Language.GetUserLanguage(this, "CreditInvoice");
                });
            });
            language.Start();
        }

        public CustomerModel Customer
        {
            get { return customer; }
            set
            {
                customer = value;
                OnPropertyChanged("Customer");
            }
        }

        public int PaymentId { get; set; }

        public bool BtnEnable
        {
            get { return btnEnable; }
            set
            {
                btnEnable = value;
                OnPropertyChanged("BtnEnable");
            }
        }

        public bool BtnCreditEnable
        {
            get { return btnCreditEnable; }
            set
            {
                btnCreditEnable = value;
                OnPropertyChanged("BtnCreditEnable");
            }
        }

        public ObservableCollection<SaleHeaderModel> SaleHeaders
        {
            get { return saleHeaders; }
            set
            {
                if (saleHeaders != value)
                {
                    saleHeaders = value;
                    OnPropertyChanged("SaleHeaders");
                }
            }
        }

        public ObservableCollection<SaleLineModel> SaleLines
        {
            get { return saleLines; }
            set
            {
                if (saleLines != value)
                {
                    saleLines = value;
                    OnPropertyChanged("SaleLines");
                }
            }
        }

        /// <summary>
        /// Only the currently selected line is subscribed to ChildObjectValueChanged. The previous
        /// line is unsubscribed first so a line never fires recalculation twice or after it is
        /// deselected.
        /// </summary>
        public SaleLineModel SelectedSaleLine
        {
            get { return selectedSaleLine; }
            set
            {
                if (selectedSaleLine != value)
                {
                    if (selectedSaleLine != null)
                    {
                        selectedSaleLine.PropertyChanged -= ChildObjectValueChanged;
                    }
                    selectedSaleLine = value;

                    if (selectedSaleLine != null)
                    {
                        selectedSaleLine.PropertyChanged += ChildObjectValueChanged;
                    }

                    OnPropertyChanged("SelectedSaleLine");
                }
            }
        }

        /// <summary>
        /// Selecting a header loads its lines and shows its original payment; clearing it empties
        /// the lines and disables the buttons. The date picker is hidden either way.
        /// </summary>
        public SaleHeaderModel SelectedSaleHeader
        {
            get { return selectedSaleHeader; }
            set
            {
                if (selectedSaleHeader != value)
                {
                    selectedSaleHeader = value;

                    if (value != null)
                    {
                        BtnEnable = true;
                        // Started without await, so the setter finishes and raises its
                        // notifications before the lines and totals arrive.
                        SearchLines();
                        // A PaymentId of 0 is labelled "Dankort"; otherwise the name comes from
                        // the active payments, and an id not found there leaves the text null.
                        this.TextBlockDankort.Text = value.PaymentId > 0 ? GlobalInfo.ActivePayments
                            .FirstOrDefault(x => x.Id == value.PaymentId)?.Name : "Dankort";
                        PaymentId = value.PaymentId;
                    }
                    else
                    {
                        SaleLines.Clear();
                        BtnEnable = false;
                    }
                    OnPropertyChanged("SelectedSaleHeader");
                    OnPropertyChanged("Amount");
                    gbDate.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Blank text wipes both result lists; any other new value starts a customer-suggestion
        /// lookup. Searching sales themselves only happens on Enter or the search button.
        /// </summary>
        public string SearchText
        {
            get { return searchText; }
            set
            {
                if (searchText != value)
                {
                    searchText = value;

                    if (string.IsNullOrWhiteSpace(value))
                    {
                        SaleHeaders.Clear();
                        SaleLines.Clear();
                    }
                    else
                    {
                        CustomerSearch();
                    }
                    OnPropertyChanged("SearchText");
                }
            }
        }

        public ObservableCollection<string> Items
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

        public string SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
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

        public Visibility AmountVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// This and the following visibility properties hide their row whenever the matching amount
        /// is exactly zero. The amount setters raise the change notification for them.
        /// </summary>
        public Visibility RefundVisibility
        {
            get
            {
                if (Tilbage == 0)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility TaxVisibility
        {
            get
            {
                if (Moms == 0)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility CashVisibility
        {
            get
            {
                if (Kontant == 0)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility CardVisibility
        {
            get
            {
                if (Dankort == 0)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility GiftcardVisibility
        {
            get
            {
                if (GaveKort == 0)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        public Visibility CreditVisibility
        {
            get
            {
                if (Kredit == 0)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// The configured grid size is used only when it is greater than 6; otherwise 12. Example:
        /// 14 gives 14, 5 gives 12, and a missing setting compares false and also gives 12. The
        /// setter stores nothing and only raises the notification.
        /// </summary>
        public double DataGridFontSize
        {
            get => GlobalInfo.CompanyInfo?.Computer?.DataGridSize > 6 ? GlobalInfo.CompanyInfo?.Computer?.DataGridSize ?? 12 : 12;
            set => OnPropertyChanged(nameof(DataGridFontSize));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Reacts to edits on the selected line. Toggling inclusion only recalculates the totals,
        /// while a quantity change first recomputes the line totals of every line in SaleLines, not
        /// just the sender.
        /// </summary>
        private void ChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsItemIncluded")
            {
                GetPaymentDetails();
            }

            if (args.PropertyName == "Quantity")
            {
                // Weight-unit lines divide the unit price by 1000 before multiplying. Example: a
                // PriceWithTax of 50 with Quantity 250 gives 50 / 1000 * 250 = 12.5; a normal line
                // with price 50 and quantity 3 gives 150.
                SaleLines.Update(x => x.TotalPriceAsIs = x.UnitId == (int)SupportedUnits.Weight ?
                    TryParse.Return2DecimalFromText(x.PriceAsIs) / 1000 * x.Quantity :
                    TryParse.Return2DecimalFromText(x.PriceAsIs) * x.Quantity);

                SaleLines.Update(x => x.TotalPriceWithTax =
                x.UnitId == (int)SupportedUnits.Weight ? x.PriceWithTax / 1000 * x.Quantity : x.PriceWithTax * x.Quantity);
                GetPaymentDetails();
            }
        }

        public decimal Amount
        {
            get
            {
                return amount;
            }
            set
            {
                amount = value;
                OnPropertyChanged("AmountVisibility");
                OnPropertyChanged("Amount");
            }
        }

        public decimal Moms
        {
            get
            {
                return moms;
            }
            set
            {
                moms = value;
                OnPropertyChanged("TaxVisibility");
                OnPropertyChanged("Moms");
            }
        }

        public decimal Netto
        {
            get
            {
                return netto;
            }
            set
            {
                netto = value;
                OnPropertyChanged("Netto");
            }
        }

        public decimal AfrundetAmount
        {
            get
            {
                return afrundetAmount;
            }
            set
            {
                afrundetAmount = value;
                OnPropertyChanged("AfrundetAmount");
            }
        }

        public decimal Tilbage
        {
            get
            {
                return tilbage;
            }
            set
            {
                tilbage = value;
                OnPropertyChanged("RefundVisibility");
                OnPropertyChanged("Tilbage");
            }
        }

        public decimal Kontant
        {
            get
            {
                return kontant;
            }
            set
            {
                kontant = value;
                OnPropertyChanged("CashVisibility");
                OnPropertyChanged("Kontant");
            }
        }

        public decimal Dankort
        {
            get
            {
                return dankort;
            }
            set
            {
                dankort = value;
                OnPropertyChanged("CardVisibility");
                OnPropertyChanged("Dankort");
            }
        }

        public decimal GaveKort
        {
            get
            {
                return gaveKort;
            }
            set
            {
                gaveKort = value;
                OnPropertyChanged("GiftcardVisibility");
                OnPropertyChanged("GaveKort");
            }
        }

        public decimal Kredit
        {
            get
            {
                return kredit;
            }
            set
            {
                kredit = value;
                OnPropertyChanged("CreditVisibility");
                OnPropertyChanged("Kredit");
            }
        }

        public int TotalItems
        {
            get
            {
                return totalItems;
            }
            set
            {
                totalItems = value;
                OnPropertyChanged("TotalItems");
            }
        }

        public decimal DiscountPercentage
        {
            get
            {
                return discountPercentage;
            }
            set
            {
                discountPercentage = value;
                OnPropertyChanged("DiscountPercentage");
            }
        }

        public decimal Discount
        {
            get
            {
                return discount;
            }
            set
            {
                discount = value;
                OnPropertyChanged("Discount");
            }
        }

        public string SearchStatus
        {
            get => searchStatus;
            set
            {
                searchStatus = value;
                OnPropertyChanged("SearchStatus");
            }
        }

        public string OrdersAmount
        {
            get
            {
                return ordersAmount;
            }
            set
            {
                ordersAmount = value;
                OnPropertyChanged("OrdersAmount");
            }
        }
        
        #region Return label
        /// <summary>
        /// Two-number label form "r{n}i{n}", matched case-insensitively. The pattern is anchored
        /// only at the start, so trailing text after the second number is accepted. Digit runs too
        /// long for int make int.Parse throw.
        /// </summary>
        public bool ValidReturnLabelOld(string input, out int firstNumber, out int secondNumber)
        {
            // Initialize output variables
            firstNumber = 0;
            secondNumber = 0;

            // Check if input matches the pattern "r{number}i{number}"
            if (string.IsNullOrEmpty(input))
                return false;

            // Use regex to check the format and extract numbers
            Match match = Regex.Match(input, @"^r(\d+)i(\d+)", RegexOptions.IgnoreCase);
            if (!match.Success)
                return false;

            // Extract numbers and convert to integers
            firstNumber = int.Parse(match.Groups[1].Value);
            secondNumber = int.Parse(match.Groups[2].Value);

            return true;
        }
        /// <summary>
        /// Accepts "r{id}i{item}" or "r{id}i{item}i{price}", the form BtnReturnLabel_Click prints,
        /// with the price given in hundredths. Example: "r123i4567i1999" yields 123, 4567 and
        /// 19.99. Input that does not match returns false with all outputs at zero.
        /// </summary>
        public bool ValidReturnLabel(string input, out int firstNumber, out int secondNumber, out decimal thirdNumber)
        {
            // Initialize output variables
            firstNumber = 0;
            secondNumber = 0;
            thirdNumber = 0m;

            // Check if input matches the new pattern "r{number}i{number}i{number}"
            if (string.IsNullOrEmpty(input))
                return false;

            // Use regex to check the format and extract numbers
            Match match = Regex.Match(input, @"^r(\d+)i(\d+)(?:i(\d+))?$", RegexOptions.IgnoreCase);
            if (!match.Success)
                return false;

            // Extract numbers and convert to integers
            firstNumber = int.Parse(match.Groups[1].Value);
            secondNumber = int.Parse(match.Groups[2].Value);

            // Extract third number if available and convert to decimal
            if (match.Groups[3].Success)
            {
                string thirdNumberString = match.Groups[3].Value;
                // A single digit is padded so the comma can be inserted before the last two
                // digits. Example: "5" becomes "05", then ",05", which is 0.05; "1999" becomes
                // "19,99". decimal.Parse reads the result with the current culture's separators.
                if (thirdNumberString.Length < 2)
                    thirdNumberString = thirdNumberString.PadLeft(2, '0');
                string thirdNumberFormat = thirdNumberString.Insert(thirdNumberString.Length - 2, ","); // Insert decimal point

                thirdNumber = decimal.Parse(thirdNumberFormat);
            }

            return true;
        }
        
        #endregion

        /// <summary>
        /// Runs a sale search from SearchText and refreshes the counters. With a scanned return
        /// label it first rewrites the search to the invoice id and remembers the item and price
        /// for SearchLines.
        /// </summary>
        public async Task SearchHeader()
        {
            try
            {
                // The label state is cleared at the start of every search, so a label affects only
                // the search in which it was scanned.
                ReturnLabelItemNumber = 0;
                ReturnLabelItemPrice = 0;
                int invoiceId_ = 0;
                // Only a lowercase leading "r" is checked here, although the pattern itself
                // ignores case. Setting SearchText to the id also fires a customer-suggestion
                // lookup through the property setter.
                if (SearchText.StartsWith("r") && ValidReturnLabel(SearchText, out invoiceId_, out int itemNumber, out decimal itemPrice))
                {
                    SearchText = invoiceId_.ToString();
                    ReturnLabelItemNumber = itemNumber;
                    ReturnLabelItemPrice = itemPrice;
                }

                SaleHeaders.Clear();
                SaleLines.Clear();
                ResetPaymentDetails();


                var searchText = SearchText ?? "";

                // Text picked from the suggestion list has the form "a|b" (see GetSelectedRow);
                // only the part after the first '|' is searched.
                searchText = searchText.Contains("|") ? searchText.Split('|')[1] : searchText;

                var results = await _getData.SaleHeaderSearchAsync(searchText.Trim());

                if (results.Count > 0)
                {
                    SaleHeaders.Clear();
                    SaleHeaders.AddRange(results);

                    // Runs after the headers are already added, so it changes the same objects:
                    // headers with a customer get " (customerId)" appended to their Name.
                    results.Where(x => x.CustomerId > 0).Update(x => x.Name = x.Name + " (" + x.CustomerId.ToString() + ")");
                }

                SearchStatus = "Result: " + results.Count.ToString();
                OrdersAmount = "Amount " + results.Sum(x => x.Amount).ToString("N2");

                // A single hit is selected automatically. With several hits and a label, the
                // header whose Id equals the label's invoice id is chosen, or none if it is
                // absent.
                if (SaleHeaders.Count == 1)
                {
                    SelectedSaleHeader = SaleHeaders.FirstOrDefault();
                }
                else if (ReturnLabelItemNumber > 0)
                {
                    SelectedSaleHeader = SaleHeaders.FirstOrDefault(x=>x.Id==invoiceId_);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(SearchHeader), nameof(InvoiceView), ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds SaleLines for the selected header and decides per line whether it may be
        /// credited and whether it starts ticked. The result depends on earlier credits stored in
        /// the database and on any return label from SearchHeader.
        /// </summary>
        async Task SearchLines()
        {
            try
            {
                SaleLines.Clear();
                ResetPaymentDetails();


                Customer = new CustomerModel();
                Customer.Name = SelectedSaleHeader.Name;
                Customer.Id = SelectedSaleHeader.CustomerLineId;
                Customer.CustomerId = SelectedSaleHeader.CustomerId;

                List<SaleLineModel> lines = await _getData.SaleLinesAsync(SelectedSaleHeader.Id);

                // A header counts as a creditable invoice when its CreditId is 0 or greater than
                // its own Id; otherwise no line can be credited and the credit controls stay
                // disabled.
                bool isInvoice = SelectedSaleHeader.CreditId == 0 || SelectedSaleHeader.Id < SelectedSaleHeader.CreditId;


                // One entry per item and price, starting from the largest CreditQuantity in that
                // group. The loop below subtracts each line's quantity in Id order, so earlier
                // lines absorb the already-credited amount first.
                var distinctItems = lines.GroupBy(x => new
                {
                    x.ItemId,
                    x.PriceAsIs,
                })
                .Select(group => new SaleLineModel
                {
                    ItemId = group.Key.ItemId,
                    PriceAsIs = group.Key.PriceAsIs,
                    CreditQuantity = group.Max(x => x.CreditQuantity)

                }).ToList();


                int id = 0;
                bool canCredit;

                bool enableFirstItem = true;
                bool enableDiscountItem = false;
                var SaleLinesCreditItems = await _getData.SaleLinesCreditItemsAsync(SelectedSaleHeader.Id);
                // Example for the distinctItems budget: two lines of one item at the same price
                // with quantities 2 and 3 and CreditQuantity 2. The first line fails 2 > 2 and the
                // budget drops to 0; the second passes 3 > 0 and can be credited.
                foreach (var line in lines.OrderBy(x => x.Id))
                {
                    var item = SaleLinesCreditItems
                        .FirstOrDefault(x => x.ItemId == line.ItemId && x.DecimalPriceAsIs == line.DecimalPriceAsIs);

                    if (line.Quantity < 0)
                    {
                        // A matching credit record whose quantity is fully credited blocks the
                        // line. When no record matches, null != 0 is true but null == 0 is false,
                        // so the line is not blocked.
                        if (item?.CreditQuantity != 0 && item?.Quantity - item?.CreditQuantity == 0)
                        {
                            canCredit = false;
                        }
                        else
                        {
                            canCredit = isInvoice;
                        }
                    }
                    else
                    {
                        if (isInvoice && line.Quantity > distinctItems.First(x => x.ItemId == line.ItemId && x.PriceAsIs == line.PriceAsIs).CreditQuantity)
                        {
                            canCredit = true;

                            if (item?.CreditQuantity != 0 && item?.Quantity - item?.CreditQuantity == 0)
                            {
                                canCredit = false;
                            }
                        }
                        else
                        {
                            canCredit = false;
                        }
                    }

                    // For the labelled item, a discount line stored right after it (database Id +
                    // 1) is enabled too. Its negated amount is added to the expected price.
                    // Example: a label price of 80.00 with a following discount of -20.00 gives
                    // 100.00, which then matches a PriceAsIs of 100.
                    if (ReturnLabelItemNumber == line.ItemNumber && canCredit)
                    {
                        var checkForDiscount = lines.FirstOrDefault(x => x.Id == line.Id + 1);
                        if (checkForDiscount?.Id > 0 && checkForDiscount.ItemNumber == (int)SupportedSaleItems.Discount)
                        {
                            enableDiscountItem = true;
                            ReturnLabelItemPrice += Decimal.MinusOne * TryParse.Return2DecimalFromText(checkForDiscount.PriceAsIs);
                        }
                    }

                    // Display Ids are renumbered from 1 and comment rows get no Id, so "Id + 1" in
                    // BtnReturnLabel_Click means the next item row. For a creditable labelled line
                    // the quantity becomes 1 and the totals are divided by the original quantity;
                    // a zero quantity there would throw and end in the error box.
                    var newLine = new SaleLineModel
                    {
                        Id = ++id,
                        Quantity = (ReturnLabelItemNumber == 0 || !canCredit) ? line.Quantity : 1,
                        ItemId = line.ItemId,
                        ItemNumber = line.ItemNumber,
                        TaxId = line.TaxId,
                        OfferId = line.OfferId,
                        UnitQuantity = line.UnitQuantity,
                        Modelnr = line.ItemNumber.ToString() ?? "",
                        Description = line.Description,
                        PriceAsIs = line.PriceAsIs,
                        PriceWithTax = line.PriceWithTax,
                        VatValue = line.VatValue,
                        TotalPriceAsIs = (ReturnLabelItemNumber == 0 || !canCredit) ? line.TotalPriceAsIs : line.TotalPriceAsIs / line.Quantity,
                        TotalPriceWithTax = (ReturnLabelItemNumber == 0 || !canCredit) ? line.TotalPriceWithTax : line.TotalPriceWithTax / line.Quantity,
                        TotalTaxValue = (ReturnLabelItemNumber == 0 || !canCredit) ? line.TotalTaxValue : line.TotalTaxValue / line.Quantity,
                        UnitId = line.UnitId,
                        IsComment = false,
                        IsOffer = line.ItemNumber == (int)SupportedSaleItems.Discount,
                        IsPrinted = line.IsPrinted,
                        Kommentar = line.Comment,
                        Barcode = line.Barcode
                    };

                    if (line.TotalPriceAsIs < 0)
                    {
                        // Negative-amount lines such as discounts can be credited only without a
                        // label price, or when the labelled item just before enabled them.
                        newLine.CanCredit = canCredit && (ReturnLabelItemPrice == 0 || enableDiscountItem);
                    }
                    else
                    {
                        // With a label, a positive line must match the label price and item
                        // number, and enableFirstItem lets only the first such line qualify, so
                        // one label returns one unit.
                        newLine.CanCredit = canCredit && (ReturnLabelItemPrice == 0 || TryParse.Return2DecimalFromText(newLine.PriceAsIs) == ReturnLabelItemPrice)  &&
                        (ReturnLabelItemNumber == 0 || (line.ItemNumber == ReturnLabelItemNumber && enableFirstItem));
                    }


                    // Positive lines start ticked when creditable and, with a label, only if they
                    // are the labelled item. Negative offer lines follow the discount flag. Any
                    // other line starts ticked whenever it passes canCredit.
                    if (line.TotalPriceAsIs > 0)
                    {
                        newLine.IsItemIncluded = newLine.CanCredit && (ReturnLabelItemNumber == 0 || line.ItemNumber == ReturnLabelItemNumber);
                    }
                    else if (line.TotalPriceAsIs < 0 && line.IsOffer)
                    {
                        newLine.IsItemIncluded = enableDiscountItem;
                    }
                    else
                    {
                        newLine.IsItemIncluded = canCredit;
                    }

                    SaleLines.Add(newLine);

                    // A sale-line comment becomes its own ticked row with IsComment set, so it
                    // stays visible and Validate skips it.
                    if (!string.IsNullOrEmpty(line.Comment))
                    {
                        var newLine2 = new SaleLineModel
                        {
                            IsItemIncluded = true,
                            IsComment = true,
                            Description = line.Comment
                        };

                        SaleLines.Add(newLine2);
                    }

                    distinctItems
                      .Where(x => x.ItemId == line.ItemId && x.PriceAsIs == line.PriceAsIs)
                      .Update(x => x.CreditQuantity -= line.Quantity);

                    if (ReturnLabelItemNumber != 0 && newLine.CanCredit)
                    {
                        enableFirstItem = false;
                    }

                    // The discount flag lasts only until the next discount row, so it cannot
                    // enable a discount that belongs to a later item.
                    if (line.ItemNumber == (int)SupportedSaleItems.Discount)
                    {
                        enableDiscountItem = false;
                    }
                }

                BtnCreditEnable = isInvoice && SaleLines.Any(x => x.CanCredit);
                checkBoxAllItem.IsEnabled = isInvoice && SaleLines.Any(x => x.CanCredit);




                // Shows the original sale's payment split first. With a label, the amount is then
                // replaced by the ticked lines' TotalPriceAsIs sum and the cash and card figures
                // are cleared.
                GetoRGINALPaymentDetails();

                if (ReturnLabelItemNumber != 0)
                {
                    Amount = SaleLines.Where(x => x.IsItemIncluded).Sum(x => x.TotalPriceAsIs);
                    Kontant = 0;
                    Dankort = 0;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(SearchLines), nameof(InvoiceView), ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Copies totals and payment figures from the header as stored. Only Moms is recomputed,
        /// over the ticked lines, and the gift card amount is parsed from Kommentar2 text.
        /// </summary>
        private void GetoRGINALPaymentDetails()
        {
            Amount = (decimal)SelectedSaleHeader.Amount;
            TotalItems = SaleLines.Sum(x => x.UnitQuantity);
            Dankort = (decimal)SelectedSaleHeader.Dankort;
            Kontant = (decimal)SelectedSaleHeader.Kontant;
            Tilbage = (decimal)SelectedSaleHeader.Refund;
            Moms = SaleLines.Where(x => x.IsItemIncluded).Sum(x => x.TotalTaxValue);
            DiscountPercentage = (decimal)SelectedSaleHeader.DiscountPercent;
            Discount = (decimal)SelectedSaleHeader.Discount;
            GaveKort = TryParse.Return2DecimalFromText(SelectedSaleHeader.Kommentar2);
            PaymentId = SelectedSaleHeader.PaymentId;
        }

        /// <summary>
        /// Recomputes the totals from the ticked lines after any change to inclusion or quantity.
        /// It zeroes the payment split and PaymentId, so the refund method must be chosen
        /// afterwards, which OpenPayemntPopUp does.
        /// </summary>
        void GetPaymentDetails()
        {
            // When no line is creditable or ticked, TotalItems counts every line. Otherwise it
            // counts only ticked lines. Amount uses TotalPriceWithTax in both cases.
            if (SaleLines.Count(x => !x.CanCredit && !x.IsItemIncluded) == SaleLines.Count)
            {
                Amount = SaleLines.Where(x => x.IsItemIncluded).Sum(x => x.TotalPriceWithTax);
                TotalItems = SaleLines.Sum(x => x.UnitQuantity);
                Dankort = 0;
                Kontant = 0;
                Tilbage = 0;
                Moms = SaleLines.Where(x => x.IsItemIncluded).Sum(x => x.TotalTaxValue);
            }
            else
            {
                Amount = SaleLines.Where(x => x.IsItemIncluded).Sum(x => x.TotalPriceWithTax);
                TotalItems = SaleLines.Where(x => x.IsItemIncluded).Sum(x => x.UnitQuantity);
                Dankort = 0;
                Kontant = 0;
                Tilbage = 0;
                Moms = SaleLines.Where(x => x.IsItemIncluded).Sum(x => x.TotalTaxValue);
            }

            DiscountPercentage = 0;
            Discount = 0;
            GaveKort = 0;
            PaymentId = 0;

        }

        void ResetPaymentDetails()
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
            PaymentId = 0;
        }

        /// <summary>
        /// Fills the suggestion list for the current text. Example: typing "ab" then "abc" starts
        /// versions 1 and 2; if version 1 returns last it sees 1 != 2 and exits without touching
        /// Items or the list visibility.
        /// </summary>
        private async void CustomerSearch()
        {
            var version = ++customerSearchVersion;
            Items.Clear();

            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                var customers = await _getData.CustomersAsync(SearchText);
                if (version != customerSearchVersion)
                {
                    return;
                }
                foreach (string r in customers)
                {
                    Items.Add(r);
                }
            }

            ListVisibility = Items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            ListVisibility = Visibility.Collapsed;
            await SearchHeader();
        }

        private async void tbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter on a lone "d" only switches the text to today's date; a second Enter is needed
            // to search.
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
            // and uses to empty both lists.
            SearchText = calendar1.SelectedDate?.ToShortDateString();
            gbDate.Visibility = Visibility.Collapsed;
        }

        private void btnPrintA4_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no header selected the id passed is 0.
                _printServices.PrintA4(SelectedSaleHeader?.Id ?? 0, SupportedPrint.Invoice);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(btnPrintA4_Click), nameof(InvoiceView), ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private async void PrintThermo(object sender, RoutedEventArgs e)
        {
            try
            {
                await _printServices.Print80(SelectedSaleHeader?.Id ?? 0, SupportedPrint.Invoice);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(PrintThermo), nameof(InvoiceView), ex.Message);

                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private void tbInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Down arrow moves from the search box into the suggestion list and selects its first
            // entry; keys already coming from a list item are left alone.
            if (e.Key == Key.Down && Items.Count > 0 && e.OriginalSource is not ListBoxItem)
            {
                ResultListbox.Focus();
                ResultListbox.SelectedIndex = 0;
            }
        }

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
        /// Keeps the first two '|'-separated fields of the chosen suggestion as the search text. A
        /// suggestion with fewer than two fields throws IndexOutOfRangeException, which is only
        /// logged.
        /// </summary>
        private void GetSelectedRow()
        {
            try
            {
                char separator = '|';
                string[] strList = SelectedItem.Split(separator);

                SearchText = strList[0] + "|" + strList[1];

                tbSearch.Focus();
                tbSearch.SelectAll();
                ListVisibility = Visibility.Collapsed;
                Items.Clear();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(GetSelectedRow), nameof(InvoiceView), ex.Message);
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
        /// Full credit flow: validate, confirm, choose the refund method, register with PosPlus,
        /// then refund by card or save directly. Card paths call CreditFunc themselves on success
        /// and return early, so CreditFunc at the end runs only for the remaining cases.
        /// </summary>
        private async void CreditInvoice_Click(object sender, RoutedEventArgs e)
        {
            // Fetched before validation and passed through to CreditFunc as the invoice date.
            var invoiceDate = await _getData.DataBaseGetDateTimeNowAsync();
            string dankortInfo = string.Empty;

            if (!await Validate())
            {
                return;
            }

            try
            {
                // A missing "m46" entry throws KeyNotFoundException, which the outer catch
                // reports.
                if (!new MessageBoxCustom(messageName["m46"]?.ToString(), MessageType.Warning, MessageButtons.YesNo).ShowDialog().Value)
                {
                    return;
                }

                // Sets PaymentId, Kontant or Dankort, the card label, and GiftCard for payment ids
                // 7 and 14.
                if (!OpenPayemntPopUp())
                {
                    return;
                }

                // Runs before any money moves; a false result aborts the credit without refunding.
                if (!await PosPlusAddInvoice(SelectedSaleHeader.Id, SelectedSaleHeader.Date, SaleLines.Where(x => x.IsItemIncluded).ToList()))
                {
                    return;
                }

                if (PaymentId > 0)
                {
                    // Always a positive amount, whatever the sign of Dankort.
                    decimal _dankort = TryParse.Return2DecimalFromDecimal(Math.Abs(Dankort));

                    // Payment ids 2 or 13 refund through MobilePay when it is integrated and the
                    // payment is internal. They use the reference and idempotency key stored with
                    // the original sale, and the credit is saved only inside the lambda.
                    if ((PaymentId == 2 || PaymentId == 13) && _dankort != 0 && GlobalInfo.CompanyInfo.IsMobilePayIntegrated &&
                        (GlobalInfo.ActivePayments.FirstOrDefault(x => x.Id == PaymentId)?.IsInternalPayment ?? false))
                    {
                        try
                        {
                            var mobilePaySaleHeader = await _getData.MobilePaySaleHeaderAsync(SelectedSaleHeader.Id);
                            string reference = mobilePaySaleHeader.Reference ?? "";
                            string idempotencyKey = mobilePaySaleHeader.IdempotencyKey ?? "";
                            var mobilePayQRView = new MobilePayQRView();
                            var mobilePayApi = new MobilePayApi();

                            // Dispatcher.Invoke returns at the lambda's first await, so the outer
                            // catch does not see later failures. The inner catch and finally
                            // handle them and always close the QR view and reset the dialog.
                            this.Dispatcher.Invoke(async () =>
                            {
                                try
                                {
                                    mobilePayQRView.Show();
                                    mobilePayDialogBox.Reference = reference;
                                    mobilePayDialogBox.IdempotencyKey = idempotencyKey;
                                    mobilePayDialogBox.amount.Text = textBoxDankort.Text;
                                    mobilePayDialogBox.DialogHost.IsOpen = true;

                                    var cancelModel = new MP_CancelModel();
                                    // The amount is sent in hundredths by dropping both separator
                                    // characters. Example: 125.50 becomes "125.50" or "125,50",
                                    // then "12550", then 12550.
                                    cancelModel.modificationAmount = new MP_AmountModel
                                    {
                                        currency = GlobalInfo.CompanyInfo.CountryCurrency ?? "",
                                        value = TryParse.ReturnIntFromText(_dankort.ToString("0.00").Replace(",", "").Replace(".", ""))
                                    };

                                    var refundResponse = await mobilePayApi.PostRefundAsync(idempotencyKey, reference, cancelModel);

                                    // The credit is saved only when the refund returns a state and
                                    // the payment status afterwards reads exactly "AUTHORIZED";
                                    // any other outcome just closes the dialogs.
                                    if (!string.IsNullOrWhiteSpace(refundResponse?.state))
                                    {
                                        var payment = await mobilePayApi.GetPaymentStatusAsync(reference);

                                        if (payment.state == "AUTHORIZED")
                                        {
                                            await CreditFunc(reference, idempotencyKey, reference, invoiceDate);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    GlobalInfo.WriteLog(nameof(CreditInvoice_Click), nameof(InvoiceView), ex.Message);
                                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                                }
                                finally
                                {
                                    mobilePayQRView.Close();
                                    mobilePayDialogBox.Reference = "";
                                    mobilePayDialogBox.IdempotencyKey = "";
                                    mobilePayDialogBox.amount.Text = "";
                                    mobilePayDialogBox.DialogHost.IsOpen = false;
                                }
                            });
                        }
                        catch (Exception ex)
                        {
                            GlobalInfo.WriteLog(nameof(CreditInvoice_Click), nameof(InvoiceView), ex.Message);
                            new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                        }

                        return;
                    }

                    // Payment ids 1, 4, 5 or 12 on an internal payment with a configured terminal
                    // go to the branch for that TerminalId. A TerminalId outside 1–5 reaches the
                    // return below without saving.
                    if ((PaymentId == 1 || PaymentId == 4 || PaymentId == 5 || PaymentId == 12) && _dankort != 0 &&
                        (GlobalInfo.ActivePayments.FirstOrDefault(x => x.Id == PaymentId)?.IsInternalPayment ?? false) &&
                        GlobalInfo.CompanyInfo.TerminalId > 0)
                    {
                        if (GlobalInfo.CompanyInfo.TerminalId == 2)
                        {
                            // The watcher is started before the request so the answer-file write
                            // is caught; OnAnswerChanged then calls CreditFunc.
                            StartFileWatcher();
                            CallDankort("3 - Refund", _dankort);
                        }
                        else if (GlobalInfo.CompanyInfo.TerminalId == 1)
                        {
                            try
                            {
                                // Enum.Parse throws if the company's currency code has no
                                // CurrencyType member, and the catch reports it.
                                CurrencyType currency = (CurrencyType)Enum.Parse(typeof(CurrencyType), GlobalInfo.CompanyInfo.CountryCurrency);

                                // The refund request goes out through Messenger; the outcome
                                // arrives in GetTransactionResult, GetTransactionFailureResult or
                                // GetDisplaydisplayRequest. Those handlers act only while
                                // verifoneDialogBox is open, which is why it is opened here.
                                Messenger.Send(new TransactionParameters.RefundBuilder()
                                    .EcrId(GlobalInfo.EvmeBexPosName)
                                    .EcrTransactionId(new TransactionId(GlobalInfo.EvmeBexPosName, DateTime.Now))
                                    .Amount(_dankort)
                                    .Currency(currency)
                                    .Build());

                                this.Dispatcher.Invoke(() =>
                                {
                                    verifoneDialogBox.DialogHost.IsOpen = true;
                                });
                            }
                            catch (Exception ex)
                            {
                                GlobalInfo.WriteLog(nameof(CreditInvoice_Click), nameof(InvoiceView), ex.Message);
                                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                            }
                        }
                        else if (GlobalInfo.CompanyInfo.TerminalId == 3)
                        {
                            try
                            {
                                var flatPayConnectApiClient = new FlatPayConnectApiClient();
                                var flatPayRequest = new FlatPayConnectTransactionRequestModel();

                                this.Dispatcher.Invoke(() =>
                                {
                                    dialogBoxFlatPayProgressBar.DialogHost.IsOpen = true;
                                });

                                // Same hundredths conversion as for MobilePay. A response that is
                                // null or not approved only closes the progress dialog, and
                                // nothing is saved.
                                flatPayRequest.amount = TryParse.ReturnIntFromText(_dankort.ToString("0.00").Replace(",", "").Replace(".", ""));
                                flatPayRequest.transactionType = "REFUND";

                                var flatPayResponse = await flatPayConnectApiClient.PostTransactionAsync(flatPayRequest);

                                if (flatPayResponse != null && flatPayResponse.TransApproved)
                                {
                                    dankortInfo = JsonConvert.SerializeObject(flatPayResponse);
                                    await CreditFunc(dankortInfo, flatPayResponse.CardScheme, flatPayResponse.Uti, invoiceDate);
                                }

                                this.Dispatcher.Invoke(() =>
                                {
                                    dialogBoxFlatPayProgressBar.DialogHost.IsOpen = false;
                                });
                            }
                            catch (Exception ex)
                            {
                                GlobalInfo.WriteLog(nameof(CreditInvoice_Click), nameof(InvoiceView), ex.Message);
                                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                            }
                        }
                        else if (GlobalInfo.CompanyInfo.TerminalId == 4)
                        {
                            try
                            {
                                var dalvaRioPaxTerminalApi = new DALVARIOPaxTerminalApi();

                                this.Dispatcher.Invoke(() =>
                                {
                                    vexelPayDialogBox.DialogHost.IsOpen = true;
                                    vexelPayDialogBox.Status = "Start Refund...";
                                    vexelPayDialogBox.StackPanelCancelAndProgressBarVisibility = Visibility.Visible;
                                    vexelPayDialogBox.CardAnimationContainer.Visibility = Visibility.Collapsed;
                                    vexelPayDialogBox.CancelButtonVisibility = Visibility.Collapsed;
                                    vexelPayDialogBox.DialogHost.IsOpen = true;
                                    vexelPayDialogBox.IsBtnClicked = false;
                                    vexelPayDialogBox.TransactionType = "REFUND";
                                });

                                // A new GUID per refund is sent as the request reference.
                                string reference = Guid.NewGuid().ToString();

                                var vexelPayRequest = new VexelPayTransactionRequestModel();
                                vexelPayRequest.amountTrans = TryParse.ReturnIntFromText(_dankort.ToString("0.00").Replace(",", "").Replace(".", ""));
                                vexelPayRequest.transType = "REFUND";
                                vexelPayRequest.reference = reference;

                                var transaction = await dalvaRioPaxTerminalApi.PostTransactionAsync(vexelPayRequest);

                                if (!string.IsNullOrWhiteSpace(transaction.Item1.uti))
                                {
                                    vexelPayDialogBox.Uti = transaction.Item1.uti;
                                    vexelPayDialogBox.Amount = _dankort.ToString("N2");

                                    this.Dispatcher.Invoke(() =>
                                    {
                                        if (GlobalInfo.CompanyInfo.EnableCancelButtonInDALVARIOPayement)
                                        {
                                            vexelPayDialogBox.CancelButtonVisibility = Visibility.Visible;
                                        }
                                    });

                                    (DALVARIOResponseModel, string) transactionStatus = default;

                                    // Polls up to 1200 times with 200 ms pauses, about four
                                    // minutes plus request time. A failed poll is logged and
                                    // retried but still counts toward the 1200.
                                    for (int i = 0; i < 1200; i++)
                                    {
                                        try
                                        {
                                            transactionStatus = await dalvaRioPaxTerminalApi.GetTransactionAsync(transaction.Item1.uti);
                                        }
                                        catch (Exception ex)
                                        {
                                            GlobalInfo.WriteLog(nameof(CreditInvoice_Click), nameof(InvoiceView), ex.Message);
                                            await Task.Delay(200);
                                            continue;
                                        }

                                        // Shows the latest status other than value 12. The loop
                                        // ends early only once a cardholder receipt exists and
                                        // value 12 is among the statuses.
                                        vexelPayDialogBox.Status = transactionStatus.Item1?.GetStatusesList()?
                                            .Where(x => x.statusValue != 12).LastOrDefault()?.statusDescription ?? "Please Wait...";

                                        if (transactionStatus.Item1.CardholderReceipt != null && transactionStatus.Item1.GetStatusesList().Any(x => x.statusValue == 12))
                                        {
                                            break;
                                        }

                                        await Task.Delay(200);
                                    }

                                    // The credit is saved only when an APPROVED_AUTH status is
                                    // present; a timeout or any other result shows an error.
                                    if (transactionStatus.Item1.GetStatusesList().Any(x => x.statusValue == (long)Models.Vexel.VexelStatusEnums.APPROVED_AUTH))
                                    {
                                        vexelPayDialogBox.Status = "Transaction Approved";
                                        await CreditFunc(JsonConvert.SerializeObject(transactionStatus.Item1), transactionStatus.Item1.CardScheme, transaction.Item1.uti, invoiceDate);
                                    }
                                    else
                                    {
                                        new MessageBoxCustom("Fejl", MessageType.Error, MessageButtons.Ok).ShowDialog();
                                    }
                                }
                                else
                                {
                                    new MessageBoxCustom("Fejl", MessageType.Error, MessageButtons.Ok).ShowDialog();
                                }

                                this.Dispatcher.Invoke(() =>
                                {
                                    vexelPayDialogBox.DialogHost.IsOpen = false;
                                });
                            }
                            catch (Exception ex)
                            {
                                GlobalInfo.WriteLog(nameof(CreditInvoice_Click), nameof(InvoiceView), ex.Message);
                                vexelPayDialogBox.DialogHost.IsOpen = false;
                                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                            }
                        }
                        else if (GlobalInfo.CompanyInfo.TerminalId == 5)
                        {
                            // TerminalId 5 runs the cloud or the local gateway flow depending on
                            // the terminal setting; both call CreditFunc on approval.
                            if (GlobalInfo.VexelPayInfo.IsTerminalCloudBased)
                            {
                                await PayWithDALVARIOGatewayCloud(_dankort, invoiceDate);
                            }
                            else
                            {
                                await PayWithDALVARIOGateway(_dankort, invoiceDate);
                            }
                        }

                        return;
                    }
                }

                // Reached for cash, for PaymentId 0 and for payment ids not handled above, or when
                // the card amount is zero; the empty card data is saved as is.
                await CreditFunc(dankortInfo, "", "", invoiceDate);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(CreditInvoice_Click), nameof(InvoiceView), ex.Message);

                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
         
        /// <summary>
        /// Saves the credit with negative cash and card amounts, optionally through a CashDro
        /// refund, then links PosPlus, prints, creates a gift card if needed and refreshes the
        /// search.
        /// </summary>
        async Task CreditFunc(string dankortInfo, string cardScheme, string paymentGuId, DateTime invoiceDate)
        {
            // Credits are stored negative. cashAmount comes from the visible cash text box, not
            // from the Kontant property.
            decimal amount = decimal.MinusOne * Amount;
            decimal cashAmount = TryParse.Return2DecimalFromText(textBoxKontant.Text);
            decimal cardAmount = Dankort;

            // Example: a 200.00 cash refund shows "200,00" and gives cashAmount -200 with the card
            // amount at Dankort. A 200.00 card refund has cash 0, so cardAmount becomes -(0 + 200
            // + 0) = -200.
            if (cashAmount != 0)
            {
                cashAmount = decimal.MinusOne * cashAmount;
            }
            else
            {
                cardAmount = decimal.MinusOne * (Kontant + cardAmount + cashAmount);
            }

            // The payment id is found by matching the card label text to an active payment's name;
            // 0 when there is no card amount or no match.
            int paymentId = cardAmount ==0 ? 0 : GlobalInfo.ActivePayments.FirstOrDefault(x => x.Name == TextBlockDankort.Text)?.Id ?? 0;

            // When neither cash nor card carries anything but the credit has an amount, the whole
            // amount goes to cash, after gf.Afrunding.
            if (cashAmount==0 && cardAmount == 0 && amount != 0)
            {
                cashAmount = gf.Afrunding(amount);
            }

            // Payment ids 7 and 14 with no cash likewise book the gf.Afrunding result of the
            // amount as cash.
            if (cashAmount == 0 && (PaymentId == 7 || PaymentId == 14))
            {
                cashAmount = gf.Afrunding(amount);
            }
            
            // The timestamp is refreshed except on the Swedish PosPlus path, where
            // PosPlusAddInvoice already set it for this credit.
            if (GlobalInfo.CompanyInfo.CountryId != (int)SupportedCountries.Sweden || !GlobalInfo.CompanyInfo.Computer.IsPosPlusActive || (creditInvoiceDate == new DateTime()))
            {
                creditInvoiceDate = await _getData.DataBaseGetDateTimeNowAsync();
            }

            // A year of 1900 is treated as a bad clock and aborts before anything is saved.
            if (creditInvoiceDate.Year == 1900)
            {
                new MessageBoxCustom("Computer datetime is wrong!", MessageType.Error, MessageButtons.OkCancel).ShowDialog();
                return;
            }


            // A cash refund never records a card amount, even if one was derived above.
            if (PaymentId == 0)
            {
                cardAmount = 0;
            }

            bool isCCR = true;
            bool isRefound = false;

            // Runs only for cash refunds with a non-zero amount on a computer with a configured
            // CashDro machine; everything else keeps isCCR true and saves directly.
            if (PaymentId == 0 && cashAmount != 0 && (GlobalInfo.CompanyInfo?.Computer?.CashDro?.CashMachineId ?? 0) > 0)
            {
                CashDroPaymentResultModel paymentResult = null;

                if (cashAmount != 0 && isCCR)
                {

                    // Cancels and closes the previous refund window before opening a new one, so
                    // two machine operations are not left open together.
                    if (win != null)
                    {
                        await win.CancelCashPaymentAsync(lastOperationId);
                        win.Close();
                    }

                    // The window is modal and receives the positive amount; its result decides
                    // whether the credit is saved.
                    win = new CashDroPaymentWindow(Math.Abs(cashAmount), mode: CashDroPaymentWindow.CashDroMode.Refund);
                    win.ShowDialog();
                    paymentResult = win.PaymentResult;
                    lastOperationId = win.PaymentResult.OperationId;

                    isRefound = paymentResult.Success;

                    if (paymentResult.Success)
                    {
                        decimal paymentInserted = paymentResult.Inserted;
                        if (paymentInserted == 0 && cashAmount > 0)
                        {
                            await win.CancelCashPaymentAsync(lastOperationId);
                        }

                        decimal paymentReturn = cashAmount - paymentInserted;
                    }
                    else
                    {
                        // A failed machine refund leaves both flags false, so the credit is not
                        // saved and only the progress dialog is closed.
                        isCCR = false;
                    }
                }
            }

            int invoiceNo = 0;
            if (isCCR || isRefound)
            {

                invoiceNo = await dbconnection.SaveCredit(SelectedSaleHeader.Id, cashAmount, cardAmount, Customer, SaleLines.Where(x => x.IsItemIncluded).ToList(), SelectedSaleHeader.Export,
                    dankortInfo, paymentId, cardScheme, paymentGuId, invoiceDate);
            }
            else
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                return;
            }

            // Zero from SaveCredit skips the PosPlus link and printing, but the refresh below
            // still runs.
            if (invoiceNo > 0)
            {
                await PosPlusUpdate(invoiceNo);

                if (GlobalInfo.CompanyInfo.AutoPrintPos)
                {
                    await _printServices.Print80(invoiceNo, SupportedPrint.Invoice);
                }
            }



            // Gift-card refunds create the new card from the data captured in OpenPayemntPopUp,
            // then pause three seconds before refreshing.
            if (this.PaymentId == 7 || this.PaymentId == 14)
            {
                await CreateGiftCardAndSendToSale();
                await Task.Delay(3000);
            }

            // Re-running the search reloads the header and its lines, so items just credited now
            // show as not creditable.
            await SearchHeader();

            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            GiftCard = new GiftCardModel();
        }
        /// <summary>
        /// Card refund through the local gateway. It records a terminal transaction, starts the
        /// refund, polls status and result, confirms, and saves the credit only after a confirmed
        /// OK.
        /// </summary>
        async Task PayWithDALVARIOGateway(decimal _dankort, DateTime invoiceDate)
        {
            try
            {
                int _transactionNo = 0;
                // The id is the application id, the invoice date's default string form and a
                // counter that is always 0, so it repeats for the same date text.
                string? transactionId = GlobalInfo.ComputerDal.ApplicationId.ToString() + "-" + invoiceDate.ToString() + "-" + _transactionNo.ToString();
                var terminalTransaction = await _addData.TerminalTransactionAsync(transactionId, _dankort);
                            
                var switchIoGsaApi = new SwitchIoGsaApi();

                this.Dispatcher.Invoke(() =>
                {
                    vexelPayDialogBox.Status = "Start transaction...";
                    vexelPayDialogBox.StackPanelCancelAndProgressBarVisibility = Visibility.Visible;
                    vexelPayDialogBox.CardAnimationContainer.Visibility = Visibility.Collapsed;
                    vexelPayDialogBox.CancelButtonVisibility = Visibility.Collapsed;
                    vexelPayDialogBox.DialogHost.IsOpen = true;
                    vexelPayDialogBox.IsBtnClicked = false;
                    vexelPayDialogBox.CancelButtonVisibility = Visibility.Visible;
                    vexelPayDialogBox.TransactionType = "REFUND";
                    vexelPayDialogBox.Uti = transactionId;
                    vexelPayDialogBox.Amount = _dankort.ToString("N2");
                });

                var _correlationId = Guid.NewGuid().ToString();

                // Hundredths again. Example: 49.95 becomes 4995.
                int amount = TryParse.ReturnIntFromText(_dankort.ToString("0.00").Replace(",", "").Replace(".", ""));

                var switchIoGsaPaymentData = new SwitchIoGsaApi.SwitchIoGsaPaymentData
                {
                    Amount = amount,
                    TransactionId = transactionId
                };

                var statusCode = await switchIoGsaApi.StartTransactionAsync(switchIoGsaPaymentData, true);
                var startTime = DateTime.Now;


                if (statusCode == 200)
                {
                    // All waiting loops share one one-minute budget measured from the start call.
                    // Status polling stops on "Finished" or "Not found".
                    while (DateTime.Now - startTime < TimeSpan.FromMinutes(1))
                    {
                        var result = await switchIoGsaApi.GetTransactionStatusAsync(transactionId!);
                        vexelPayDialogBox.Status = result.Status;

                        if (result.Status == "Finished" || result.Status == "Not found")
                        {
                            break; 
                        }

                        await Task.Delay(500);
                    }

                    var resultJson = await switchIoGsaApi.GetTransactionResultAsync(transactionId!);

                    // Re-reads the result without any pause until it carries a TransactionId or
                    // the budget runs out.
                    while (string.IsNullOrWhiteSpace(resultJson.TransactionId) && DateTime.Now - startTime < TimeSpan.FromMinutes(1))
                    {
                        resultJson = await switchIoGsaApi.GetTransactionResultAsync(transactionId!);
                    }

                    vexelPayDialogBox.Status = resultJson?.ResponseCode ?? "";

                    // Only a response code of "OK" followed by a confirmed confirmation leads to
                    // CreditFunc; anything else only re-reads the result.
                    if (resultJson != null && resultJson.ResponseCode == "OK")
                    {
                        var confirmationResult = await switchIoGsaApi.ConfirmTransactionAsync(transactionId!, true);

                        while (confirmationResult == null && DateTime.Now - startTime < TimeSpan.FromMinutes(1))
                        {
                            confirmationResult = await switchIoGsaApi.ConfirmTransactionAsync(transactionId!, true);

                            await Task.Delay(500);
                        }

                        if (confirmationResult != null && confirmationResult.isConfirmed)
                        {
                            resultJson = await switchIoGsaApi.GetTransactionResultAsync(transactionId!);

                            vexelPayDialogBox.Status = "Transaction Approved";

                            await CreditFunc(JsonConvert.SerializeObject(resultJson), resultJson.Conto, transactionId!, invoiceDate);
                        }
                        else
                        {
                            resultJson = await switchIoGsaApi.GetTransactionResultAsync(transactionId!);
                        }
                    }

                    // The stored terminal transaction is updated with the final response code
                    // whether or not the refund was approved.
                    await _updateData.TerminalTransactionAsync(terminalTransaction.Id, resultJson.ResponseCode);

                    this.Dispatcher.Invoke(() =>
                    {
                        vexelPayDialogBox.DialogHost.IsOpen = false;
                    });
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(_ = nameof(CreditInvoice_Click), nameof(InvoiceView), ex.Message);

                vexelPayDialogBox.DialogHost.IsOpen = false;
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }

        }

        /// <summary>
        /// Card refund through the cloud gateway. The refund is cancellable from the dialog, and
        /// the credit is saved only when the outcome is approved.
        /// </summary>
        async Task PayWithDALVARIOGatewayCloud(decimal _dankort, DateTime invoiceDate)
        {
            int _transactionNo = 0;

            // Uses the absolute value in hundredths. Example: -12.30 becomes 1230.
            int safeAmountCents = TryParse.ReturnIntFromText(Math.Abs(_dankort).ToString("0.00").Replace(",", "").Replace(".", ""));
            string _transactionId = GlobalInfo.ComputerDal.ApplicationId + "-" + invoiceDate + "-" + _transactionNo;
            if (string.IsNullOrWhiteSpace(_transactionId))
                return;

            Dispatcher.Invoke(() =>
            {
                vexelPayDialogBox.Status = "Start transaction...";
                vexelPayDialogBox.StackPanelCancelAndProgressBarVisibility = Visibility.Visible;
                vexelPayDialogBox.CardAnimationContainer.Visibility = Visibility.Collapsed;
                vexelPayDialogBox.DialogHost.IsOpen = true;
                vexelPayDialogBox.IsBtnClicked = false;

                vexelPayDialogBox.CancelButtonVisibility = Visibility.Visible;

                vexelPayDialogBox.TransactionType = "REFUND";
                vexelPayDialogBox.Uti = _transactionId;
                vexelPayDialogBox.Amount = _dankort.ToString("N2");
            });

            // Maps the company country to the numeric code passed with the refund; the euro
            // countries share one code, and Britain, Kuwait and any other country leave it 0.
            int numericCode = 0; // default
            switch (GlobalInfo.CompanyInfo.CountryId)
            {
                case (int)SupportedCountries.Denmark:
                    numericCode = 208;
                    break;
                case (int)SupportedCountries.Sweden:
                    numericCode = 752;
                    break;
                case (int)SupportedCountries.Norway:
                    numericCode = 578;
                    break;
                case (int)SupportedCountries.Germany:
                case (int)SupportedCountries.Finland:
                case (int)SupportedCountries.France:
                case (int)SupportedCountries.Netherlands: // Euro
                    numericCode = 978;
                    break;
                case (int)SupportedCountries.Britain:
                    break;
                case (int)SupportedCountries.Kuwait:
                    break;
            }

            // A one-element array that carries the same id, amount and code alongside the separate
            // arguments.
            var helper = new[]
            {
                new { transactionId = _transactionId, amount = safeAmountCents, numericCode }
            };

            using var saleCts = new CancellationTokenSource();
            using var monitorStopCts = new CancellationTokenSource();

            // Every 50 ms the watcher checks the dialog. A click on cancel, or the cancel button
            // becoming hidden, cancels the refund token. It stops once the refund call returns.
            var monitorTask = Task.Run(async () =>
            {
                while (!monitorStopCts.IsCancellationRequested)
                {
                    if (vexelPayDialogBox.IsBtnClicked || vexelPayDialogBox.CancelButtonVisibility == Visibility.Collapsed)
                    {
                        saleCts.Cancel();
                        break;
                    }
                    try { await Task.Delay(50, monitorStopCts.Token); }
                    catch (OperationCanceledException) { break; }
                }
            });

            SwitchioSaleOutcome outcome;
            try
            {
                outcome = await SwitchioSaleService.RefundAsync(
                    safeAmountCents,
                    numericCode,
                    _transactionId,
                    helper,
                    onStatus: status => Dispatcher.Invoke(() => vexelPayDialogBox.Status = status),
                    saleCts.Token);
            }
            finally
            {
                // The monitor is stopped and awaited even when the refund call throws, so it never
                // outlives this method.
                monitorStopCts.Cancel();
                await monitorTask;
            }

            // Approved outcomes save the credit with the serialized result. A cancelled outcome
            // does nothing, and other failures are passed to IsRetryable before the dialog closes.
            if (outcome.Approved)
            {
                await CreditFunc(
                    JsonConvert.SerializeObject(outcome.Result),
                    outcome.Result.Conto,
                    _transactionId,
                    invoiceDate);
            }
            else if (!outcome.Cancelled)
            {
                SwitchioSaleService.IsRetryable(outcome);
            }

            Dispatcher.Invoke(() => vexelPayDialogBox.DialogHost.IsOpen = false);
        }

        /// <summary>
        /// Outside Sweden or without PosPlus it returns true at once. Otherwise the return is
        /// registered with PosPlus before any refund, and false stops the credit.
        /// </summary>
        async Task<bool> PosPlusAddInvoice(int headerId, DateTime invoiceDate, List<SaleLineModel> lines)
        {
            if (GlobalInfo.CompanyInfo.CountryId != (int)SupportedCountries.Sweden || !GlobalInfo.CompanyInfo.Computer.IsPosPlusActive)
            {
                return true;
            }

            var _httpResponseModel = await _posPlusApi.IsApiAvailableAsync();

            if (!_httpResponseModel.IsSuccessStatusCode)
            {
                new MessageBoxCustom("PosPlus is not available: " + _httpResponseModel.StatusCode, MessageType.Warning, MessageButtons.Ok).ShowDialog();
                return false;
            }

            try
            {
                // Sets the shared timestamp that CreditFunc reuses for this credit on the PosPlus
                // path.
                creditInvoiceDate = await _getData.DataBaseGetDateTimeNowAsync();

                if (creditInvoiceDate.Year == 1900)
                {
                    new MessageBoxCustom("Computer datetime is wrong!", MessageType.Error, MessageButtons.OkCancel).ShowDialog();
                    return false;
                }

                var posPlusHeader = await _addData.PosPlusSaleHeaderAsync(this.creditInvoiceDate);
                posPlusSaleHeaderId = posPlusHeader.Id;

                // Posts the ticked lines under the new header's receipt number with the original
                // sale date; the response is stored before its status is checked, so failures are
                // kept too.
                HttpResponseModel response = await _posPlusApi.PostTransactionAsync(posPlusHeader.ReceiptNumber, lines, invoiceDate, true);

                var result = response.Content;

                await _updateData.PosPlusSaleHeaderResponseAsync(posPlusHeader.Id, result);

                if (!response.IsSuccessStatusCode)
                {
                    new MessageBoxCustom("_Unable to contact Srv4pos server. [Try again]/[Cancel purchase]", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(PosPlusAddInvoice), nameof(InvoiceView), ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Links the PosPlus header created for this credit to the saved invoice number; it does
        /// nothing outside the Swedish PosPlus setup.
        /// </summary>
        async Task PosPlusUpdate(int invoiceNo)
        {
            if (GlobalInfo.CompanyInfo.CountryId != (int)SupportedCountries.Sweden || !GlobalInfo.CompanyInfo.Computer.IsPosPlusActive)
            {
                return;
            }

            try
            {
                await _updateData.PosPlusSaleHeaderIdAsync(posPlusSaleHeaderId, invoiceNo);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(PosPlusUpdate), nameof(InvoiceView), ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Opens the refund-method picker and applies the choice to the payment fields. Returns
        /// false when the picker is cancelled or the choice is not allowed.
        /// </summary>
        bool OpenPayemntPopUp()
        {
            var paymentWindow = new PaymentWindow(2);

            if (paymentWindow.ShowDialog() != true)
            {
                return false;
            }

            // Choosing a non-revenue payment is refused when the invoice contains a gift-card
            // payment line.
            if (GlobalInfo.ActivePayments.Any(x => x.Id == paymentWindow.PaymentResult.Id && !x.IsRevenue) && SaleLines.Any(X => X.ItemNumber == (int)SupportedSaleItems.GiftCardPayment))
            {
                new MessageBoxCustom("Cannot return invoice contains Gift card!", MessageType.Error, MessageButtons.Ok).ShowDialog();
                return false;
            }

            GiftCard = new GiftCardModel();

            PaymentId = paymentWindow.PaymentResult.Id;

            // Id 0 refunds everything in cash. Ids 7 and 14 also book cash and capture the new
            // card's number, expiry and amount. Any other id refunds everything to that payment
            // and shows its name on the card label.
            if (paymentWindow.PaymentResult.Id == 0)
            {
                Kontant = Amount;
                Dankort = 0;
                TextBlockKontant.Visibility = Visibility.Visible;
            }
            else if (paymentWindow.PaymentResult.Id == 7 || paymentWindow.PaymentResult.Id == 14)
            {
                Kontant = Amount;
                TextBlockKontant.Visibility = Visibility.Visible;

                if (!string.IsNullOrWhiteSpace(paymentWindow.PaymentResult.GiftCardNo))
                {
                    GiftCard.Number = paymentWindow.PaymentResult.GiftCardNo;
                    GiftCard.ExpirationDate = paymentWindow.PaymentResult.GiftCardExpirationDate;
                    GiftCard.Amount = Amount.ToString();
                }
            }
            else
            {
                Dankort = Amount;
                Kontant = 0;
                TextBlockDankort.Text = paymentWindow.PaymentResult.Name;
            }

            return true;
        }

        /// <summary>
        /// Starts a refund on the file-based terminal with the amount in hundredths. Example: 75.00
        /// becomes "7500". Nothing is sent when the card text box shows zero.
        /// </summary>
        private void CallDankort(string transactionType, decimal _dankort)
        {
            try
            {
                if (_dankort < 0)
                {
                    _dankort = _dankort * decimal.MinusOne;
                }

                string cents = (_dankort).ToString("0.00").Replace(".", "").Replace(",", "");

                if (TryParse.Return2DecimalFromText(textBoxDankort.Text) != 0)
                {
                    point.StartTransaction(transactionType, cents);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(CallDankort), nameof(InvoiceView), ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private void Grid_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+L opens the text editor for this view's "CreditInvoice" texts.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.L)
                {
                    LanguageView languageView = new LanguageView("CreditInvoice", "InvoiceView");
                    languageView.Show();
                }
            }
        }

        /// <summary>
        /// Writes the shown lines to "{headerId}.csv" in a chosen folder, separated by semicolons.
        /// A cancelled folder dialog leaves SelectedPath empty and shows an error.
        /// </summary>
        private void btnExportCSV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string path = "";
                System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                folderBrowserDialog.ShowDialog();

                path = folderBrowserDialog.SelectedPath + "\\" + SelectedSaleHeader.Id.ToString() + ".csv";

                if (string.IsNullOrEmpty(folderBrowserDialog.SelectedPath))
                {
                    new MessageBoxCustom("Error", MessageType.Error, MessageButtons.Ok).ShowDialog(); return;
                }
                else if (SaleLines.Count() > 0)
                {
                    StringBuilder csv = new StringBuilder();
                    string separator = ";";

                    csv.AppendLine("Quantity" + separator + "Barecode" + separator + "amount" + separator + "Description");

                    foreach (var line in SaleLines)
                    {
                        csv.AppendLine(line.Quantity.ToString() + separator + line.Barcode + separator + line.PriceAsIs + separator + line.Description);
                    }

                    File.WriteAllText(path, csv.ToString());
                    new MessageBoxCustom("Saved on: " + path, MessageType.Info, MessageButtons.Ok).ShowDialog();
                }
                else
                {
                    new MessageBoxCustom("No result", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                }

            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(_ = nameof(btnExportCSV_Click), nameof(InvoiceView), ex.Message);

                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private async void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            this.reseiverEmail.Text = SelectedSaleHeader.CustomerEmail;
            this.reseiverEmailDialog.IsOpen = true;
        }

        /// <summary>
        /// Builds the invoice PDF and mails it with the configured invoice email text, adding the
        /// invoice id to the subject. An empty file path sends nothing, and the busy dialog always
        /// closes in finally.
        /// </summary>
        private async void btnSendEmail_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this.reseiverEmail.Text))
            {
                try
                {
                    reseiverEmailDialog.IsOpen = false;
                    this.Dispatcher.Invoke(() =>
                    {
                        sendingEmailDialogBox.DialogHost.IsOpen = true;
                    });

                    var file = await _printServices.CreateSaleInvoicePDF(SelectedSaleHeader.Id, SupportedPrint.Invoice);

                    if (!string.IsNullOrWhiteSpace(file))
                    {
                        List<string> path = new List<string>();
                        path.Add(file);
                        var emailTexts = GlobalInfo.EmailTexts.FirstOrDefault(x => x.Id == (int)SupportedEmailText.CustomerInvoiceEmail);
                        await _emailService.Email_send(this.reseiverEmail.Text, path, emailTexts.EmailBody, emailTexts.EmailSubject + " " + SelectedSaleHeader.Id.ToString());
                    }

                    this.reseiverEmail.Text = "";
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog(nameof(btnSendEmail_Click), nameof(InvoiceView), ex.Message);
                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                }
                finally
                {
                    sendingEmailDialogBox.DialogHost.IsOpen = false;
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.reseiverEmailDialog.IsOpen = false;
        }

        /// <summary>
        /// The old watcher is stopped and disposed before a new one is made, so only one Changed
        /// handler is ever attached. The filter watches "svar.txt" in the configured folder.
        /// </summary>
        private void StartFileWatcher()
        {
            StopFileWatcher();
            watchanswer.Dispose();
            watchanswer = new FileSystemWatcher();
            watchanswer.Path = GlobalInfo.VeriFonePointWareFolder;
            watchanswer.NotifyFilter = NotifyFilters.LastWrite
                                    | NotifyFilters.LastAccess
                                    | NotifyFilters.DirectoryName
                                    | NotifyFilters.FileName;
            watchanswer.Filter = "svar.txt";
            watchanswer.Changed += OnAnswerChanged;
            watchanswer.EnableRaisingEvents = true;
        }

        private void StopFileWatcher()
        {
            watchanswer.EnableRaisingEvents = false;
            watchanswer.Changed -= OnAnswerChanged;
        }

        /// <summary>
        /// Reads up to 100000 bytes of the answer file with shared access so the terminal can keep
        /// writing. Locked-file IO errors are logged and other exceptions ignored, so a later
        /// change event can try again.
        /// </summary>
        private void OnAnswerChanged(object source, FileSystemEventArgs e)
        {
            byte[] data = new byte[100000];

            try
            {
                if (e.FullPath.ToLower() == GlobalInfo.VeriFoneSvarFile.ToLower())
                {
                    var fs = new System.IO.FileStream(GlobalInfo.VeriFoneSvarFile, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.ReadWrite);

                    fs.Read(data, 0, 100000);
                    fs.Close();

                    // Content starting with '0' stops the watcher before crediting, so later
                    // writes to the file cannot save the credit twice. Any other content leaves
                    // the watcher running.
                    if (System.Text.Encoding.ASCII.GetString(data).ToString().StartsWith("0"))
                    {
                        StopFileWatcher();
                        this.Dispatcher.Invoke(async () =>
                        {
                            var invoiceDate = await _getData.DataBaseGetDateTimeNowAsync();

                            await CreditFunc(string.Empty, string.Empty, "", invoiceDate);
                        });
                    }
                }
            }
            catch (System.IO.IOException ex)
            {
                GlobalInfo.WriteLog(nameof(OnAnswerChanged), nameof(InvoiceView), ex.Message);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Ignored unless the terminal dialog is open. The failure is printed and the dialog stays
        /// open.
        /// </summary>
        private void GetTransactionFailureResult(TransactionFailureResult transactionFailureResult)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (!verifoneDialogBox.DialogHost.IsOpen)
                {
                    return;
                }

                _printServices.TerminalPrint(null, transactionFailureResult, null);
            });
        }
        /// <summary>
        /// Copies each plain-text display message into the dialog while it is open; text containing
        /// "cancelled" in any case closes it.
        /// </summary>
        private void GetDisplaydisplayRequest(DisplayRequestData displayRequestData)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (!verifoneDialogBox.DialogHost.IsOpen)
                {
                    return;
                }

                foreach (DisplayOutput displayOutput in displayRequestData.DisplayOutput)
                {
                    var displayOutputContent = displayOutput.Content;
                    var format = displayOutputContent.Format;
                    if (format == DisplayFormatType.PlainText)
                    {
                        var content = displayOutputContent.Text;
                        string terminalDisplayString = content.PlainText;

                        verifoneDialogBox.tbTerminalDisplayMessage.Text = terminalDisplayString;

                        if (content.PlainText.ToLower().Contains("cancelled"))
                        {
                            this.Dispatcher.Invoke(() =>
                            {
                                verifoneDialogBox.DialogHost.IsOpen = false;
                            });
                        }
                    }
                }
            });
        }
        /// <summary>
        /// Handles only refund results. It saves the credit with the first receipt's text, the card
        /// brand and the terminal transaction id, then closes the dialog.
        /// </summary>
        private void GetTransactionResult(TransactionResult transactionResult)
        {
            this.Dispatcher.Invoke(async () =>
            {
                if (transactionResult.TransactionType == TransactionType.Refund)
                {
                    string dankortInfo = transactionResult.Receipts[0]?.Content.Text.PlainText;
                    string cardScheme = transactionResult.PaymentInstrumentData.CardData.PaymentBrand;

                    var invoiceDate = await _getData.DataBaseGetDateTimeNowAsync();


                    await CreditFunc(dankortInfo, cardScheme, transactionResult.TerminalTransactionId.Id, invoiceDate);
                    verifoneDialogBox.DialogHost.IsOpen = false;
                }
            });
        }

        /// <summary>
        /// Ticks or unticks only lines that can be credited; other lines keep their state.
        /// </summary>
        private void CheckBoxAllItem_Click(object sender, RoutedEventArgs e)
        {
            if (checkBoxAllItem.IsChecked.GetValueOrDefault())
            {
                SaleLines.Where(x => x.CanCredit).Update(x => x.IsItemIncluded = true);
            }
            else
            {
                SaleLines.Where(x => x.CanCredit).Update(x => x.IsItemIncluded = false);

            }

            GetPaymentDetails();
        }

        
        /// <summary>
        /// Checks run in order and stop at the first failure. An empty selection returns false
        /// silently; the others explain themselves. Validation against earlier credits uses the
        /// database records, not the on-screen flags.
        /// </summary>
        private async Task<bool> Validate()
        {
            if (SaleLines.Where(x => x.IsItemIncluded).Count() == 0)
            {
                return false;
            }

            if (SaleLines.Any(X => X.ItemNumber == (int)SupportedSaleItems.GiftCardPayment))
            {
                // An invoice with a gift-card payment can only be returned whole, so any unticked
                // line blocks the credit.
                if (SaleLines.Any(x => !x.IsItemIncluded))
                {
                    new MessageBoxCustom("_Invoice contains gift card payment, therefor you cannot return part of this invoice, you can only return all items in this invoice!", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    return false;
                }
            }

            if ((await _getData.LagerStatusStartEndAsync()).IsOpen)
            {
                new MessageBoxCustom("Inventory is open, Please close the inventory to be able to return items", MessageType.Error, MessageButtons.Ok).ShowDialog();
                return false;
            }

            if (!Pos_dk.SAFT.DigitalSignature.ValidateCertificate())
            {
                return false;
            }

            // A closed register also switches the global sale icon to the lock before warning.
            if (!(await _getData.KasseAfstemningStatusAsync()).Status)
            {
                GlobalInfo.SaleStartEndIcon = "LockOutline";
                new MessageBoxCustom("_The box is closed, you have open it, then you will be able to return this invoice", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                return false;
            }

            #region check fo gift card

            List<SaleLineModel> SaleLinesCreditItems = await _getData.SaleLinesCreditItemsAsync(SelectedSaleHeader.Id);

            foreach (SaleLineModel item in SaleLines.Where(x => x.IsItemIncluded && !x.IsComment))
            {
                if (item.ItemNumber == (int)SupportedSaleItems.GiftCard)
                {
                    // The check runs on the whole header each time a gift-card item is ticked.
                    var giftcardValidation = await _getData.GiftCardRefundValidationAsync(SelectedSaleHeader.Id);

                    if (!giftcardValidation)
                    {
                        new MessageBoxCustom("_The return items contains a Gift card: " + item.Kommentar + ", which already used for payment therefor it cannot be returned!", MessageType.Error, MessageButtons.Ok).ShowDialog();
                        return false;
                    }
                }

                var SaleLinesCreditItemsMatch = SaleLinesCreditItems.FirstOrDefault(x => x.ItemId == item.ItemId && x.DecimalPriceAsIs == item.DecimalPriceAsIs);

                if (SaleLinesCreditItemsMatch?.CreditQuantity!= 0 && SaleLinesCreditItemsMatch?.Quantity- SaleLinesCreditItemsMatch?.CreditQuantity == 0)
                {
                    new MessageBoxCustom("_The item: " + item.Description + ", has already been returned, so it cannot be returned again ", MessageType.Error, MessageButtons.Ok).ShowDialog();
                    return false;
                }

                // Ticked quantities of the same item and PriceWithTax are summed and compared with
                // what remains uncredited. Example: 5 sold and 3 credited with 3 ticked gives 3 >
                // 2, so the message offers at most 2. With no credit record the comparison is null
                // and passes.
                int selectedQyt = SaleLines.Where(x => x.ItemId == item.ItemId && x.IsItemIncluded && x.PriceWithTax == item.PriceWithTax).Sum(x => x.Quantity);

                if (selectedQyt > (SaleLinesCreditItemsMatch?.Quantity - SaleLinesCreditItemsMatch?.CreditQuantity))
                {
                    new MessageBoxCustom(String.Format("_You can return a maximum {0} of {1} with price {2}", (SaleLinesCreditItemsMatch.Quantity - SaleLinesCreditItemsMatch.CreditQuantity), item.Description, TryParse.NumberFormat(item.DecimalPriceAsIs)), MessageType.Error, MessageButtons.Ok).ShowDialog();
                    return false;
                }
            }
            #endregion

            return true;
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            gbDate.Visibility = Visibility.Collapsed;
        }

        private void btnCloseSearchListPopUp_Click(object sender, RoutedEventArgs e)
        {
            ListVisibility = Visibility.Collapsed;
            tbSearch.Focus();
        }

        /// <summary>
        /// Prints one ZPL exchange label per unit for each ticked non-offer line. The barcode
        /// "r{invoiceId}i{itemNumber}i{cents}" is the form ValidReturnLabel reads back.
        /// </summary>
        private void BtnReturnLabel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DateTime dt = SelectedSaleHeader.Date;
                string returnByData = "";

                // A fixed deadline is used only while it is in the future; otherwise the sale date
                // plus the configured number of days; with neither set, printing is refused.
                if (GlobalInfo.CompanyInfo.RefundDeadline != null && GlobalInfo.CompanyInfo.RefundDeadline > DateTime.Today)
                {
                    returnByData = ((DateTime)GlobalInfo.CompanyInfo.RefundDeadline).ToString("dd.MM.yy");
                }
                else if (GlobalInfo.CompanyInfo.NumberOfRefundDates > 0)
                {
                    returnByData = dt.AddDays(GlobalInfo.CompanyInfo.NumberOfRefundDates).ToString("dd.MM.yy");
                }
                else
                {
                    new MessageBoxCustom("Please set the return deadline in the settings before printing the label.", MessageType.Error, MessageButtons.Ok).ShowDialog();
                    return;
                }

                if (SelectedSaleHeader?.Id  > 0)
                {
                    foreach (SaleLineModel item in SaleLines.Where(x => x.IsItemIncluded && !x.IsOffer))
                    {
                        // The price is in cents. A discount row right after the item is spread per
                        // unit with integer division. Example: 100.00 with quantity 2 and a -30.00
                        // discount gives 10000 + (-3000 / 2) = 8500, read back as 85.00.
                        var t = (long)(TryParse.Return2DecimalFromText(item.PriceAsIs) * 100);

                        var offerCheck = SaleLines.FirstOrDefault(x => x.Id == item.Id + 1);
                        if (offerCheck?.Id > 0 && offerCheck.IsOffer)
                        {
                            t += (long)(TryParse.Return2DecimalFromText(offerCheck.PriceAsIs) * 100) / item.Quantity;
                        }

                        // A net price below zero cannot be encoded, so that line is reported and
                        // skipped while the remaining lines still print.
                        if (t < 0)
                        {
                            new MessageBoxCustom($"BYTTEMÆRKE kan ikke udskrives for varen {item.Description}, da varen er på tilbud. Når rabatten fjernes fra prisen, bliver beløbet negativt: {t}", MessageType.Error, MessageButtons.Ok).ShowDialog();
                            continue;
                        }

                        // Passed 250 as the resolution, which MakeEasyZpl uses for every mm-to-dot
                        // conversion.
                        string normalZpl = MakeEasyZpl("BYTTEMÆRKE", GlobalInfo.CompanyInfo.Navn, "r" + SelectedSaleHeader.Id.ToString() + "i" + item.ItemNumber + "i" + t.ToString(),
                                                item.Description, "Byttes inden: " + returnByData, 250);

                        

                        for (int i = 0; i < item.Quantity; i++)
                        {
                            Pos_dk.Services.Print.Zebra.RawPrinter.SendZpl(normalZpl);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Converts text to the controller’s UTF-8 field syntax (e.g. "_C3_98").
        /// Use ^FH with single underscore and ^CI28 for UTF-8.
        /// </summary>
        static string ToZplUtf8Hex(string s)
        {
            // Every byte is escaped, ASCII included, so "AB" becomes "_41_42" and a field grows to
            // three characters per byte; null prints as an empty field.
            if (s == null) s = string.Empty;
            var bytes = new System.Text.UTF8Encoding(false).GetBytes(s);
            var sb = new System.Text.StringBuilder(bytes.Length * 3);
            foreach (var b in bytes)
                sb.Append('_').Append(b.ToString("X2")); // single underscore
            return sb.ToString();
        }

        /// <summary>
        /// title:    first line
        /// title2:   second line (smaller)
        /// barcode:  printed as CODE128
        /// name:     product name (UTF-8 safe)
        /// date:     "Byttes inden: dd.MM.yy"
        /// dpi:      printer resolution in dots per inch
        /// </summary>
        string MakeEasyZpl(string title, string title2, string barcode, string name, string date, int dpi = 203)
        {
            // --- helpers -------------------------------------------------------------
            int D(double mm) => (int)Math.Round(mm * dpi / 25.4);

            // --- label & margins ----------------------------------------------------
            double W = GlobalInfo.CompanyInfo.Computer.LabelWidth;
            // Label size and left margin come from the computer's settings, in millimetres.
            double H = GlobalInfo.CompanyInfo.Computer.LabelHeight;
            double X = GlobalInfo.CompanyInfo.Computer.LabelMarginX;
            double Y = 0;

            // D converts millimetres to dots. Example at 250 dpi: 4.0 mm gives round(4 * 250 /
            // 25.4) = round(39.37) = 39 dots.
            int PW = D(W);
            int LL = D(H);
            int LH_X = D(X);
            int LH_Y = D(Y);

            int safeX = D(1.5);                  // text indent

            // The text box width is at least 16 dots, even on a label too narrow for the indents.
            int textWidth = Math.Max(16, PW - 2 * safeX);   // avoid overlaps

            // Vertical layout (in dots)
            int y = D(4.0);     // start Y position for first text
            int h2 = D(2.8);     // line height/size, first title
            int hSmall = D(2.8);     // line height/size, second title
            int hText = D(2.8);     // line height/size, name
            int hDate = D(4.0);     // line height/size, date
            int gap = D(1.0);     // gap between rows
            int HB = D(H * 0.2);   // barcode height (dots)

            // --- build ZPL ------------------------------------------------------------
            var zpl = new System.Text.StringBuilder();
            zpl.AppendLine("^XA");           // start format
            zpl.AppendLine("^MNY");        // media tracking: gap/notch
            zpl.AppendLine("^MMT");        // tear-off
            zpl.AppendLine("^PR3");        // print rate
            zpl.AppendLine("^PQ1");
            zpl.AppendLine("^LS0");        // label shift 0
            zpl.AppendLine("^LT0");
            zpl.AppendLine("^CI28");         // UTF-8 code page (we also hex-encode fields)
            zpl.AppendLine($"^PW{PW}");      // PrintWidth (dots)
            zpl.AppendLine($"^LL{LL}");      // LabelLength (dots)
            zpl.AppendLine($"^LH{LH_X},{LH_Y}");

            string bc = (barcode ?? "").Trim();
            bool looksNumeric = !string.IsNullOrEmpty(barcode) && barcode.All(char.IsDigit);
            bool isEan13 = looksNumeric && (bc.Length == 12 || bc.Length == 13);

            #region "Below"
            // Text 1
            zpl.AppendLine($"^FO{safeX},{y}^A0N,{h2},{h2},0,Z^FB{textWidth},2,0,L,0^FH^FD{ToZplUtf8Hex(title)}^FS");
            // The fixed dot offsets here and below (-10, -12, +25) do not scale with dpi, so the
            // spacing between rows changes with printer resolution.
            y += h2 + gap - 10;

            //Text2
            zpl.AppendLine($"^FO{safeX},{y}^A0N,{hSmall - 5},{hSmall - 5},0,Z^FB{textWidth},2,0,L,0^FH^FD{ToZplUtf8Hex(title2)}^FS");
            y += -12 + h2 + gap;

            // Barcode (CODE128), module width=1, ratio=3, height=HB, readable text font
            zpl.AppendLine($"^FO{safeX + 10},{y}" + $"^BY1,3,{HB}" + $"^A0N,{D(2.2)},{D(2.2)}" + $"^BCN,{HB},Y,N,N" + "^FD" + barcode + "^FS");
            y += HB + D(4.0) - 10;

            //Text3
            zpl.AppendLine($"^FO{safeX},{y}^A0N,{hText - 8},{hText - 8},0,Z^FB{textWidth},2,0,L,0^FH^FD{ToZplUtf8Hex(name)}^FS");
            y += 25;

            //Text4
            zpl.AppendLine($"^FO{safeX},{y}^A0N,{hDate - 10},{hDate - 15}^FB{textWidth},1,0,L,0^FD{date}^FS");

            zpl.AppendLine("^XZ"); // end format
            #endregion



            return zpl.ToString();
        }

        /// <summary>
        /// Creates the gift card chosen during the refund and hands it on through Messenger. It
        /// requires an empty validation message and an identity not yet used by any item; any
        /// failure returns false after a message.
        /// </summary>
        private async Task<bool> CreateGiftCardAndSendToSale()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(await gf.GiftCardValidation(GiftCard)))
                {
                    var card = await _getData.ItemByIdentityAsync(GiftCard.Number);

                    if (card.Id == 0)
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

                        if (await _addData.GiftCardHeaderAsync(GiftCard) > 0)
                        {
                            Messenger.Send(GiftCard);
                            GiftCard = new GiftCardModel();
                            return true;
                        }
                        else
                        {
                            new MessageBoxCustom("Card id is already in use", MessageType.Error, MessageButtons.Ok).ShowDialog();
                        }
                    }
                    else
                    {
                        new MessageBoxCustom("Card id is already in use", MessageType.Error, MessageButtons.Ok).ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog(nameof(CreateGiftCardAndSendToSale), nameof(GiftCardView), ex.Message);

                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }

            return false;
        }
        /// <summary>
        /// Toggles the line's inclusion itself and marks the click handled, so ticking a box
        /// recalculates the totals without changing the grid's row selection.
        /// </summary>
        private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Controls.CheckBox checkBox)
            {
                if (checkBox.DataContext is SaleLineModel saleLine)
                {
                    saleLine.IsItemIncluded = !saleLine.IsItemIncluded;
                    GetPaymentDetails();
                    // Mark the event as handled to prevent the row selection
                    e.Handled = true;
                }
            }
        }

        private async void btnPrintOrderWithLocation80mm_Click(object sender, RoutedEventArgs e)
        {
            await _printServices.PrintLocationItemList80mm(SelectedSaleHeader.Id, SupportedPrint.Invoice);
        }
        private async void btnPrintOrderWithLocationA4_Click(object sender, RoutedEventArgs e)
        {
            await _printServices.PrintLocationItemListA4(SelectedSaleHeader.Id, SupportedPrint.Invoice);
        }

        /// <summary>
        /// Rejects typed input containing any non-digit character.
        /// </summary>
        private void NumericTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Check if the new input is not a numeric character
            e.Handled = !e.Text.All(char.IsDigit);
        }
    }
}
