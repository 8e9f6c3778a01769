/*
 * Shows a card payment's status, amount and transaction type while a terminal processes it, and
 * lets the cashier cancel it. The caller sets Uti, Amount, TransactionType and Status. The setters
 * recolour the bound text, and Status "Transaction Approved" starts a sliding card animation with
 * a delayed checkmark. The cancel handler logs the press and chooses a terminal API by the
 * company's TerminalId. It closes the dialog only when the terminal's follow-up response matches
 * an expected value, and otherwise re-shows the cancel button. IsBtnClicked keeps overlapping
 * cancels out while the awaits run.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using DocumentFormat.OpenXml.Bibliography;
using Pos_dk.Helper;
using Pos_dk.Models.VexelPay;
using Pos_dk.Repository;
using Pos_dk.Services.DALVARIO;
using Pos_dk.Services.DALVARIO.SwitchIo;

namespace Pos_dk.View.Terminals
{
    /// <summary>
    /// Interaction logic for VexelPayDialogBox.xaml
    /// </summary>
    public partial class VexelPayDialogBox : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Used in this control only for the internet check before a cancel is sent.
        /// </summary>
        GlobalFunctions gf;
        /// <summary>
        /// Writes terminal log entries; each accepted cancel press records one entry before any
        /// network call.
        /// </summary>
        readonly AddData _addData;
        public VexelPayDialogBox()
        {
            InitializeComponent();
            // Assigning the backing fields skips change notification. The bindings still read
            // these values once DataContext is set below, so the cancel button starts visible and
            // the progress panel collapsed.
            cancelButtonVisibility = Visibility.Visible;
            stackPanelCancelAndProgressBarVisibility = Visibility.Collapsed;
            this.DataContext = this;
            gf = new GlobalFunctions();
            _addData = new AddData();
        }
        /// <summary>
        /// Set at the start of a cancel so that a second click during the awaits returns at once;
        /// it is cleared only at the end of the handler.
        /// </summary>
        public bool IsBtnClicked { get; set; } = false;
        private async void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (IsBtnClicked) return;
            IsBtnClicked = true;

            // The log entry carries the current Uti as its reference, which may still be null or
            // empty, and always a zero amount.
            var model = new DALVARIOTerminalLogModel
            {
                Reference = Uti,
                Amount = decimal.Zero,
                Title = "BtnCancel_Click",
                Description = "CancelTransactionAsync",
                Status = "CANCEL",
            };

            await _addData.TerminalLogAsync(model);

            // Hidden before any network work so the cashier cannot start a second cancel. When
            // there is no internet connection, the handler stops on the next check with the button
            // still hidden.
            CancelButtonVisibility = Visibility.Collapsed;

            if (!(gf.CheckInternetConnection()))
                return;

            // TerminalId 4 cancels through the Pax API and 5 through the SwitchIo GSA API. Any
            // other id only logs the press and hides the button.
            if (GlobalInfo.CompanyInfo.TerminalId == 4)
            {
                var getIp = MiroTec.Helper.IpHelper.IpScanner.GetTerminalStatus();
                // A non-empty result from the terminal status scan ends the handler before any
                // cancel is sent.
                if (!string.IsNullOrEmpty(getIp)) return;

                var vexelPayApi = new DALVARIOPaxTerminalApi();
                // Without a Uti there is no transaction to look up, so nothing is sent and the
                // button stays hidden.
                if (!string.IsNullOrWhiteSpace(Uti))
                {
                    var cancelTransactionResult = await vexelPayApi.CancelTransactionAsync();
                    // An empty Item2 from the cancel call counts as success. The transaction is
                    // then re-read and only its last status entry is checked. A last statusValue
                    // of 13 sends a second cancel and closes the dialog. Any other value, an empty
                    // list or a null transaction re-shows the cancel button.
                    if (string.IsNullOrWhiteSpace(cancelTransactionResult.Item2))
                    {
                        var getTransaction = await vexelPayApi.GetTransactionAsync(Uti);
                        var getStatus = getTransaction.Item1?.GetStatusesList();
                        if (getStatus != null && getStatus.Count > 0 && getStatus[getStatus.Count - 1].statusValue == 13)
                        {
                            //Triger cancel again.
                            await vexelPayApi.CancelTransactionAsync();
                            DialogHost.IsOpen = false;
                        }
                        else
                        {
                            CancelButtonVisibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        CancelButtonVisibility = Visibility.Visible;
                    }
                }

            }
            else if (GlobalInfo.CompanyInfo.TerminalId == 5)
            {
                var gsaApi = new SwitchIoGsaApi();
                if (!string.IsNullOrWhiteSpace(Uti))
                {
                    // Waits one second before sending the GSA cancel for this Uti.
                    await Task.Delay(1000);
                    var getMessage = await gsaApi.CancelTransactionAsync(Uti);
                    // Only the exact message "Not found" closes the dialog. In every case the
                    // button stays hidden afterwards.
                    if (getMessage.Message == "Not found")
                    {
                        DialogHost.IsOpen = false;
                    }
                    CancelButtonVisibility = Visibility.Collapsed;
                }
            }
            IsBtnClicked = false;
        }
        /// <summary>
        /// Theme brush read once from the application resources when the control is created; the
        /// status colour returns to it for any non-approved status.
        /// </summary>
        private readonly Brush primaryHueMidBrush = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
        private Brush statusColor = (Brush)Application.Current.Resources["PrimaryHueMidBrush"];
        public Brush StatusColor
        {
            get => statusColor;
            set
            {
                statusColor = value;
                OnPropertyChanged("StatusColor");
            }
        }
        private string status;
        public string Status
        {
            get => status;
            set
            {
                // Equal values are ignored, so setting the same approved status twice does not
                // restart the animation.
                if (status != value)
                {
                    status = value;

                    // Exact, case-sensitive match. The animation touches UI elements, so a pool
                    // thread invokes it back on the application dispatcher, and the setter does
                    // not wait for it.
                    if (value == "Transaction Approved")
                    {
                        StatusColor = Brushes.DarkGreen; // Green color
                        Task.Run(() =>
                        {
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                StartCardAnimation();
                            });
                        });
                    }
                    else
                    {
                        StatusColor = primaryHueMidBrush;
                    }

                    OnPropertyChanged("Status");
                }
            }
        }

        private string uti;
        public string Uti
        {
            get => uti;
            set
            {
                uti = value;
                OnPropertyChanged("Uti");
            }
        }

        private string amount;
        public string Amount
        {
            get => amount;
            set
            {
                amount = value;
                OnPropertyChanged("Amount");
            }
        }

        private string transactionType;
        public string TransactionType
        {
            get => transactionType;
            set
            {
                transactionType = value;
                // Only the exact text "SALE" gives green; any other value, including null or
                // "sale", gives red.
                if (value == "SALE")
                {
                    TransactionTypeColor = "Green";
                }
                else
                {
                    TransactionTypeColor = "Red";
                }

                OnPropertyChanged("TransactionType");
            }
        }

        private string transactionTypeColor;
        public string TransactionTypeColor
        {
            get => transactionTypeColor;
            set
            {
                transactionTypeColor = value;
                OnPropertyChanged("TransactionTypeColor");
            }
        }

        private Visibility cancelButtonVisibility;
        public Visibility CancelButtonVisibility
        {
            get => cancelButtonVisibility;
            set
            {
                if (cancelButtonVisibility != value)
                {
                    cancelButtonVisibility = value;
                    OnPropertyChanged("CancelButtonVisibility");
                }
            }
        }

        private Visibility stackPanelCancelAndProgressBarVisibility;
        public Visibility StackPanelCancelAndProgressBarVisibility
        {
            get => stackPanelCancelAndProgressBarVisibility;
            set
            {
                if (stackPanelCancelAndProgressBarVisibility != value)
                {
                    stackPanelCancelAndProgressBarVisibility = value;
                    OnPropertyChanged("StackPanelCancelAndProgressBarVisibility");
                }
            }
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Hides the progress and cancel panel, resets the card to X = 0 and slides it 450 units
        /// right over one second with ease-out. Resetting X and hiding the checkmark first lets a
        /// repeated approval replay from the start.
        /// </summary>
        private void StartCardAnimation()
        {
            StackPanelCancelAndProgressBarVisibility = Visibility.Collapsed;
            CardAnimationContainer.Visibility = Visibility.Visible;
            CardTransform.X = 0;
            Checkmark.Visibility = Visibility.Hidden;
            DALVARIOText.Visibility = Visibility.Hidden;
            var animation = new DoubleAnimation
            {
                From = 0,
                To = 450,
                Duration = TimeSpan.FromSeconds(1),
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
            };
            CardTransform.BeginAnimation(TranslateTransform.XProperty, animation);
            // The timer stops itself on its first tick, so text and checkmark appear once, at 0.5
            // s, while the card is still moving.
            var checkmarkTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(0.5) };
            checkmarkTimer.Tick += (s, args) =>
            {
                DALVARIOText.Visibility = Visibility.Visible;
                Checkmark.Visibility = Visibility.Visible;
                checkmarkTimer.Stop();
            };
            checkmarkTimer.Start();
        }
    }
}
