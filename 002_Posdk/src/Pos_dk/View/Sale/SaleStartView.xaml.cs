/*
 * Opens a sales shift on the point of sale: the user logs in, enters a starting cash amount, and
 * the view records a daily-report start and switches to the sale view. The constructor shows the
 * CashDro panel only when a cash machine id is configured, loads the reconciliation status and
 * language texts, and fills the start amount in the background. When a CashDro machine is present,
 * InsertCash_Click starts an income operation and polls its status. InsertCashConfirm_Click
 * finalizes that same operation through the shared _incomeOperationId, and setting that id to 0
 * ends the polling loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Pos_dk.Common.MessengerClasses;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.CashDro;
using Pos_dk.Repository;
using Pos_dk.Services.CashDro;

namespace Pos_dk.View.Sale
{
    public partial class SaleStartView : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private readonly GetData _getData;
        private readonly AddData _addData;
        /// <summary>
        /// Language texts looked up by key ("m1", "m2"); the dictionary stays empty until the
        /// constructor's asynchronous load finishes, so those lookups need that load to have
        /// completed.
        /// </summary>
        private Dictionary<string, string> messageName;

        private string userName;
        private string startAmount;
        private string sucsessedSatus;
        private string errorSatus;
        private bool enableInput = true;
        /// <summary>
        /// Id of the CashDro income operation in progress, or 0 when none; InsertCash_Click writes
        /// it and polls while it is positive, and InsertCashConfirm_Click finalizes it and resets
        /// it.
        /// </summary>
        private long _incomeOperationId;

        public SaleStartView()
        {
            InitializeComponent();
            _getData = new GetData();
            _addData = new AddData();

            // With the null-conditional chain, a missing company, computer or CashDro entry
            // compares as false, so the panel is collapsed.
            if (GlobalInfo.CompanyInfo?.Computer?.CashDro?.CashMachineId > 0)
            {
                stackPanelCashDro.Visibility = Visibility.Visible;
            }
            else
            {
                stackPanelCashDro.Visibility = Visibility.Collapsed;
            }

            messageName = new Dictionary<string, string>();

            // The thread only hands the work to the UI dispatcher; inputs are disabled when the
            // reconciliation status is true.
            Thread thread = new Thread(() =>
            {
                Dispatcher.Invoke(new Action(async () =>
                {
                    KasseAfstemningTableModel kasseAfstemning = await _getData.KasseAfstemningStatusAsync();
                    EnableInput = !kasseAfstemning.Status;
                    messageName = await Helper.Language.GetUserLanguage(this, "OpenClose", "");
                }));
            });
            thread.Start();

            // Not awaited: the start amount is filled in whenever GetStartAmount finishes,
            // possibly after the view is shown.
            GetStartAmount();
            DataContext = this;
        }

        public string UserName { get => userName; set { userName = value; RaisePropertyChanged("UserName"); } }
        /// <summary>
        /// The stored text is whatever TryParse.AcceptDecimal returns for the previous and new
        /// text, not the raw typed value.
        /// </summary>
        public string StartAmount { get { return startAmount; } set { startAmount = TryParse.AcceptDecimal(startAmount, value); RaisePropertyChanged("StartAmount"); } }
        public decimal StartAmountDecimal { get { return TryParse.ReturnDecimalFromText(StartAmount); } }
        public string SucsessedSatus { get => sucsessedSatus; set { sucsessedSatus = value; RaisePropertyChanged("SucsessedSatus"); } }
        public string ErrorSatus { get => errorSatus; set { errorSatus = value; RaisePropertyChanged("ErrorSatus"); } }
        public bool EnableInput { get => enableInput; set { enableInput = value; RaisePropertyChanged("EnableInput"); } }

        /// <summary>
        /// Returns true only if every character is a digit; an empty string yields true, while a
        /// sign or decimal separator yields false.
        /// </summary>
        private static bool AreAllValidNumericChars(string str)
        {
            bool ret = true;
            foreach (char c in str.ToCharArray())
            {
                ret &= char.IsDigit(c);
            }
            return ret;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private async Task GetStartAmount()
        {
            int counter = 0;

            // Polls once per second, up to 10 times, until company, computer and connection string
            // look loaded, then continues anyway; a null Computer makes the Id comparison false
            // and does not hold the loop.
            while ((GlobalInfo.CompanyInfo == null || GlobalInfo.CompanyInfo.Id < 1 || GlobalInfo.CompanyInfo?.Computer?.Id < 1 || string.IsNullOrWhiteSpace(GlobalInfo.ConnectionString)) && counter < 10)
            {                
                await Task.Delay(1000);
                counter++;
            }

            // A start amount configured on the computer takes priority; otherwise the amount comes
            // from the daily report data.
            if (GlobalInfo.CompanyInfo?.Computer?.StartAmount > 0)
            {
                StartAmount = TryParse.NumberFormat(GlobalInfo.CompanyInfo.Computer.StartAmount);
            }
            else
            {
                decimal amount = await _getData.DailyReportStartAmountOnStartSaleAsync();
                StartAmount = TryParse.NumberFormat(amount);
            }
        }

        private void TopGrid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+L opens the language editor for the "OpenClose" texts of this view.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.L)
                {
                    LanguageView languageView = new LanguageView("OpenClose", "SaleStartView");
                    languageView.Show();
                }
            }
        }

        private async void SaleStart_Click(object sender, RoutedEventArgs e)
        {
            DateTime dt_now = await _getData.DataBaseGetDateTimeNowAsync();

            // The time comes from the database; during the minute 23:59 the start is refused and
            // the user is asked to retry a minute later.
            if (dt_now.Hour == 23 && dt_now.Minute == 59)
            {
                MessageBoxCustom messageBox = new MessageBoxCustom($"Klokken er nu 23:59{Environment.NewLine}Vent venligst et minut og prøv igen", MessageType.Info, MessageButtons.Ok);
                messageBox.ShowDialog();
                return;
            }

            if (await CheckUser())
            {
                // Zero is accepted as a start amount; only a negative value shows message "m1".
                if (StartAmountDecimal >= 0)
                {
                    try
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

                        try
                        {
                            int counter = 0;

                            // Re-reads the reconciliation table once per second until
                            // KasseBlevStemet is true; after more than 60 retries it closes the
                            // dialog and returns without a message, which also skips the
                            // SaleEndView cleanup below.
                            KasseAfstemningTableModel kasseAfstemning = await _getData.KasseAfstemningTableAsync();
                            while (kasseAfstemning.KasseBlevStemet == false)
                            {
                                await Task.Delay(1000);
                                counter++;

                                if (counter > 60)
                                {
                                    dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                                    return;
                                }                                    

                                kasseAfstemning = await _getData.KasseAfstemningTableAsync();
                            }
                        }
                        catch (Exception)
                        {
                            // Rethrowing sends any failure to the outer catch, which logs it and
                            // shows it in ErrorSatus.
                            throw;
                        }     

                        // Inputs stay disabled while the start is inserted; they are re-enabled
                        // only when the insert returns a non-positive id, so after an exception
                        // they remain disabled.
                        EnableInput = false;

                        // Uses GlobalInfo.Fuldnavn, which CheckUser has just set from the
                        // logged-in user.
                        long insertId = await _addData.DailyReoprtStart(GlobalInfo.UserId, GlobalInfo.Fuldnavn, StartAmountDecimal);

                        if (insertId > 0)
                        {
                            GlobalInfo.SaleStartEndIcon = "LockOpenVariantOutline";

                            Switcher.Switch("Pos_dk.View.Sale.DynamicSaleView");

                            // Clears the login and amount fields so the view shows no old values
                            // if it is shown again.
                            UserName = string.Empty;
                            tbPassword.Password = string.Empty;
                            StartAmount = string.Empty;

                            Messenger.Send(new UpdateStartAmountMessage());
                        }
                        else
                        {
                            EnableInput = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("SaleStart_Click", "SaleStartView", ex.Message);
                        ErrorSatus = ex.ToString();
                    }
                }
                else
                {
                    ErrorSatus = messageName["m1"];
                }

                // Runs after every path that passes CheckUser except the reconciliation timeout,
                // dropping the SaleEndView registration and cached instance so that view is built
                // again.
                Messenger.UnregisterUserControl("SaleEndView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleEndView"));
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
        }

        /// <summary>
        /// Clears both status texts, then logs in with the entered name (null becomes empty) and
        /// password; a user with a positive Id updates the global user name and full name, anything
        /// else shows message "m2".
        /// </summary>
        private async Task<bool> CheckUser()
        {
            SucsessedSatus = string.Empty;
            ErrorSatus = string.Empty;

            UserModel userModel = await _getData.UserLoginAsync((UserName ?? string.Empty), tbPassword.Password);

            if (userModel?.Id > 0)
            {
                GlobalInfo.Username = userModel.UserName;
                GlobalInfo.Fuldnavn = userModel.Name;
                return true;
            }
            else
            {
                ErrorSatus = messageName["m2"];
                return false;
            }
        }

        private void Textbox_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private async void InsertCash_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var client = new CashDroClientService())
                {
                    // Starts an "OPEN_SHIFT" income operation and acknowledges it; if the returned
                    // id is not positive, the polling loop below never runs.
                    long id = await client.StartIncomeAsync("OPEN_SHIFT");
                    _incomeOperationId = id;

                    await client.AcknowledgeOperationAsync(_incomeOperationId);

                    // Status-loop:
                    while (_incomeOperationId > 0)
                    {
                        var status = await client.AskOperationAsync(_incomeOperationId);

                        Dispatcher.Invoke(() =>
                        {
                            SucsessedSatus = status.State.ToString() + "  " + status.TotalIn.ToString("0.00");
                        });

                        await Task.Delay(2000);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBoxCustom messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }
        }

        private async void InsertCashConfirm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

                using (var client = new CashDroClientService())
                {
                    // Without a started operation there is nothing to finalize, so the dialog is
                    // closed and nothing else happens.
                    if (_incomeOperationId < 1)
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                        return;
                    }

                    // Finalize (indsæt)
                    await client.FinalizeOperationAsync(_incomeOperationId);

                    // Vent til operationen er afsluttet
                    CashDroOperationStatus finalStatus;
                    // Checks the operation every 500 ms until the machine reports Finished; the
                    // delay follows each check, including the last.
                    do
                    {
                        finalStatus = await client.AskOperationAsync(_incomeOperationId);
                        await Task.Delay(500);
                    }
                    while (finalStatus.State != CashDroOperationState.Finished);

                    // Marker som importeret, så den ikke dukker op igen
                    await client.SetOperationImportedAsync(_incomeOperationId);

                    SucsessedSatus = $"Saved in machine: {finalStatus.TotalIn:0.00} DKK";

                    // Resetting the id ends the status loop in InsertCash_Click.
                    _incomeOperationId = 0;
                }

                using (var client = new CashDroClientService())
                {
                    // The start amount becomes the sum of TotalValue over all DKK pieces the
                    // machine reports, which is its whole DKK content rather than only the amount
                    // just inserted; it passes through the StartAmount setter.
                    List<CashDroPieceItemModel> piecesCurrency = await client.GetPiecesCurrencyAsync("DKK");
                    StartAmount = piecesCurrency
                        .Sum(x => x.TotalValue)
                        .ToString();
                }
            }
            catch (Exception ex)
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                MessageBoxCustom messageBox = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
            }

            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        private void InsertCashCancel_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
