/*
 * Runs a WPF dialog for a cash-handling device that is reached through a shared
 * CashGuardIntegration object. CashGuardRegisterEventListeners must run first: it creates that
 * object and hands it the public delegate fields, and every init, login, payout and amount-due
 * path checks the object for null before using it. Device status callbacks update the mode and
 * status text and the colours through Dispatcher.Invoke. Once the inserted amount reaches the
 * parsed Amount, they request one automatic payout, guarded by _autoPayoutDone. The bindable
 * properties raise PropertyChanged for the XAML, and setting Status to "Transaction Approved"
 * plays a card slide animation.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Services;
using Pos_dk.Services.CashGuard;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;
using System.Windows.Threading;
using System.Printing;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Pos_dk.View.Terminals
{
    /// <summary>
    /// Interaction logic for CashGuardDialogBox.xaml
    /// </summary>
    public partial class CashGuardDialogBox : UserControl, INotifyPropertyChanged
    {
        #region As paybackDialogBox is

        /// <summary>
        /// These public delegate fields are read only when CashGuardRegisterEventListeners runs, so
        /// whatever they hold at that moment is what gets registered; assign them before making
        /// that call.
        /// </summary>
        public CashGuardIntegration.CgIntegrationStatusCallDelegate StatusEventDelegate;
        public CashGuardIntegration.CgIntegrationErrorCallDelegate ErrorEventDelegate;
        public CashGuardIntegration.CgIntegrationLevelWarningCallDelegate LevelWarningEventDelegate;
        public CashGuardIntegration.CgIntegrationInformationCallDelegate InformationEventDelegate;
        public CashGuardIntegration.CgIntegrationCashSessionCallDelegate CashSessionEventDelegate;

        GlobalFunctions gf;
        /// <summary>
        /// Besides holding the register and cashier names that BtnLoginClick sends, a non-null
        /// value marks that registration has already run. The failure path resets it to null so
        /// that registration can be tried again.
        /// </summary>
        private CashGuardSettingModel _settings;
        /// <summary>
        /// Created lazily by CashGuardRegisterEventListeners and shared by every command handler
        /// below; each handler shows a message instead of calling the device while this is null.
        /// </summary>
        private CashGuardIntegration _cashGuard;
        private string statusColor = "Black";
        private string status;
        private string uti;
        /// <summary>
        /// Holds the amount due as text, and the handlers strip commas and dots to get an integer,
        /// so "12,50" becomes 1250 and "1.234,50" becomes 123450.
        /// </summary>
        private string amount = "0";
        private string transactionType;
        private string transactionTypeColor;
        private Visibility cancelButtonVisibility;
        private Visibility stackPanelCancelAndProgressBarVisibility;
        /// <summary>
        /// Formatted as the transaction ID for the amount-due and payout-change calls. It is
        /// advanced only after the device call returns without throwing, so a failed call reuses
        /// the same ID next time.
        /// </summary>
        private int _transactionNumber = 1;
        /// <summary>
        /// Set once the automatic payout succeeds and cleared when the inserted amount falls below
        /// the amount due, so each crossing of the due amount triggers at most one automatic
        /// payout.
        /// </summary>
        private bool _autoPayoutDone;

        public CashGuardDialogBox()
        {
            InitializeComponent();
        }

        #endregion

        public bool IsBtnClicked { get; set; }

        /// <summary>
        /// Closes the MaterialDesign DialogHost by clearing IsOpen. The flag is reset before the
        /// method returns and nothing is awaited, so it only blocks a re-entrant call made while
        /// the close itself is running.
        /// </summary>
        private async void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (IsBtnClicked)
            {
                return;
            }
            IsBtnClicked = true;

            DialogHost.IsOpen = false;

            IsBtnClicked = false;

        }



        #region Invoke and Set UX



        public string StatusColor
        {
            get { return statusColor; }
            set
            {
                statusColor = value;
                OnPropertyChanged(nameof(StatusColor));
            }
        }


        public string Status
        {
            get
            {
                return status;
            }
            // Only a real change does anything, so setting the same text twice neither replays the
            // animation nor raises a second notification. Any status other than "Transaction
            // Approved", including null, turns the colour back to Black.
            set
            {
                if (status != value)
                {
                    status = value;

                    if (value == "Transaction Approved")
                    {
                        StatusColor = "DarkGreen";

                        // The animation touches UI elements, so the work queued on a pool thread
                        // is marshalled back through Application.Current.Dispatcher before
                        // StartCardAnimation runs.
                        Task.Run(() =>
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // Start the card animation here
                                StartCardAnimation();
                            });
                        });
                    }
                    else
                    {
                        StatusColor = "Black";
                    }

                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        public string Uti
        {
            get
            {
                return uti;
            }
            set
            {
                uti = value;
                OnPropertyChanged(nameof(Uti));
            }
        }

        public string Amount
        {
            get
            {
                return amount;
            }
            set
            {
                amount = value;
                OnPropertyChanged(nameof(Amount));
            }
        }

        public string TransactionType
        {
            get
            {
                return transactionType;
            }
            // Unlike Status, this setter always notifies, even for an unchanged value. Only the
            // exact text "SALE" gives Green; anything else, null included, gives Red.
            set
            {
                transactionType = value;

                if (value == "SALE")
                {
                    TransactionTypeColor = "Green";
                }
                else
                {
                    TransactionTypeColor = "Red"; // Default color
                }

                OnPropertyChanged(nameof(TransactionType));
            }
        }

        public string TransactionTypeColor
        {
            get { return transactionTypeColor; }
            set
            {
                transactionTypeColor = value;
                OnPropertyChanged(nameof(TransactionTypeColor));
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Visibility CancelButtonVisibility
        {
            get
            {
                return cancelButtonVisibility;
            }
            // The equality check keeps bindings from being notified when the visibility is
            // unchanged; the card animation uses this to hide the cancel and progress panel.
            set
            {
                if (cancelButtonVisibility != value)
                {
                    cancelButtonVisibility = value;
                    OnPropertyChanged(nameof(CancelButtonVisibility));
                }
            }
        }

        public Visibility StackPanelCancelAndProgressBarVisibility
        {
            get
            {
                return stackPanelCancelAndProgressBarVisibility;
            }
            set
            {
                if (stackPanelCancelAndProgressBarVisibility != value)
                {
                    stackPanelCancelAndProgressBarVisibility = value;
                    OnPropertyChanged(nameof(StackPanelCancelAndProgressBarVisibility));
                }
            }
        }

        /// <summary>
        /// Hides the cancel and progress panel, shows the card container, and puts the card back at
        /// X = 0 with the checkmark and text hidden. It then slides the card to X = 450 over one
        /// second with a cubic ease-out, and the checkmark appears halfway through.
        /// </summary>
        private void StartCardAnimation()
        {
            // Set the Card's Visibility to Visible
            StackPanelCancelAndProgressBarVisibility = Visibility.Collapsed;
            CardAnimationContainer.Visibility = Visibility.Visible;

            // Reset the Card's initial position
            CardTransform.X = 0;

            Checkmark.Visibility = Visibility.Hidden;
            DALVARIOText.Visibility = Visibility.Hidden;

            // Define the animation
            DoubleAnimation moveRightAnimation = new DoubleAnimation()
            {
                From = 0,
                To = 450, // Adjust this value to match the position you want the Card to stop at
                Duration = TimeSpan.FromSeconds(1),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut } // Optional: Adds a smooth easing effect to the animation
            };

            // Apply the animation to the Card's transform
            CardTransform.BeginAnimation(TranslateTransform.XProperty, moveRightAnimation);

            // Half a second into the one-second slide, this timer reveals the text and the
            // checkmark while the card is still moving.
            DispatcherTimer checkmarkTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(.5)
            };

            checkmarkTimer.Tick += (s, args) =>
            {
                // Show the checkmark
                DALVARIOText.Visibility = Visibility.Visible;
                Checkmark.Visibility = Visibility.Visible;

                // Stopping inside the first tick makes the timer fire only once; without this, the
                // visibility would be set again every half second.
                checkmarkTimer.Stop();
            };

            checkmarkTimer.Start();
        }


        #endregion







        #region Button clicking and processing



        private void BtnAskPayoutClick(object sender, RoutedEventArgs e)
        {
            if (this._cashGuard != null)
            {
                try
                {
                    // Int32.Parse throws on empty or non-numeric text in tbAskPayout, and the
                    // catch below turns that into a message box instead of a crash. This overload
                    // does not display the rest amount.
                    this._cashGuard.AskPayoutCG(Int32.Parse(this.tbAskPayout.Text), out int amountRest, out short cmdCode, out string cmdMessage);
                    this.SetCommandReturnValues(cmdCode, cmdMessage);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Error asking payout from CashGuard: " + ex.Message, "CashGuard Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

            }
            else
            {
                System.Windows.MessageBox.Show("CashGuard API has not been initialized.");
            }
        }

        /// <summary>
        /// Same request as the RoutedEventArgs overload, but it first clears every rest amount and
        /// the return-code fields, then writes the device's rest amount into tbRestAmountAskPayout.
        /// </summary>
        private void BtnAskPayoutClick(object sender, EventArgs e)
        {
            if (this._cashGuard != null)
            {
                try
                {
                    this.tbRestAmountAskPayout.Text = "";
                    this.ClearRestAmounts();
                    this.ClearCommandReturnValues();
                    this._cashGuard.AskPayoutCG(Int32.Parse(this.tbAskPayout.Text), out int amountRest, out short cmdCode, out string cmdMessage);
                    this.SetCommandReturnValues(cmdCode, cmdMessage);
                    SetRestAmount(tbRestAmountAskPayout, amountRest);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }

            }
            else
            {
                System.Windows.MessageBox.Show("CashGuard API has not been initialized.");
            }
        }

        private void BtnAmountDueClick(object sender, EventArgs e)
        {
            if (this._cashGuard != null)
            {
                try
                {
                    // Only an exactly empty string is rejected here; other text that does not
                    // parse after stripping separators makes Int32.Parse throw into the catch
                    // below.
                    if (Amount == "")
                    {
                        MessageBox.Show("Please input amount due amount.");
                    }
                    else
                    {

                        string transactionID = string.Format("{0}", _transactionNumber);

                        this.ClearRestAmounts();
                        this.ClearLevelWarnings();
                        this.ClearCommandReturnValues();

                        // Commas and dots are removed rather than interpreted, so the device
                        // receives minor units, for example "25,00" is sent as 2500 together with
                        // the current transaction ID, such as "1".
                        this._cashGuard.AmountDueCG(Int32.Parse(Amount.Replace(",", "").Replace(".", "")), transactionID, out int amountRest, out short cmdCode, out string cmdMessage);
                        this.SetCommandReturnValues(cmdCode, cmdMessage);
                        SetRestAmount(tbRestAmountAmountDue, amountRest);

                        //get next number.
                        _transactionNumber = _transactionNumber + 1;
                        // The next transaction number is shown right after the increment, so with
                        // a counter of 1 the call uses ID "1" and the field then reads "2".
                        tbTransactionID.Text = string.Format("{0}", _transactionNumber);
                    }

                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }

            }
            else
            {
                MessageBox.Show("CashGuard API has not been initialized.");
            }
        }

        /// <summary>
        /// Sends the change amount typed in tbPayoutChange together with the inserted amount from
        /// tbInsertedAmount, which CGIntegrationStatusEvent keeps up to date from device status
        /// callbacks. It then shows the rest and advances the shared transaction counter.
        /// </summary>
        private void BtnPayoutChangeClick(object sender, EventArgs e)
        {
            if (_cashGuard != null)
            {
                try
                {
                    string transactionID = string.Format("{0}", _transactionNumber);
                    this.tbRestAmountPayout.Text = "";
                    this.tbLevelWarnings.Text = "";
                    this.ClearRestAmounts();
                    this.ClearLevelWarnings();
                    this.ClearCommandReturnValues();
                    // Either field failing to parse throws before the device is called, so the
                    // counter is not advanced and the cleared fields stay empty.
                    this._cashGuard.PayoutCG(Int32.Parse(this.tbPayoutChange.Text), Int32.Parse(tbInsertedAmount.Text), transactionID, out int amountRest, out short cmdCode, out string cmdMessage);
                    this.SetCommandReturnValues(cmdCode, cmdMessage);
                    SetRestAmount(tbRestAmountPayout, amountRest);

                    //get next number.
                    _transactionNumber = _transactionNumber + 1;
                    tbTransactionID.Text = string.Format("{0}", _transactionNumber);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
            else
            {
                MessageBox.Show("CashGuard API has not been initialized.");
            }
        }


        /// <summary>
        /// Writes the integer rest amount as plain digits, with no separators and no currency
        /// formatting.
        /// </summary>
        private static void SetRestAmount(TextBlock textBoxRestAmount, int amountRest)
        {
            textBoxRestAmount.Text = string.Format("{0}", amountRest);
        }

        private void ClearLevelWarnings()
        {
            this.tbLevelWarnings.Text = "";
        }

        private void ClearCommandReturnValues()
        {
            this.tbCommandReturnCode.Text = "";
            this.tbCommandReturnMessage.Text = "";
        }
        /// <summary>
        /// Clears all four rest-amount blocks, including the dispense one, so after any command
        /// only the block for that command shows a value.
        /// </summary>
        private void ClearRestAmounts()
        {
            this.tbRestAmountAskPayout.Text = "";
            this.tbRestAmountPayout.Text = "";
            this.tbRestAmountAmountDue.Text = "";
            this.tbRestAmountDispense.Text = "";
        }

        #endregion



        #region CashGuard Integration





        /// <summary>
        /// The "already registered" check uses _settings, not _cashGuard, so the device object
        /// created on an earlier failed attempt is reused on a retry. Verbose logging is switched
        /// on only when that object is first created.
        /// </summary>
        public void CashGuardRegisterEventListeners()
        {
            if (this._settings != null)
            {
                System.Windows.MessageBox.Show("Already registered a listener");
            }
            else
            {
                try
                {
                    this._settings = new CashGuardSettingModel();
                    if (this._cashGuard == null)
                    {
                        this._cashGuard = new CashGuardIntegration();
                        this._cashGuard.SetVerboseLogging(true);
                    }

                    // The premium-family registration takes no information callback, so
                    // InformationEventDelegate is passed only on the other branch.
                    if (this._settings.IsPremiumFamily)
                    {
                        this._cashGuard.RegisterEventListenersCG(this.StatusEventDelegate, this.ErrorEventDelegate, this.LevelWarningEventDelegate, this.CashSessionEventDelegate, out short resultCode, out string resultMessage);
                        this.SetCommandReturnValues(resultCode, resultMessage);
                    }
                    else //extended
                    {
                        this._cashGuard.RegisterEventListeners4CG(this.StatusEventDelegate, this.ErrorEventDelegate,
                                                                    this.LevelWarningEventDelegate, this.InformationEventDelegate,
                                                                    this.CashSessionEventDelegate, out short resultCode, out string resultMessage);
                        this.SetCommandReturnValues(resultCode, resultMessage);
                    }
                }
                catch (System.Exception ex)
                {
                    // Clearing _settings here undoes the "already registered" marker, which lets
                    // the next call try registration again.
                    this._settings = null;
                    System.Windows.MessageBox.Show("Error registering event listeners: " + ex.Message, "CashGuard Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        private void SetCommandReturnValues(short code, string message)
        {
        }

        /// <summary>
        /// Connects the device over a serial port, with a connection string such as
        /// "Type:RS232;Name:COM19". It requires the device object that registration creates.
        /// </summary>
        private void BtnInitClick()
        {
            if (this._cashGuard != null)
            {
                try
                {
                    short resultCode = -1;
                    string resultMessage = "No communication port selected";
                    // A null or empty configured port falls back to COM19; otherwise the
                    // computer's CashGuardSerialPort setting is used as it is.
                    string portName = string.IsNullOrEmpty(GlobalInfo.CompanyInfo.Computer.CashGuardSerialPort) ? "COM19" : GlobalInfo.CompanyInfo.Computer.CashGuardSerialPort;
                    this._cashGuard.InitCG("Type:RS232;Name:" + portName, "", out resultCode, out resultMessage);

                    this.SetCommandReturnValues(resultCode, resultMessage);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Error initializing CashGuard API: " + ex.Message, "CashGuard Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("CashGuard API event listeners have not been registered.");
            }
        }

        /// <summary>
        /// Logs in with the register and cashier names from the settings object that registration
        /// created.
        /// </summary>
        private void BtnLoginClick()
        {
            if (this._cashGuard != null)
            {
                try
                {
                    this._cashGuard.LoginCG(this._settings.CashRegisterName, this._settings.CashierName, out short resultCode, out string resultMessage);
                    this.SetCommandReturnValues(resultCode, resultMessage);
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show("Error logging in to CashGuard: " + ex.Message, "CashGuard Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                System.Windows.MessageBox.Show("CashGuard API has not been initialized.");
            }
        }





        /// <summary>
        /// Handles each status report from the device. It shows the inserted amount, recolours the
        /// dialog, and updates the status and mode text, each through the UI dispatcher. It then
        /// decides whether the inserted cash has reached the amount due and, if so, requests a
        /// single automatic payout.
        /// </summary>
        private void CGIntegrationStatusEvent(int amount, CashGuardAPI.Status status, CashGuardAPI.StatusMode mode)
        {
            Dispatcher.Invoke(() =>
            {
                tbInsertedAmount.Text = string.Format("{0}", amount);
            });
            this.SetFormBackgroundColor(status, mode);
            this.SetCashGuardStatus(status);
            this.SetCashGuardMode(mode);


            // Uses the same separator stripping as the amount-due button, and Amount may be null
            // here because the null-conditional operators are used.
            int amountDue = TryParse.ReturnIntFromText(Amount?.Replace(",", "")?.Replace(".", ""));

            // Falling below the due amount rearms the automatic payout, for example after a new,
            // larger Amount has been set.
            if (amount < amountDue)
            {
                this._autoPayoutDone = false;
            }

            // A due amount of zero or less never triggers. With Amount "100,00" the due amount is
            // 10000, so a report of 10000 or more with the flag clear goes ahead.
            if (amountDue > 0 && amount >= amountDue && !this._autoPayoutDone)
            {
                // The payout is requested only when the status's underlying value is zero or the
                // status is NoCash; other statuses wait for a later report.
                if ((short)status == 0 || status == CashGuardAPI.Status.NoCash)
                {
                    if (this._cashGuard != null)
                    {
                        try
                        {
                            // Both amounts are passed as 0 with a fixed transaction text, and the
                            // shared counter is not used. The flag is set only if this call
                            // returns, so a throw leaves it clear and the next status report tries
                            // again.
                            this._cashGuard.PayoutCG(0, 0, "auto payout all", out int restAmount, out short cmdCode, out string cmdMessage);
                            this._autoPayoutDone = true;
                            this.SetCommandReturnValues(cmdCode, cmdMessage);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show("Error performing automatic regret/payout from CashGuard: " + ex.Message, "CashGuard Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }

                    }
                    else
                    {
                        System.Windows.MessageBox.Show("CashGuard API has not been initialized.");
                    }
                }
            }
        }

        #region Event helper methods

        // Delegates to invoke UI controls (thread fix)
        private delegate void ControlStringParameterDelegate(System.Windows.Controls.Control value1, string value2);
        private delegate void IntIntParameterDelegate(int value1, int value2);
        private delegate void IntParameterDelegate(int value);
        private delegate void IntStringParameterDelegate(int value1, string value2);
        private delegate void NoParameterDelegate();
        private delegate void ShortStringParameterDelegate(short value1, string value2);
        private delegate void StatusParameterDelegate(CashGuardAPI.Status value);
        private delegate void StatusStatusmodeParameterDelegate(CashGuardAPI.Status value1, CashGuardAPI.StatusMode value2);
        private delegate void StatusmodeParameterDelegate(CashGuardAPI.StatusMode value);
        private delegate void StringParameterDelegate(string value);

        /// <summary>
        /// Maps the device mode to a label and a background colour for tbMode. Unknown modes show
        /// "Unknown:" followed by the enum value and keep whatever background tbMode already had.
        /// </summary>
        private void SetCashGuardMode(CashGuardAPI.StatusMode value)
        {
            Dispatcher.Invoke(() =>
            {
                string modeText;
                switch (value)
                {
                    case CashGuardAPI.StatusMode.Closed:
                        modeText = "Logged Out";
                        tbMode.Background = new SolidColorBrush(Colors.Transparent);
                        break;
                    case CashGuardAPI.StatusMode.OpenFromCR:

                        modeText = "Logged In";
                        tbMode.Background = new SolidColorBrush(Colors.LightGreen);
                        break;
                    case CashGuardAPI.StatusMode.OpenFromBO:
                        modeText = "BackOffice";
                        tbMode.Background = new SolidColorBrush(Colors.LightBlue);
                        break;
                    case CashGuardAPI.StatusMode.OpenByAdmin:
                        modeText = "Admin";
                        tbMode.Background = new SolidColorBrush(Colors.LightSeaGreen);
                        break;
                    default:
                        modeText = string.Format("Unknown: {0}", value);
                        break;
                }

                this.tbMode.Text = modeText;
            });
        }

        /// <summary>
        /// Picks the colour mainly from the mode: Closed is red, back office is light blue, and any
        /// unlisted mode is magenta. Only the OpenFromCR and OpenByAdmin modes look at the status
        /// as well.
        /// </summary>
        private void SetFormBackgroundColor(CashGuardAPI.Status status, CashGuardAPI.StatusMode mode)
        {
            Dispatcher.Invoke(() =>
            {
                switch (mode)
                {
                    case CashGuardAPI.StatusMode.Closed:
                        this.DialogHost.Background = new SolidColorBrush(Colors.Red);
                        break;
                    case CashGuardAPI.StatusMode.OpenFromCR:

                        switch (status)
                        {
                            case CashGuardAPI.Status.Ok:
                                this.DialogHost.Background = new SolidColorBrush(Colors.LightGreen);
                                break;
                            case CashGuardAPI.Status.Busy:
                                this.DialogHost.Background = new SolidColorBrush(Colors.Yellow);
                                break;
                            case CashGuardAPI.Status.Error:
                                this.DialogHost.Background = new SolidColorBrush(Colors.LightCoral);
                                break;
                            // In the OpenFromCR mode NoCash shows orange, while the same status in
                            // the OpenByAdmin mode below shows LightSeaGreen.
                            case CashGuardAPI.Status.NoCash:
                                this.DialogHost.Background = new SolidColorBrush(Colors.Orange);
                                break;
                            default:
                                this.DialogHost.Background = new SolidColorBrush(Colors.Magenta);
                                break;
                        }

                        break;
                    case CashGuardAPI.StatusMode.OpenFromBO:
                        this.DialogHost.Background = new SolidColorBrush(Colors.LightBlue);
                        break;
                    case CashGuardAPI.StatusMode.OpenByAdmin:
                        switch (status)
                        {
                            case CashGuardAPI.Status.Ok:
                                this.DialogHost.Background = new SolidColorBrush(Colors.LightGreen);
                                break;
                            case CashGuardAPI.Status.Busy:
                                this.DialogHost.Background = new SolidColorBrush(Colors.Yellow);
                                break;
                            case CashGuardAPI.Status.Error:
                                this.DialogHost.Background = new SolidColorBrush(Colors.LightCoral);
                                break;
                            case CashGuardAPI.Status.NoCash:
                                this.DialogHost.Background = new SolidColorBrush(Colors.LightSeaGreen);
                                break;
                            default:
                                this.DialogHost.Background = new SolidColorBrush(Colors.Magenta);
                                break;
                        }

                        break;
                    default:
                        this.DialogHost.Background = new SolidColorBrush(Colors.Magenta);
                        break;
                }
            });
        }

        /// <summary>
        /// Runs on the thread that owns DialogHost. Unlike the mode display, the unknown case also
        /// sets a magenta background, so no earlier colour remains.
        /// </summary>
        private void SetCashGuardStatus(CashGuardAPI.Status value)
        {
            DialogHost.Dispatcher.Invoke(() =>
            {
                string text;
                switch (value)
                {
                    case CashGuardAPI.Status.Ok:
                        text = "Idle";
                        this.tbStatus.Background = new SolidColorBrush(Colors.Green);
                        break;
                    case CashGuardAPI.Status.Busy:
                        text = "Busy";
                        this.tbStatus.Background = new SolidColorBrush(Colors.Yellow);
                        break;
                    case CashGuardAPI.Status.Error:
                        text = "Error";
                        this.tbStatus.Background = new SolidColorBrush(Colors.Red);
                        break;
                    case CashGuardAPI.Status.NoCash:
                        text = "Payin Disabled";
                        this.tbStatus.Background = new SolidColorBrush(Colors.Orange);
                        break;
                    default:
                        text = string.Format("Unknown: {0}", value);
                        this.tbStatus.Background = new SolidColorBrush(Colors.Magenta);
                        break;
                }
                
                this.tbStatus.Text = text;
            });
        }



        /// <summary>
        /// Shows the error code and text in their own blocks and overwrites tbStatus; extInfo is
        /// not shown. The next status report replaces tbStatus through SetCashGuardStatus.
        /// </summary>
        private void CGIntegrationErrorEvent(int errorCode, string errorText, string extInfo)
        {
            SetErrorCodeValues(errorCode, errorText);
            ShowErrorDialog(errorCode, errorText);
        }

        private void SetErrorCodeValues(int code, string description)
        {
            // If the update fails, the message goes into the Status property with the enum name
            // "Hand" appended. This passes through the Status setter, so StatusColor becomes
            // Black.
            try
            {
                ChangeTextBlockText(tbErrorCode, code.ToString());
                ChangeTextBlockText(tbErrorDescription, description);
            }
            catch (Exception ex)
            {
                // Handle error
                this.Status = "Error setting error code values: " + ex.Message + ", " + MessageBoxImage.Hand;
            }
        }

        /// <summary>
        /// Writes to tbStatus directly, not to the Status property, so no colour change or
        /// animation follows. For code 5 and "Jam" it shows "Error from CashGuard Error Code: 5", a
        /// newline, then "Error Message: Jam".
        /// </summary>
        private void ShowErrorDialog(int code, string description)
        {
            DialogHost.Dispatcher.Invoke(() =>
            {
                string message = string.Format("Error Code: {0}{1}Error Message: {2}", code, Environment.NewLine, description);

                tbStatus.Text = "Error from CashGuard " + message;
             });
        }



        private void CGIntegrationLevelWarningEvent(CashGuardAPI.LevelWarning warningType, int denomination, short numberOf, string typeString, string denominationString, string warningMessage, string extInfo)
        {
        }

        private void CGIntegrationInformationEvent(string informationMessage)
        {
        }

        private void CGIntegrationCashSessionEvent(CashGuardAPI.InfoType infoType, int amount, string extInfo)
        {

        }


        #endregion








        #endregion

        #region ProcessingResult



        /// <summary>
        /// Dispatcher.Invoke runs the assignment synchronously on the thread that owns DialogHost,
        /// so callers on any thread can use it and the text is set before it returns.
        /// </summary>
        private void ChangeTextBlockText(TextBlock tb, string input)
        {
            DialogHost.Dispatcher.Invoke(() =>
            {
                tb.Text = input;
            });
        }

        #endregion

    }

}
