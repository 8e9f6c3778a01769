/*
 * Drives the settings screen: the view is its own DataContext, loads every setting once when it is
 * first shown, and writes the settings back on save. LoadDataAsync runs on the first Loaded event
 * and disables the control while it fills named controls and bound properties. It loads taxes, the
 * company row, this computer's row, the card terminal record, accounts, countries, payment lists
 * and accounting options. SaveCompanyInfo reads the company and computer rows again and copies the
 * form values onto them. It then stores them with the terminal record and the default tax,
 * refreshes the global company info and evicts the cached sale views so they are rebuilt. The main
 * Save button runs SaveCompanyInfo, then the terminal pairing save, then the account-number save;
 * other buttons save mobile payment, payment terminal, web service and control unit settings on
 * their own.
 */
using Pos_dk.DBModels;
using Pos_dk.Dankort;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Repository;
using Pos_dk.View.HelperView.Table;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.Linq;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Pos_dk.Models;
using Pos_dk.Models.CashDro;
using Pos_dk.Models.WordPress;
using Pos_dk.DBModels;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using Clipboard = System.Windows.Clipboard;
using ComboBox = System.Windows.Controls.ComboBox;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using ListView = System.Windows.Controls.ListView;
using Pos_dk.Models.FlatPay;
using Pos_dk.Models.PosPlus;
using CheckBox = System.Windows.Controls.CheckBox;
using ListViewItem = System.Windows.Controls.ListViewItem;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using ItemImageModel = Pos_dk.Models.ItemImageModel;
using System.Windows.Media.Effects;
using Pos_dk.Models.Mobilepay;
using Pos_dk.Services.DALVARIO;
using Pos_dk.View.Sale;

namespace Pos_dk.View
{
    /// <summary>
    /// Interaction logic for SettingView.xaml
    /// </summary>
    public partial class SettingView : UserControl, INotifyPropertyChanged
    {
        private readonly MaterialDesignThemes.Wpf.PaletteHelper _paletteHelper = new MaterialDesignThemes.Wpf.PaletteHelper();
        /// <summary>
        /// Repository helpers shared by every load and save below; each call is awaited from
        /// UI-thread handlers, so its result is applied to controls back on the UI thread.
        /// </summary>
        private readonly UpdateData _updateData;
        private readonly GetData _getData;
        private readonly AddData _addData;
        private readonly DeleteData _deleteData;

        /// <summary>
        /// Prevents loading data more than once.
        /// </summary>
        private bool _dataLoaded;

        /// <summary>
        /// Guards against concurrent loads if Loaded fires again quickly.
        /// </summary>
        private bool _isLoading;

        /// <summary>
        /// Localized texts for this view, keyed by name; LoadDataAsync fills it under the
        /// "CompanyInfo" key before any data is read.
        /// </summary>
        private Dictionary<string, string> messageName = new Dictionary<string, string>();
        private List<CountryModel> countries;
        private CountryModel selectedCountry;
        private List<AccountantDataOptionModel> accountantDataOptions;
        /// <summary>
        /// Card transaction type kept outside any control. GetCompanyInfo fills it from the stored
        /// terminal record, RadioButton_Checked replaces it with the checked button's text, and
        /// SaveCompanyInfo writes it back as the record's Type.
        /// </summary>
        private string transActionType = string.Empty;
        private BackGroundFunctions backGroundFunctions;
        /// <summary>
        /// Starts true, so the default VAT combo is enabled. GetTaxs sets it to false as soon as
        /// any tax is flagged default, and SaveCompanyInfo writes a new default only while it is
        /// still true.
        /// </summary>
        private bool defaultTaxVisibility = true;
        /// <summary>
        /// Account rows shown by listViewAcounts. The constructor gives the list view this
        /// collection as its own DataContext, and the add and remove handlers edit the collection
        /// in place.
        /// </summary>
        private ObservableCollection<AccountModel> accountList;
        private GlobalFunctions gf;
        private List<WP_DB_WebServiceModel> wpWebServices;
        private List<PaymentModel> salePayments;
        private List<PaymentModel> purchasePayments;
        private List<TaxModel> turnoverPayments;
        private string backUpFolder = "";
        private string purchaseFolder = "";
        private ItemImageModel companyImage;
        private ObservableCollection<TaxModel> taxs;
        private TaxModel selectedTax;
        /// <summary>
        /// Minutes between backups. The property setter turns 0 into 60, so a company row that
        /// stores 0 loads as a 60-minute timer.
        /// </summary>
        private int backupTimerInMinutes;
        private int autoSignOutTimerInSeconds;
        private bool isMobilePayIntegrated;
        private bool showTextInsteadOfIcon;
        private bool isKitchenDisplayActive;
        private bool isKitchenPrinterActive;
        private bool isUpdateQuantityIfItemExists;
        private TimeSpan? autoShutdownTime;
        private MobilePayBasInfo_Model mobilePay;
        private Models.VexelPay.VexelPayModel vexelPay;
        private PosPlusBaseModel posPlusBase;
        private bool enableResizeWindow;
        private bool printOrderNo;
        private bool printAfterOrder;
        private decimal startAmount;
        private bool isPosPlusActive;
        private bool isPrintZReportFromTermial;
        private bool enableCancelButtonInDALVARIOPayement;
        private bool isDarkTheme;
        private bool doNotPrintItemsWithZeroPrice;
        private bool isShowRelatedItemsInPopupWindow;
        private bool isShowRelatedItemsTree;
        private bool isDescriptionReadOnly;
        private bool isDisableBarcodePrint;
        private bool isRestaurant;
        private int touchLineWidth;
        private int touchLineHeight;
        private int touchLineMarginRight;
        private int touchLineMarginBottom;
        private int touchHeaderWidth;
        private int touchHeaderHeight;
        private int touchHeaderMarginRight;
        private int touchHeaderMarginBottom;
        private bool isExtraItemsAlwaysVisible;
        private bool isEnableMaximizeTouchItemView;
        private bool isEnableEditItemInSaleWindow;
        private bool isUpdateTableColorInBackground;
        private bool isOpenTableViewWhenClosingTable;
        /// <summary>
        /// This flag and the next start true. Loading overwrites them only when the computer row or
        /// the company row exists, so with no row the screen shows them checked.
        /// </summary>
        private bool _AutoPrintPos = true;
        private bool isCreateItemOnSaleViewActive = true;
        private bool isVerticalSwiping;
        private bool isAddContainerNameToItemName;
        private bool isEnableTouchKeyboard;
        private int kitchenPrintTextSize;
        private bool isPrintDeletedItemInKitchen;
        private bool isExpandContainers;
        private bool isShowUnderlineInKitchen;
        private bool isAutoStartSaleInCashPayment;
        private bool isAutoStartSaleInDigitalPayment;
        private bool isPrintKitchenItemsSeparately;
        /// <summary>
        /// Accounting integration settings bound to the text boxes on the accounting tab.
        /// LoadDataAsync replaces it with the first stored row, and AccountNmuberSave_Click writes
        /// the whole object back.
        /// </summary>
        private AccountingIntegrationModel ecoomicSetting;
        private AccountantSentEmaiOptionModel selectedAccountantSentEmaiOption;
        private List<AccountantSentEmaiOptionModel> accountantSentEmaiOptions;
        private int labelHeight;
        private int labelWidth;
        private int labelMarginX;
        private int labelMarginY;
        private int thermalPrinterMarginX;
        private int numberOfRefundDates;
        private string cashGuardSerialPort;
        private string scannerSerialPort;
        private DateTime? refundDeadline;
        public IdAndNameModel selectedCashMachine;
        /// <summary>
        /// Cash machine choices. GetCompanyInfo first adds an entry with Id 0 named "Non", then the
        /// stored machines, and selects the computer's linked machine by Id.
        /// </summary>
        public List<IdAndNameModel> cashMachines;
        /// <summary>
        /// Earliest date the refund deadline picker offers, as its DisplayDateStart. It is fixed to
        /// the day the view was created.
        /// </summary>
        private DateTime minDate = DateTime.Today;
        private decimal containerWidth;
        private decimal containerHeight;
        private decimal containerButtonWidth;
        private decimal containerButtonMinHeight;
        private bool mergeInvoiceLinesInPrint;

        /// <summary>
        /// Order matters here. InitializeComponent must run first because the later steps touch
        /// named controls, and DataContext is set last so bindings resolve only once every backing
        /// collection exists.
        /// </summary>
        public SettingView()
        {
            InitializeComponent();
            _updateData = new UpdateData();
            _getData = new GetData();
            _addData = new AddData();
            _deleteData = new DeleteData();
            accountantDataOptions = new List<AccountantDataOptionModel>();
            companyImage = new ItemImageModel();
            backGroundFunctions = new BackGroundFunctions();
            gf = new GlobalFunctions();
            // Taxs is created through the property, then the field is replaced directly without a
            // notification. DataContext is assigned only at the end, so bindings see the second
            // collection.
            Taxs = new ObservableCollection<TaxModel>();
            taxs = new ObservableCollection<TaxModel>();
            selectedTax = new TaxModel();
            accountList = new ObservableCollection<AccountModel>();
            mobilePay = new MobilePayBasInfo_Model();
            vexelPay = new Models.VexelPay.VexelPayModel();
            posPlusBase = new PosPlusBaseModel();
            wpWebServices = new List<WP_DB_WebServiceModel>();
            salePayments = new List<PaymentModel>();
            purchasePayments = new List<PaymentModel>();
            turnoverPayments = new List<TaxModel>();
            ecoomicSetting = new AccountingIntegrationModel();
            accountantSentEmaiOptions = new List<AccountantSentEmaiOptionModel>();
            selectedAccountantSentEmaiOption = new AccountantSentEmaiOptionModel();
            selectedCashMachine = new IdAndNameModel();
            cashMachines = new List<IdAndNameModel>();
            // Loaded fires each time the control re-enters the visual tree, so the two flags make
            // the async load run once. _isLoading blocks a second load while one is awaited.
            // _dataLoaded is set only after LoadDataAsync completes, so a load that throws leaves
            // it false and the next Loaded tries again.
            this.Loaded += async (s, e) =>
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
            // The TSE section is collapsed in XAML and shown only on computers flagged by
            // GlobalInfo.IsTssComputer.
            if (GlobalInfo.IsTssComputer)
            {
                TSE_Expander.Visibility = System.Windows.Visibility.Visible;
            }

            // The certificate section is collapsed by default and shown only when the company's
            // CountryId is 1. The check reads the global company info as it stood when the view
            // was built.
            if (GlobalInfo.CompanyInfo.CountryId == (int)SupportedCountries.Denmark)
            {
                Skat_Expander.Visibility = System.Windows.Visibility.Visible;
            }
            // Seeds the receipt-size combo with one entry.
            // ComboBoxPrinterNameSmall_SelectionChanged later clears and refills it, with serial
            // port names when the Bluetooth printer is chosen.
            comboBoxBonSize.Items.Add("80mm");
            comboBoxWightUnit.Items.Add("(g)");
            // Item identifier options. The chosen string is stored as-is on the company row and
            // restored through SelectedValue, so a stored value outside these three leaves the
            // combo empty.
            comboBoxVarenrStegkodeModelnr.Items.Add("Varenr");
            comboBoxVarenrStegkodeModelnr.Items.Add("Modelnr");
            comboBoxVarenrStegkodeModelnr.Items.Add("Barcode");
            // Enter, F2 and F1 navigation for these text boxes. The same key also bubbles to the
            // StackPanel that has MainGrid_KeyDown in XAML, but there the sender is not a TextBox,
            // so that second call does nothing.
            this.textBoxAdresse.KeyDown += MainGrid_KeyDown;
            this.textBoxBy.KeyDown += MainGrid_KeyDown;
            this.textBoxCvrnr.KeyDown += MainGrid_KeyDown;
            this.textBoxEmail.KeyDown += MainGrid_KeyDown;
            this.textBoxHjemmeside.KeyDown += MainGrid_KeyDown;
            this.textBoxKontonr.KeyDown += MainGrid_KeyDown;
            this.textBoxpBanknavn.KeyDown += MainGrid_KeyDown;
            this.textBoxTlfnr1.KeyDown += MainGrid_KeyDown;
            this.textBoxViksomhedsnavn.KeyDown += MainGrid_KeyDown;
            this.textBoxPostnr.KeyDown += MainGrid_KeyDown;
            this.textBoxFoderObningstider.KeyDown += MainGrid_KeyDown;
            // The terminal list comes from GlobalInfo. GetCompanyInfo later selects the entry
            // whose Id matches the computer's TerminalId.
            this.comboBoxDankortTerminal.ItemsSource = GlobalInfo.Terminals;
            // listViewAcounts binds its ItemsSource to {Binding}. Giving it the account collection
            // as its own DataContext makes it list the accounts instead of inheriting the view.
            listViewAcounts.DataContext = accountList;
            this.countries = new List<CountryModel>();
            this.comboBoxP400Admin.ItemsSource = GlobalInfo.VerifoneP400AdminFunctions;

            DataContext = this;
        }
        public List<CountryModel> Countries
        {
            get { return countries; }
            set
            {
                countries = value;
                OnPropertyChanged(nameof(Countries));
            }
        }
        public CountryModel SelectedCountry
        {
            get { return selectedCountry; }
            set
            {
                selectedCountry = value;
                OnPropertyChanged(nameof(SelectedCountry));
            }
        }
        public List<AccountantDataOptionModel> AccountantDataOptions
        {
            get { return accountantDataOptions; }
            set
            {
                accountantDataOptions = value;
                OnPropertyChanged(nameof(AccountantDataOptions));
            }
        }
        /// <summary>
        /// The country can be chosen only while the global company info has no country (CountryId 0
        /// or less). SaveCompanyInfo raises this property after refreshing that info, which
        /// disables the combo once a country is stored.
        /// </summary>
        public bool IsChangeCountryEnable
        {
            get
            {
                return GlobalInfo.CompanyInfo.CountryId <= 0;
            }
        }
        public List<WP_DB_WebServiceModel> WpWebServices
        {
            get { return wpWebServices; }
            set
            {
                wpWebServices = value;
                OnPropertyChanged(nameof(WpWebServices));
            }
        }
        public List<PaymentModel> SalePayments
        {
            get { return salePayments; }
            set
            {
                salePayments = value;
                OnPropertyChanged(nameof(SalePayments));
            }
        }
        public List<PaymentModel> PurchasePayments
        {
            get { return purchasePayments; }
            set
            {
                purchasePayments = value;
                OnPropertyChanged(nameof(PurchasePayments));
            }
        }
        public List<TaxModel> TurnoverPayments
        {
            get { return turnoverPayments; }
            set
            {
                turnoverPayments = value;
                OnPropertyChanged(nameof(TurnoverPayments));
            }
        }
        public ItemImageModel CompanyImage
        {
            get { return companyImage; }
            set
            {
                companyImage = value;
                OnPropertyChanged(nameof(CompanyImage));
            }
        }
        public ObservableCollection<TaxModel> Taxs
        {
            get { return taxs; }
            set
            {
                taxs = value;
                OnPropertyChanged(nameof(Taxs));
            }
        }
        /// <summary>
        /// Bound to the default VAT combo. SaveCompanyInfo marks the selected tax as the default,
        /// but only while no default existed.
        /// </summary>
        public TaxModel SelectedTax
        {
            get { return selectedTax; }
            set
            {
                selectedTax = value;
                OnPropertyChanged(nameof(SelectedTax));
            }
        }
        public bool DefaultTaxVisibility
        {
            get { return defaultTaxVisibility; }
            set
            {
                defaultTaxVisibility = value;
                OnPropertyChanged(nameof(DefaultTaxVisibility));
            }
        }
        public string BackUpFolder
        {
            get { return backUpFolder; }
            set
            {
                backUpFolder = value;
                OnPropertyChanged(nameof(BackUpFolder));
            }
        }
        /// <summary>
        /// Forces a trailing backslash, e.g. D:\Buy becomes D:\Buy\. Null stays null. An empty
        /// string does not end with a backslash, so it becomes a lone backslash.
        /// </summary>
        public string PurchaseFolder
        {
            get { return purchaseFolder; }
            set
            {
                if (value != null && !value.EndsWith("\\"))
                {
                    purchaseFolder = value + "\\";
                }
                else
                {
                    purchaseFolder = value;
                }
                OnPropertyChanged(nameof(PurchaseFolder));
            }
        }
        /// <summary>
        /// A value of 0 is replaced by 60, so a stored 0 loads as 60 minutes. Negative values are
        /// kept as given.
        /// </summary>
        public int BackupTimerInMinutes
        {
            get { return backupTimerInMinutes; }
            set
            {
                if (value == 0)
                {
                    backupTimerInMinutes = 60;
                }
                else
                {
                    backupTimerInMinutes = value;
                }
                OnPropertyChanged(nameof(BackupTimerInMinutes));
            }
        }
        public int AutoSignOutTimerInSeconds
        {
            get { return autoSignOutTimerInSeconds; }
            set
            {
                autoSignOutTimerInSeconds = value;
                OnPropertyChanged(nameof(AutoSignOutTimerInSeconds));
            }
        }
        /// <summary>
        /// Full path of a certificate picked in this session. An empty path means there is nothing
        /// new to copy on save.
        /// </summary>
        private string certificatePath = "";
        public string CertificatePath
        {
            get { return certificatePath; }
            set
            {
                certificatePath = value;
                OnPropertyChanged(nameof(CertificatePath));
            }
        }
        /// <summary>
        /// File name stored on the company row. When both this and CertificatePath are empty at
        /// save, AddOrDeleteCertificateFile deletes the .p12 files.
        /// </summary>
        private string certificateFileName = "";
        public string CertificateFileName
        {
            get { return certificateFileName; }
            set
            {
                certificateFileName = value;
                OnPropertyChanged(nameof(CertificateFileName));
            }
        }

