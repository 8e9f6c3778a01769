/*
 * Builds the sale screen control. The constructor creates the data-access, print, email and API
 * helpers, subscribes the message handlers, picks the long-press command from the computer
 * settings, and defers data loading to the Loaded event. Messages published elsewhere reach this
 * instance through RegisterMessenger, which routes each message type to one handler on the view.
 * Both print-spooler reset handlers stop the Windows Spooler service, empty its queue folder,
 * start it again and print a test line, then report the outcome in a message box.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using MaterialDesignThemes.Wpf;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Pos_dk.Common.MessengerClasses;
using Pos_dk.Dankort;
using Pos_dk.FlatPayApi;
using Pos_dk.FlatPayApi.Model;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.Fiskaly;
using Pos_dk.Repository;
using Pos_dk.Services.Email;
using Pos_dk.Services.MobilePay;
using Pos_dk.Services.PosPlus;
using Pos_dk.Services.Print;
using Pos_dk.Services.DALVARIO;
using Pos_dk.View.CashView;
using Pos_dk.View.HelperView.Restaurant;
using Pos_dk.View.HelperView.Table;
using Pos_dk.View.Item;
using Pos_dk.View.Terminals;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.IO.Compression;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Verifone.Vim.Api;
using Verifone.Vim.Api.DeviceRequests.Display;
using Verifone.Vim.Api.Results;
using static Pos_dk.Models.Fiskaly.FiskalyModel;
using BarcodeLib;
using System.Diagnostics;
using System.Drawing.Drawing2D;
using static Pos_dk.View.Sale.DynamicSaleView;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using System.ServiceProcess;
using Pos_dk.Models.SAFT;
using Pos_dk.Services;
using static Pos_dk.Models.GiftCardModel;
using System.Security.Cryptography;
using System.Printing.IndexedProperties;
using System.Windows.Forms.VisualStyles;
using Notifications.Wpf;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Net.NetworkInformation;

namespace Pos_dk.View.Sale
{
    public partial class DynamicSaleView : UserControl , INotifyPropertyChanged
    {
        /// <summary>
        /// These four helpers are readonly and set only inside the constructor's try block. If an
        /// earlier step there throws, they stay null for the whole life of the instance.
        /// </summary>
        private readonly AddData _addData;
        private readonly GetData _getData;
        private readonly UpdateData _updateData;
        private readonly DeleteData _deleteData;
        public ICommand LongPressCommand { get; }
        public ICommand ResetPrintSpoolerCommand { get; }
        List<SaleActionButtonsModel> dbButtons = new List<SaleActionButtonsModel>();
        EventModel eventModel;
        /// <summary>
        /// This and the other field initializers run before the constructor body and outside its
        /// try block. An exception thrown while creating them reaches the code that creates the
        /// view instead of being logged.
        /// </summary>
        DBConnection dbconnection = new DBConnection();
        GlobalFunctions gf = new GlobalFunctions();
        MediaPlayer mediaPlayer;
        private readonly PosPlusApi _posPlusApi;
        private readonly PrintServices _printServices;
        private readonly EmailService _emailService;
        private readonly DALVARIOApi _dalvaRioApi;
        private bool _dataLoaded = false;
        private bool _isLoading = false;
        private bool _isPriceReadOnly = true;
        /// <summary>
        /// Looked up once per instance during field initialization. The resource indexer yields
        /// null for a missing key, so a missing resource leaves this field null rather than
        /// throwing.
        /// </summary>
        System.Windows.Media.Brush primaryHueMidBrush = (System.Windows.Media.Brush)Application.Current.Resources["PrimaryHueMidBrush"];
        MobilePayQRView mobilePayQRView = new MobilePayQRView();
        DynamicBorderModel TouchItemBorderValue;
        bool tbtxtFoucuse = true;
        List<PriceLevelModel> priceLevels;
        RADWAG_Weight serialPortComunication = new RADWAG_Weight("ok");
        PointWareEkspedient point = new PointWareEkspedient();
        private bool _isDescriptionReadOnly;
        ScrollViewer SaleLinesScroll;
        Dictionary<int, string> TableDictionart = new Dictionary<int, string>(); 
        List<SaleLineModel> TableItems = new List<SaleLineModel>();
        FlatPayConnectApiClient flatPayConnectApiClient = new FlatPayConnectApiClient();
        Pos_dk.Models.FlatPayConnectTransactionRequestModel flatPayConnectTransactionRequestModel = new Pos_dk.Models.FlatPayConnectTransactionRequestModel();
        CustomerDisplayView cd;
        private bool changeFromUpdateBTN = false;
        private int touchHeaderId;
        private TextBox? focusedControl;
        private List<TouchHeaderModel> ToucheadersList;
        private ObservableCollection<SaleLineModel> saleItemsList;
        private bool _isDirty;
        private decimal dankortProperty;
        private decimal cashProperty;
        private decimal refaundProperty;
        private decimal amountNotRounding;
        private decimal totalAmount;
        private string tableNo;
        private Visibility pathTitleVisibility;
        private Visibility serviceButtonsVisibility = Visibility.Collapsed;
        private bool _showPrice;
        string jsonSale = @"C:\evmebexpos\" + @"Data\" + "Sale.json";
        private SaleLineModel _selectedItem;
        public bool isExportInvoice = false;
        CustomerModel customer;
        string _DankortAnswer;
        List<ListOfferAfterDeleteItem> itemList;
        Dictionary<string, string> messageName = new Dictionary<string, string>(); 
        StringBuilder _scannerBuffer = new StringBuilder();
        DateTime _lastKeyTime = DateTime.Now;
        public ObservableCollection<MenuNodeVmCopy> FilteredMenuItems { get; } = new();
        private ObservableCollection<MenuNodeVmCopy> _extraItems = new();
        int posPlusSaleHeaderId;
        private SaleLineModel _selectedOrderItem = new SaleLineModel();
        private string _orderSummaryText = "0 item(s)";
        private readonly Stack<MenuLevelCopy> _navStack = new();
        DateTime invoiceDate;
        int[] excludedPayments;
        bool isBtnSaleClicked = false;
        private string _searchText = "";
        DynamicSaleView.DALVARIOFailedTransActionModel dalvaRioFailedTransActionModel = new DynamicSaleView.DALVARIOFailedTransActionModel()
        {
            IsCompleted = true
        };
        CashDroPaymentWindow win;
        long lastOperationId = 0;
        private Visibility customerSearchlistVisibility = Visibility.Collapsed ;
        bool isTableOpen = false;
         CancellationTokenSource _cts;
        List<int> _openMinAges = new List<int>();
        bool _isInternalUpdate = false;
        private List<int> tablesHasItems = new List<int>();
        private List<SaleLineModel> deletedLines = new List<SaleLineModel>();
        private readonly HashSet<int> _selectedEditItemIds = new HashSet<int>();
        private Visibility _multiEditVisibility = Visibility.Collapsed;
        private Visibility _editSelectedVisibility = Visibility.Collapsed;
        private const double SnapSize = 5;
        private bool isDragging;
        private System.Windows.Point clickPosition;
        private bool isChnageTabFromSourse;
        private bool _openingTables;
        private TaskCompletionSource<string> _tableSelectionTcs;
        private TableLayoutDesignerView _tableLayoutOverlay;
        private ItemEditView _itemEditViewOverlay;
        private TaskCompletionSource<bool> _editOverlayTcs;
        private bool isBtnClickked;
        private bool moveClickked;
        private bool isItemIncludedVisibility;
        private MenuLevelCopy _currentLevel;
        private SaleContainerView _saleContainerView;
        private EventHandler<bool?> _saleContainerCloseHandler;
        private bool isTouchIconClickked;
        private System.Windows.Controls.Border _swipeBorder;
        private System.Windows.Point _startPoint;
        private double _startX;
        private bool _isSwiping;
        private bool _horizontalConfirmed;
        private DateTime _lastTouchTime;
        private const double DeleteButtonWidth = 130;
        private const double SwipeTrigger = 25;
        private const double DeleteThreshold = -120;
        private const double SwipeDeleteThreshold = -100;
        private const double SwipeMaxDrag = -160;
        public string customerSearchText;
        private string valueABC;
        private List<string> customerList;
        private string selectedCustomer;
        private NotificationManager _notificationManager;

        public DynamicSaleView()
        {
            // The whole body shares one try block. A failure at any step logs the message and
            // skips every later step, so commands, helpers and event subscriptions set after that
            // point stay unset.
            try
            {
                // Created before InitializeComponent, so the command already exists when the XAML
                // is built and bound.
                ResetPrintSpoolerCommand = new RelayCommand(OnResetPrintSpoolerLongPress, null);
                InitializeComponent();
                _addData = new AddData();
                _getData = new GetData();
                _updateData = new UpdateData();
                _deleteData = new DeleteData();
                mediaPlayer = new MediaPlayer();
                _printServices = new PrintServices();
                FiskalyTransaction = new FiskalyModel();
                saleItemsList = new ObservableCollection<SaleLineModel>();
                SaleItemsList = new ObservableCollection<SaleLineModel>();
                customer = new CustomerModel();
                Customer = new CustomerModel();
                customerList = new List<string>();
                _selectedItem = new SaleLineModel();
                SelectedItem = new SaleLineModel();
                _emailService = new EmailService();
                _dalvaRioApi = new DALVARIOApi();
                RegisterMessenger();

                // LongPressCommand is assigned only when editing items in the sale window is
                // enabled; otherwise it stays null. Restaurant computers get the restaurant
                // long-press handler and visible multi-edit controls. Other computers get
                // OnLongPressNotRestaurant, and multi-edit stays collapsed.
                if (GlobalInfo.CompanyInfo.Computer.IsEnableEditItemInSaleWindow)
                {
                    MultiEditVisibility = GlobalInfo.CompanyInfo.Computer.IsRestaurant ? Visibility.Visible : Visibility.Collapsed;
                    if (GlobalInfo.CompanyInfo.Computer.IsRestaurant)
                        LongPressCommand = new RelayCommand(OnLongPressRestaurant, null);
                    else
                        LongPressCommand = new RelayCommand(OnLongPressNotRestaurant, null);
                }

                // Loaded can fire more than once in WPF, for example when the control is re-added
                // to the visual tree. The input box is focused on every firing, but the data is
                // loaded at most once.
                Loaded += async (s, e) =>
                {
                    tbInput.Focus();
                    // _isLoading stops a second Loaded from starting a parallel load while the
                    // first is still awaiting. _dataLoaded stops any reload once a load has
                    // finished.
                    if (_dataLoaded || _isLoading)
                        return;

                    _isLoading = true;
                    try
                    {
                        await LoadDataAsync();
                        // Set only when LoadDataAsync completes without throwing, so a failed load
                        // is tried again on the next Loaded event.
                        _dataLoaded = true;
                    }
                    finally
                    {
                        // Cleared in finally so that a thrown load does not block later attempts.
                        _isLoading = false;
                    }
                };

                // The Sweden-only API client is created only when both conditions hold; otherwise
                // _posPlusApi stays null.
                if (GlobalInfo.CompanyInfo.CountryId == (int)Enums.SupportedCountries.Sweden && GlobalInfo.CompanyInfo.Computer.IsPosPlusActive)
                {
                    _posPlusApi = new PosPlusApi();
                }

                TouchLineScroll.ScrollChanged += TouchLineScroll_ScrollChanged;
                moveTableViewDialogBox.SaveClicked += MoveTableView_SaveClicked;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("DynamicSaleView", "DynamicSaleView", ex.Message);
            }
        }
        /// <summary>
        /// Unregistering first makes repeated calls leave exactly one handler per message type.
        /// Each message type maps to one method or lambda on this view.
        /// </summary>
        private void RegisterMessenger()
        {
            // This view subscribes multiple messages. Clear any previous handlers for this instance
            // to avoid leaking subscriptions when the view is re-created.
            Messenger.Unregister(this);

            Messenger.Register<FiskalyStartTransactionMessage>(this, async (m) =>
            {
                await FiskalyStartTransactionOnOpenOrder();
            });
            Messenger.Register<TransactionResult>(this, GetVerifoneP400TransactionResult);
            Messenger.Register<TransactionFailureResult>(this, GetVerifoneP400TransactionFailureResult);
            Messenger.Register<DisplayRequestData>(this, GetDisplaydisplayRequest);
            Messenger.Register<OpenOrderMessage>(this, OpenOrder);
            // Ignores the message content and just selects the sale tab.
            Messenger.Register<ChangeToSaleTabMessage>(this, (_) => SaleTabControl.SelectedItem = TabItemSale);
            Messenger.Register<Pos_dk.Models.GiftCardModel>(this, SaleGiftCard);
            Messenger.Register<UpdateStartAmountMessage>(this, async (_) => await UpdateStartAmount());
        }
        /// <summary>
        /// Restarts the spooler through a scheduled task and then repeats the stop, clean and start
        /// sequence directly on the UI thread.
        /// </summary>
        private async void OnResetPrintSpoolerLongPressOld(object parameter)
        {
            var resizt = new MessageBoxCustom("Do you want to restart the Print Spooler service?", MessageType.Warning, MessageButtons.YesNo).ShowDialog() ?? false;
            if (!resizt) 
                return;
            try
            {
                // Asks Task Scheduler to run the task named RestartPrintSpooler. Process.Start
                // returns at once, so the loop below polls up to 20 times at 500 ms, about 10
                // seconds, for the service to report Running.
                var psi = new ProcessStartInfo("schtasks.exe", "/Run /TN \"RestartPrintSpooler\"")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                Process.Start(psi);
                using (var sc = new ServiceController("Spooler"))
                {
                  
                    for (int i = 0; i < 20; i++)
                    {
                        await Task.Delay(500);
                        sc.Refresh();
                        if (sc.Status == ServiceControllerStatus.Running)
                            break;
                    }
                }


                // After the scheduled restart, the service is stopped again if it is not already
                // stopped, the queue folder is emptied, and the service is started. Each
                // WaitForStatus blocks the calling thread for up to 15 s and throws a timeout
                // exception that lands in the outer catch.
                using (var scTemp = new ServiceController("Spooler"))
                {
                    if (scTemp.Status != ServiceControllerStatus.Stopped)
                    {
                        scTemp.Stop();
                        scTemp.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(15));

                        // Delete stuck files
                        try
                        {
                            // The try wraps the whole loop, so the first file that cannot be
                            // deleted silently ends the deletions for the rest.
                            foreach (var file in Directory.GetFiles(@"C:\Windows\System32\spool\PRINTERS"))
                            {
                                File.Delete(file);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    scTemp.Start();
                    scTemp.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(15));
                }


                await _printServices.PrintString("The service restarted");

                new MessageBoxCustom("Done.", MessageType.Warning, MessageButtons.Ok).ShowDialog();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("OnResetPrintSpoolerLongPress", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        /// <summary>
        /// Performs the stop, clean and start sequence without the scheduled task. Task.Run keeps
        /// the 15-second status waits off the UI thread. The awaits resume on the captured UI
        /// context, so the test print and the message boxes run there.
        /// </summary>
        private async void OnResetPrintSpoolerLongPress(object parameter)
        {
            var confirm = new MessageBoxCustom("Do you want to restart the Print Spooler service?", MessageType.Warning, MessageButtons.YesNo).ShowDialog() ?? false;
            if (!confirm)
                return;

            try
            {
                await Task.Run(() =>
                {
                // The order is required: the queue files are deleted only after the service
                // reaches Stopped, because a running spooler uses them, and Start comes after the
                // deletions.
                using (var sc = new ServiceController("Spooler"))
                {
                    // === STEP 1: Stop the service if it's running ===
                    if (sc.Status != ServiceControllerStatus.Stopped)
                    {
                        sc.Stop();
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(15));
                    }

                    // === STEP 2: Delete all files in the PRINTERS folder ===
                    string printersDir = @"C:\Windows\System32\spool\PRINTERS";
                    foreach (var file in Directory.GetFiles(printersDir))
                    {
                        // Each file has its own try, so one locked file is logged and skipped
                        // while the remaining files are still removed.
                        try
                        {
                            // Remove readonly, system, hidden flags if set
                            File.SetAttributes(file, FileAttributes.Normal);
                            File.Delete(file);
                        }
                        catch (Exception exFile)
                        {
                            GlobalInfo.WriteLog("OnResetPrintSpoolerLongPress", "DynamicSaleView", $"Failed to delete {file}: {exFile.Message}");
                        }
                    }

                    // === STEP 3: Start service again ===
                    sc.Start();
                    // A timeout here throws out of the Task.Run lambda and is caught by the outer
                    // catch below, which skips the test print.
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(15));
                }
                });

                // === STEP 4: Print restart test ===
                await _printServices.PrintString("The service restarted");

                new MessageBoxCustom("Done.", MessageType.Warning, MessageButtons.Ok).ShowDialog();
            }
            catch (Exception ex)
            {
                // Any exception from the service calls, from listing the folder or from printing
                // is logged and shown. Steps already completed are not undone, so the service can
                // remain stopped if Start was never reached.
                GlobalInfo.WriteLog("OnResetPrintSpoolerLongPress", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
    }
}
