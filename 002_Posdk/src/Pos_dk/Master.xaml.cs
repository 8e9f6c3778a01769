/*
 * Hosts the till's one main window and runs the services around its page frame. Pages are created
 * from type names into the Frame, with up to five kept in a shared cache for reuse, and the left
 * menu appears once a user id is set. A background loop started on Loaded ticks every ten seconds:
 * it updates the clock, closes the day's sales, pushes earlier daily reports to accounting,
 * recolours the network icon, runs backups, signs out idle users and raises the shutdown
 * countdown. A second loop syncs with the cloud once a minute, and a timer opens the cash drawer's
 * serial port and debounces its CTS line into logged events. Messenger strings, scanner events and
 * the touch keyboard service feed in from other views; timers, the port and both loops are stopped
 * when the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Pos_dk.Dankort;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.SAFT;
using Pos_dk.Repository;
using Pos_dk.Services.BackUp;
using Pos_dk.Services.Datalogic;
using Pos_dk.Services.E_conomic;
using Pos_dk.Services.PosCloud;
using Pos_dk.View;
using Pos_dk.View.HelperView;
using Pos_dk.View.Sale;
using Pos_dk.View.Setting;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Notifications.Wpf;
using System.Drawing.Text;
using System.Windows.Input;
using System.Windows.Documents;
using Pos_dk.Services.TouchKeyboardService;
using System.Data.SqlClient;
using System.Xml.Linq;

namespace Pos_dk
{
    public partial class Master : Window, INotifyPropertyChanged
    {

        /// <summary>
        /// Created lazily by whichever method needs it first, so both fields can still be null
        /// until then.
        /// </summary>
        private AddData _addData;
        private GetData _getData;
        /// <summary>
        /// Backup countdown in seconds, lowered by 10 on each background tick. It starts at 0, so
        /// the first tick on a database host already runs a backup.
        /// </summary>
        private int backupTimerInSecound;
        private DatalogicScannerService _scanner;

        /// <summary>
        /// Polls every 2 s until the cash drawer port opens, then stops. Messenger messages can
        /// restart it.
        /// </summary>
        private System.Timers.Timer cashDrawerTimer;
        private bool _isRegistered;
        /// <summary>
        /// Static because the static port-check handler reads it. Nulled whenever it is closed, so
        /// a null value means no drawer port is open.
        /// </summary>
        private static SerialPort mySerialPort;
        private static System.Timers.Timer? debounceTimer;
        private static System.Timers.Timer? portCheckTimer;

        /// <summary>
        /// Last CTS level that held for the 50 ms debounce window.
        /// </summary>
        private static bool lastStableCtsState;
        /// <summary>
        /// Last level turned into an event and a colour, so the same level is never logged twice in
        /// a row.
        /// </summary>
        private static bool lastReportedCtsState;
        /// <summary>
        /// Raw CTS level read in PinChanged, waiting for the debounce timer to confirm it.
        /// </summary>
        private static bool currentCtsState;
        /// <summary>
        /// Set once the port opens. While it is true, the poll timer stops itself and
        /// CheckCashDrawerComPort ignores requests.
        /// </summary>
        private static bool isCashDrawerStatusStarted;
        /// <summary>
        /// Serialises PinChanged and the debounce handler, which run on different threads and share
        /// the three CTS fields.
        /// </summary>
        private static readonly object syncLock = new();
        /// <summary>
        /// Never reset, so an open failure shows its dialog once per process while retries go on
        /// every 2 s.
        /// </summary>
        private static bool isErroreMEssageAppeared = false;
        /// <summary>
        /// Cancels the background loop from StartBackgroundLoop. _cts below cancels the cloud sync
        /// loop and is cancelled on closing.
        /// </summary>
        private CancellationTokenSource? _bgCts;
        private Task? _bgTask;
        public static DankortP400Core _dankortP400Core;
        /// <summary>
        /// Bound to the clock in the header with a minute format, and updated by each background
        /// tick.
        /// </summary>
        private DateTime dateTimeNow = DateTime.Now;
        public DateTime DateTimeNow
        {
            get { return dateTimeNow; }
            set
            {
                dateTimeNow = value;
                OnPropertyChanged(nameof(DateTimeNow));
            }
        }
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Fixed keyboard height used by MoveContentIfTextBoxIsCovered. The other placement code
        /// measures the keyboard instead.
        /// </summary>
        private const double KeyboardHeight = 360;
        /// <summary>
        /// 50 matches the header row height. It is the highest the dragged keyboard may go, and it
        /// is also used as the left menu width.
        /// </summary>
        private const double TopLimit = 50;
        private const double KeyboardMargin = 0;
        /// <summary>
        /// Refreshed by any mouse or key input and by navigating to a page other than login; auto
        /// sign-out measures idle time from it.
        /// </summary>
        private DateTime _lastActivity = DateTime.Now;
        private bool _keyboardWasMovedByUser;
        /// <summary>
        /// Doubles as the 10-second background tick, the gap kept between the focused control and
        /// the keyboard, and a notification margin.
        /// </summary>
        private const double KeyboardPadding = 10;

        /// <summary>
        /// Drag state: the pointer position and the popup offset when the drag began, so each move
        /// is applied relative to the start.
        /// </summary>
        private bool _isDraggingKeyboard;
        private Point _dragStartPoint;
        private double _dragStartVerticalOffset;
        /// <summary>
        /// Set once the user actually drags the keyboard. While it is set, content is not shifted
        /// automatically; HideKeyboard clears it.
        /// </summary>
        private bool _keyboardMovedByUser;
        /// <summary>
        /// Date on which the shutdown countdown was cancelled, so the rest of that day's checks are
        /// skipped.
        /// </summary>
        private DateTime? _shutdownCancelledDate;
        /// <summary>
        /// Set under _shutdownLock while a countdown window is shown, so ticks in the same minute
        /// don't open a second one.
        /// </summary>
        private bool _shutdownPopupIsOpen;
        private bool _spRunning;
        /// <summary>
        /// Drives the cloud download button; it is shown once the computer has a cloud client id.
        /// Its progress bar counterpart is shown while a manual sync runs.
        /// </summary>
        private Visibility downloadCloudDataVisibility = Visibility.Collapsed;
        public Visibility DownloadCloudDataVisibility
        {
            get { return downloadCloudDataVisibility; }
            set { downloadCloudDataVisibility = value; OnPropertyChanged(nameof(DownloadCloudDataVisibility)); }
        }
        private Visibility progressDownloadCloudDataVisibility = Visibility.Collapsed;
        public Visibility ProgressDownloadCloudDataVisibility
        {
            get { return progressDownloadCloudDataVisibility; }
            set { progressDownloadCloudDataVisibility = value; OnPropertyChanged(nameof(ProgressDownloadCloudDataVisibility)); }
        }

        /// <summary>
        /// Starts true so auto sign-out does not fire while the login page is showing. Navigate
        /// clears it and both sign-out methods set it.
        /// </summary>
        private bool _isSignedOut = true;
        private readonly NotificationManager _notificationManager = new();
        private readonly Random _random = new();

        /// <summary>
        /// Called from the background loop on the dispatcher. Invoke runs inline when already on
        /// the UI thread and marshals otherwise.
        /// </summary>
        private void SetWifiIconColor(System.Windows.Media.Brush color)
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    wifiIcon.Foreground = color;
                });
            }
            catch (Exception ex) { GlobalInfo.WriteLog("SetWifiIconColor", "Master", ex.Message); }
        }

        /// <summary>
        /// Every registered string handler receives every string message, so each one first checks
        /// for its own text and returns otherwise. A 3-pixel red border is set for the TestDB text;
        /// in all other cases the border is removed.
        /// </summary>
        private void ChangeBorder(string obj)
        {
            if (!obj.StartsWith("ChangeBorder"))
                return;

            if (obj == "ChangeBorder-TestDB")
            {
                this.BorderThickness = new Thickness(3);
                this.BorderBrush = Brushes.Red;
            }
            else
            {
                this.BorderThickness = new Thickness(0);
            }
        }

        /// <summary>
        /// Closes the window when the login page sends its close message.
        /// </summary>
        private void CloseApp(string obj)
        {
            if (obj == "Login-CloseApp")
                this.Close();
        }

        /// <summary>
        /// Restarts cash drawer polling on request, unless a port is already open and being
        /// watched.
        /// </summary>
        private void CheckCashDrawerComPort(string obj)
        {
            if (obj != "CheckCashDrawerComPort")
                return;

            if (isCashDrawerStatusStarted)
                return;

            cashDrawerTimer.Start();
        }
        /// <summary>
        /// Closes the drawer port and clears the started flag, so a later CheckCashDrawerComPort
        /// message can open it again. It acts only after a port has been opened once, since
        /// portCheckTimer is created at that point.
        /// </summary>
        private void StopCashDrawerTimer(string obj)
        {
            if (obj != "StopCashDrawerTimer")
                return;

            if (portCheckTimer != null)
            {
                isCashDrawerStatusStarted = false;
                portCheckTimer.Stop();

                if (mySerialPort != null)
                {
                    mySerialPort.Close();
                    mySerialPort = null;
                }
            }
        }

        /// <summary>
        /// Opens or closes the shared progress dialog from any thread by marshalling to the UI
        /// dispatcher.
        /// </summary>
        private void DialogBoxProgressBar(DialogBoxProgressBarModel model)
        {
            Application.Current.Dispatcher.Invoke(() => { dialogBoxSaveProgressBar.DialogHost.IsOpen = model.IsOpen; });
        }


        /// <summary>
        /// Wires keyboard drag events, pointer auto-hide and the keyboard service, then queues the
        /// login page, registers messages and starts the drawer timer and scanner. Loops that
        /// depend on company data only wait for it here; they run once another page has filled
        /// GlobalInfo.
        /// </summary>
        public Master()
        {
            try
            {
                this.InitializeComponent();

                this.PosKeyboard.KeyboardDragStarted += Keyboard_MouseLeftButtonDown;
                this.PosKeyboard.KeyboardDragMoved += Keyboard_MouseMove;
                this.PosKeyboard.KeyboardDragEnded += Keyboard_MouseLeftButtonUp;
                this.PosKeyboard.KeyboardDragLostCapture += Keyboard_LostMouseCapture;
                // Preview handlers on the root see every press before the target handles it; this
                // lets a press outside an input hide the touch keyboard.
                this.RootPage.PreviewMouseDown += RootPage_PreviewMouseDown;
                this.RootPage.PreviewTouchDown += RootPage_PreviewTouchDown;
                TouchKeyboardService.KeyboardVisibilityChanged += OnKeyboardVisibilityChanged;
                // Clears the Back and Forward gestures so keys such as Backspace or Alt+Left
                // cannot move the content frame away from the current page.
                System.Windows.Input.NavigationCommands.BrowseBack.InputGestures.Clear();
                System.Windows.Input.NavigationCommands.BrowseForward.InputGestures.Clear();
                LoadDataAsync();
                RegisterMessenger();
                InitializeCashDrawerTimer();
                InitializeScanner();

                // The window is its own binding source for the clock and cloud button properties.
                this.DataContext = this;

                // The background loop starts on Loaded and not in the constructor, so the dialogs
                // and icons it updates already exist.
                Loaded += (_, __) => { StartBackgroundLoop(); };
                this.Closed += (_, __) => StopBackgroundWork();
                PreviewMouseMove += (_, __) => _lastActivity = DateTime.Now;
                PreviewMouseDown += (_, __) => _lastActivity = DateTime.Now;
                PreviewKeyDown += (_, __) => _lastActivity = DateTime.Now;
                // Started without awaiting. It waits for company data itself, and the cancellation
                // token stops it when the window closes.
                _ = StartPosCloud(_cts.Token);


                Activated += Master_Activated;
            }
            catch (Exception ex)
            {
                // The error dialog is queued to the dispatcher so it shows after construction, not
                // during it.
                Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        GlobalInfo.WriteLog("Master", "", ex.Message);
                        var DBox = new MessageBoxCustom("Master Init error: " + ex.Message, MessageType.Error, MessageButtons.Ok);
                        DBox.ShowDialog();
                    }
                    catch (Exception innerEx) { GlobalInfo.WriteLog("Master", "", innerEx.Message); }
                });
            }

            // Registered outside the try, so the drawer timer is still stopped and released if
            // initialisation failed partway. The null check covers a failure before the timer was
            // created.
            this.Closed += (_, __) =>
            {
                if (cashDrawerTimer != null)
                {
                    cashDrawerTimer.Stop();
                    cashDrawerTimer.Elapsed -= CashDrawerStatusTimedEvent;
                    cashDrawerTimer.Dispose();
                }
            };
        }

        /// <summary>
        /// When the window regains focus, the keyboard service is pointed at whichever text or
        /// password box now has focus. ApplicationIdle lets WPF restore focus before it is read,
        /// and any other focus clears both targets.
        /// </summary>
        private void Master_Activated(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var focused = System.Windows.Input.Keyboard.FocusedElement;

                if (focused is TextBox textBox)
                {
                    TouchKeyboardService.ActiveTextBox = textBox;
                    TouchKeyboardService.ActivePasswordBox = null;
                }
                else if (focused is PasswordBox passwordBox)
                {
                    TouchKeyboardService.ActivePasswordBox = passwordBox;
                    TouchKeyboardService.ActiveTextBox = null;
                }
                else
                {
                    TouchKeyboardService.ActiveTextBox = null;
                    TouchKeyboardService.ActivePasswordBox = null;
                }
            }), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>
        /// Scanned barcodes arrive through the event below, possibly on another thread;
        /// Scanner_BarcodeScanned marshals them to the UI.
        /// </summary>
        private void InitializeScanner()
        {
            _scanner = new DatalogicScannerService();
            _scanner.BarcodeScanned += Scanner_BarcodeScanned;
            _scanner.StartListening();
        }
        private void InitializeCashDrawerTimer()
        {
            // Enabled is set, so polling starts at once, every 2000 ms, on a thread-pool thread.
            cashDrawerTimer = new System.Timers.Timer(2000) { AutoReset = true, Enabled = true };
            cashDrawerTimer.Elapsed += CashDrawerStatusTimedEvent;
        }



        /// <summary>
        /// The flag stops handlers from being registered twice for the same window instance. The
        /// four string handlers all receive every string message and filter it themselves.
        /// </summary>
        private void RegisterMessenger()
        {
            if (_isRegistered == false)
            {
                Messenger.Register<string>(this, ChangeBorder);
                Messenger.Register<string>(this, CloseApp);
                Messenger.Register<string>(this, StopCashDrawerTimer);
                Messenger.Register<DialogBoxProgressBarModel>(this, DialogBoxProgressBar);
                Messenger.Register<string>(this, CheckCashDrawerComPort);
                _isRegistered = true;
            }
        }
        /// <summary>
        /// Runs on the thread pool, but the whole body is dispatched back to the UI thread, because
        /// it navigates and touches controls.
        /// </summary>
        public void LoadDataAsync()
        {
            Task.Run(() =>
            {
                try
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        // The version shown and reported elsewhere comes from the assembly's file
                        // version, not its assembly version.
                        GlobalInfo.EvmeBexPosVersion = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion).ToString();
                        // Other views navigate through this window via Switcher.pageSwitcher.
                        Switcher.pageSwitcher = this;
                        Navigate("Pos_dk.View.LoginView");
                        Pos_dk.Helper.Language.GetUserLanguage(this, "Menu");
                    });
                }
                catch (Exception ex)
                {
                    Dispatcher.InvokeAsync(() =>
                    {
                        try
                        {
                            var DBox = new MessageBoxCustom("Master load data error, " + ex.Message, MessageType.Error, MessageButtons.Ok);
                            DBox.ShowDialog();
                        }
                        catch (Exception) { }
                    });


                    GlobalInfo.WriteLog("LoadDataAsync", "Master", ex.Message);
                }
            });
        }

        /// <summary>
        /// pageUri is a full type name resolved with Type.GetType, so the page type must live in
        /// this assembly and have a parameterless constructor.
        /// </summary>
        public void Navigate(string pageUri)
        {
            // After a language change the cache and message registrations are dropped, so pages
            // are rebuilt with the new language.
            if (!string.IsNullOrEmpty(GlobalInfo.PreviousUserLanguage) && GlobalInfo.PreviousUserLanguage != GlobalInfo.Userlanguage)
            {
                GlobalInfo.UserControlsCache.Clear();
                Messenger.Reset();
            }

            // A cached page is reused as is, keeping its state and its registrations from the last
            // visit.
            if (GlobalInfo.UserControlsCache.Any(x => x.Uri == pageUri))
            {
                contentFrame.Content = GlobalInfo.UserControlsCache.FirstOrDefault(x => x.Uri == pageUri).UserControl;
            }
            else
            {
                var page = (UserControl)Activator.CreateInstance(Type.GetType(pageUri));

                // These pages are always built fresh and never cached, so they reload their data
                // on each visit.
                if (!pageUri.EndsWith("DailyReport") &&
                    !pageUri.EndsWith("SettingView") &&
                    !pageUri.EndsWith("GiftCardView") &&
                    !pageUri.EndsWith("OfferView") &&
                    !pageUri.EndsWith("SaleStartView") &&
                    !pageUri.EndsWith("SaleEndView"))
                {
                    // Caps the cache at five entries by dropping the oldest page that is not the
                    // sale view. Example: with Login, DynamicSale, A, B and C cached, navigating
                    // to D removes Login and then adds D. Each type name is cached once, so a page
                    // to drop is always found.
                    if (GlobalInfo.UserControlsCache.Count >= 5)
                    {
                        var vm = GlobalInfo.UserControlsCache.FirstOrDefault(x => !x.Uri.EndsWith("DynamicSaleView"));

                        if (vm != null)
                            GlobalInfo.UserControlsCache.Remove(vm);
                    }

                    GlobalInfo.UserControlsCache.Add(new UserControlModel()
                    {
                        Uri = pageUri,
                        UserControl = page
                    });
                }
                contentFrame.Content = page;
            }

            // Reaching any page other than login counts as being signed in and restarts the idle
            // clock.
            if (!pageUri.EndsWith("LoginView"))
            {
                _isSignedOut = false;
                _lastActivity = DateTime.Now;
            }

            // Built once per login: the menu appears when a user id is set and the menu is hidden.
            // Sign-out hides it again so the next login rebuilds it.
            if (GlobalInfo.UserId > 0 && GridLeftMenu.Visibility == Visibility.Collapsed)
            {
                this.GridLeftMenu.Visibility = Visibility.Visible;
                var contextmenu = new LeftMenuView();
                contextmenu.Height = this.Height - TopLimit;
                this.GridLeftMenu.Width = TopLimit;
                this.gridLeftMenuBtns.Children.Clear();
                this.gridLeftMenuBtns.Children.Add(contextmenu);
                this.BtnOpenMenu.Visibility = Visibility.Visible;
                this.BtnCloseMenu.Visibility = Visibility.Collapsed;
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shows a sample notification of a random type; Next(0, 4) returns 0 to 3.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var content = new NotificationContent
            {
                Title = "Sample notification",
                Message = "Lorem ipsum dolor sit amet, consectetur adipiscing elit.",
                Type = (NotificationType)_random.Next(0, 4)
            };

            _notificationManager.Show(content);
        }
        /// <summary>
        /// Shows a notification in the WindowArea region; clicking it shows a second notification.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            var content = new NotificationContent
            {
                Title = "Notification in window",
                Message = "Click me!"
            };

            var clickContent = new NotificationContent
            {
                Title = "Clicked!",
                Message = "Window notification was clicked!",
                Type = NotificationType.Information
            };

            _notificationManager.Show(content, areaName: "WindowArea",
                onClick: () => _notificationManager.Show(clickContent));
        }

        /// <summary>
        /// Builds a 500-pixel-wide coloured card with a bold title and wrapped message.
        /// KeyboardPadding supplies the 10-pixel gap between the two lines.
        /// </summary>
        private static UIElement BuildNotification(string title, string message, Brush background)
        {
            return new Border
            {
                Width = 500,
                MinHeight = 140,
                Padding = new Thickness(20),
                CornerRadius = new CornerRadius(8),
                Background = background,
                Child = new StackPanel
                {
                    Children =
        {
            new TextBlock
            {
                Text = title,
                FontSize = 28,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White
            },
            new TextBlock
            {
                Text = message,
                FontSize = 22,
                Foreground = Brushes.White,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, KeyboardPadding, 0, 0)
            }
        }
                }
            };
        }
        private void TestShowMessage()
        {
            var content = new NotificationContent
            {
                Title = "Sample notification",
                Message = "Lorem ipsum dolor sit amet, consectetur adipiscing elit.",
                Type = (NotificationType)_random.Next(0, 4)
            };

            _notificationManager.Show(content);
        }
        /// <summary>
        /// Shows an AgeCheckNotification for 520 seconds with an empty area name and a click action
        /// that does nothing.
        /// </summary>
        private void TestShowMessage2()
        {
            var visual = BuildNotification(
                "Sample notification",
                "Lorem ipsum dolor sit amet, consectetur adipiscing elit.",
                Brushes.SteelBlue
            );
            _notificationManager.Show(new View.HelperView.AgeCheckNotification("Item.Description", 22), "", TimeSpan.FromSeconds(520), () => { });
        }
        /// <summary>
        /// These two handlers only swap which of the open and close buttons is visible.
        /// </summary>
        private void BtnCloseMenu_Click(object sender, RoutedEventArgs e)
        {
            this.BtnOpenMenu.Visibility = Visibility.Visible;
            this.BtnCloseMenu.Visibility = Visibility.Collapsed;
        }

        private void BtnOpenMenu_Click(object sender, RoutedEventArgs e)
        {
            this.BtnOpenMenu.Visibility = Visibility.Collapsed;
            this.BtnCloseMenu.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clears the user globals, unregisters and drops every cached page, and returns to login.
        /// PreviousUserLanguage is copied after Userlanguage was emptied, so it ends up empty.
        /// </summary>
        public void SigOutOld()
        {
            GlobalInfo.UserId = 0;
            GlobalInfo.Fuldnavn = string.Empty;
            GlobalInfo.Username = string.Empty;
            GlobalInfo.UserRights = new List<UserRightModel>();
            GlobalInfo.UserFunctionRights = new List<Models.User.UserFunctionRightModel>();
            GlobalInfo.Userlanguage = string.Empty;

            foreach (UserControlModel userControl in GlobalInfo.UserControlsCache)
            {
                var uc = userControl?.UserControl;
                if (uc != null)
                {
                    Messenger.Unregister(uc);
                }
            }

            GlobalInfo.UserControlsCache.Clear();
            this.gridLeftMenuBtns.Children.Clear();
            this.GridLeftMenu.Visibility = Visibility.Collapsed;
            Navigate("Pos_dk.View.LoginView");
            Messenger.Send("LoginFocus");
            Messenger.Reset();
            _isRegistered = false;
            RegisterMessenger();
            GlobalInfo.PreviousUserLanguage = GlobalInfo.Userlanguage;
            _isSignedOut = true;
        }

        /// <summary>
        /// Signs the user out but keeps the login and sale pages, which are expensive to build. The
        /// sale page is reset for the next user and everything else is released.
        /// </summary>
        public async void SigOut()
        {
            GlobalInfo.UserId = 0;
            GlobalInfo.Fuldnavn = string.Empty;
            GlobalInfo.Username = string.Empty;
            GlobalInfo.UserRights = new List<UserRightModel>();
            GlobalInfo.UserFunctionRights = new List<Models.User.UserFunctionRightModel>();
            GlobalInfo.Userlanguage = string.Empty;

            foreach (UserControlModel userControl in GlobalInfo.UserControlsCache)
            {
                var uc = userControl?.UserControl;
                if (uc != null)
                {
                    Messenger.Unregister(uc);
                }
            }

            // ToList is needed because the query reads the cache list, which is cleared on the
            // next line; a deferred query would then return nothing.
            var loginModel = GlobalInfo.UserControlsCache.Where(x => x.Uri.EndsWith("DynamicSaleView") || x.Uri.EndsWith("LoginView")).ToList();

            GlobalInfo.UserControlsCache.Clear();

            foreach (var u in loginModel)
            {
                GlobalInfo.UserControlsCache.Add(u);
            }
            var loginView = GlobalInfo.UserControlsCache.FirstOrDefault(x => x.Uri.EndsWith("LoginView"))?.UserControl as LoginView;
            var dynamicSaleViewView = GlobalInfo.UserControlsCache.FirstOrDefault(x => x.Uri.EndsWith("DynamicSaleView"))?.UserControl as DynamicSaleView;
            if (dynamicSaleViewView != null)
            {
                // Started without awaiting, so the reset may still be running when the login page
                // appears.
                dynamicSaleViewView?.ResetForNewUserAsync();
            }

            this.gridLeftMenuBtns.Children.Clear();
            this.GridLeftMenu.Visibility = Visibility.Collapsed;
            Navigate("Pos_dk.View.LoginView");
            Messenger.Send("LoginFocus");
            Messenger.Reset();
            _isRegistered = false;
            RegisterMessenger();
            GlobalInfo.PreviousUserLanguage = GlobalInfo.Userlanguage;
            _isSignedOut = true;

            // Clears the frame's back stack so no earlier page can be reached from the login page.
            while (contentFrame.NavigationService.CanGoBack)
            {
                contentFrame.NavigationService.RemoveBackEntry();
            }
            TouchKeyboardService.ActiveTextBox = null;
            TouchKeyboardService.ActivePasswordBox = null;

            // Queued at Background priority so the released pages are collected after the login
            // page has rendered. The second Collect picks up objects freed by finalizers.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }));
        }

        /// <summary>
        /// Closes the menu, saves an event with type 2, and signs out only after the event has been
        /// saved.
        /// </summary>
        private async void SignOut_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UserMenuPopup.IsOpen = false;

            var eventModel = new EventModel
            {
                EventTypeID = (int)Enums.SupportedSAFTEventTypes.Employee_log_Out,
            };
            var addData = new AddData();
            await addData.EventAsync(eventModel);
            SigOut();
        }
        /// <summary>
        /// Asks WPF to shut down, gives it 500 ms, then kills the process. If either call throws,
        /// the finally block still ends the process with FailFast.
        /// </summary>
        private async void Exit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Application.Current.Shutdown();
                await Task.Delay(500);
                Process.GetCurrentProcess().Kill();
            }
            finally
            {
                Environment.FailFast("Forced app termination.");
            }
        }

        private void Minimize_MouseDown(object sender, MouseButtonEventArgs e)
        {
            UserMenuPopup.IsOpen = false;
            this.WindowState = WindowState.Minimized;
        }

        private void OpenKeyBoard_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Runs every 2 s on a thread-pool thread. While company data or the port name is missing
        /// it returns with the timer still running, so a port set later is picked up. A name not
        /// starting with COM, an already open drawer or a port that is not present stops polling.
        /// </summary>
        private void CashDrawerStatusTimedEvent(Object sender, EventArgs e)
        {
            if (GlobalInfo.CompanyInfo == null)
                return;
            if (string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.CashDrawerComPort))
                return;

            if (!GlobalInfo.CompanyInfo.CashDrawerComPort.StartsWith("COM") || isCashDrawerStatusStarted)
            {
                cashDrawerTimer.Stop();
                return;
            }

            try
            {
                var ports = SerialPort.GetPortNames();

                if (ports == null || ports.Length == 0 ||
                    !ports.Contains(GlobalInfo.CompanyInfo.CashDrawerComPort))
                {
                    cashDrawerTimer.Stop();
                    return;
                }
            }
            catch (Exception ex)
            {
                // If listing the ports fails, the error is logged and the code still tries to open
                // the configured port.
                GlobalInfo.WriteLog("CashDrawerStatusTimedEvent", "Master", ex.Message);
            }

            // Serial settings are 9600 baud, 8 data bits, no parity, one stop bit, with RTS and
            // DTR raised. Drawer status is read from the CTS line, not from data bytes.
            mySerialPort = new SerialPort(GlobalInfo.CompanyInfo.CashDrawerComPort)
            {
                BaudRate = 9600,
                Parity = Parity.None,
                StopBits = StopBits.One,
                DataBits = 8,
                Handshake = Handshake.None,
                RtsEnable = true,
                DtrEnable = true
            };

            // Subscribed before Open so no pin change after opening is missed.
            mySerialPort.PinChanged += PinChanged;
            try
            {
                mySerialPort.Open();
                isCashDrawerStatusStarted = true;
            }
            catch (Exception ex)
            {
                if (!isErroreMEssageAppeared)
                {
                    isErroreMEssageAppeared = true;
                    Dispatcher.InvokeAsync(() =>
                    {
                        try
                        {
                            var DBox = new MessageBoxCustom("CashDrawerStatusTimedEvent error: " + ex.Message, MessageType.Error, MessageButtons.Ok);
                            DBox.ShowDialog();
                        }
                        catch (Exception innerEx) { GlobalInfo.WriteLog("CashDrawerStatusTimedEvent", "Master", innerEx.Message); }
                    });
                }
                return;
            }

            // The CTS level at opening becomes the baseline, so the drawer's initial state is not
            // logged as an event.
            lastStableCtsState = mySerialPort.CtsHolding;
            lastReportedCtsState = lastStableCtsState;

            // One-shot 50 ms timer: PinChanged restarts it on every CTS edge, so it fires only
            // after the line has been quiet for 50 ms.
            debounceTimer = new System.Timers.Timer(50) { AutoReset = false };
            debounceTimer.Elapsed += OnDebounceTimerElapsed;

            // Reads CtsHolding every second; once reading fails, for example after the port
            // disappears, it logs and stops.
            portCheckTimer = new System.Timers.Timer(1000) { AutoReset = true };
            portCheckTimer.Elapsed += OnPortCheckTimerElapsed;
            portCheckTimer.Start();

            // Polling stops once the port is open and being watched.
            cashDrawerTimer.Stop();
        }

        /// <summary>
        /// Each CTS edge records the raw level and restarts the debounce window. Example: true to
        /// false to true within 20 ms restarts the timer each time; when it fires, the level still
        /// matches the stable state, so nothing is logged.
        /// </summary>
        private void PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            if (e.EventType == SerialPinChange.CtsChanged)
            {
                lock (syncLock)
                {
                    currentCtsState = mySerialPort.CtsHolding;
                    debounceTimer.Stop();
                    debounceTimer.Start();
                }
            }
        }

        /// <summary>
        /// Runs 50 ms after the last edge. A level that differs from the stable one becomes stable,
        /// is saved as event 3 when CTS is high or 4 when it is low, and sets the drawer colour:
        /// Red for high, the other colour string for low.
        /// </summary>
        private void OnDebounceTimerElapsed(Object source, System.Timers.ElapsedEventArgs e)
        {
            lock (syncLock)
            {
                if (currentCtsState != lastStableCtsState)
                {
                    lastStableCtsState = currentCtsState;

                    if (lastStableCtsState != lastReportedCtsState)
                    {
                        lastReportedCtsState = lastStableCtsState;

                        // AddEvent is async void, so it returns at its first await and the lock is
                        // not held while the event is saved.
                        AddEvent(lastReportedCtsState);

                        if (lastReportedCtsState)
                            GlobalInfo.CashDrowwerConnectedColor = "Red";
                        else
                            GlobalInfo.CashDrowwerConnectedColor = "#FF696876";
                    }
                }
            }
        }

        /// <summary>
        /// The value read is discarded; the read itself is the check, since CtsHolding throws once
        /// the port is no longer open.
        /// </summary>
        private static void OnPortCheckTimerElapsed(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                bool isOpen = mySerialPort.CtsHolding;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("OnPortCheckTimerElapsed", "Master", ex.Message);
                portCheckTimer.Stop();
            }
        }
        /// <summary>
        /// Waits up to 10 s for accounting settings, then uploads only from the computer named as
        /// sender, with a token and a journal number above 0. Each daily report without a posting
        /// id, dated before today and on or after the start date, is uploaded one at a time.
        /// Example: today the 5th, start date the 1st, pending the 2nd, 4th and 5th: the 2nd and
        /// 4th are sent and the 5th waits.
        /// </summary>
        private async Task SendZreportToEconomicSystem()
        {
            if (_getData == null)
                _getData = new GetData();

            var counter = 10;
            while (GlobalInfo.CompanyInfo?.AccountingIntegration == null && counter > 0)
            {
                await Task.Delay(1000);
                counter--;
            }
            if (!string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo?.AccountingIntegration?.AgreementGrantToken) && GlobalInfo.CompanyInfo?.AccountingIntegration?.SendDataFromComputerId == GlobalInfo.ComputerId && GlobalInfo.CompanyInfo?.AccountingIntegration?.Junalnr > 0)
            {
                var listOfAllDailyIDs = await _getData.DailyReportDateWithoutBogforingIdAsync();
                var eaconomicapi = new EconomicApi();
                foreach (var dateTime in listOfAllDailyIDs.Where(x => x.Date.Date < DateTimeNow.Date && x.Date >= GlobalInfo.CompanyInfo.AccountingIntegration.StartDateToUploadData))
                {
                    await eaconomicapi.AddAccountingDaily(dateTime);
                }
            }
        }

        /// <summary>
        /// Saves event type 3 for a high CTS level and 4 for a low one. Failures are logged,
        /// because it runs as async void inside the timer callback.
        /// </summary>
        private async void AddEvent(bool status)
        {
            try
            {
                if (_addData == null)
                    _addData = new AddData();
                var eventType = status == true ? 3 : 4;
                var eventModel = new EventModel
                {
                    EventTypeID = eventType,
                };
                await _addData.EventAsync(eventModel);

            }
            catch (Exception ex) { GlobalInfo.WriteLog("AddEvent", "Master", ex.Message); }
        }
        /// <summary>
        /// Updates the target field before showing the keyboard, so typed keys go to the last
        /// focused input.
        /// </summary>
        private void Keyboard_Click(object sender, RoutedEventArgs e)
        {
            RefreshKeyboardTarget();
            TouchKeyboardService.ShowKeyboardForCurrentTarget();
        }

        /// <summary>
        /// Unlike Master_Activated, this keeps the previous targets when focus is on something
        /// else. Clicking the keyboard button can take focus, and the last text field must still
        /// receive the typing.
        /// </summary>
        private void RefreshKeyboardTarget()
        {
            var focused = System.Windows.Input.Keyboard.FocusedElement;

            if (focused is TextBox textBox)
            {
                TouchKeyboardService.ActiveTextBox = textBox;
                TouchKeyboardService.ActivePasswordBox = null;
                return;
            }

            if (focused is PasswordBox passwordBox)
            {
                TouchKeyboardService.ActivePasswordBox = passwordBox;
                TouchKeyboardService.ActiveTextBox = null;
            }
        }

        /// <summary>
        /// Runs on Closed and stops both loops. Errors are swallowed so the window still closes.
        /// </summary>
        private void StopBackgroundWork()
        {
            try
            {
                _bgCts?.Cancel();
                _cts.Cancel();


                Messenger.Unregister(this);

            }
            catch { }
        }

        /// <summary>
        /// The returned task is stored, not awaited; cancelling _bgCts stops it.
        /// </summary>
        public void StartBackgroundLoop()
        {
            _bgCts = new CancellationTokenSource();
            _bgTask = RunBackgroundLoopAsync(_bgCts.Token);
        }

        private readonly SemaphoreSlim _tickGate = new(1, 1);
        /// <summary>
        /// Guards the shutdown flags shared by the background loop thread and the dispatcher.
        /// </summary>
        private readonly object _shutdownLock = new object();
        private void ChangeThem(bool isDarkTheme)
        {
        }
        /// <summary>
        /// Waits until company, computer and connection string are loaded, since everything below
        /// reads them. Cancellation during this wait ends the task through the exception from
        /// Task.Delay.
        /// </summary>
        private async Task RunBackgroundLoopAsync(CancellationToken ct)
        {
            while (Pos_dk.Helper.GlobalInfo.CompanyInfo == null ||
                   Pos_dk.Helper.GlobalInfo.CompanyInfo.Id < 1 ||
                   Pos_dk.Helper.GlobalInfo.CompanyInfo?.Computer?.Id < 1 ||
                   string.IsNullOrWhiteSpace(Pos_dk.Helper.GlobalInfo.ConnectionString))
            {
                await Task.Delay(1000, ct);
            }

            if (ct.IsCancellationRequested)
                return;

            if (_getData == null)
                _getData = new GetData();

            var gf = new GlobalFunctions();

            // CreateComputerInfoFile is async void, so it runs on its own while the loop
            // continues.
            CreateComputerInfoFile(ct);

            gf.ApplyTheme(Pos_dk.Helper.GlobalInfo.CompanyInfo.Computer.IsDarkTheme);
            // ConfigureAwait(false) moves the rest of the loop to the thread pool, which is why
            // every UI change below goes through the dispatcher.
            var dateResult = await _getData.DailyReportIsLastDayClosedAsync(Pos_dk.Helper.GlobalInfo.ComputerId).ConfigureAwait(false);
            // If the previous day was not closed, for example because the till was off at
            // midnight, the day is closed first behind the progress dialog, and then the reports
            // are uploaded.
            if (!dateResult)
            {
                await Application.Current.Dispatcher.InvokeAsync(new Action(async () =>
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    await gf.CloseSaleAndCreateDailyReport();
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    try
                    {
                        await SendZreportToEconomicSystem().ConfigureAwait(false);
                    }
                    catch (Exception ex) { GlobalInfo.WriteLog("SendZreportToEconomicSystem", "Master", ex.Message); }
                }));
            }
            else
            {
                try
                {
                    await SendZreportToEconomicSystem().ConfigureAwait(false);
                }
                catch (Exception ex) { GlobalInfo.WriteLog("SendZreportToEconomicSystem", "Master", ex.Message); }

            }

            var dispatcher = Application.Current.Dispatcher;
            // null forces the first tick to set the icon colour. After that the colour changes
            // only when the online state changes.
            bool? lastStatus = null;
            // Reset outside the 01:02 to 01:59 window, so the upload and the updater start run
            // once each night.
            bool zreportIsSendForTodayToEconomic = false;
            bool updaterIsStartedForToday = false;
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    var now = DateTime.Now;

                    // The clock is updated once per 10-second tick, so the minute display can lag
                    // by up to 10 s.
                    _ = dispatcher.InvokeAsync(() => DateTimeNow = now, DispatcherPriority.ApplicationIdle);

                    // The window from 23:59:41 to 23:59:59 is 19 s wide. With 10-second ticks the
                    // close is queued once or twice, for example at :45 and :55.
                    if (now.Hour == 23 && now.Minute == 59 && now.Second > 40)
                    {
                        _ = dispatcher.InvokeAsync(() => gf.CloseSaleAndCreateDailyReport(), DispatcherPriority.Background);
                    }

                    // Covers 01:02 to 01:59. The version check below repeats on each tick in that
                    // window until the updater is started; the upload runs once.
                    if (now.Hour == 1 && now.Minute > 1)
                    {
                        if (!zreportIsSendForTodayToEconomic)
                        {
                            zreportIsSendForTodayToEconomic = true;
                            try
                            {
                                await SendZreportToEconomicSystem().ConfigureAwait(false);
                            }
                            catch (Exception ex) { GlobalInfo.WriteLog("SendZreportToEconomicSystem", "Master", ex.Message); }

                        }
                        if (!updaterIsStartedForToday && Environment.MachineName.ToLower() != "devpc")
                        {
                            var appVersion = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
                            string currentVer = appVersion.ToString();

                            // An empty configured version becomes 0.0.0 so the Version constructor
                            // does not throw. That value is never newer than the running file
                            // version.
                            if (string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.DALVARIOVersion))
                                GlobalInfo.CompanyInfo.DALVARIOVersion = "0.0.0";

                            // The external updater is started when the configured version is newer
                            // than this build. Example: configured 2.4.0 against file version
                            // 2.3.9 starts it.
                            if (new Version(GlobalInfo.CompanyInfo.DALVARIOVersion) > appVersion)
                            {
                                updaterIsStartedForToday = true;
                                Process.Start(
                                    new ProcessStartInfo
                                    {
                                        FileName = @"C:\evmebexpos\DALVARIO.ExternalUpdater.exe",
                                        Arguments = "--mode auto --app \"C:\\evmebexpos\\Pos_dk.exe\"",
                                        UseShellExecute = true
                                    });
                            }
                        }
                    }
                    else
                    {
                        zreportIsSendForTodayToEconomic = false;
                        updaterIsStartedForToday = false;
                    }
                    // The interface scan runs on the thread pool so the loop does not block while
                    // it reads adapter data.
                    var online = await Task.Run(() => CheckInternetConnection(), ct).ConfigureAwait(false);
                    if (lastStatus == null || online != lastStatus)
                    {
                        lastStatus = online;
                        _ = dispatcher.InvokeAsync(() => SetWifiIconColor(online ? Brushes.Green : Brushes.Red), DispatcherPriority.ContextIdle);
                    }

                    // Counts down in 10-second steps matching the tick. Example:
                    // BackupTimerInMinutes 30 sets 1800, so a backup runs every 180 ticks. A value
                    // of 0 resets the countdown to 0, so a backup runs on every tick.
                    backupTimerInSecound -= 10;
                    if (backupTimerInSecound <= 0 && Environment.MachineName.ToLower() != "devpc")
                    {

                        backupTimerInSecound = GlobalInfo.CompanyInfo.BackupTimerInMinutes * 60;
                        // Only the machine holding the database backs it up: Server is either
                        // local or this machine's name.
                        if (string.Equals(GlobalInfo.Server, "local", StringComparison.OrdinalIgnoreCase) ||
    string.Equals(GlobalInfo.Server, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                        {
                            _ = Task.Run(async () =>
                            {
                                try
                                {
                                    await _getData.BackUpDatabaseAsync().ConfigureAwait(false);
                                    // Backups are uploaded to the cloud unless the company name
                                    // contains test.
                                    if (!Pos_dk.Helper.GlobalInfo.CompanyInfo.Navn.ToLower().Contains("test"))
                                    {
                                        await BackUpService.UploadDataToCloud().ConfigureAwait(false);
                                    }
                                }
                                catch (OperationCanceledException) { }
                                catch (Exception ex)
                                {
                                    GlobalInfo.WriteLog("RunBackgroundLoopAsync", "Master", ex.Message);
                                }
                            }, ct);
                        }
                    }

                    // Signs out when the computer has a positive timeout, a user is signed in, and
                    // idle time has reached it. Example: 300 s with the last activity at 10:00:00
                    // signs out on the tick at 10:05:03. _isSignedOut then blocks repeats.
                    if (GlobalInfo.CompanyInfo?.Computer?.AutoSignOutInSeconds > 0 &&
                        !_isSignedOut &&
                        GlobalInfo.CompanyInfo?.Computer?.AutoSignOutInSeconds is int secs &&
                        secs > 0 &&
                        (DateTime.Now - _lastActivity).TotalSeconds >= secs)
                    {
                        await Application.Current.Dispatcher.InvokeAsync(() => SigOut());
                    }

                    // Called on the loop thread; the method marshals its window to the dispatcher
                    // itself.
                    CheckScheduledShutdown();

                    // Due auto-run stored procedures are checked once a minute, off the loop.
                    if ((DateTime.Now - _lastSpCheck).TotalMinutes >= 1)
                    {
                        _lastSpCheck = DateTime.Now;
                        _ = Task.Run(RunAutoStoredProceduresAsync, ct);
                    }

                    await Task.Delay(TimeSpan.FromSeconds(KeyboardPadding), ct);
                }
                catch (OperationCanceledException) { break; }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("RunBackgroundLoopAsync", "Master", ex.Message);
                    _ = Application.Current.Dispatcher.InvokeAsync(() => SetWifiIconColor(Brushes.Red), DispatcherPriority.ContextIdle);
                    await Task.Delay(TimeSpan.FromSeconds(KeyboardPadding), ct).ContinueWith(t => { });
                }
            }
        }
        /// <summary>
        /// Counts as online when any active adapter other than loopback or tunnel has a default
        /// gateway. No remote host is contacted, so a working LAN without internet still reads as
        /// online.
        /// </summary>
        private bool CheckInternetConnection()
        {
            try
            {
                return NetworkInterface.GetAllNetworkInterfaces()
                    .Any(ni =>
                        ni.OperationalStatus == OperationalStatus.Up &&
                        ni.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                        ni.GetIPProperties().GatewayAddresses.Count > 0);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("CheckInternetConnection", "Master", ex.Message);
                return false;
            }
        }

        private void UserName_Click(object sender, MouseButtonEventArgs e)
        {
            UserMenuPopup.IsOpen = !UserMenuPopup.IsOpen;
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first element of type T, or null
        /// when the parent is null or nothing matches.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return default(T);

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T typedChild)
                    return typedChild;

                var result = FindChild<T>(child);
                if (result != null)
                    return result;
            }

            return default(T);
        }

        /// <summary>
        /// The scanner may raise this event off the UI thread, so everything is marshalled. A
        /// visible sale page receives the barcode, and the focused input also receives it; both can
        /// happen for one scan.
        /// </summary>
        private void Scanner_BarcodeScanned(object sender, string barcode)
        {
            Dispatcher.Invoke(() =>
            {
                var dynamicSaleView = FindChild<DynamicSaleView>(this);
                if (dynamicSaleView != null && dynamicSaleView.IsVisible)
                {
                    dynamicSaleView.SetBarcode(barcode);
                }

                var focused = System.Windows.Input.Keyboard.FocusedElement;
                if (focused != null)
                {
                    ApplyBarcodeToInput(focused, barcode);
                }
            });
        }

        /// <summary>
        /// In a TextBox the barcode replaces the selection. Example: text ABCD with the selection
        /// starting at 2 with length 1 keeps AB and D, gives AB, code, D, and puts the caret after
        /// the code. Password and rich text boxes are overwritten. Other targets get nothing and no
        /// Enter.
        /// </summary>
        private void ApplyBarcodeToInput(IInputElement target, string barcode)
        {
            if (target is TextBox textBox)
            {
                var selectionStart = textBox.SelectionStart;
                var selectionLength = textBox.SelectionLength;
                var textBefore = textBox.Text.Substring(0, selectionStart);
                var textAfter = textBox.Text.Substring(selectionStart + selectionLength);
                textBox.Text = textBefore + barcode + textAfter;
                textBox.Focus();
                textBox.CaretIndex = (textBefore + barcode).Length;
            }
            else if (target is PasswordBox passwordBox)
            {
                passwordBox.Password = barcode;
                passwordBox.Focus();
            }
            else if (target is RichTextBox richTextBox)
            {
                richTextBox.Focus();
                richTextBox.Document.Blocks.Clear();
                richTextBox.Document.Blocks.Add(new Paragraph(new Run(barcode)));
                richTextBox.CaretPosition = richTextBox.CaretPosition.DocumentEnd;
            }
            else
            {
                return;
            }

            PressEnterOnElement(target);
        }

        /// <summary>
        /// Simulates Enter by raising a bubbling KeyDown for Return on the target, so its Enter
        /// handlers submit the scanned value. PreviewKeyDown is not raised this way. Without a
        /// presentation source, nothing is raised.
        /// </summary>
        private void PressEnterOnElement(IInputElement target)
        {
            if (!(target is UIElement element))
                return;

            var presentationSource = PresentationSource.FromVisual(element);
            if (presentationSource == null)
                return;

            var keyEventArgs = new KeyEventArgs(System.Windows.Input.Keyboard.PrimaryDevice, presentationSource, 0, Key.Return)
            {
                RoutedEvent = System.Windows.Input.Keyboard.KeyDownEvent
            };
            element.RaiseEvent(keyEventArgs);
        }

        /// <summary>
        /// Stops the cloud loop, the drawer timers and the serial port before closing, and
        /// uninitialises the card terminal held by LoginView. Errors are logged so closing is not
        /// blocked.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            _cts.Cancel();
            try
            {
                cashDrawerTimer?.Stop();
                debounceTimer?.Stop();
                portCheckTimer?.Stop();

                if (mySerialPort != null)
                {
                    mySerialPort.Close();
                    mySerialPort = null;
                }

                LoginView._dankortP400Core?.UnInitialiseVim();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("OnClosing", "Master", ex.Message);
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// Waits for company data, then shows the manual download button when a cloud client id
        /// exists. It stops when the id, key or secret is missing, and runs sync rounds only on the
        /// database host. Each minute it downloads deletions, then data, then uploads deletions,
        /// then data. Any exception ends the loop for the rest of the run.
        /// </summary>
        private async Task StartPosCloud(CancellationToken stoppingToken)
        {
            try
            {
                while (Pos_dk.Helper.GlobalInfo.CompanyInfo == null ||
                        Pos_dk.Helper.GlobalInfo.CompanyInfo.Id < 1 ||
                        Pos_dk.Helper.GlobalInfo.CompanyInfo?.Computer?.Id < 1 ||
                        string.IsNullOrWhiteSpace(Pos_dk.Helper.GlobalInfo.ConnectionString))
                {
                    await Task.Delay(1000, stoppingToken);
                }

                if (GlobalInfo.CompanyInfo.Computer.AspNetDALVARIOClientId > 0)
                {
                    DownloadCloudDataVisibility = Visibility.Visible;
                }

                if (GlobalInfo.CompanyInfo.Computer.AspNetDALVARIOClientId == 0 ||
                    string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.Computer.ApiKey) ||
                    string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.Computer.ApiSecret))
                {
                    Pos_dk.Helper.GlobalInfo.WriteLog("DALVARIOPosCloud", "STOP", "No AspNetDALVARIOClientId or ApiKey or ApiSecret");
                    return;
                }

                if (GlobalInfo.Server.ToLower() == "local" || GlobalInfo.Server.ToLower() == Environment.MachineName.ToLower())
                {
                    var dataSync = new DataSync();
                    Pos_dk.Helper.GlobalInfo.WriteLog("DALVARIOPosCloud START Worker", "", "");

                    while (!stoppingToken.IsCancellationRequested)
                    {
                        try
                        {
                            await dataSync.DownloadDeletedDataAsync();
                            await dataSync.DownloadDataAsync();
                            await dataSync.UploadDeletedDataAsync();
                            await dataSync.UploadDataAsync(1000, 2000000);
                        }
                        catch (Exception ex)
                        {
                            Pos_dk.Helper.GlobalInfo.WriteLog("DALVARIOPosCloud ERROR", "", ex.ToString());
                        }

                        await Task.Delay(TimeSpan.FromMinutes(1), stoppingToken);
                    }
                }
                else
                {
                    Pos_dk.Helper.GlobalInfo.WriteLog("DALVARIOPosCloud", "STOP", "This pos is client");
                }
            }
            catch (OperationCanceledException)
            {
                Pos_dk.Helper.GlobalInfo.WriteLog("DALVARIOPosCloud STOPPED", "", "");
            }
            catch (Exception ex)
            {
                Pos_dk.Helper.GlobalInfo.WriteLog("DALVARIOPosCloud ERROR", "", ex.ToString());
            }
        }

        private void OnKeyboardVisibilityChanged(bool visible)
        {
            if (visible)
                ShowKeyboard();
            else
                HideKeyboard();
        }

        /// <summary>
        /// Unsubscribes from the static keyboard event so the service no longer calls into a closed
        /// window.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            TouchKeyboardService.KeyboardVisibilityChanged -= OnKeyboardVisibilityChanged;
            base.OnClosed(e);
        }

        /// <summary>
        /// UpdateLayout forces a measure so the height is valid right after the popup opens. 390 is
        /// used while the keyboard has not been laid out.
        /// </summary>
        private double GetKeyboardHeight()
        {
            PosKeyboard.UpdateLayout();
            return PosKeyboard.ActualHeight > 0 ? PosKeyboard.ActualHeight : 390;
        }
        /// <summary>
        /// Offset that puts the keyboard's bottom edge on the root's bottom edge. Example: root
        /// 1080 high, keyboard 360, offset 720.
        /// </summary>
        private double GetKeyboardBottomOffset()
        {
            return RootPage.ActualHeight - GetKeyboardHeight();
        }

        /// <summary>
        /// A newly opened keyboard is docked at the bottom once layout has run, at Loaded priority,
        /// and the content is shifted at idle priority after that. An already open keyboard keeps
        /// its position and only the content shift is redone.
        /// </summary>
        public void ShowKeyboard()
        {
            _keyboardWasMovedByUser = false;
            KeyboardPopup.HorizontalOffset = 0;

            bool wasOpen = KeyboardPopup.IsOpen;
            KeyboardPopup.IsOpen = true;

            if (!wasOpen)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    KeyboardPopup.VerticalOffset = GetKeyboardBottomOffset();

                    Dispatcher.BeginInvoke(
                        new Action(MoveContentIfFocusedControlIsCovered),
                        DispatcherPriority.ApplicationIdle);
                }), DispatcherPriority.Loaded);
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    Dispatcher.BeginInvoke(
                        new Action(MoveContentIfFocusedControlIsCovered),
                        DispatcherPriority.ApplicationIdle);
                }), DispatcherPriority.Loaded);
            }
        }

        /// <summary>
        /// Places the keyboard at a fixed 240 pixels above the content bottom and shifts content at
        /// idle priority, unless the user moved it.
        /// </summary>
        public void ShowKeyboardOld()
        {
            _keyboardWasMovedByUser = false;
            KeyboardPopup.HorizontalOffset = 0;
            KeyboardPopup.VerticalOffset = ContentPage.ActualHeight - 240;
            KeyboardPopup.IsOpen = true;

            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!_keyboardWasMovedByUser)
                {
                    MoveContentIfFocusedControlIsCovered();
                }
            }), DispatcherPriority.ApplicationIdle);
        }
        /// <summary>
        /// Compares the control's bottom with the keyboard top, including any shift already
        /// applied, and moves content up by the difference or back to 0.
        /// </summary>
        private void MoveContentIfFocusedControlIsCoveredOld()
        {
            if (_isDraggingKeyboard)
                return;

            FrameworkElement focusedControl = null;

            if (TouchKeyboardService.ActiveTextBox != null)
                focusedControl = TouchKeyboardService.ActiveTextBox;

            if (TouchKeyboardService.ActivePasswordBox != null)
                focusedControl = TouchKeyboardService.ActivePasswordBox;

            if (focusedControl == null || !focusedControl.IsVisible)
                return;

            var window = Window.GetWindow(focusedControl);
            if (window == null)
                return;

            Point controlBottomOnScreen;
            try
            {
                controlBottomOnScreen = focusedControl.PointToScreen(new Point(0, focusedControl.ActualHeight));
            }
            catch
            {
                return;
            }

            Point controlBottomInWindow;
            try
            {
                controlBottomInWindow = window.PointFromScreen(controlBottomOnScreen);
            }
            catch
            {
                return;
            }

            double currentKeyboardY = KeyboardPopup.VerticalOffset;
            double currentControlY = controlBottomInWindow.Y + KeyboardMargin;

            if (currentControlY > currentKeyboardY)
            {
                double moveUp = currentControlY - currentKeyboardY;
                AnimateContent(-moveUp);
            }
            else
            {
                AnimateContent(0);
            }
        }
        /// <summary>
        /// Shifts the page up just enough to show the focused field above the keyboard. The
        /// password box wins when both targets are set. The current shift is removed from the
        /// field's position, so the result does not depend on it. Example: field bottom at 800 with
        /// content at -50 gives 850 plus 10 padding, 860; with the keyboard at 720, content moves
        /// to -140.
        /// </summary>
        private void MoveContentIfFocusedControlIsCovered()
        {
            if (_keyboardMovedByUser)
                return;

            if (_isDraggingKeyboard)
                return;

            FrameworkElement focusedControl = null;

            if (TouchKeyboardService.ActiveTextBox != null)
                focusedControl = TouchKeyboardService.ActiveTextBox;

            if (TouchKeyboardService.ActivePasswordBox != null)
                focusedControl = TouchKeyboardService.ActivePasswordBox;

            if (focusedControl == null || !focusedControl.IsVisible)
                return;

            var window = Window.GetWindow(focusedControl);
            if (window == null)
                return;

            Point controlBottomOnScreen = focusedControl.PointToScreen(
                new Point(0, focusedControl.ActualHeight));

            Point controlBottomInWindow = window.PointFromScreen(controlBottomOnScreen);

            double currentContentOffset = ContentPageTransform.Y;
            double keyboardY = KeyboardPopup.VerticalOffset;

            double controlBottomInContentCoordinates =
                controlBottomInWindow.Y - currentContentOffset + KeyboardPadding;

            double overlap = Math.Max(
                0,
                controlBottomInContentCoordinates - keyboardY);

            AnimateContent(-overlap);
        }

        /// <summary>
        /// Clearing the moved flag lets the next ShowKeyboard shift content automatically again.
        /// </summary>
        public void HideKeyboard()
        {
            _keyboardMovedByUser = false;
            KeyboardPopup.IsOpen = false;
            MoveContentBack();
        }

        /// <summary>
        /// Uses the fixed 360 height as the keyboard top instead of the popup's offset, then shifts
        /// content up by any overlap or back to 0.
        /// </summary>
        private void MoveContentIfTextBoxIsCovered()
        {
            var textBox = TouchKeyboardService.ActiveTextBox;

            if (textBox == null || !textBox.IsVisible)
                return;

            var window = Window.GetWindow(textBox);
            if (window == null)
                return;

            Point textBoxBottomOnScreen;
            try
            {
                textBoxBottomOnScreen = textBox.PointToScreen(new Point(0, textBox.ActualHeight));
            }
            catch
            {
                return;
            }

            Point textBoxBottomInWindow;
            try
            {
                textBoxBottomInWindow = window.PointFromScreen(textBoxBottomOnScreen);
            }
            catch
            {
                return;
            }

            double keyboardTopY = window.ActualHeight - KeyboardHeight;
            double currentTextBoxBottomY = textBoxBottomInWindow.Y + KeyboardMargin;

            if (currentTextBoxBottomY > keyboardTopY)
            {
                double moveUp = currentTextBoxBottomY - keyboardTopY;
                AnimateContent(-moveUp);
            }
            else
            {
                AnimateContent(0);
            }
        }
        private void MoveContentBack()
        {
            AnimateContent(0);
        }

        /// <summary>
        /// Animates the content's vertical shift over 180 ms with ease-out. A new call takes over
        /// from the current value, and the end value is held, which is why ContentPageTransform.Y
        /// reads the shifted position afterwards.
        /// </summary>
        private void AnimateContent(double toY)
        {
            var animation = new DoubleAnimation
            {
                To = toY,
                Duration = TimeSpan.FromMilliseconds(180),
                EasingFunction = new CubicEase
                {
                    EasingMode = EasingMode.EaseOut
                }
            };

            ContentPageTransform.BeginAnimation(
                TranslateTransform.YProperty,
                animation);
        }

        /// <summary>
        /// Records the pointer and the popup offset at the start of the drag, and captures the
        /// mouse so moves outside the keyboard still arrive.
        /// </summary>
        private void Keyboard_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _keyboardWasMovedByUser = true;
            _isDraggingKeyboard = true;
            _dragStartPoint = e.GetPosition(RootPage);
            _dragStartVerticalOffset = KeyboardPopup.VerticalOffset;

            ((UIElement)sender).CaptureMouse();
            e.Handled = true;
        }

        /// <summary>
        /// The new offset is the start offset plus the pointer's movement, kept between the header
        /// limit and the docked bottom. Example: starting at 720, dragging up 300 gives 420;
        /// dragging down 100 would give 820, which is limited to 720.
        /// </summary>
        private void Keyboard_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDraggingKeyboard)
                return;
            _keyboardMovedByUser = true;
            Point currentPoint = e.GetPosition(RootPage);
            double deltaY = currentPoint.Y - _dragStartPoint.Y;

            double newVerticalOffset = _dragStartVerticalOffset + deltaY;

            double minTop = TopLimit;

            double bottomFullyVisibleOffset = GetKeyboardBottomOffset();

            KeyboardPopup.VerticalOffset = Math.Max(
                minTop,
                Math.Min(bottomFullyVisibleOffset, newVerticalOffset));

            e.Handled = true;
        }

        private void Keyboard_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isDraggingKeyboard = false;

            ((UIElement)sender).ReleaseMouseCapture();
            e.Handled = true;
        }
        /// <summary>
        /// Ends the drag if capture is taken away without a button release.
        /// </summary>
        private void Keyboard_LostMouseCapture(object sender, MouseEventArgs e)
        {
            _isDraggingKeyboard = false;
        }

        /// <summary>
        /// A press anywhere else hides the keyboard and clears focus. Presses inside an input, on
        /// the keyboard, or in an area marked to be ignored leave it open.
        /// </summary>
        private void HandleGlobalPointerDown(DependencyObject source)
        {
            if (source == null)
                return;

            if (IsInsideKeyboardAutoHideIgnoredArea(source))
                return;

            if (IsInsideInputControl(source))
                return;

            if (IsInsideKeyboard(source))
                return;

            TouchKeyboardService.HideKeyboard();
            System.Windows.Input.Keyboard.ClearFocus();
        }

        private void RootPage_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            HandleGlobalPointerDown(e.OriginalSource as DependencyObject);
        }

        private void RootPage_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            HandleGlobalPointerDown(e.OriginalSource as DependencyObject);
        }

        private bool IsInsideInputControl(DependencyObject source)
        {
            while (source != null)
            {
                if (source is TextBox)
                    return true;

                if (source is PasswordBox)
                    return true;

                if (source is ComboBox)
                    return true;

                if (source is ComboBoxItem)
                    return true;

                source = GetParentObject(source);
            }

            return false;
        }

        private bool IsInsideKeyboard(DependencyObject source)
        {
            while (source != null)
            {
                if (source is PosKeyboardControl)
                    return true;

                source = GetParentObject(source);
            }

            return false;
        }

        /// <summary>
        /// Walks up from the pressed element looking for the KeyboardAutoHide ignore flag on it or
        /// any ancestor.
        /// </summary>
        private bool IsInsideKeyboardAutoHideIgnoredArea(DependencyObject source)
        {
            while (source != null)
            {
                if (KeyboardAutoHide.GetIgnoreAutoHide(source))
                    return true;

                source = GetParentObject(source);
            }

            return false;
        }

        /// <summary>
        /// Text elements such as a Run can be the original source of a press, and
        /// VisualTreeHelper.GetParent throws for anything that is not a Visual. Those elements go
        /// through Parent or the logical tree instead.
        /// </summary>
        private DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null)
                return null;

            if (child is Visual || child is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(child);

            if (child is FrameworkContentElement frameworkContentElement)
                return frameworkContentElement.Parent;

            return LogicalTreeHelper.GetParent(child);
        }


        /// <summary>
        /// Runs one manual sync round with credentials read fresh from the database, not from
        /// cached company data. The upload gets 1000000 as its first argument where the automatic
        /// loop passes 1000. The finally block restores the button after 1 s, including after the
        /// missing-credentials dialog.
        /// </summary>
        private async void BtnDownloadCloudData_click(object sender, RoutedEventArgs e)
        {
            try
            {
                DownloadCloudDataVisibility = Visibility.Collapsed;
                ProgressDownloadCloudDataVisibility = Visibility.Visible;
                if (_getData == null)
                    _getData = new GetData();

                var compInfo = await _getData.ComputerCloudInfoAsync(); if (compInfo.AspNetDALVARIOClientId == 0 ||
                    string.IsNullOrWhiteSpace(compInfo.ApiKey) ||
                    string.IsNullOrWhiteSpace(compInfo.ApiSecret))
                {
                    Pos_dk.Helper.GlobalInfo.WriteLog("DALVARIOPosCloud", "STOP", "Missing: AspNetDALVARIOClientId or ApiKey or ApiSecret");
                    var DBox = new MessageBoxCustom("DALVARIOPosCloud cannot upodate data, you are missing: AspNetDALVARIOClientId or ApiKey or ApiSecret", MessageType.Warning, MessageButtons.Ok);
                    DBox.ShowDialog();
                    return;
                }

                var dataSync = new DataSync();
                Pos_dk.Helper.GlobalInfo.WriteLog("DALVARIOPosCloud START Worker", "", "");

                //Online deleted data to local
                await dataSync.DownloadDeletedDataAsync();

                //Online data to local
                await dataSync.DownloadDataAsync();

                //local deleted data to cloud
                await dataSync.UploadDeletedDataAsync();

                //local data to cloud
                await dataSync.UploadDataAsync(1000000, 2000000);

            }
            catch (Exception ex)
            {
                Pos_dk.Helper.GlobalInfo.WriteLog("DALVARIOPosCloud", "ERROR", ex.ToString());
            }
            finally
            {
                await Task.Delay(1000);
                DownloadCloudDataVisibility = Visibility.Visible;
                ProgressDownloadCloudDataVisibility = Visibility.Collapsed;
            }

        }
        /// <summary>
        /// Runs on each 10-second tick off the UI thread. It is skipped when no time is set, the
        /// computer name contains server, or the time is 00:00. Because only the hour and minute
        /// must match, up to six ticks fall in that minute; the lock and the open flag let just one
        /// of them show the window.
        /// </summary>
        private void CheckScheduledShutdown()
        {
            if (!GlobalInfo.CompanyInfo.Computer.AutoShutdownTime.HasValue)
            {
                return;
            }
            if (GlobalInfo.CompanyInfo.Computer.Name.ToLower().Contains("server"))
            {
                return;
            }
            if (GlobalInfo.CompanyInfo.Computer.AutoShutdownTime.Value.Hours == 0 &&
                GlobalInfo.CompanyInfo.Computer.AutoShutdownTime.Value.Minutes == 0)
            {
                return;
            }
            var shutdownTime = GlobalInfo.CompanyInfo.Computer.AutoShutdownTime.Value;
            var now = DateTime.Now;
            if (now.Hour != shutdownTime.Hours ||
                now.Minute != shutdownTime.Minutes)
            {
                return;
            }

            lock (_shutdownLock)
            {
                // A cancelled countdown records today's date, so every later check that day
                // returns here.
                if (_shutdownCancelledDate.HasValue &&
                    _shutdownCancelledDate.Value.Date == now.Date)
                {
                    return;
                }

                if (_shutdownPopupIsOpen)
                {
                    return;
                }

                _shutdownPopupIsOpen = true;
            }

            // Dispatched because the caller is on a background thread. The countdown is modal and
            // owned by the main window.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    var win = new ShutdownCountdownWindow
                    {
                        Owner = this
                    };

                    win.ShowDialog();

                    if (win.ShutdownCancelled)
                    {
                        _shutdownCancelledDate = DateTime.Today;
                    }
                }
                finally
                {
                    lock (_shutdownLock)
                    {
                        _shutdownPopupIsOpen = false;
                    }
                }
            }));
        }

        /// <summary>
        /// Waits up to 30 s for an app id, then writes indented JSON about this till to
        /// Computer.json in the data folder, replacing the old file. The anonymous object's
        /// property names become the JSON keys, so renaming one changes the file format.
        /// </summary>
        public async void CreateComputerInfoFile(CancellationToken ct)
        {
            try
            {
                var waintCounter = 30;
                while (GlobalInfo.AppId == 0 && waintCounter > 0 && !ct.IsCancellationRequested)
                {
                    await Task.Delay(1000, ct);
                    waintCounter--;
                }
                if (GlobalInfo.AppId == 0)
                {
                    GlobalInfo.WriteLog("CreateComputerInfoFile", "This pos do not have DALVARIO number", "");

                    return;
                }
                var fileName = Path.Combine(GlobalInfo.EvmeBexDataFolder, "Computer.json");
                var appVersion = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
                string DALVARIOPosLocalVersion = appVersion.ToString();
                var u2bsource = new
                {
                    computerId = GlobalInfo.ComputerId,
                    appId = GlobalInfo.AppId,
                    companyName = GlobalInfo.CompanyInfo.Navn,
                    CVR = GlobalInfo.CompanyInfo.CVR,
                    city = GlobalInfo.CompanyInfo.City,
                    terminalId = GlobalInfo.CompanyInfo.Computer.TerminalIdAcquirer,
                    appVersion = DALVARIOPosLocalVersion,
                    dalvaRioClientHeaderId = GlobalInfo.CompanyInfo.Computer.AspNetDALVARIOClientHeaderId,
                    u2bclientId = GlobalInfo.CompanyInfo.Computer.AspNetDALVARIOClientId,
                    isTerminalCloudBased = GlobalInfo.VexelPayInfo.IsTerminalCloudBased,
                    terminalCPId = GlobalInfo.CompanyInfo.Computer.TerminalCPId,
                };
                var settings = new JsonSerializerSettings { Formatting = Newtonsoft.Json.Formatting.Indented };
                string jsonString = JsonConvert.SerializeObject(u2bsource, settings);
                File.WriteAllText(fileName, jsonString);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("CreateComputerInfoFile", "ERROR", ex.ToString());
            }
        }

        /// <summary>
        /// null means not loaded yet; an empty list means nothing is due, and
        /// RunAutoStoredProceduresAsync then returns at once.
        /// </summary>
        List<StoredProcedureExecutionModel>? storedProcedures;
        /// <summary>
        /// Last run time per procedure id. It is held in memory only, so after a restart each due
        /// procedure runs again.
        /// </summary>
        private readonly Dictionary<int, DateTime> _spLastRun = new();
        private DateTime _lastSpCheck = DateTime.MinValue;

        /// <summary>
        /// Loads the procedures once, keeping those set to run automatically that have a start
        /// time. Each one runs when the time of day has passed its start and at least
        /// RepeatTaskEvery days, minimum 1, separate its calendar date from the last run. Example:
        /// repeat 2, last run on the 3rd at 23:00, now the 5th at 00:30 with start 00:00: two days,
        /// so it runs. _spRunning blocks overlapping calls.
        /// </summary>
        private async Task RunAutoStoredProceduresAsync()
        {
            if (_spRunning)
                return;
            if (storedProcedures != null && !storedProcedures.Any())
                return;
            _spRunning = true;
            try
            {
                var now = DateTime.Now;
                if (storedProcedures == null)
                {
                    storedProcedures = await _getData.StoredProcedureAdminAsync().ConfigureAwait(false);
                    storedProcedures = storedProcedures.Where(x => x.AutoRun && x.StartTime.HasValue).ToList();
                }

                foreach (var sp in storedProcedures)
                {
                    if (now.TimeOfDay < sp.StartTime.Value)
                        continue;

                    var repeatDays = Math.Max(1, sp.RepeatTaskEvery.GetValueOrDefault(1));

                    if (_spLastRun.TryGetValue(sp.Id, out var last))
                    {
                        if ((now.Date - last.Date).Days < repeatDays)
                            continue;
                    }

                    // The run time is stored before executing, so a failing procedure is not
                    // retried until its next due day.
                    _spLastRun[sp.Id] = now;

                    try
                    {
                        await _getData.StoredProcedureRunAsync(sp.Name).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("RunAutoStoredProceduresAsync", "Master", $"{sp.Name}: {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("RunAutoStoredProceduresAsync", "Master", ex.Message);
            }
            finally
            {
                _spRunning = false;
            }
        }
    }
}