        public bool IsMobilePayIntegrated
        {
            get { return isMobilePayIntegrated; }
            set
            {
                isMobilePayIntegrated = value;
                OnPropertyChanged(nameof(IsMobilePayIntegrated));
            }
        }
        public bool ShowTextInsteadOfIcon
        {
            get { return showTextInsteadOfIcon; }
            set
            {
                showTextInsteadOfIcon = value;
                OnPropertyChanged(nameof(ShowTextInsteadOfIcon));
            }
        }
        public bool IsKitchenDisplayActive
        {
            get { return isKitchenDisplayActive; }
            set
            {
                isKitchenDisplayActive = value;
                OnPropertyChanged(nameof(IsKitchenDisplayActive));
            }
        }
        public bool IsKitchenPrinterActive
        {
            get { return isKitchenPrinterActive; }
            set
            {
                isKitchenPrinterActive = value;
                OnPropertyChanged(nameof(IsKitchenPrinterActive));
            }
        }
        public bool IsUpdateQuantityIfItemExists
        {
            get { return isUpdateQuantityIfItemExists; }
            set
            {
                isUpdateQuantityIfItemExists = value;
                OnPropertyChanged(nameof(IsUpdateQuantityIfItemExists));
            }
        }
        /// <summary>
        /// The equality check returns early for an unchanged value, so AutoShutdownSelectedTime
        /// writing back into this property raises no repeat notifications. A real change notifies
        /// both properties so the time picker follows.
        /// </summary>
        public TimeSpan? AutoShutdownTime
        {
            get { return autoShutdownTime; }
            set
            {
                if (autoShutdownTime == value)
                    return;

                autoShutdownTime = value;
                OnPropertyChanged(nameof(AutoShutdownTime));
                OnPropertyChanged(nameof(AutoShutdownSelectedTime));
            }
        }
        /// <summary>
        /// Adapts the stored time of day to the DateTime the time picker binds to. The getter puts
        /// it on today's date, e.g. 22:30 becomes today at 22:30:00. The setter keeps only
        /// TimeOfDay, so the date part is dropped, and null passes through as null.
        /// </summary>
        public DateTime? AutoShutdownSelectedTime
        {
            get
            {
                if (!AutoShutdownTime.HasValue)
                    return null;

                // السماح باختيار أي وقت في اليوم عبر TimePicker/Picker
                var today = DateTime.Today;
                return today.Add(AutoShutdownTime.Value);
            }
            set
            {
                if (value == null)
                {
                    AutoShutdownTime = null;
                    return;
                }

                AutoShutdownTime = value.Value.TimeOfDay;
            }
        }
        /// <summary>
        /// The mobile payment text boxes bind to members of this object, so edits change it in
        /// place. BtnMobilePaySave_Click saves this same instance.
        /// </summary>
        public MobilePayBasInfo_Model MobilePay
        {
            get { return mobilePay; }
            set
            {
                mobilePay = value;
                OnPropertyChanged(nameof(MobilePay));
            }
        }
        public Models.VexelPay.VexelPayModel VexelPay
        {
            get { return vexelPay; }
            set
            {
                vexelPay = value;
                OnPropertyChanged(nameof(VexelPay));
            }
        }
        /// <summary>
        /// Bound to the control unit tab's text boxes and saved by BtnControlUnitSave_Click.
        /// </summary>
        public PosPlusBaseModel PosPlusBase
        {
            get { return posPlusBase; }
            set
            {
                posPlusBase = value;
                OnPropertyChanged(nameof(PosPlusBase));
            }
        }
        public bool EnableResizeWindow
        {
            get { return enableResizeWindow; }
            set
            {
                enableResizeWindow = value;
                OnPropertyChanged(nameof(EnableResizeWindow));
            }
        }
        public bool PrintOrderNo
        {
            get { return printOrderNo; }
            set
            {
                printOrderNo = value;
                OnPropertyChanged(nameof(PrintOrderNo));
            }
        }
        public bool PrintAfterOrder
        {
            get { return printAfterOrder; }
            set
            {
                printAfterOrder = value;
                OnPropertyChanged(nameof(PrintAfterOrder));
            }
        }
        public decimal StartAmount
        {
            get { return startAmount; }
            set
            {
                startAmount = value;
                OnPropertyChanged(nameof(StartAmount));
            }
        }
        /// <summary>
        /// Stored on the computer row, not with PosPlusBase, so SaveCompanyInfo persists it.
        /// </summary>
        public bool IsPosPlusActive
        {
            get { return isPosPlusActive; }
            set { isPosPlusActive = value; OnPropertyChanged(nameof(IsPosPlusActive)); }
        }
        public bool IsPrintZReportFromTermial
        {
            get { return isPrintZReportFromTermial; }
            set
            {
                isPrintZReportFromTermial = value;
                OnPropertyChanged(nameof(IsPrintZReportFromTermial));
            }
        }
        public bool EnableCancelButtonInDALVARIOPayement
        {
            get
            {
                return enableCancelButtonInDALVARIOPayement;
            }
            set
            {
                enableCancelButtonInDALVARIOPayement = value;
                OnPropertyChanged(nameof(EnableCancelButtonInDALVARIOPayement));
            }
        }
        /// <summary>
        /// Applies the theme at once, before anything is saved. GetCompanyInfo also goes through
        /// this setter, so loading the view applies the stored theme.
        /// </summary>
        public bool IsDarkTheme
        {
            get { return isDarkTheme; }
            set
            {
                isDarkTheme = value;
                gf.ApplyTheme(value);
                OnPropertyChanged(nameof(IsDarkTheme));
            }
        }
        public bool DoNotPrintItemsWithZeroPrice
        {
            get { return doNotPrintItemsWithZeroPrice; }
            set
            {
                doNotPrintItemsWithZeroPrice = value;
                OnPropertyChanged(nameof(DoNotPrintItemsWithZeroPrice));
            }
        }
        public bool IsShowRelatedItemsInPopupWindow
        {
            get { return isShowRelatedItemsInPopupWindow; }
            set { isShowRelatedItemsInPopupWindow = value; OnPropertyChanged(nameof(IsShowRelatedItemsInPopupWindow)); }
        }
        public bool IsShowRelatedItemsTree
        {
            get { return isShowRelatedItemsTree; }
            set { isShowRelatedItemsTree = value; OnPropertyChanged(nameof(IsShowRelatedItemsTree)); }
        }
        public bool IsDescriptionReadOnly
        {
            get { return isDescriptionReadOnly; }
            set { isDescriptionReadOnly = value; OnPropertyChanged(nameof(IsDescriptionReadOnly)); }
        }
        public bool IsDisableBarcodePrint
        {
            get { return isDisableBarcodePrint; }
            set
            {
                isDisableBarcodePrint = value;
                OnPropertyChanged(nameof(IsDisableBarcodePrint));
            }
        }
        public bool IsRestaurant
        {
            get { return isRestaurant; }
            set
            {
                isRestaurant = value;
                OnPropertyChanged(nameof(IsRestaurant));
            }
        }
        public int TouchLineWidth
        {
            get { return touchLineWidth; }
            set
            {
                touchLineWidth = value;
                OnPropertyChanged(nameof(TouchLineWidth));
            }
        }
        public int TouchLineHeight
        {
            get { return touchLineHeight; }
            set
            {
                touchLineHeight = value;
                OnPropertyChanged(nameof(TouchLineHeight));
            }
        }
        public int TouchLineMarginRight
        {
            get { return touchLineMarginRight; }
            set
            {
                touchLineMarginRight = value;
                OnPropertyChanged(nameof(TouchLineMarginRight));
            }
        }
        public int TouchLineMarginBottom
        {
            get { return touchLineMarginBottom; }
            set
            {
                touchLineMarginBottom = value;
                OnPropertyChanged(nameof(TouchLineMarginBottom));
            }
        }
        public int TouchHeaderWidth
        {
            get { return touchHeaderWidth; }
            set
            {
                touchHeaderWidth = value;
                OnPropertyChanged(nameof(TouchHeaderWidth));
            }
        }
        public int TouchHeaderHeight
        {
            get { return touchHeaderHeight; }
            set
            {
                touchHeaderHeight = value;
                OnPropertyChanged(nameof(TouchHeaderHeight));
            }
        }
        public int TouchHeaderMarginRight
        {
            get { return touchHeaderMarginRight; }
            set
            {
                touchHeaderMarginRight = value;
                OnPropertyChanged(nameof(TouchHeaderMarginRight));
            }
        }
        public int TouchHeaderMarginBottom
        {
            get { return touchHeaderMarginBottom; }
            set
            {
                touchHeaderMarginBottom = value;
                OnPropertyChanged(nameof(TouchHeaderMarginBottom));
            }
        }
        public bool IsExtraItemsAlwaysVisible
        {
            get { return isExtraItemsAlwaysVisible; }
            set
            {
                isExtraItemsAlwaysVisible = value;
                OnPropertyChanged(nameof(IsExtraItemsAlwaysVisible));
            }
        }
        public bool IsEnableEditItemInSaleWindow
        {
            get { return isEnableEditItemInSaleWindow; }
            set
            {
                isEnableEditItemInSaleWindow = value;
                OnPropertyChanged(nameof(IsEnableEditItemInSaleWindow));
            }
        }
        public bool IsEnableMaximizeTouchItemView
        {
            get { return isEnableMaximizeTouchItemView; }
            set
            {
                isEnableMaximizeTouchItemView = value;
                OnPropertyChanged(nameof(IsEnableMaximizeTouchItemView));
            }
        }
        public bool IsUpdateTableColorInBackground
        {
            get { return isUpdateTableColorInBackground; }
            set
            {
                isUpdateTableColorInBackground = value;
                OnPropertyChanged(nameof(IsUpdateTableColorInBackground));
            }
        }
        public bool IsOpenTableViewWhenClosingTable
        {
            get { return isOpenTableViewWhenClosingTable; }
            set
            {
                isOpenTableViewWhenClosingTable = value;
                OnPropertyChanged(nameof(IsOpenTableViewWhenClosingTable));
            }
        }


        public bool AutoPrintPos
        {
            get { return _AutoPrintPos; }
            set
            {
                _AutoPrintPos = value;
                OnPropertyChanged(nameof(AutoPrintPos));
            }
        }
        public bool IsCreateItemOnSaleViewActive
        {
            get { return isCreateItemOnSaleViewActive; }
            set
            {
                isCreateItemOnSaleViewActive = value;
                OnPropertyChanged(nameof(IsCreateItemOnSaleViewActive));
            }
        }
        public bool IsVerticalSwiping
        {
            get { return isVerticalSwiping; }
            set
            {
                isVerticalSwiping = value;
                OnPropertyChanged(nameof(IsVerticalSwiping));
            }
        }

        public bool IsAddContainerNameToItemName
        {
            get { return isAddContainerNameToItemName; }
            set
            {
                isAddContainerNameToItemName = value;
                OnPropertyChanged(nameof(IsAddContainerNameToItemName));
            }
        }
        public bool IsEnableTouchKeyboard
        {
            get { return isEnableTouchKeyboard; }
            set
            {
                isEnableTouchKeyboard = value;
                OnPropertyChanged(nameof(IsEnableTouchKeyboard));
            }
        }
        public int KitchenPrintTextSize
        {
            get { return kitchenPrintTextSize; }
            set { kitchenPrintTextSize = value; OnPropertyChanged(nameof(KitchenPrintTextSize)); }
        }
        public bool IsPrintDeletedItemInKitchen
        {
            get { return isPrintDeletedItemInKitchen; }
            set { isPrintDeletedItemInKitchen = value; OnPropertyChanged(nameof(IsPrintDeletedItemInKitchen)); }
        }
        public bool IsExpandContainers
        {
            get { return isExpandContainers; }
            set { isExpandContainers = value; OnPropertyChanged(nameof(IsExpandContainers)); }
        }

        public bool IsShowUnderlineInKitchen
        {
            get { return isShowUnderlineInKitchen; }
            set { isShowUnderlineInKitchen = value; OnPropertyChanged(nameof(IsShowUnderlineInKitchen)); }
        }
        public bool IsAutoStartSaleInCashPayment
        {
            get { return isAutoStartSaleInCashPayment; }
            set
            {
                isAutoStartSaleInCashPayment = value;
                OnPropertyChanged(nameof(IsAutoStartSaleInCashPayment));
            }
        }
        public bool IsAutoStartSaleInDigitalPayment
        {
            get { return isAutoStartSaleInDigitalPayment; }
            set
            {
                isAutoStartSaleInDigitalPayment = value;
                OnPropertyChanged(nameof(IsAutoStartSaleInDigitalPayment));
            }
        }
        public bool IsPrintKitchenItemsSeparately
        {
            get { return isPrintKitchenItemsSeparately; }
            set { isPrintKitchenItemsSeparately = value; OnPropertyChanged(nameof(IsPrintKitchenItemsSeparately)); }
        }

        private void ChangeThem(bool isDarkTheme)
        {
        }
        public AccountingIntegrationModel EcoomicSetting
        {
            get { return ecoomicSetting; }
            set
            {
                ecoomicSetting = value;
                OnPropertyChanged(nameof(EcoomicSetting));
            }
        }
        public AccountantSentEmaiOptionModel SelectedAccountantSentEmaiOption
        {
            get { return selectedAccountantSentEmaiOption; }
            set
            {
                selectedAccountantSentEmaiOption = value;
                OnPropertyChanged(nameof(SelectedAccountantSentEmaiOption));
            }
        }
        public List<AccountantSentEmaiOptionModel> AccountantSentEmaiOptions
        {
            get { return accountantSentEmaiOptions; }
            set
            {
                accountantSentEmaiOptions = value;
                OnPropertyChanged(nameof(AccountantSentEmaiOptions));
            }
        }
        public int LabelHeight
        {
            get { return labelHeight; }
            set
            {
                labelHeight = value;
                OnPropertyChanged(nameof(LabelHeight));
            }
        }
        public int LabelWidth
        {
            get { return labelWidth; }
            set
            {
                labelWidth = value;
                OnPropertyChanged(nameof(LabelWidth));
            }
        }
        public int LabelMarginX
        {
            get { return labelMarginX; }
            set
            {
                labelMarginX = value;
                OnPropertyChanged(nameof(LabelMarginX));
            }
        }
        public int LabelMarginY
        {
            get { return labelMarginY; }
            set
            {
                labelMarginY = value;
                OnPropertyChanged(nameof(LabelMarginY));
            }
        }
        public int ThermalPrinterMarginX
        {
            get { return thermalPrinterMarginX; }
            set
            {
                thermalPrinterMarginX = value;
                OnPropertyChanged(nameof(ThermalPrinterMarginX));
            }
        }
        public int NumberOfRefundDates
        {
            get { return numberOfRefundDates; }
            set
            {
                numberOfRefundDates = value;
                OnPropertyChanged(nameof(NumberOfRefundDates));
            }
        }
        public string CashGuardSerialPort
        {
            get { return cashGuardSerialPort; }
            set
            {
                cashGuardSerialPort = value;
                OnPropertyChanged(nameof(CashGuardSerialPort));
            }
        }
        public string ScannerSerialPort
        {
            get { return scannerSerialPort; }
            set
            {
                scannerSerialPort = value;
                OnPropertyChanged(nameof(ScannerSerialPort));
            }
        }
        public DateTime? RefundDeadline
        {
            get { return refundDeadline; }
            set
            {
                refundDeadline = value;
                OnPropertyChanged(nameof(RefundDeadline));
            }
        }
        public DateTime MinDate
        {
            get { return minDate; }
            set
            {
                minDate = value;
                OnPropertyChanged(nameof(MinDate));
            }
        }
        public IdAndNameModel SelectedCashMachine
        {
            get { return selectedCashMachine; }
            set
            {
                selectedCashMachine = value;
                OnPropertyChanged(nameof(SelectedCashMachine));
            }
        }
        public List<IdAndNameModel> CashMachines
        {
            get { return cashMachines; }
            set
            {
                cashMachines = value;
                OnPropertyChanged(nameof(CashMachines));
            }
        }
        public decimal ContainerWidth
        {
            get { return containerWidth; }
            set
            {
                containerWidth = value;
                OnPropertyChanged(nameof(ContainerWidth));
            }
        }
        public decimal ContainerHeight
        {
            get { return containerHeight; }
            set
            {
                containerHeight = value;
                OnPropertyChanged(nameof(ContainerHeight));
            }
        }
        public decimal ContainerButtonWidth
        {
            get { return containerButtonWidth; }
            set
            {
                containerButtonWidth = value;
                OnPropertyChanged(nameof(ContainerButtonWidth));
            }
        }
        public decimal ContainerButtonMinHeight
        {
            get { return containerButtonMinHeight; }
            set
            {
                containerButtonMinHeight = value;
                OnPropertyChanged(nameof(ContainerButtonMinHeight));
            }
        }
        public bool MergeInvoiceLinesInPrint
        {
            get { return mergeInvoiceLinesInPrint; }
            set
            {
                mergeInvoiceLinesInPrint = value;
                OnPropertyChanged(nameof(MergeInvoiceLinesInPrint));
            }
        }
        private string[] AddToTransactionList()
        {
            return new string[] {
                 "0 - DefaultTransaction",
                 "1 - ForcedPin",
                 "2 - ForcedSignature",
                 "3 - Refund",
                 "4 - Offline",
                 "5 - OriginalPinAuthorization",
                 "6 - OriginalSignatureAuthorization",
                 "7 - SupplementalAuthorization",
                 "8 - Capture",
                 "9 - Reversal",
                 "10 - ForcedOfflineSignatur",
                 "11 - Not implemented",
                 "12 - Not implemented",
                 "13 - Not implemented",
                 "14 - Not implemented",
                 "15 - Not implemented",
                 "16 - Not implemented",
                 "17 - Not implemented",
                 "18 - Not implemented",
                 "19 - OfflineRefund",
                 "20 - Cancellation"};
        }
        /// <summary>
        /// Currency codes used as cbCurrency's items. SaveCompanyInfo stores the selected code, or
        /// an empty string when none is selected.
        /// </summary>
        private string[] AddToCurrencyList()
        {
            return new string[] { "DKK", "ISK", "JPY", "NOK", "SEK", "CHF", "GBP", "USD", "EUR" };
        }
        /// <summary>
        /// Administration command names listed in cbAdmin. BtnAdmin_Click sends the selected string
        /// unchanged, and the selection is also stored as the terminal record's Administration.
        /// </summary>
        private string[] AddToAdminList()
        {
            return new string[]{ "unlockreceipt",
                 "lastreceipt",
                 "endofday",
                 "endofdaylog",
                 "currenttotals",
                 "currenttransactions",
                 "previoustransactions",
                 "terminalreport",
                 "networkreport",
                 "dccratesreport",
                 "eventreport",
                 "updatedccrates",
                 "tcsreport",
                 "gratuityreceipt",
                 "contrastup",
                 "contrastdown",
                 "backlighton",
                 "backlightoff",
                 "clocksyncpbs",
                 "clocksyncpoint",
                 "sendlog",
                 "downloadprog",
                 "downloadtlcmdb",
                 "downloadparam",
                 "file5statusreport",
                 "advicereport",
                 "restartterminal",
                 "updatesalt",
                 "batchnumber",
                 "removeeventlog",
                 "sendeventlog",
                 "ready",
                 "welcome",
                 "close",
                 "exit",
                 "admincommand 1",
                 "admincommand 2",
                 "admincommand 3",
                 "admincommand 4",
                 "admincommand 5",
                 "admincommand 6",
                 "admincommand 7",
                 "admincommand 8",
                 "admincommand 9",
                 "admincommand 10",
                 "admincommand 11",
                 "admincommand 12",
                 "admincommand 13",
                 "admincommand 14",
                 "admincommand 15",
                 "admincommand 16",
                 "admincommand 17",
                 "admincommand 18",
                 "admincommand 19",
                 "admincommand 20",
                 "admincommand 21",
                 "admincommand 22",
                 "admincommand 23",
                 "admincommand 24",
                 "admincommand 25",
                 "admincommand 26",
                 "admincommand 27",
                 "admincommand 28",
                 "admincommand 29",
                 "admincommand 30",
                 "admincommand 31",
                 "admincommand 32",
                 "admincommand 33",
                 "admincommand 34",
                 "admincommand 35",
                 "admincommand 36",
                 "admincommand 37",
                 "admincommand 38",
                 "admincommand 39",
                 "admincommand 40",
                 "admincommand 41",
                 "admincommand 42",
                 "admincommand 43"
            };
        }
        /// <summary>
        /// Keyboard navigation for text boxes: Enter or F2 moves focus to the next control and F1
        /// to the previous one, then selects the sender's text. Keys from other controls are
        /// ignored, and the early return keeps the F1 branch from running after Enter.
        /// </summary>
        private void MainGrid_KeyDown(object sender, KeyEventArgs e)
        {
            Control ctrl = sender as Control;
            TextBox txtBoxCtrl = sender as TextBox;
            if (e.Key == Key.Enter || e.Key == Key.F2)
            {
                if (txtBoxCtrl != null)
                {
                    ctrl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    txtBoxCtrl?.SelectAll();
                }
                return;
            }
            if (e.Key == Key.F1 && txtBoxCtrl != null)
            {
                ctrl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                txtBoxCtrl.SelectAll();
                return;
            }
        }
        /// <summary>
        /// Renders the frame into a new width x height bitmap at 96 DPI with the given scaling
        /// mode. The drawing context must be closed before Render, or its drawing commands are not
        /// committed to the visual.
        /// </summary>
        private static BitmapFrame Resize(BitmapFrame photo, int width, int height, BitmapScalingMode scalingMode)
        {
            var group = new DrawingGroup();
            RenderOptions.SetBitmapScalingMode(group, scalingMode);
            group.Children.Add(new ImageDrawing(photo, new System.Windows.Rect(0, 0, width, height)));
            var targetVisual = new DrawingVisual();
            var targetContext = targetVisual.RenderOpen();
            targetContext.DrawDrawing(group);
            var target = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
            targetContext.Close();
            target.Render(targetVisual);
            return BitmapFrame.Create(target);
        }
        private static BitmapFrame GetBitmapFrame(MemoryStream original, int width, int height, BitmapScalingMode mode)
        {
            // Only the first frame is decoded. With BitmapCacheOption.None the image is read from
            // the stream on demand, so the stream must stay open until the frame has been
            // rendered.
            BitmapFrame photo = BitmapDecoder.Create(original, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.None).Frames[0];
            // The scale corrects for the source DPI so the result has the requested pixel size. A
            // 400 px image at 192 DPI reports Width 200, so a 200 px target gives 200/200 * 96/192
            // = 0.5, which halves 400 px to 200 px.
            var resized = new TransformedBitmap(photo, new ScaleTransform(width / photo.Width * 96 / photo.DpiX, height / photo.Height * 96 / photo.DpiY, 0, 0));
            var result = BitmapFrame.Create(resized);
            return Resize(result, width, height, mode);
        }
        /// <summary>
        /// Public entry point: decodes the image, scales it, renders it again at low quality, then
        /// encodes it as PNG into a new stream.
        /// </summary>
        public static MemoryStream LowPng(MemoryStream original, int width, int height)
        {
            return GetPngStream(GetBitmapFrame(original, width, height, BitmapScalingMode.LowQuality));
        }
        /// <summary>
        /// The returned stream's Position is left at its end after Save, so a reader must seek to 0
        /// before reading.
        /// </summary>
        private static MemoryStream GetPngStream(BitmapFrame photo)
        {
            var frame = new MemoryStream();
            var encoder = new PngBitmapEncoder { Frames = { photo } };
            encoder.Save(frame);
            return frame;
        }

        /// <summary>
        /// Fills the form from three records read up front: the terminal record, the company row
        /// and this computer's row. It then reads the terminal pairing record and three payment
        /// settings objects. The device combos are filled inside the company block, so with no
        /// company row they stay empty and none of the computer's device choices can be restored.
        /// </summary>
        private async Task GetCompanyInfo()
        {
            var pcData = await _getData.ComputerByIdAsync();
            var companyData = await _getData.CompanyLastRowAsync();
            var dankortInfo = await _getData.DankortInfoAsync();

            // Each terminal field is assigned in its own try block, so a failing assignment is
            // logged and the remaining fields are still filled.
            if (dankortInfo != null)
            {
                try
                {
                    cbAdmin.SelectedItem = dankortInfo.Administration;
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("GetCompanyInfo", "SettingView", ex.Message);
                }
                try
                {
                    cbCurrency.SelectedItem = dankortInfo.Currency;
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("GetCompanyInfo", "SettingView", ex.Message);
                }

                try
                {
                    tbAuthCode.Text = dankortInfo.AuthCode;
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("GetCompanyInfo", "SettingView", ex.Message);
                }
                try
                {
                    checkboxFee.IsChecked = dankortInfo.Fee;
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("GetCompanyInfo", "SettingView", ex.Message);
                }
                try
                {
                    tbGratuity.Text = dankortInfo.Gratuity;
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("GetCompanyInfo", "SettingView", ex.Message);
                }
                try
                {
                    checkboxKeyEnter.IsChecked = dankortInfo.KeyEntry;
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("GetCompanyInfo", "SettingView", ex.Message);
                }
                try
                {
                    tbParam1.Text = dankortInfo.Param1;
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("GetCompanyInfo", "SettingView", ex.Message);
                }
                try
                {
                    tbPassword.Text = dankortInfo.Password;
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("GetCompanyInfo", "SettingView", ex.Message);
                }
                try
                {
                    tbRefnr.Text = dankortInfo.Refnr;
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("GetCompanyInfo", "SettingView", ex.Message);
                }
                try
                {
                    tbToken.Text = dankortInfo.Token;
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("GetCompanyInfo", "SettingView", ex.Message);
                }
                try
                {
                    // Kept in a field rather than a control; the save takes the record's Type from
                    // this value.
                    transActionType = dankortInfo.Type;
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("GetCompanyInfo", "SettingView", ex.Message);
                }
                try
                {
                    // FeeAmount is shown in the current culture's number format, and
                    // SaveCompanyInfo parses it back with Return2DecimalFromText.
                    tbFeeAmount.Text = dankortInfo.FeeAmount.ToString();
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("GetCompanyInfo", "SettingView", ex.Message);
                }
            }

            if (companyData != null)
            {
                // Installed Windows printers feed all three printer combos in the same order.
                foreach (string line in PrinterSettings.InstalledPrinters)
                {
                    comboBoxPrinterNameA4.Items.Add(line);
                    comboBoxPrinterNameSmall.Items.Add(line);
                    comboBoxLabelPrinter.Items.Add(line);
                }
                // The Bluetooth entry is added after the installed printers, so it is always the
                // last item. The restore and save code find it at index Count - 1.
                comboBoxPrinterNameSmall.Items.Add(SupportedPrinters.BlueTooth_printer);
                string[] serialPortNamesOfCashDrawer = SerialPort.GetPortNames();

                // "Non" goes first in every port combo, so index 0 stands for no port and a saved
                // "Non" can be restored like any port name.
                comboBoxLedPort.Items.Add("Non");
                comboBoxWeightPort.Items.Add("Non");
                comboBoxCashDrawerComPort.Items.Add("Non");
                comboBoxCashGuardSerialPort.Items.Add("Non");
                comboBoxScannerSerialPort.Items.Add("Non");
                foreach (string serialPortName in serialPortNamesOfCashDrawer)
                {
                    comboBoxWeightPort.Items.Add(serialPortName);
                    comboBoxLedPort.Items.Add(serialPortName);
                    comboBoxCashDrawerComPort.Items.Add(serialPortName);
                    comboBoxCashGuardSerialPort.Items.Add(serialPortName);
                    comboBoxScannerSerialPort.Items.Add(serialPortName);
                }

                var scaleList = await _getData.ScalesAsync();
                foreach (ScaleModel scale in scaleList)
                {
                    comboBoxWeight.Items.Add(scale.Name);
                }


                // The "Non" entry with Id 0 is added before the stored machines, so a computer
                // without a linked machine still has an entry to select.
                var cashMachinesResult = await _getData.CashMachineAsync();
                CashMachines.Add(new IdAndNameModel { Id = 0, Name = "Non" });
                foreach (var item in cashMachinesResult)
                {
                    CashMachines.Add(new IdAndNameModel
                    {
                        Id = item.Id,
                        Name = item.Name
                    });
                }

                // This combo holds only "(g)", so any other stored unit leaves it unselected.
                if (companyData.WeightUnit != "")
                {
                    try
                    {
                        comboBoxWightUnit.SelectedItem = companyData.WeightUnit;
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("GetCompanyInfo", "SettingView", ex.Message);
                    }
                }

                // These go through the property setters, so the purchase folder gains its trailing
                // backslash and a stored backup timer of 0 becomes 60 here.
                BackUpFolder = companyData.BackUpFolder;
                PurchaseFolder = companyData.PurchaseFolder;
                BackupTimerInMinutes = companyData.BackupTimerInMinutes;

                // An empty string leaves the text box unchanged. Null passes the check and sets
                // Text to null, which a TextBox shows as empty.
                if (companyData.Adresse != "")
                {
                    textBoxAdresse.Text = companyData.Adresse;
                }
                if (companyData.Banknavn != "")
                {
                    textBoxpBanknavn.Text = companyData.Banknavn;
                }
                if (companyData.City != "")
                {
                    textBoxBy.Text = companyData.City;
                }
                if (companyData.CVR != "")
                {
                    textBoxCvrnr.Text = companyData.CVR;
                }
                if (companyData.Hjemmeside != "")
                {
                    textBoxHjemmeside.Text = companyData.Hjemmeside;
                }
                if (companyData.Kontonr != null)
                {
                    textBoxKontonr.Text = companyData.Kontonr;
                }

                textBoxViksomhedsnavn.Text = companyData.Navn ?? "";
                textBoxPostnr.Text = companyData.Postnr?.ToString() ?? "";
                textBoxTlfnr1.Text = companyData.PhoneNumber ?? "";
                this.EmailPassword.Password = companyData.EmailPassword ?? "";
                this.textBoxNumber.Text = companyData.Number ?? "";
                this.textBoxBuilding.Text = companyData.Building ?? "";
                this.textBoxAdditionalAddressDetails.Text = companyData.AdditionalAddressDetails ?? "";
                this.textBoxRegion.Text = companyData.Region ?? "";
                this.accountantEmail.Text = companyData.AccountantEmail;

                this.tbFlatPayPortalUserName.Text = companyData.FlatPayPortalUserName ?? "";
                this.FlatPayPassword.Password = companyData.FlatPayPortalPassword ?? "";
                if (companyData.VarenrStegkodeModelnr != null && companyData.VarenrStegkodeModelnr != "")
                {
                    this.comboBoxVarenrStegkodeModelnr.SelectedValue = companyData.VarenrStegkodeModelnr;
                }

                // A stored image longer than 5 bytes counts as present. For null, null > 5 is
                // false, so the remove button is hidden. SaveCompanyInfo uses this visibility to
                // decide whether to write the image back.
                CompanyImage.RemoveImageVisibility = companyData?.Image?.Length > 5 ? Visibility.Visible : Visibility.Collapsed;
                CompanyImage.Image = gf.GetImageFromDBImage(companyData.Image);
                checkAfstemningMedBetalGald.IsChecked = companyData.KasseAfstemningMedBetalGlaeld;
                checkAfstemningMedKredit.IsChecked = companyData.KasseAfstemningMedKredit;
                // When called from LoadDataAsync, Countries is still the empty list from the
                // constructor, so this yields null. LoadDataAsync selects the country again after
                // loading the list.
                SelectedCountry = Countries.Where(x => x.Id == companyData.CountryId).FirstOrDefault();
                textBoxEmail.Text = companyData.Email ?? string.Empty;
                textBoxEmailBody.Text = companyData.EmailBody ?? string.Empty;
                textBoxEmailPort.Text = companyData.EmailPort.ToString() ?? string.Empty;
                textBoxEmailSmtpClient.Text = companyData.SmtpClient ?? string.Empty;
                // Cleared on every load, so a certificate file is copied on save only when one was
                // browsed in this session. The stored file name alone drives the attachment panel.
                CertificatePath = string.Empty;
                CertificatePassword.Password = companyData.CertificatePassword ?? string.Empty;
                if (!String.IsNullOrWhiteSpace(companyData.CertificateFileName))
                {
                    CertificateFileName = companyData.CertificateFileName;
                    attachmentPanel.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    CertificateFileName = string.Empty;
                    attachmentPanel.Visibility = System.Windows.Visibility.Collapsed;
                }
                textBoxCompanyEmail.Text = companyData.CompanyEmail ?? string.Empty;
                AccountantSentEmaiOptions = await _getData.AccountantSentEmaiOptionsAsync();
                // No matching option leaves the selection null, and SaveCompanyInfo then stores
                // option Id 1.
                SelectedAccountantSentEmaiOption = AccountantSentEmaiOptions.FirstOrDefault(x => x.Id == companyData.AccountantSentEmaiOptionsId);
                IsCreateItemOnSaleViewActive = companyData.IsCreateItemOnSaleViewActive;
                IsPrintZReportFromTermial = companyData.IsPrintZReportFromTermial;
                EnableCancelButtonInDALVARIOPayement = companyData.EnableCancelButtonInDALVARIOPayement;
                RefundDeadline = companyData.RefundDeadline;
                NumberOfRefundDates = companyData.NumberOfRefundDates;
                DoNotPrintItemsWithZeroPrice = companyData.DoNotPrintItemsWithZeroPrice;
                IsShowRelatedItemsInPopupWindow = companyData.IsShowRelatedItemsInPopupWindow;
                IsShowRelatedItemsTree = companyData.IsShowRelatedItemsTree;
                IsUpdateTableColorInBackground = companyData.IsUpdateTableColorInBackground;
                KitchenPrintTextSize = companyData.KitchenPrintTextSize;
                IsShowUnderlineInKitchen = companyData.IsShowUnderlineInKitchen;
            }
            // Each device choice is restored only when the stored name is still in its list; e.g.
            // a printer that is no longer installed leaves its combo unselected. SaveCompanyInfo
            // then keeps the stored name, because it overwrites only when the combo has a
            // selection.
            if (pcData != null)
            {
                // The terminal is matched by Id. With no match the combo stays unselected, and the
                // save keeps the stored TerminalId.
                comboBoxDankortTerminal.SelectedItem = GlobalInfo.Terminals.Where(x => x.Id == pcData.TerminalId).FirstOrDefault();
                if (!String.IsNullOrWhiteSpace(pcData.WeightName) && comboBoxWeight.Items.Contains(pcData.WeightName))
                {
                    comboBoxWeight.SelectedItem = pcData.WeightName;
                }
                if (!String.IsNullOrWhiteSpace(pcData.SerialPortOfWeifgt) && comboBoxWeightPort.Items.Contains(pcData.SerialPortOfWeifgt))
                {
                    comboBoxWeightPort.SelectedItem = pcData.SerialPortOfWeifgt;
                }
                if (!String.IsNullOrWhiteSpace(pcData.PrinterNameA4) && comboBoxPrinterNameA4.Items.Contains(pcData.PrinterNameA4))
                {
                    comboBoxPrinterNameA4.SelectedItem = pcData.PrinterNameA4;
                }
                if (!String.IsNullOrWhiteSpace(pcData.LabelPrinter) && comboBoxLabelPrinter.Items.Contains(pcData.LabelPrinter))
                {
                    comboBoxLabelPrinter.SelectedItem = pcData.LabelPrinter;
                }
                if (!String.IsNullOrWhiteSpace(pcData.SerialPortOfLED) && comboBoxLedPort.Items.Contains(pcData.SerialPortOfLED))
                {
                    comboBoxLedPort.SelectedItem = pcData.SerialPortOfLED;
                }
                if (!String.IsNullOrWhiteSpace(pcData.CashDrawerComPort) && comboBoxCashDrawerComPort.Items.Contains(pcData.CashDrawerComPort))
                {
                    comboBoxCashDrawerComPort.SelectedItem = pcData.CashDrawerComPort;
                }
                // Both port combos hold the same "Non" and port entries, so checking against
                // either list gives the same result.
                if (!String.IsNullOrWhiteSpace(pcData.CashGuardSerialPort) && comboBoxCashDrawerComPort.Items.Contains(pcData.CashGuardSerialPort))
                {
                    CashGuardSerialPort = pcData.CashGuardSerialPort;
                }
                if (!String.IsNullOrWhiteSpace(pcData.ScannerSerialPort) && comboBoxScannerSerialPort.Items.Contains(pcData.ScannerSerialPort))
                {
                    ScannerSerialPort = pcData.ScannerSerialPort;
                }
                // A failure reading the computer's machine link is swallowed. Otherwise an Id
                // above 0 selects the linked machine by CashMachineId, and anything else selects
                // the "Non" entry.
                try
                {
                    var cashDro = await _getData.ComputerCashMachineAsync();
                    if (cashDro?.Id > 0)
                    {
                        SelectedCashMachine = CashMachines.Where(x => x.Id == cashDro.CashMachineId).FirstOrDefault();
                    }
                    else
                    {
                        SelectedCashMachine = CashMachines.Where(x => x.Id == 0).FirstOrDefault();
                    }
                }
                catch (Exception)
                {

                }
                // Setting SelectedItem raises ComboBoxPrinterNameSmall_SelectionChanged, which
                // rebuilds comboBoxBonSize and selects its first entry. Each branch here then
                // restores the stored Bluetooth port or receipt size on top of that.
                if (pcData.PrinterNameSmall != "")
                {
                    comboBoxPrinterNameSmall.SelectedItem = pcData.PrinterNameSmall;
                    if (pcData.PrinterNameSmall == SupportedPrinters.BlueTooth_printer.ToString())
                    {
                        try
                        {
                            int numberOfprinter = comboBoxPrinterNameSmall.Items.Count;
                            // Reselects the last entry, which is always the Bluetooth printer. It
                            // then refills the port list so the stored Bluetooth port can be
                            // chosen.
                            comboBoxPrinterNameSmall.SelectedIndex = numberOfprinter - 1;
                            comboBoxBonSize.Items.Clear();
                            string[] serialPortNamesOfCashDrawer = SerialPort.GetPortNames();
                            foreach (string serialPortName in serialPortNamesOfCashDrawer)
                            {
                                comboBoxBonSize.Items.Add(serialPortName);
                            }
                            if (pcData.SerialPortOfBlueTooth != "")
                            {
                                comboBoxBonSize.SelectedItem = pcData.SerialPortOfBlueTooth;
                            }
                        }
                        catch (Exception ex)
                        {
                            GlobalInfo.WriteLog("GetCompanyInfo", "SettingView", ex.Message);
                        }
                    }
                    else
                    {
                        if (pcData.ReceiptSize != "")
                        {
                            comboBoxBonSize.SelectedItem = pcData.ReceiptSize;
                        }
                    }
                }

                textBoxFoderObningstider.Text = pcData.ReceiptFoder ?? "";
                cbShowMoms.IsChecked = pcData.Tax;
                cbAutoOpenCashDrowerForCash.IsChecked = pcData.AutoOpenCashDrowerForCash;
                cbAutoOpenCashDrowerForDankort.IsChecked = pcData.AutoOpenCashDrowerForDankort;
                cbCustomerDisplay.IsChecked = pcData.ShowCustomerDisplay;
                cbShowOmsatning.IsChecked = pcData.Omsatning;
                AutoPrintPos = pcData.AutoPrintPos;
                cbSAFT.IsChecked = pcData.IsSAFT;
                IsMobilePayIntegrated = pcData.IsMobilePayIntegrated;
                EnableResizeWindow = pcData.EnableResizeWindow;
                PrintOrderNo = pcData.PrintOrderNo;
                PrintAfterOrder = pcData.PrintAfterOrder;
                IsPosPlusActive = pcData.IsPosPlusActive;
                // The font size is kept within 7 to 30 and anything else shows 12; e.g. a stored 5
                // shows "12" and a stored 18 shows "18".
                textBoxDataGridFontSize.Text = pcData.DataGridSize > 6 && pcData.DataGridSize < 31 ? pcData.DataGridSize.ToString() : "12";
                ShowTextInsteadOfIcon = pcData.ShowTextInsteadOfIcon;
                IsKitchenDisplayActive = pcData.IsKitchenDisplayActive;
                IsKitchenPrinterActive = pcData.IsKitchenPrinterActive;
                IsUpdateQuantityIfItemExists = pcData.IsUpdateQuantityIfItemExists;
                LabelHeight = pcData.LabelHeight;
                LabelWidth = pcData.LabelWidth;
                LabelMarginX = pcData.LabelMarginX;
                LabelMarginY = pcData.LabelMarginY;
                ThermalPrinterMarginX = pcData.ThermalPrinterMarginX;
                // Assigned again here without the list check, so a stored port that this computer
                // does not list still becomes the bound value. The bound combo then shows no
                // selection, because that item is not in its list.
                CashGuardSerialPort = pcData.CashGuardSerialPort;
                ScannerSerialPort = pcData.ScannerSerialPort;
                cbIsSignOutAfterEachSale.IsChecked = pcData.IsSignOutAfterEachSale;
                cbIsSignOutAfterEachOrder.IsChecked = pcData.IsSignOutAfterEachOrder;
                cbIsSignOutWhenClosingTable.IsChecked = pcData.IsSignOutWhenClosingTable;
                AutoSignOutTimerInSeconds = pcData.AutoSignOutInSeconds;
                // Goes through the setter, which applies the stored theme at once.
                IsDarkTheme = pcData.IsDarkTheme;
                IsDescriptionReadOnly = pcData.IsDescriptionReadOnly;
                IsDisableBarcodePrint = pcData.IsDisableBarcodePrint;
                IsRestaurant = pcData.IsRestaurant;
                TouchLineWidth = pcData.TouchLineWidth;
                TouchLineHeight = pcData.TouchLineHeight;
                TouchLineMarginRight = pcData.TouchLineMarginRight;
                TouchLineMarginBottom = pcData.TouchLineMarginBottom;
                TouchHeaderWidth = pcData.TouchHeaderWidth;
                TouchHeaderHeight = pcData.TouchHeaderHeight;
                TouchHeaderMarginRight = pcData.TouchHeaderMarginRight;
                TouchHeaderMarginBottom = pcData.TouchHeaderMarginBottom;
                IsExtraItemsAlwaysVisible = pcData.IsExtraItemsAlwaysVisible;
                IsEnableEditItemInSaleWindow = pcData.IsEnableEditItemInSaleWindow;
                IsEnableMaximizeTouchItemView = pcData.IsEnableMaximizeTouchItemView;
                IsOpenTableViewWhenClosingTable = pcData.IsOpenTableViewWhenClosingTable;
                IsVerticalSwiping = pcData.IsVerticalSwiping;
                IsAddContainerNameToItemName = pcData.IsAddContainerNameToItemName;
                IsEnableTouchKeyboard = pcData.IsEnableTouchKeyboard;
                IsExpandContainers = pcData.IsExpandContainers;
                IsPrintDeletedItemInKitchen = pcData.IsPrintDeletedItemInKitchen;
                StartAmount = pcData.StartAmount;
                IsAutoStartSaleInCashPayment = pcData.IsAutoStartSaleInCashPayment;
                IsAutoStartSaleInDigitalPayment = pcData.IsAutoStartSaleInDigitalPayment;
                IsPrintKitchenItemsSeparately = pcData.IsPrintKitchenItemsSeparately;
                AutoShutdownTime = pcData.AutoShutdownTime;
                ContainerWidth = pcData.ContainerWidth;
                ContainerHeight = pcData.ContainerHeight;
                ContainerButtonWidth = pcData.ContainerButtonWidth;
                ContainerButtonMinHeight = pcData.ContainerButtonMinHeight;
                MergeInvoiceLinesInPrint = pcData.MergeInvoiceLinesInPrint;
            }

            // The terminal pairing record is read whether or not the company and computer rows
            // exist. With no record, the fields keep their current text.
            var flatPayInfo = await _getData.FlatPayAsync();
            if (flatPayInfo != null)
            {
                tbTid.Text = flatPayInfo.Tid;
                tbGuId.Text = flatPayInfo.GuId;
                tbPairingCode.Text = flatPayInfo.PairingCode;
                tbTerminalIP.Text = flatPayInfo.TerminalIP;
                cbIsPrintAfterEnable.IsChecked = flatPayInfo.IsPrintAfterEnable;
            }
            // These objects replace the defaults from the constructor, and the property
            // notifications make the bound text boxes show the stored values.
            MobilePay = await _getData.MobilePayAsync();
            VexelPay = await _getData.VexelPayAsync();
            PosPlusBase = await _getData.PosPlusBaseAsync();
        }

        /// <summary>
        /// Rebuilds Taxs as copies of the stored tax rows and picks the default. When any tax is
        /// flagged default, the first such tax becomes SelectedTax and DefaultTaxVisibility turns
        /// false. Nothing here sets it back to true, so the default VAT combo stays disabled for
        /// the rest of the view's life. Errors are only logged and leave the list cleared.
        /// </summary>
        private async Task GetTaxs()
        {
            try
            {
                listViewTax.ItemsSource = null;
                Taxs.Clear();
                SelectedTax = new TaxModel();
                var taxesList = await _getData.TaxsAsync();
                if (taxesList.Count() > 0)
                {
                    foreach (var taxes in taxesList)
                    {
                        Taxs.Add(new TaxModel
                        {
                            Id = taxes.Id,
                            Name = taxes.Name,
                            Percent = taxes.Percent,
                            DefaultTax = taxes.DefaultTax
                        });
                    }
                    // With several taxes flagged default, the first one in database order is
                    // selected.
                    if (Taxs.Any(x => x.DefaultTax))
                    {
                        SelectedTax = Taxs.FirstOrDefault(x => x.DefaultTax);
                        DefaultTaxVisibility = false;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetTaxs", "SettingView", ex.Message);
            }
        }
        /// <summary>
        /// Makes the row that receives keyboard focus the selected account, so
        /// ButtonRemoveAccount_Click acts on the focused row. A sender that is not a ListViewItem
        /// fails the cast, and the error is logged.
        /// </summary>
        private void Item_GotFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                ListViewItem item = (ListViewItem)sender;
                listViewAcounts.SelectedItem = item.DataContext;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Item_GotFocus", "SettingView", ex.Message);
            }
        }
        /// <summary>
        /// Writes the whole form back. It reads the company and computer rows again so fields this
        /// screen does not edit keep their stored values, then copies control and property values
        /// onto them. It saves the default tax, the computer row, the company row and the terminal
        /// record. Finally it refreshes the global company info and evicts the cached sale view so
        /// it is rebuilt with the new settings.
        /// </summary>
        private async Task SaveCompanyInfo()
        {
            // Checked before the progress dialog opens, so a rejected width (e.g. 120; 100 still
            // passes) leaves no dialog open and nothing saved.
            if (LabelWidth > 100)
            {
                MessageBoxCustom messageBox = new MessageBoxCustom("LabelWidth cannot be begger then 100", MessageType.Warning);
                messageBox.ShowDialog();
                return;
            }
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            // Fresh rows are read instead of reusing the loaded ones, so changes another screen
            // made to fields untouched here are kept.
            var pcData = await _getData.ComputerByIdAsync();
            var companyData = await _getData.CompanyLastRowAsync();
            if (companyData != null)
            {
                // Each compare-then-assign yields the same row as a plain assignment, and an
                // unchanged field is simply left alone.
                if (this.comboBoxWightUnit.SelectedValue != null && companyData.WeightUnit != this.comboBoxWightUnit.SelectedValue.ToString())
                {
                    companyData.WeightUnit = this.comboBoxWightUnit.SelectedValue.ToString();
                }
                if (companyData.Adresse != textBoxAdresse.Text)
                {
                    companyData.Adresse = textBoxAdresse.Text;
                }
                if (companyData.Banknavn != textBoxpBanknavn.Text)
                {
                    companyData.Banknavn = textBoxpBanknavn.Text;
                }
                if (companyData.City != textBoxBy.Text)
                {
                    companyData.City = textBoxBy.Text;
                }
                if (companyData.CVR != textBoxCvrnr.Text)
                {
                    companyData.CVR = textBoxCvrnr.Text;
                }
                if (companyData.Email != textBoxEmail.Text)
                {
                    companyData.Email = textBoxEmail.Text;
                }
                if (companyData.Hjemmeside != textBoxHjemmeside.Text)
                {
                    companyData.Hjemmeside = textBoxHjemmeside.Text;
                }
                if (companyData.Kontonr != textBoxKontonr.Text)
                {
                    companyData.Kontonr = textBoxKontonr.Text;
                }
                // These check boxes are two-state and the code never sets them to null, so
                // IsChecked has a value here.
                companyData.KasseAfstemningMedBetalGlaeld = checkAfstemningMedBetalGald.IsChecked.Value;
                companyData.KasseAfstemningMedKredit = checkAfstemningMedKredit.IsChecked.Value;
                // No selection is stored as an empty string, which matches the empty check
                // GetCompanyInfo makes before restoring it.
                if (companyData.VarenrStegkodeModelnr != (this.comboBoxVarenrStegkodeModelnr.SelectedValue?.ToString() ?? ""))
                {
                    companyData.VarenrStegkodeModelnr = this.comboBoxVarenrStegkodeModelnr.SelectedValue?.ToString() ?? "";
                }
                if (companyData.Navn != this.textBoxViksomhedsnavn.Text)
                {
                    companyData.Navn = this.textBoxViksomhedsnavn.Text;
                }
                if (companyData.Postnr != this.textBoxPostnr.Text)
                {
                    companyData.Postnr = this.textBoxPostnr.Text;
                }
                if (companyData.PhoneNumber != this.textBoxTlfnr1.Text)
                {
                    companyData.PhoneNumber = this.textBoxTlfnr1.Text;
                }
                companyData.IsCreateItemOnSaleViewActive = IsCreateItemOnSaleViewActive;
                companyData.IsPrintZReportFromTermial = IsPrintZReportFromTermial;
                companyData.EnableCancelButtonInDALVARIOPayement = EnableCancelButtonInDALVARIOPayement;
                if (companyData.EmailPassword != this.EmailPassword.Password)
                {
                    companyData.EmailPassword = this.EmailPassword.Password;
                }
                companyData.CompanyEmail = textBoxCompanyEmail.Text;
                companyData.RefundDeadline = RefundDeadline;
                companyData.NumberOfRefundDates = NumberOfRefundDates;
                companyData.DoNotPrintItemsWithZeroPrice = DoNotPrintItemsWithZeroPrice;
                companyData.IsShowRelatedItemsInPopupWindow = IsShowRelatedItemsInPopupWindow;
                companyData.IsShowRelatedItemsTree = IsShowRelatedItemsTree;
                companyData.IsUpdateTableColorInBackground = IsUpdateTableColorInBackground;
                companyData.KitchenPrintTextSize = KitchenPrintTextSize;
                companyData.IsShowUnderlineInKitchen = IsShowUnderlineInKitchen;
            }
            if (pcData != null)
            {
                // The terminal is stored only when one is selected; otherwise the computer keeps
                // its stored TerminalId.
                if (comboBoxDankortTerminal.Items.Count > 0 && comboBoxDankortTerminal.SelectedIndex > -1)
                {
                    TerminalModel terminal = comboBoxDankortTerminal.SelectedItem as TerminalModel;
                    pcData.TerminalId = terminal.Id;
                }
                // Device names follow one rule: overwrite only when the combo has a selection. A
                // device the load could not find on this computer therefore keeps its stored
                // value.
                if (comboBoxWeight.Items.Count > 0 && comboBoxWeight.SelectedIndex > -1)
                {
                    if (pcData.WeightName != comboBoxWeight.SelectedValue.ToString())
                    {
                        try
                        {
                            pcData.WeightName = comboBoxWeight.SelectedValue.ToString();
                        }
                        catch (Exception ex)
                        {
                            GlobalInfo.WriteLog("SaveCompanyInfo", "SettingView", ex.Message);
                        }
                    }
                }

                if (comboBoxWeightPort.Items.Count > 0 && comboBoxWeightPort.SelectedIndex > -1)
                {
                    if (pcData.SerialPortOfWeifgt != comboBoxWeightPort.SelectedValue.ToString())
                    {
                        try
                        {
                            pcData.SerialPortOfWeifgt = comboBoxWeightPort.SelectedValue.ToString();
                        }
                        catch (Exception ex)
                        {
                            GlobalInfo.WriteLog("SaveCompanyInfo", "SettingView", ex.Message);
                        }
                    }
                }

                if (comboBoxPrinterNameA4.Items.Count > 0 && comboBoxPrinterNameA4.SelectedIndex > -1)
                {
                    if (pcData.PrinterNameA4 != comboBoxPrinterNameA4.SelectedValue.ToString())
                    {
                        try
                        {
                            pcData.PrinterNameA4 = comboBoxPrinterNameA4.SelectedValue.ToString();
                        }
                        catch (Exception ex)
                        {
                            GlobalInfo.WriteLog("SaveCompanyInfo", "SettingView", ex.Message);
                        }
                    }
                }
                if (comboBoxPrinterNameSmall.Items.Count > 0 && comboBoxPrinterNameSmall.SelectedIndex > -1)
                {
                    if (pcData.PrinterNameSmall != comboBoxPrinterNameSmall.SelectedValue.ToString())
                    {
                        try
                        {
                            pcData.PrinterNameSmall = comboBoxPrinterNameSmall.SelectedValue.ToString();
                        }
                        catch (Exception ex)
                        {
                            GlobalInfo.WriteLog("SaveCompanyInfo", "SettingView", ex.Message);
                        }
                    }
                }
                // The last receipt-printer entry is the Bluetooth printer; e.g. with three
                // installed printers it sits at index 3 of 4. Only then does comboBoxBonSize hold
                // port names, and the chosen port is stored as the Bluetooth port.
                if ((comboBoxPrinterNameSmall.SelectedIndex == (comboBoxPrinterNameSmall.Items.Count - 1)) && comboBoxBonSize.SelectedValue.ToString() != pcData.SerialPortOfBlueTooth)
                {
                    if (comboBoxPrinterNameSmall.SelectedIndex > -1)
                    {
                        try
                        {
                            pcData.SerialPortOfBlueTooth = comboBoxBonSize.SelectedValue.ToString();
                        }
                        catch (Exception ex)
                        {
                            GlobalInfo.WriteLog("SaveCompanyInfo", "SettingView", ex.Message);
                        }
                    }
                }

                if (comboBoxLedPort.SelectedValue?.ToString() != pcData.SerialPortOfLED)
                {
                    if (comboBoxLedPort?.SelectedIndex > -1)
                    {
                        try
                        {
                            pcData.SerialPortOfLED = comboBoxLedPort.SelectedValue.ToString();
                        }
                        catch (Exception ex)
                        {
                            GlobalInfo.WriteLog("SaveCompanyInfo", "SettingView", ex.Message);
                        }
                    }

                }
                // Written whenever anything is selected, including "Non", and the port check after
                // the computer save reacts to that value.
                if (comboBoxCashDrawerComPort?.SelectedIndex > -1)
                {
                    try
                    {
                        pcData.CashDrawerComPort = comboBoxCashDrawerComPort.SelectedValue.ToString();
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("SaveCompanyInfo", "SettingView", ex.Message);
                    }
                }

                // Takes whatever comboBoxBonSize holds, so with the Bluetooth printer active the
                // port name is stored as ReceiptSize too.
                if (pcData.ReceiptSize != comboBoxBonSize.SelectedValue?.ToString())
                {
                    if (comboBoxBonSize.SelectedIndex > -1)
                    {
                        try
                        {
                            pcData.ReceiptSize = comboBoxBonSize.SelectedValue.ToString();
                        }
                        catch (Exception ex)
                        {
                            GlobalInfo.WriteLog("SaveCompanyInfo", "SettingView", ex.Message);
                        }
                    }
                }

                pcData.Tax = cbShowMoms.IsChecked.Value;
                pcData.ReceiptFoder = textBoxFoderObningstider.Text;
                pcData.AutoOpenCashDrowerForCash = cbAutoOpenCashDrowerForCash.IsChecked.Value;
                pcData.AutoOpenCashDrowerForDankort = cbAutoOpenCashDrowerForDankort.IsChecked.Value;
                pcData.Omsatning = cbShowOmsatning.IsChecked.Value;
                pcData.AutoPrintPos = AutoPrintPos;
                // Same 7 to 30 range as the load: "18" is stored as 18, while "40" or "6" is
                // stored as 12.
                pcData.DataGridSize = textBoxDataGridFontSize.Text.ReturnIntFromText() > 6 && textBoxDataGridFontSize.Text.ReturnIntFromText() < 31 ? textBoxDataGridFontSize.Text.ReturnIntFromText() : 12;
                pcData.IsSAFT = cbSAFT.IsChecked.Value;
                pcData.AutoPrintPos = AutoPrintPos;
                // A changed customer display setting unregisters and evicts the cached SaleView,
                // so the next visit builds a new one that uses the new setting.
                if (pcData.ShowCustomerDisplay != cbCustomerDisplay.IsChecked.Value)
                {
                    pcData.ShowCustomerDisplay = cbCustomerDisplay.IsChecked.Value;
                    Messenger.UnregisterUserControl("SaleView");
                    GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
                }
                pcData.IsMobilePayIntegrated = IsMobilePayIntegrated;
                pcData.LabelPrinter = this.comboBoxLabelPrinter.SelectedValue?.ToString() ?? "";
                pcData.PrintAfterOrder = PrintAfterOrder;
                pcData.PrintOrderNo = PrintOrderNo;
                pcData.IsPosPlusActive = IsPosPlusActive;
                pcData.ShowTextInsteadOfIcon = ShowTextInsteadOfIcon;
                pcData.IsUpdateQuantityIfItemExists = IsUpdateQuantityIfItemExists;
                pcData.IsKitchenPrinterActive = IsKitchenPrinterActive;
                pcData.IsKitchenDisplayActive = IsKitchenDisplayActive;
                pcData.LabelHeight = LabelHeight;
                pcData.LabelWidth = LabelWidth;
                pcData.LabelMarginX = LabelMarginX;
                pcData.LabelMarginY = LabelMarginY;
                pcData.ThermalPrinterMarginX = ThermalPrinterMarginX;
                // Null ports are stored as "Non", the same placeholder the combos list first, so
                // the next load can restore them.
                pcData.CashGuardSerialPort = CashGuardSerialPort ?? "Non";
                pcData.ScannerSerialPort = ScannerSerialPort ?? "Non";
                pcData.IsSignOutAfterEachSale = cbIsSignOutAfterEachSale.IsChecked.GetValueOrDefault();
                pcData.IsSignOutAfterEachOrder = cbIsSignOutAfterEachOrder.IsChecked.GetValueOrDefault();
                pcData.IsSignOutWhenClosingTable = cbIsSignOutWhenClosingTable.IsChecked.GetValueOrDefault();
                pcData.AutoSignOutInSeconds = AutoSignOutTimerInSeconds;
                pcData.IsDarkTheme = IsDarkTheme;
                pcData.IsDescriptionReadOnly = IsDescriptionReadOnly;
                pcData.IsDisableBarcodePrint = IsDisableBarcodePrint;
                pcData.EnableResizeWindow = EnableResizeWindow;
                pcData.IsRestaurant = IsRestaurant;
                pcData.TouchLineWidth = TouchLineWidth;
                pcData.TouchLineHeight = TouchLineHeight;
                pcData.TouchLineMarginRight = TouchLineMarginRight;
                pcData.TouchLineMarginBottom = TouchLineMarginBottom;
                pcData.TouchHeaderWidth = TouchHeaderWidth;
                pcData.TouchHeaderHeight = TouchHeaderHeight;
                pcData.TouchHeaderMarginRight = TouchHeaderMarginRight;
                pcData.TouchHeaderMarginBottom = TouchHeaderMarginBottom;
                pcData.IsExtraItemsAlwaysVisible = IsExtraItemsAlwaysVisible;
                pcData.IsEnableEditItemInSaleWindow = IsEnableEditItemInSaleWindow;
                pcData.IsEnableMaximizeTouchItemView = IsEnableMaximizeTouchItemView;
                pcData.IsOpenTableViewWhenClosingTable = IsOpenTableViewWhenClosingTable;
                pcData.IsVerticalSwiping = IsVerticalSwiping;
                pcData.IsAddContainerNameToItemName = IsAddContainerNameToItemName;
                pcData.IsEnableTouchKeyboard = IsEnableTouchKeyboard;
                pcData.IsExpandContainers = IsExpandContainers;
                pcData.IsPrintDeletedItemInKitchen = IsPrintDeletedItemInKitchen;
                pcData.StartAmount = StartAmount;
                pcData.IsAutoStartSaleInCashPayment = IsAutoStartSaleInCashPayment;
                pcData.IsAutoStartSaleInDigitalPayment = IsAutoStartSaleInDigitalPayment;
                pcData.IsPrintKitchenItemsSeparately = IsPrintKitchenItemsSeparately;
                // The next assignment overwrites this parse of the picker text, so the value
                // stored is the bound AutoShutdownTime.
                pcData.AutoShutdownTime = AutoShutdownTimePickerGetCurrentValue();
                pcData.AutoShutdownTime = AutoShutdownTime;
                pcData.ContainerWidth = ContainerWidth;
                pcData.ContainerHeight = ContainerHeight;
                pcData.ContainerButtonWidth = ContainerButtonWidth;
                pcData.ContainerButtonMinHeight = ContainerButtonMinHeight;
                pcData.MergeInvoiceLinesInPrint = MergeInvoiceLinesInPrint;
            }
            try
            {
                // A default tax is written only while none existed (DefaultTaxVisibility is still
                // true) and a tax with Id above 0 is selected. GetTaxs then finds the new default
                // and locks the combo.
                if ((SelectedTax?.Id > 0) && DefaultTaxVisibility)
                {
                    await _updateData.TaxAsync(SelectedTax.Id, true);
                }
                await _updateData.ComputerAsync(pcData);
                try
                {
                    // A cash drawer port whose name starts with "COM", e.g. "COM3", asks listeners
                    // to check the port. "Non" or any other value stops the drawer timer. A null
                    // port throws, which is logged without stopping the save.
                    if (pcData.CashDrawerComPort.StartsWith("COM"))
                    {
                        Messenger.Send("CheckCashDrawerComPort");
                    }
                    else
                    {
                        Messenger.Send("StopCashDrawerTimer");
                    }
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("SaveCompanyInfo", "SettingView", ex.Message);
                }
                // The image is cleared first and written back only when the remove button is
                // visible, so with the button hidden the company row stores no image.
                companyData.Image = null;
                if (CompanyImage.RemoveImageVisibility == Visibility.Visible)
                {
                    companyData.Image = gf.GetByteFromBitmapImage(companyImage.Image);
                }
                // Copies or deletes the certificate file before its name is stored on the company
                // row below.
                AddOrDeleteCertificateFile();
                // With no country selected this throws; the catch below shows the error, and the
                // company row and every later step are skipped.
                companyData.CountryId = SelectedCountry.Id;
                companyData.EmailPassword = this.EmailPassword.Password;
                companyData.BackUpFolder = BackUpFolder;
                companyData.PurchaseFolder = PurchaseFolder;
                companyData.EmailPort = textBoxEmailPort.Text.ReturnIntFromText();
                companyData.SmtpClient = textBoxEmailSmtpClient.Text;
                companyData.EmailBody = textBoxEmailBody.Text;
                companyData.FlatPayPortalUserName = this.tbFlatPayPortalUserName.Text;
                companyData.FlatPayPortalPassword = this.FlatPayPassword.Password;
                companyData.Number = this.textBoxNumber.Text;
                companyData.Building = this.textBoxBuilding.Text;
                companyData.AdditionalAddressDetails = this.textBoxAdditionalAddressDetails.Text;
                companyData.Region = this.textBoxRegion.Text;
                companyData.CertificatePassword = CertificatePassword.Password;
                companyData.CertificateFileName = CertificateFileName;
                companyData.AccountantEmail = accountantEmail.Text;
                companyData.BackupTimerInMinutes = BackupTimerInMinutes;
                // No selected option, or one with Id 0 or less, falls back to option Id 1.
                companyData.AccountantSentEmaiOptionsId = SelectedAccountantSentEmaiOption?.Id > 0 ? SelectedAccountantSentEmaiOption.Id : 1;

                await _addData.CompanyAsync(companyData);
                var password = tbPassword.Text;
                var currency = cbCurrency.SelectedItem?.ToString() ?? "";
                var authCode = tbAuthCode.Text;
                var fee = checkboxFee.IsChecked.Value;
                var gratuity = tbGratuity.Text;
                var keyEntry = checkboxKeyEnter.IsChecked.Value;
                var param1 = tbParam1.Text;
                var token = tbToken.Text;
                var refnr = tbRefnr.Text;
                var adminType = cbAdmin.SelectedItem?.ToString() ?? "";
                var feeAmount = tbFeeAmount.Text.Return2DecimalFromText();
                var type = transActionType;
                // The terminal record is built fresh from the controls, so every field comes from
                // the form, and Type comes from transActionType.
                var dankortInfo = new DankortModel
                {
                    Administration = adminType,
                    AuthCode = authCode,
                    Currency = currency,
                    Fee = fee,
                    Gratuity = gratuity,
                    KeyEntry = keyEntry,
                    Param1 = param1,
                    Password = password,
                    Refnr = refnr,
                    Token = token,
                    Type = type,
                    FeeAmount = feeAmount
                };
                await _addData.DankortInfoAsync(dankortInfo);
                await GetTaxs();

                // Each accounting data option is written one at a time with the IsActive state set
                // through its bound check box.
                foreach (var item in this.AccountantDataOptions)
                {
                    await _updateData.AccountantDataOptionAsync(item);
                }
                try
                {
                    // Id 0, the "Non" entry, also passes this check, so choosing it stores the
                    // link with machine Id 0.
                    if (SelectedCashMachine?.Id > -1)
                    {
                        await _updateData.ComputerCashMachine_CashMachineIdAsync(SelectedCashMachine.Id);
                    }
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("SaveCompanyInfo", "SettingView", ex.Message);
                    MessageBoxCustom messageBox = new MessageBoxCustom(ex.Message, MessageType.Error);
                    messageBox.ShowDialog();
                }
                try
                {
                    // IsChangeCountryEnable still reads the global info from before this save. So
                    // this runs only on the save that first gives the company a country, and only
                    // when a country with Id above 0 was picked.
                    if (IsChangeCountryEnable)
                    {
                        if (SelectedCountry?.Id > 0)
                        {
                            await _updateData.VarelagerUpdateDefaultItemAsync();
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Reads GlobalInfo.CompanyInfo before the refresh below, so the terminal library
                // is set up again when TerminalId 1 was in effect before this save.
                if (GlobalInfo.CompanyInfo.TerminalId == 1)
                {
                    try
                    {
                        DankortP400Core dNo = new DankortP400Core();
                        dNo.InitialiseVim();

                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("SaveCompanyInfo", "SettingView", ex.Message);
                    }
                }
                // Refreshes the global company info, then notifies IsChangeCountryEnable so the
                // country combo locks once a country is stored.
                await backGroundFunctions.GetCompanyInfo();
                OnPropertyChanged(nameof(IsChangeCountryEnable));
            }
            catch (Exception ex)
            {
                // A failure anywhere in the block skips every write after it; the message is
                // logged and shown.
                GlobalInfo.WriteLog("SaveCompanyInfo", "SettingView", ex.Message);
                MessageBoxCustom messageBox = new MessageBoxCustom(ex.Message, MessageType.Error);
                messageBox.ShowDialog();
            }

            // The cached dynamic sale view is unregistered from Messenger and evicted, so it stops
            // receiving messages and is rebuilt with the new settings on its next use.
            var dynamicSaleView = GlobalInfo.UserControlsCache.FirstOrDefault(x => x.Uri.EndsWith(nameof(DynamicSaleView)))?.UserControl as DynamicSaleView;
            if (dynamicSaleView != null)
            {
                Messenger.Unregister(dynamicSaleView);
            }
            GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith(nameof(DynamicSaleView)));
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }
        /// <summary>
        /// SaveCompanyInfo is awaited first. The two calls after it are async void and not awaited,
        /// so the pairing save and the account-number save run interleaved, and
        /// AccountNmuberSave_Click opens and closes the progress dialog itself.
        /// </summary>
        private async void ButtonSaveData_Click(object sender, RoutedEventArgs e)
        {

            await SaveCompanyInfo();
            UpdateFlatPayInfo();
            AccountNmuberSave_Click(sender, e);
        }
        /// <summary>
        /// Blocks typed text unless it is all digits or the culture's percent decimal separator on
        /// its own; e.g. "7" passes and "a" is rejected.
        /// </summary>
        private void TextBoxnr_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !AreAllValidNumericChars(e.Text);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Returns true for the separator alone or for a digits-only string. An empty string also
        /// gives true, because the loop never runs.
        /// </summary>
        private static bool AreAllValidNumericChars(string str)
        {
            bool ret = true;

            if (str == System.Globalization.NumberFormatInfo.CurrentInfo.PercentDecimalSeparator)
                return ret;

            for (int i = 0; i < str.Length; i++)
            {
                char c = str[i];
                ret &= Char.IsDigit(c);
            }

            return ret;
        }

        /// <summary>
        /// Adds an account. The row is shown in the list at once, then inserted in the database,
        /// and the list is reloaded from the database so every row carries its Id. A failed insert
        /// is shown as an error and leaves the unsaved row in the list.
        /// </summary>
        private async void ButtonAddAcount_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(textBoxAcaountName.Text))
            {
                return;
            }
            // One of the two direction buttons must be chosen. The insert sends only
            // RadioButtonIn's state, so choosing Out is stored as false.
            if (RadioButtonIn.IsChecked != true && RadioButtonOut.IsChecked != true)
            {
                MessageBoxCustom messageBox = new MessageBoxCustom("You need to choose whether your account is for pay or get money?", MessageType.Warning);
                messageBox.ShowDialog();
                return;
            }
            accountList.Add(new AccountModel
            {
                Name = textBoxAcaountName.Text,
                Moms = (bool)checkBoxPaymentMoms.IsChecked,
                IsSaleItem = cbSellItem.IsChecked.Value
            });
            try
            {
                // Insert arguments in order: name, VAT flag, incoming direction, sale-item flag.
                await _addData.AccountAsync(textBoxAcaountName.Text, (bool)checkBoxPaymentMoms.IsChecked, (bool)RadioButtonIn.IsChecked, cbSellItem.IsChecked.Value);
                var accountData = await _getData.AccountAsync();
                accountList.Clear();
                foreach (var item in accountData)
                {
                    accountList.Add(new AccountModel
                    {
                        Id = item.Id,
                        Name = item.Name,
                        Moms = item.Moms,
                        IsSaleItem = item.IsSaleItem
                    });
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("buttonAddAcount", "SettingView", ex.Message);
                MessageBoxCustom messageBox = new MessageBoxCustom(ex.Message, MessageType.Error);
                messageBox.ShowDialog();
            }
            // The form is reset whether the insert succeeded or not, ready for the next account.
            textBoxAcaountName.Text = "";
            checkBoxPaymentMoms.IsChecked = false;
            cbSellItem.IsChecked = false;
            RadioButtonIn.IsChecked = false;
            RadioButtonOut.IsChecked = false;
            textBoxAcaountName.Focus();
            listViewAcounts.DataContext = null;
            listViewAcounts.DataContext = accountList;
        }

        /// <summary>
        /// Deletes the selected account by Id, then removes it from accountList at the same index.
        /// The list view shows that collection directly, so the index points to the same row.
        /// </summary>
        private async void ButtonRemoveAccount_Click(object sender, RoutedEventArgs e)
        {
            if (listViewAcounts.SelectedIndex > -1)
            {
                AccountModel account = listViewAcounts.SelectedItem as AccountModel;
                await _deleteData.AccountAsync(account.Id);
                accountList.RemoveAt(listViewAcounts.SelectedIndex);
                listViewAcounts.DataContext = null;
                listViewAcounts.DataContext = accountList;
            }
        }
        /// <summary>
        /// Enter moves focus to the next control, so the account fields can be filled in from the
        /// keyboard.
        /// </summary>
        private void KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Control ctrl = sender as Control;
                ctrl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
        /// <summary>
        /// Clears the collection first so a repeated load does not duplicate rows. A failure is
        /// logged and shown and leaves the list empty.
        /// </summary>
        private async Task GetAcountInfo()
        {
            try
            {
                accountList.Clear();
                var account = await _getData.AccountAsync();

                accountList.AddRange(account);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetAcountInfo", "SettingView", ex.Message);
                MessageBoxCustom messageBox = new MessageBoxCustom(ex.Message, MessageType.Error);
                messageBox.ShowDialog();
            }
        }
        /// <summary>
        /// Runs once per view through the Loaded guard. The control is disabled while loading, so
        /// nothing can be edited or saved from half-filled fields, and the finally block enables it
        /// again even when a step throws. The steps run in order: rights, taxes, company and
        /// computer data, accounts, combo sources, countries, web services, payment lists and
        /// accounting settings.
        /// </summary>
        private async Task LoadDataAsync()
        {
            try
            {
                this.IsEnabled = false;

                // User rights are applied to the tabs before any data is read.
                gf.ApplyUserRightsToTabs(tabControl1, SupportedMenus.Setting);
                // The control unit tab is shown only on one fixed machine name or when the
                // company's CountryId is 2.
                if (System.Environment.MachineName.ToLower() == "devuser" || GlobalInfo.CompanyInfo.CountryId == (int)SupportedCountries.Sweden)
                {
                    TabItemControlUnit.Visibility = Visibility.Visible;
                }
                else
                {
                    TabItemControlUnit.Visibility = Visibility.Collapsed;
                }
                messageName = await Pos_dk.Helper.Language.GetUserLanguage(this, "CompanyInfo");
                await GetTaxs();
                await GetCompanyInfo();
                textBoxViksomhedsnavn.Focus();
                await GetAcountInfo();
                cbAdmin.ItemsSource = AddToAdminList();
                cbCurrency.ItemsSource = AddToCurrencyList();
                // Countries are loaded only after GetCompanyInfo, so the country is selected again
                // here, from the global company info rather than the company row.
                Countries = await _getData.CountriesAsync();
                SelectedCountry = Countries.Where(x => x.Id == GlobalInfo.CompanyInfo.CountryId).FirstOrDefault();
                Functions();
                GetWpWebServices();
                var paymentsData = await _getData.PaymentAsync();
                // Payments are appended to the existing lists, and a payment active for both sale
                // and purchase appears in both. Each grid edits the same objects that
                // AccountNmuberSave_Click writes back.
                SalePayments.AddRange(paymentsData.Where(x => x.IsActive));
                PurchasePayments.AddRange(paymentsData.Where(x => x.IsActiveInPurchase));
                // Turnover rows come from a separate read of the tax table, apart from the copies
                // in Taxs, so account numbers edited here do not touch the VAT list.
                var turnovers = await _getData.TaxsAsync();
                TurnoverPayments.AddRange(turnovers);
                var ecoomic = await _getData.AccountingIntegrationAsync();
                // Only the first accounting integration row is edited; with no row, EcoomicSetting
                // becomes null.
                EcoomicSetting = ecoomic.FirstOrDefault();
                AccountantDataOptions = await _getData.AccountantDataOptionAsync();
            }
            finally
            {
                this.IsEnabled = true;
            }
        }
        /// <summary>
        /// Copies the global web service entries into editable models, and
        /// BtnWpWebServiceSave_Click writes each Link back by Id. Entries are appended, so this
        /// relies on running only once.
        /// </summary>
        private void GetWpWebServices()
        {
            if (GlobalInfo.WordPressWebService != null)
            {
                foreach (WebServiceDBModel webserivce in GlobalInfo.WordPressWebService)
                {
                    WpWebServices.Add(new WP_DB_WebServiceModel
                    {
                        Id = webserivce.Id,
                        Name = webserivce.Name,
                        Link = webserivce.Link
                    });
                }
            }

        }
        /// <summary>
        /// Hides only the kitchen printer caption when the function list has no entry named
        /// "PrintKitchen"; the check box below it stays visible.
        /// </summary>
        private void Functions()
        {
            if (!GlobalInfo.FunctionsList.Any(x => x.Name == "PrintKitchen"))
            {
                TextBlockPrinterKitchen.Visibility = Visibility.Collapsed;
            }
        }
        private  void BtAddMomsprocent_Click(object sender, RoutedEventArgs e)
        {

            if (string.IsNullOrEmpty(tbmomsprocent.Text))
            {
                MessageBoxCustom messageBox = new MessageBoxCustom("You need to choose payment type", MessageType.Info);
                messageBox.ShowDialog();
                return;
            }
            tbmomsprocent.Text = string.Empty;
            tbMomsName.Text = string.Empty;
            Control ctrl = sender as Control;
            ctrl.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
        }

        private void BtnRemoveMomsprocent_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var item = listViewTax.SelectedItem as TaxModel;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnRemoveMomsprocent_Click", "SettingView", ex.Message);
                MessageBoxCustom messageBox = new MessageBoxCustom(ex.Message, MessageType.Error);
                messageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Rebuilds comboBoxBonSize for the chosen receipt printer: visible port names for the
        /// Bluetooth printer, otherwise a single hidden "80mm" entry. Index 0 then picks the first
        /// port or "80mm". This also runs when the load code selects a printer.
        /// </summary>
        private void ComboBoxPrinterNameSmall_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBoxPrinterNameSmall.SelectedValue.ToString() == SupportedPrinters.BlueTooth_printer.ToString())
            {
                comboBoxBonSize.Visibility = Visibility.Visible;
                comboBoxBonSize.Items.Clear();
                string[] serialPortNamesOfCashDrawer = SerialPort.GetPortNames();
                foreach (string serialPortName in serialPortNamesOfCashDrawer)
                {
                    comboBoxBonSize.Items.Add(serialPortName);
                }
            }
            else
            {
                comboBoxBonSize.Items.Clear();
                comboBoxBonSize.Visibility = Visibility.Collapsed;
                comboBoxBonSize.Items.Add("80mm");
            }
            comboBoxBonSize.SelectedIndex = 0;
        }
        /// <summary>
        /// Stores the checked button's full Content text, unparsed, as the transaction type.
        /// Unchecking raises no Checked event, so the last checked text remains.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton checkedRadioButton = sender as RadioButton;
            if (checkedRadioButton.IsChecked == true)
            {
                transActionType = checkedRadioButton.Content?.ToString() ?? "";
            }
        }

        /// <summary>
        /// Sends the selected admin command, or an empty string, together with the password text
        /// box, and shows any non-empty answer.
        /// </summary>
        private void BtnAdmin_Click(object sender, RoutedEventArgs e)
        {
            PointWareEkspedient pw = new PointWareEkspedient();
            string answer = pw.AdministrationCommand(cbAdmin.SelectedItem?.ToString() ?? "", this.tbPassword.Text);
            if (answer != "")
            {
                MessageBoxCustom messageBox = new MessageBoxCustom(answer, MessageType.Info);
                messageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Deletes every file in the fixed exchange folder except the two command and answer files.
        /// When the folder does not exist, nothing is deleted.
        /// </summary>
        private void BtnCleanDirectory_Click(object sender, RoutedEventArgs e)
        {
            string path = "C:\\tmp\\PWEtrayTest\\";
            if (!Directory.Exists(path))
                return;
            string[] directoryFiles = Directory.GetFiles(path);
            foreach (string file in directoryFiles)
            {
                if (file != path + "kommando.txt" && file != path + "svar.txt")
                    File.Delete(file);
            }
        }

        /// <summary>
        /// Starts the terminal program from a fixed install path; a failure to start is only
        /// logged.
        /// </summary>
        private void BtnStartPont_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("C:\\Program Files\\PointWare\\Expedient\\PointWare Expedient.exe");
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnStartPont_Click", "SettingView", ex.Message);
            }

        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Tries three process name variants in turn, each in its own try block. GetProcessesByName
        /// returns an empty array when nothing matches, so pName[0] throws and the catch logs it. A
        /// running match is killed and started again from its main module's file name.
        /// </summary>
        private void BtnRestartPoint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process[] pName = Process.GetProcessesByName("PointWare Expedient");
                if (pName != null)
                {
                    string path = pName[0].Modules[0].FileVersionInfo.FileName;
                    pName[0].Kill();
                    Process.Start(path);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnRestartPoint_Click", "SettingView", ex.Message);
            }
            try
            {
                Process[] pName = Process.GetProcessesByName("PointWare Expedient (32-bit)");
                if (pName != null)
                {
                    string path = pName[0].Modules[0].FileVersionInfo.FileName;
                    pName[0].Kill();
                    Process.Start(path);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnRestartPoint_Click", "SettingView", ex.Message);
            }
            try
            {
                Process[] pName = Process.GetProcessesByName("PointWare Expedient (32 bit)");
                if (pName != null)
                {
                    string path = pName[0].Modules[0].FileVersionInfo.FileName;
                    pName[0].Kill();
                    Process.Start(path);

                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnRestartPoint_Click", "SettingView", ex.Message);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property; each setter above calls it after storing
        /// the new value.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void KontoFan(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shows the shared Save button when the terminals tab loads; TabControl_SelectionChanged
        /// hides it again whenever a tab other than the company tab is selected.
        /// </summary>
        private void DankortFanLoad(object sender, RoutedEventArgs e)
        {
            btnSaveData_.Visibility = Visibility.Visible;
        }

        private void CompanytFan(object sender, RoutedEventArgs e)
        {
            btnSaveData_.Visibility = Visibility.Visible;
        }
        private void UploadItems_Click(object sender, RoutedEventArgs e)
        {
        }
        private void UploadCustomers_Click(object sender, RoutedEventArgs e)
        {
        }

        private void UploadItemImages_Click(object sender, RoutedEventArgs e)
        {
        }

        private void GetOrders_Click(object sender, RoutedEventArgs e)
        {
        }

        #region Help Metodes
        private void BackUpDatabase()
        {
            try
            {
                string conn = ConfigurationManager.ConnectionStrings["ConnectionString1"].ConnectionString;
                System.Windows.Forms.SaveFileDialog savefile = new System.Windows.Forms.SaveFileDialog();
                savefile.Filter = "SQL Server database backup files|*.bak";
                savefile.Title = "Create Database Backup";
                savefile.FileName = "MyDataBase-";
                if (savefile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    using (SqlConnection connection = new SqlConnection(conn))
                    {
                        string sqlstatement = "backup database [C:\\Users\\devuser\\AppData\\Local\\EvmeBexPos\\Pos_dk.mdf] to disk=@path";
                        using (SqlCommand cmDatabase = new SqlCommand(sqlstatement, connection))
                        {
                            cmDatabase.Parameters.AddWithValue("@path", savefile.FileName);
                            connection.Open();
                            cmDatabase.ExecuteNonQuery();
                            connection.Close();
                            MessageBoxCustom messageBox = new MessageBoxCustom("Backup Created Sucessfully", MessageType.Success);
                            messageBox.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxCustom messageBox = new MessageBoxCustom(ex.Message, MessageType.Error);
                messageBox.ShowDialog();
            }
        }
        #endregion

        /// <summary>
        /// After a Yes, runs the copy stored procedure synchronously on the UI thread with a
        /// 120-second timeout, so the screen is blocked until the procedure ends. Errors are shown
        /// in a message box.
        /// </summary>
        private void BtnBackUpToTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string connectionString = GlobalInfo.ConnectionString;
                MessageBoxCustom msgBox = new MessageBoxCustom("You are about to make a significant change!!! Press Yes if you want to copy the database from POS to the test version of POS", MessageType.Info, MessageButtons.YesNo);
                if ((bool)msgBox.ShowDialog())
                {
                    using (SqlConnection conn = new SqlConnection(connectionString))
                    {
                        conn.Open();
                        using (var cmd = new SqlCommand("dbo.CopyFromPos_dkToPos_dktest", conn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.CommandTimeout = 120;
                            cmd.ExecuteReader();
                            MessageBoxCustom messageBox = new MessageBoxCustom("The database copy is complete", MessageType.Success);
                            messageBox.ShowDialog();
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxCustom messageBox = new MessageBoxCustom(ex.Message, MessageType.Error);
                messageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Ctrl+L opens the language editor for this view's "CompanyInfo" texts. Keyboard.IsKeyDown
        /// accepts either Ctrl key held at the moment L arrives.
        /// </summary>
        private void TabControl1_KeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.IsKeyDown(Key.LeftCtrl)) || (Keyboard.IsKeyDown(Key.RightCtrl)))
            {
                if (e.Key == Key.L)
                {
                    LanguageView languageView = new LanguageView("CompanyInfo", nameof(SettingView));
                    languageView.Show();
                }
            }
        }

        /// <summary>
        /// Same pattern as the copy: a Yes runs the reset stored procedure synchronously with a
        /// 120-second timeout, and errors are logged and shown.
        /// </summary>
        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MessageBoxCustom msgBox = new MessageBoxCustom("_Do you want to reset your test pos ?", MessageType.Info, MessageButtons.YesNo);
                if ((bool)msgBox.ShowDialog())
                {
                    using (SqlConnection conn = new SqlConnection(GlobalInfo.ConnectionString))
                    {
                        conn.Open();
                        using (var cmd = new SqlCommand("dbo.ResetDanskDB", conn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.CommandTimeout = 120;
                            cmd.ExecuteReader();
                            MessageBoxCustom messageBox = new MessageBoxCustom("_Your test Pos is reset", MessageType.Info);
                            messageBox.ShowDialog();
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnReset_Click", "SettingView", ex.Message);
                MessageBoxCustom messageBox = new MessageBoxCustom(ex.Message, MessageType.Error);
                messageBox.ShowDialog();
            }
        }

        private string RunWebService(string url)
        {
            var xml = "";
            try
            {
                xml = "";
                using (var client = new WebClient())
                {
                    xml = client.DownloadString(string.Format(url));
                }
                return xml;
            }
            catch (Exception ex)
            {
                MessageBoxCustom messageBox = new MessageBoxCustom(ex.Message, MessageType.Error);
                messageBox.ShowDialog();
            }
            return xml;
        }
        /// <summary>
        /// Runs only when the global TerminalId is 1. The selected function's Name must exactly
        /// match a ServiceIdentificationType member, because Enum.Parse is called without ignoring
        /// case. An unknown name or no selection throws, and the error is logged and shown. The
        /// built admin parameters go out through Messenger, not straight to the terminal.
        /// </summary>
        private void BtnP400Admin_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GlobalInfo.CompanyInfo.TerminalId == 1)
                {
                    VerifoneP400AdminFunctionModel selectedAdminFun = comboBoxP400Admin.SelectedItem as VerifoneP400AdminFunctionModel;

                    Verifone.Vim.Api.Common.ServiceIdentificationType serviceIdentificationType = (Verifone.Vim.Api.Common.ServiceIdentificationType)Enum.Parse(typeof(Verifone.Vim.Api.Common.ServiceIdentificationType), selectedAdminFun.Name);
                    Messenger.Send(new Verifone.Vim.Api.Parameters.AdminParameters.Builder()
                                .EcrId(GlobalInfo.EcrId)
                                .ServiceIdentification(serviceIdentificationType)
                                .Build());
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnP400Admin_Click", "SettingView", ex.Message);
                MessageBoxCustom messageBox = new MessageBoxCustom(ex.Message, MessageType.Error);
                messageBox.ShowDialog();
            }
        }
        private void BtnFlatPaySave_Click(object sender, RoutedEventArgs e)
        {
            UpdateFlatPayInfo();
        }

        /// <summary>
        /// Saves the terminal pairing fields: it inserts when no record exists yet, otherwise
        /// updates, then reloads the record into GlobalInfo for other code. As async void it cannot
        /// be awaited, so callers move on at its first await.
        /// </summary>
        private async void UpdateFlatPayInfo()
        {
            var oldFlatPayInfo = await _getData.FlatPayAsync();
            try
            {
                var _flatPayData = new FlatPayModel
                {
                    Tid = this.tbTid.Text,
                    PairingCode = this.tbPairingCode.Text,
                    TerminalIP = this.tbTerminalIP.Text,
                    IsPrintAfterEnable = cbIsPrintAfterEnable.IsChecked.Value,
                    GuId = tbGuId.Text
                };

                if (oldFlatPayInfo == null)
                {
                    await _addData.FlatPayAsync(_flatPayData);
                }
                else
                {
                    await _updateData.FlatPayAsync(_flatPayData);
                }
                GlobalInfo.FlatPay = await _getData.FlatPayAsync();

            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("UpdateFlatPayInfo", "SettingView", ex.Message);
                MessageBoxCustom messageBox = new MessageBoxCustom(ex.Message, MessageType.Error);
                messageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Requests an X report from the terminal service with terminal printing enabled;
        /// BtnZ_Report_Click sends the same request with "zreport".
        /// </summary>
        private async void BtnX_Report_Click(object sender, RoutedEventArgs e)
        {
            var FlatPayApiService = new FlatPayApi.FlatPayConnectApiClient();
            var flatPayRequest = new Models.FlatPay.FlatPayConnectXZCancelTransactionRequest()
            {
                disableTerminalPrints = false,
                objectType = "xreport"
            };
            await FlatPayApiService.XZCancelTransactionAsync(flatPayRequest);
        }

        private async void BtnZ_Report_Click(object sender, RoutedEventArgs e)
        {
            var FlatPayApiService = new FlatPayApi.FlatPayConnectApiClient();
            var flatPayRequest = new Models.FlatPay.FlatPayConnectXZCancelTransactionRequest()
            {
                disableTerminalPrints = false,
                objectType = "zreport"
            };
            await FlatPayApiService.XZCancelTransactionAsync(flatPayRequest);
        }

        /// <summary>
        /// The new thread only passes the work back with Dispatcher.Invoke, which returns at the
        /// lambda's first await. So the export request and the status updates run on the UI thread,
        /// and the progress dialog closes on success and on failure.
        /// </summary>
        private void btn_Tss_Download_Click(object sender, RoutedEventArgs e)
        {
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            Thread thread = new Thread(() =>
            {
                this.Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        TssStatus.Text = "Please wait...";
                        TssStatus.Text = await Fiskaly.FiskalyAPI.RetrieveExport();
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("btn_Tss_Download_Click", "SettingView", ex.Message);
                        TssStatus.Text = ex.Message;
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    }
                });
            });
            thread.Start();
        }

        /// <summary>
        /// Sets BackUpFolder only when the dialog is confirmed; cancelling keeps the current
        /// folder.
        /// </summary>
        private void BrowseBackUpFolder(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = "";
                dialog.SelectedPath = "";
                dialog.ShowNewFolderButton = true;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    BackUpFolder = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Saves the whole form first, then asks the terminal service for a new GUID, puts it in
        /// tbGuId and stores it through UpdateFlatPayInfo. SaveCompanyInfo closes the progress
        /// dialog when it ends, so the dialog is not shown while the GUID request runs. The
        /// Dispatcher.Invoke calls run inline because this handler is already on the UI thread.
        /// </summary>
        private async void BtnNewGuId_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                });
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                await SaveCompanyInfo();
                var guIdInfo = new Models.FlatPay.FlatPayConnectGuidRequest();
                var FlatPayApiService = new FlatPayApi.FlatPayConnectApiClient();
                var returnGuid = await FlatPayApiService.PostGuIdAsync();
                this.tbGuId.Text = returnGuid;
                UpdateFlatPayInfo();
                Dispatcher.Invoke(() =>
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                });
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnNewGuId_Click", "SettingView", ex.Message);
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                MessageBoxCustom messageBox = new MessageBoxCustom(ex.Message, MessageType.Error);
                messageBox.ShowDialog();
            }
        }
        /// <summary>
        /// Keeps the full source path for the copy on save and the bare file name for the company
        /// row, then shows the attachment panel.
        /// </summary>
        private void BtnBrowsCertificate_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "p12 files (*.p12)|*.p12;";
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                CertificatePath = openFileDialog.FileName;
                CertificateFileName = Path.GetFileName(openFileDialog.FileName);
                attachmentPanel.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// Only clears the names. The .p12 files are deleted by AddOrDeleteCertificateFile during
        /// the next save.
        /// </summary>
        private void DeleteCertificateFileButton_Click(object sender, RoutedEventArgs e)
        {
            CertificateFileName = string.Empty;
            CertificatePath = string.Empty;
            attachmentPanel.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Runs during SaveCompanyInfo. A newly browsed file is copied, overwriting any old copy,
        /// into the certificate folder under its own name. The folder path and name are joined by
        /// plain concatenation, so the folder path must end with a separator. With no new path and
        /// no file name, every .p12 file in the folder is deleted; with a name but no path, the
        /// existing file is kept. Copy errors are logged and shown.
        /// </summary>
        private void AddOrDeleteCertificateFile()
        {
            string evmeBexFilePath = "";
            if (!string.IsNullOrEmpty(CertificatePath))
            {
                try
                {
                    string extension = Path.GetExtension(CertificatePath);
                    evmeBexFilePath = GlobalInfo.EvmeBexCertificatePath + CertificateFileName;
                    File.Copy(CertificatePath, evmeBexFilePath, true);
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("AddOrDeleteCertificateFile", "SettingView", ex.Message);
                    MessageBox.Show(ex.Message);
                }
            }
            else
            {
                if (string.IsNullOrEmpty(CertificateFileName))
                {
                    string[] files = Directory.GetFiles(GlobalInfo.EvmeBexCertificatePath);

                    foreach (var file in files.Where(x => x.EndsWith(".p12")))
                    {
                        File.Delete(file);
                        Console.WriteLine("Deleted file: " + file);
                    }
                }
            }
        }
        /// <summary>
        /// Saves the bound mobile payment object and publishes the same instance to GlobalInfo.
        /// </summary>
        private async void BtnMobilePaySave_Click(object sender, RoutedEventArgs e)
        {
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            await _updateData.MobilePayAsync(MobilePay);
            GlobalInfo.MobilePayInfo = MobilePay;
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        /// <summary>
        /// Writes each edited link back by Id, then runs the web service calls again so they use
        /// the new links.
        /// </summary>
        private async void BtnWpWebServiceSave_Click(object sender, RoutedEventArgs e)
        {
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            foreach (var webservice in WpWebServices)
            {
                await _updateData.WpWebServiceAsync(webservice.Id, webservice.Link);
            }
            await backGroundFunctions.RunWordPressApis();
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        private async void BtnVexelPaySave_Click(object sender, RoutedEventArgs e)
        {
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

            int colOrig = VexelPay.BaseUrl.IndexOf(":8080");
            VexelPay.IpAddress = VexelPay.IpAddress?.Replace(":8080", "");
            if (colOrig != -1)
            {
                VexelPay.BaseUrl = "https://" + VexelPay.IpAddress + VexelPay.BaseUrl.Substring(colOrig);
            }

            DALVARIOPaxTerminalApi terminalApi = new DALVARIOPaxTerminalApi();
            await terminalApi.GetPairingAsync(VexelPay);
            VexelPay.Mac = MiroTec.Helper.IpHelper.IpScanner.GetMacAddressFromArpTable(VexelPay.IpAddress);

            await _updateData.VexelPayAsync(VexelPay);
            GlobalInfo.VexelPayInfo = VexelPay;
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        /// <summary>
        /// Requests an X report from the payment terminal and keeps the progress dialog open until
        /// the call returns; the Z report handler below does the same with "ZReport".
        /// </summary>
        private async void Btn_VexelXReport_Click(object sender, RoutedEventArgs e)
        {
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            DALVARIOPaxTerminalApi terminalApi = new DALVARIOPaxTerminalApi();
            await terminalApi.GetReportAsync("XReport", false);
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;

        }

        private async void Btn_VexelZReport_Click(object sender, RoutedEventArgs e)
        {
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            DALVARIOPaxTerminalApi terminalApi = new DALVARIOPaxTerminalApi();
            await terminalApi.GetReportAsync("ZReport", false);
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        /// <summary>
        /// Moving focus between the two text boxes makes the box being edited lose focus, which
        /// pushes its LostFocus-bound text into PosPlusBase before saving. After saving and
        /// republishing the settings, the cached SaleView is evicted. SaveCompanyInfo then stores
        /// the Active check box, which lives on the computer row.
        /// </summary>
        private async void BtnControlUnitSave_Click(object sender, RoutedEventArgs e)
        {
            this.tbCorporateId.Focus();
            this.tbCashRegisterName.Focus();
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            await _updateData.PosPlusBaseAsync(PosPlusBase);
            GlobalInfo.PosPlusBaseInfo = await _getData.PosPlusBaseAsync();
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            // this to refresh SaleView
            Messenger.UnregisterUserControl("SaleView");
            GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
            await SaveCompanyInfo();
        }
        /// <summary>
        /// The PurchaseFolder setter adds the trailing backslash to the chosen path.
        /// </summary>
        private void BrowsePurchaseFolder(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = "";
                dialog.SelectedPath = "";
                dialog.ShowNewFolderButton = true;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    PurchaseFolder = dialog.SelectedPath;
                }
            }
        }
        /// <summary>
        /// Writes the debit account of each sale payment, the credit account of each purchase
        /// payment, and the account, VAT account and VAT code of each turnover row, then the
        /// integration settings. The first failure stops the remaining writes and is logged and shown;
        /// the dialog closes either way.
        /// </summary>
        private async void AccountNmuberSave_Click(object sender, RoutedEventArgs e)
        {
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            try
            {
                foreach (var item in SalePayments)
                {
                    await _updateData.PaymentDebitAccountNumberAsync(item.Id, item.DebitAccountNumber);
                }
                foreach (var item in PurchasePayments)
                {
                    await _updateData.PaymentCreditAccountNumberAsync(item.Id, item.CreditAccountNumber);
                }

                foreach (var item in TurnoverPayments)
                {
                    await _updateData.TaxAccountNumberAsync(item.Id, item.AccountNo, item.VatAcountNo, item.VatCode);
                }

                await _updateData.AccountingIntegrationAsync(EcoomicSetting);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("AccountNmuberSave_Click", "SettingView", ex.Message);
                MessageBoxCustom messageBox = new MessageBoxCustom(ex.Message, MessageType.Error);
                messageBox.ShowDialog();
            }
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        /// <summary>
        /// SelectionChanged bubbles up from combo boxes and grids inside the tabs, so only events
        /// raised by a TabControl are handled. The nested integration TabControl also passes this
        /// test, and either way the outer tab's selection decides the Save button.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var source = e.Source as TabControl;
            if (source != null)
            {
                Control tab = tabControl1.SelectedItem as TabItem;
                if (tab != null)
                {
                    if (tab.Name == "TabItemCompany")
                    {
                        btnSaveData_.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        btnSaveData_.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            // Only expand one at a time
            e.Handled = true;
            // Marking the event handled keeps it from reaching an enclosing Expander. Every
            // sibling Expander in the same parent panel is then collapsed, and an expander whose
            // parent is not a Panel is left alone.
            var expanderThatTriggered = sender as Expander;
            if (expanderThatTriggered == null) return;
            var panel = VisualTreeHelper.GetParent(expanderThatTriggered) as Panel;
            if (panel == null) return;

            foreach (var exp in panel.Children.OfType<Expander>())
            {
                if (exp != expanderThatTriggered) exp.IsExpanded = false;
            }
        }

        private TaskCompletionSource<string> _tableSelectionTcs;
        private TableLayoutDesignerView _tableLayoutOverlay;

        private bool _openingTables;

        /// <summary>
        /// Shows the table layout designer inside OverlayHost, which spans both grid rows and
        /// covers the screen. The method is synchronous, so _openingTables is cleared before it
        /// returns and guards only against re-entry during this call.
        /// </summary>
        private void OpenTablesBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_openingTables) return;
            _openingTables = true;
            try
            {
                _tableSelectionTcs = new TaskCompletionSource<string>();
                _tableLayoutOverlay = new TableLayoutDesignerView
                {
                    IsReadOnlyMode = false
                };

                _tableLayoutOverlay.CloseRequested += OnOverlayCloseRequested;

                OverlayHost.Children.Clear();
                OverlayHost.Children.Add(_tableLayoutOverlay);
                OverlayHost.Visibility = Visibility.Visible;
            }
            finally
            {
                _openingTables = false;
            }
        }

        /// <summary>
        /// Detaches and cleans up the designer, then empties and hides the host. The pending task
        /// is completed with TrySetResult, which does nothing once the task is already complete, so
        /// a second close does not throw.
        /// </summary>
        private void CloseOverlay(string result)
        {
            if (_tableLayoutOverlay != null)
            {
                _tableLayoutOverlay.CloseRequested -= OnOverlayCloseRequested;
                _tableLayoutOverlay.Cleanup();
            }

            if (OverlayHost != null)
            {
                OverlayHost.Children.Clear();
                OverlayHost.Visibility = Visibility.Collapsed;
            }

            _tableLayoutOverlay = null;
            _tableSelectionTcs?.TrySetResult(result);
        }
        /// <summary>
        /// A close requested by the designer completes the pending selection with null.
        /// </summary>
        private void OnOverlayCloseRequested(object sender, EventArgs e)
        {
            CloseOverlay(null);
        }
        /// <summary>
        /// Handling the boundary feedback stops the window from shifting when touch scrolling
        /// reaches the end of the content.
        /// </summary>
        private void TouchLineScroll_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }


        private TableLayoutDesignerView _designerWindow;
        /// <summary>
        /// Parses the picker's text: "22:30" gives 22:30:00, and unparsable text or an empty box
        /// gives null.
        /// </summary>
        private TimeSpan? AutoShutdownTimePickerGetCurrentValue()
        {
            if (!string.IsNullOrWhiteSpace(AutoShutdownTimePicker.Text))
            {
                if (TimeSpan.TryParse(AutoShutdownTimePicker.Text, out var ts))
                    return ts;
                return null;
            }
            return null;
        }

    }
}
