/*
 * Closes the sales day from a login-protected screen. The user's credentials are checked first,
 * then the configured card terminal is asked for its end-of-day or Z report, and that report is
 * stored against the open reconciliation. Next comes a day-end count of note and coin quantities
 * plus one total per active payment type, then a Z-report event, and finally the view switches to
 * the daily report. SaleEnd_Click is the live path, and the Enter key in the user box also
 * triggers it; SaleEnd_ClickOld writes the count before contacting the terminal. Shared state is
 * read from GlobalInfo (terminal type, user, computer, active payments), and the bound properties
 * notify through PropertyChanged with the control as its own DataContext.
 */
using Newtonsoft.Json;
using Pos_dk.Dankort;
using Pos_dk.Enums;
using Pos_dk.FlatPayApi;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.CashDro;
using Pos_dk.Models.FlatPay;
using Pos_dk.Models.SAFT;
using Pos_dk.Repository;
using Pos_dk.Services.CashDro;
using Pos_dk.Services.DALVARIO;
using Pos_dk.Services.DALVARIO.SwitchIo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.Remoting.Channels;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Verifone.Vim.Api.Common;
using Verifone.Vim.Api.Parameters;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for SaleEndView.xaml
    /// </summary>
    public partial class SaleEndView : UserControl, INotifyPropertyChanged
    {
        readonly AddData _addData;
        readonly GetData _getData;
        readonly UpdateData _updateData;
        readonly GlobalFunctions gf;
        /// <summary>
        /// Filled in the constructor from the language lookup for the "OpenClose" section. It
        /// starts as an empty dictionary, so it is not null before that lookup finishes.
        /// </summary>
        private Dictionary<string, string> messageName;
        private string userName;
        private bool enableInput;
        private decimal startAmount;
        private string sucsessedSatus;
        private string errorSatus;

        public SaleEndView()
        {
            InitializeComponent();

            _addData = new AddData();
            _getData = new GetData();
            _updateData = new UpdateData();
            gf = new GlobalFunctions();
            messageName = new Dictionary<string, string>();

            // Binding to the control itself lets the XAML read the properties below, which raise
            // PropertyChanged on every set.
            this.DataContext = this;

            // The thread only posts the async lambda back to the UI thread through
            // Dispatcher.Invoke. Invoke returns at the lambda's first await, so the constructor
            // finishes while EnableInput is still false and messageName is still empty.
            System.Threading.Thread t = new System.Threading.Thread(() =>
            {
                this.Dispatcher.Invoke(new Action(async () =>
                {
                    // The Status flag of the reconciliation status decides whether input starts
                    // enabled.
                    EnableInput = (await _getData.KasseAfstemningStatusAsync()).Status;
                    messageName = await Helper.Language.GetUserLanguage(this, "OpenClose", "");
                }));
            });
            t.Start();
        }

        #region # bind properties #
        public string UserName
        {
            get { return userName; }
            set { userName = value; RaisePropertyChanged("UserName"); }
        }

        public bool EnableInput
        {
            get { return enableInput; }
            set { enableInput = value; RaisePropertyChanged("EnableInput"); }
        }

        public decimal StartAmount
        {
            get { return startAmount; }
            set { startAmount = value; RaisePropertyChanged("StartAmount"); }
        }

        public string SucsessedSatus
        {
            get { return sucsessedSatus; }
            set { sucsessedSatus = value; RaisePropertyChanged("SucsessedSatus"); }
        }

        public string ErrorSatus
        {
            get { return errorSatus; }
            set { errorSatus = value; RaisePropertyChanged("ErrorSatus"); }
        }
        #endregion

        // Check username og password
        private async Task<bool> CheckUser()
        {
            // Both messages are cleared so a result from an earlier attempt does not stay on
            // screen.
            SucsessedSatus = string.Empty;
            ErrorSatus = string.Empty;
            // A null UserName is sent as an empty string. The password is read straight from the
            // PasswordBox rather than from a bound property.
            var user = await _getData.UserLoginAsync(UserName ?? string.Empty, tbPassword.Password);
            // A null user makes the lifted comparison false, so both a missing user and an Id of 0
            // count as a failed login and set the error text.
            if (user?.Id > 0)
            {
                // The logged-in identity is stored globally; Fuldnavn is later passed to
                // KasseAlEnd when the reconciliation is closed.
                GlobalInfo.Username = user.UserName;
                GlobalInfo.Fuldnavn = user.Name;

                return true;
            }
            else ErrorSatus = "Brugenavn eller password er forkert";

            return false;
        }

        /// <summary>
        /// Older ordering of the day close. The day-end count is written with a card payment of 0
        /// before any terminal is contacted, and the terminal report follows afterwards.
        /// </summary>
        private async void SaleEnd_ClickOld(object sender, RoutedEventArgs e)
        {
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

            if (await CheckUser())
            {
                EnableInput = false;

                KasseAfstemningTableModel kasseOpen = await _getData.KasseAfstemningTableAsync();
                // A reconciliation already marked as counted means the day is closed, so nothing
                // further runs.
                if (kasseOpen.KasseBlevStemet == true) return;


                // Passing 0 makes every payment row in AutomaticDailyReport take its stored total.
                if (!await AutomaticDailyReport(kasseOpen, 0)) return;


                // Cleans active user current sale reference
                GlobalInfo.SaleStartEndIcon = "LockOutline";
                // Unregistering the sale view and removing it from the cache forces a fresh
                // SaleView to be built next time it is opened.
                Messenger.UnregisterUserControl("SaleView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));


                #region # Save Event #
                EventModel eventModel = new EventModel();
                eventModel.EventTypeID = (int)SupportedSAFTEventTypes.Z_report;
                eventModel.EventText = SupportedSAFTEventTypes.Z_report.GetDisplayName();
                // The reconciliation row is read again after the day-end writes, and its
                // KasserapportId becomes the event's TransID.
                KasseAfstemningTableModel kasseAfstemning = await _getData.KasseAfstemningTableAsync();
                eventModel.TransID = kasseAfstemning.KasserapportId;
                await _addData.EventAsync(eventModel);
                #endregion

                // Only the branch that matches the configured terminal type runs; any other
                // terminal value skips the terminal calls entirely.
                if (GlobalInfo.CompanyInfo.TerminalId == (int)SupportedExternalTerminals.Viva)
                {
                    PointWareEkspedient pos = new PointWareEkspedient();
                    // A non-blank reply is shown as the error status, and the close still carries
                    // on.
                    string msg = pos.AdministrationCommand("endofday", GlobalInfo.CompanyInfo.DanPassword);
                    if (!string.IsNullOrWhiteSpace(msg))
                        ErrorSatus = msg;
                }
                else if (GlobalInfo.CompanyInfo.TerminalId == (int)SupportedExternalTerminals.Verifone)
                {
                    try
                    {
                        var parameters = new AdminParameters.Builder();
                        Messenger.Send(parameters
                            .EcrId(GlobalInfo.EcrId)
                            .ServiceIdentification(ServiceIdentificationType.ZREPORT)
                            .Build()
                            ); ;
                    }
                    catch (ArgumentException ee) { ErrorSatus = ee.Message; }
                }
                else if (GlobalInfo.CompanyInfo.TerminalId == (int)SupportedExternalTerminals.FlatPay)
                {
                    try
                    {
                        FlatPayConnectApiClient FlatPay = new FlatPayConnectApiClient();
                        FlatPayConnectXZCancelTransactionRequest param = new FlatPayConnectXZCancelTransactionRequest();
                        param.disableTerminalPrints = false;
                        param.objectType = "zreport";
                        var respond = await FlatPay.XZCancelTransactionAsync(param);
                    }
                    catch (ArgumentException ee) { ErrorSatus = ee.Message; }
                }
                else if (GlobalInfo.CompanyInfo.TerminalId == (int)SupportedExternalTerminals.PaxA920Pro)
                {
                    try
                    {
                        DALVARIOPaxTerminalApi billcom = new DALVARIOPaxTerminalApi();
                        // The print flag is the negation of IsPrintZReportFromTermial. Item1 holds
                        // the report JSON that is stored below.
                        var customerstRecipt = await billcom.GetReportAsync("ZReport", !GlobalInfo.CompanyInfo.IsPrintZReportFromTermial);
                        var gratuityAmount = GlobalFunctions.GetDecimalElementFromJason(customerstRecipt.Item1, "gratuityAmount");
                        // Dividing by 100 turns the report figure into the stored gratuity, for
                        // example 2550 becomes 25.50.
                        gratuityAmount = gratuityAmount / 100;

                        await _updateData.DailyReport_UpdateZereportAsync(kasseAfstemning.KasserapportId, customerstRecipt.Item1, gratuityAmount);

                    }
                    catch (ArgumentException ee) { ErrorSatus = ee.Message; }
                }
                else if (GlobalInfo.CompanyInfo.TerminalId == (int)SupportedExternalTerminals.SwitchIoBK)
                {
                    try
                    {
                        SwitchIoGsaApi billcom = new SwitchIoGsaApi();
                        var zReport = await billcom.GetZReportAsync(!GlobalInfo.CompanyInfo.IsPrintZReportFromTermial);
                        // The whole SwitchIo report is serialized to JSON and stored with a
                        // gratuity of 0.
                        await _updateData.DailyReport_UpdateZereportAsync(kasseAfstemning.KasserapportId, JsonConvert.SerializeObject(zReport), 0);
                    }
                    catch (ArgumentException ee) { ErrorSatus = ee.Message; }
                }

                EnableInput = false;
                Switcher.Switch("Pos_dk.View.Sale.DailyReport");
            }
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        /// <summary>
        /// Current day-close flow: terminal report first, then the day-end count, then cache
        /// cleanup and the Z-report event. TextBox_KeyDown also calls it, with a null sender.
        /// </summary>
        private async void SaleEnd_Click(object sender, RoutedEventArgs e)
        {
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

            if (await CheckUser())
            {
                EnableInput = false;

                KasseAfstemningTableModel kasse = await _getData.KasseAfstemningTableAsync();
                // The progress dialog is closed before returning early so it does not stay open
                // over the screen.
                if (kasse.KasseBlevStemet == true)
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    return;
                }
                // Terminals that produce no stored report (Viva, Verifone, FlatPay) leave these at
                // "" and 0. A caught ArgumentException also leaves them at whatever value they had
                // reached.
                string jsonzReport = "";
                decimal cardPayment = new decimal();

                if (GlobalInfo.CompanyInfo.TerminalId == (int)SupportedExternalTerminals.Viva)
                {
                    PointWareEkspedient pos = new PointWareEkspedient();
                    string msg = pos.AdministrationCommand("endofday", GlobalInfo.CompanyInfo.DanPassword);
                    if (!string.IsNullOrWhiteSpace(msg))
                    {
                        ErrorSatus = msg;
                    }

                }
                else if (GlobalInfo.CompanyInfo.TerminalId == (int)SupportedExternalTerminals.Verifone)
                {
                    try
                    {
                        var parameters = new AdminParameters.Builder();
                        Messenger.Send(parameters
                            .EcrId(GlobalInfo.EcrId)
                            .ServiceIdentification(ServiceIdentificationType.ZREPORT)
                            .Build()
                            ); ;
                    }
                    catch (ArgumentException ee) { ErrorSatus = ee.Message; }

                }
                else if (GlobalInfo.CompanyInfo.TerminalId == (int)SupportedExternalTerminals.FlatPay)
                {
                    try
                    {

                        FlatPayConnectApiClient FlatPay = new FlatPayConnectApiClient();
                        FlatPayConnectXZCancelTransactionRequest param = new FlatPayConnectXZCancelTransactionRequest();
                        param.disableTerminalPrints = false;
                        param.objectType = "zreport";

                        var respond = await FlatPay.XZCancelTransactionAsync(param);
                    }
                    catch (ArgumentException ee) { ErrorSatus = ee.Message; }
                }
                else if (GlobalInfo.CompanyInfo.TerminalId == (int)SupportedExternalTerminals.PaxA920Pro)
                {
                    try
                    {
                       DALVARIOPaxTerminalApi billcom = new DALVARIOPaxTerminalApi();
                        var customerstRecipt = await billcom.GetReportAsync("ZReport",!GlobalInfo.CompanyInfo.IsPrintZReportFromTermial);
                        // Only Item1 of the returned pair is used; it holds the report JSON.
                        jsonzReport =  customerstRecipt.Item1;
                        
                        var gratuityAmount = GlobalFunctions.GetDecimalElementFromJason(jsonzReport, "gratuityAmount");
                        gratuityAmount = gratuityAmount / 100;

                        await _updateData.DailyReport_UpdateZereportAsync(kasse.KasserapportId, jsonzReport, gratuityAmount);

                        // saleAmount is read from the same JSON that was just stored.
                        cardPayment = GlobalFunctions.GetDecimalElementFromJason(jsonzReport, "saleAmount");         
                    }

                    catch (ArgumentException ee) { ErrorSatus = ee.Message; }
                }
                else if (GlobalInfo.CompanyInfo.TerminalId == (int)SupportedExternalTerminals.SwitchIoBK)
                {
                    try
                    {

                        // Cloud-based terminals go through SwitchioSaleService; all others use the
                        // local GSA API client.
                        if (GlobalInfo.VexelPayInfo.IsTerminalCloudBased == true)
                        {
                            var Responsd = await SwitchioSaleService.GetZReportAsync(ct: default);

                            // On failure the terminal's own error text is shown and the method
                            // returns before any day-end record is written. The day stays open, so
                            // the close can be tried again.
                            if (Responsd.Success)
                            {
                                var batchs = Responsd.Result.BatchTotals;
                                // Only BatchTotals is stored as the report JSON, not the whole
                                // result.
                                jsonzReport = JsonConvert.SerializeObject(Responsd.Result.BatchTotals);
                                cardPayment = (decimal)batchs.DebitsAmount;
                                cardPayment += batchs.CreditsCount;
                                await _updateData.DailyReport_UpdateZereportAsync(kasse.KasserapportId, jsonzReport, 0);

                            }
                            else { 
                                this.dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                                var custom = new MessageBoxCustom(Responsd.ErrorMessage, MessageType.Error, MessageButtons.Ok);
                                custom.ShowDialog();
                                return;
                            }
                        }
                        else
                        {
                            SwitchIoGsaApi billcom = new SwitchIoGsaApi();
                            var zReport = await billcom.GetZReportAsync(!GlobalInfo.CompanyInfo.IsPrintZReportFromTermial);

                            // A null report aborts the same way, with a generic message and no
                            // day-end records written.
                            if (zReport != null)
                            {
                                jsonzReport = JsonConvert.SerializeObject(zReport);
                                await _updateData.DailyReport_UpdateZereportAsync(kasse.KasserapportId, jsonzReport, 0);

                                // Card payment is debits minus credits, for example 10000 debits
                                // and 2500 credits give 7500.
                                cardPayment = GlobalFunctions.GetDecimalElementFromJason(jsonzReport, "DebitsAmount");
                                cardPayment -= GlobalFunctions.GetDecimalElementFromJason(jsonzReport, "CreditsAmount");
                            }
                            else
                            {
                                this.dialogBoxSaveProgressBar.DialogHost.IsOpen = false;

                                var custom = new MessageBoxCustom("Error", MessageType.Error, MessageButtons.Ok);
                                custom.ShowDialog();
                                return;
                            }
                        }

                    }
                    catch (ArgumentException ee) { ErrorSatus = ee.Message; }
                }

                cardPayment = cardPayment / 100;
                cardPayment = 0;
                // Because cardPayment is 0 at this point, every payment row written in
                // AutomaticDailyReport uses its stored total. AutomaticDailyReport shows its own
                // error, so a failure here only needs to close the dialog.
                if (!await AutomaticDailyReport(kasse, cardPayment))
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    return;
                }

                // Cleans active user current sale reference
                GlobalInfo.SaleStartEndIcon = "LockOutline";
                // Same cleanup as the older flow; the next visit to SaleView builds a new
                // instance.
                Messenger.UnregisterUserControl("SaleView");

                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));

                #region # Save Event #
                EventModel eventModel = new EventModel();
                eventModel.EventTypeID = (int)SupportedSAFTEventTypes.Z_report;
                eventModel.EventText = SupportedSAFTEventTypes.Z_report.GetDisplayName();
                // The row is re-read after the day-end writes so the event carries the
                // reconciliation's KasserapportId.
                KasseAfstemningTableModel kasseAfstemning = await _getData.KasseAfstemningTableAsync();
                eventModel.TransID = kasseAfstemning.KasserapportId;
                await _addData.EventAsync(eventModel);
                #endregion

                EnableInput = false;
                // This switch is reached only after the count and the event have been written.
                Switcher.Switch("Pos_dk.View.Sale.DailyReport");
            }
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void RaisePropertyChanged(string propertyName)
        {
            // The null check covers the case where nothing has subscribed yet.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void TopGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+L, with either Ctrl key, opens the language editor for the "OpenClose" section
            // of this view.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.L)
                {
                    var language = new LanguageView("OpenClose", "SaleEndView");
                    language.Show();
                }
            }
        }

        /// <summary>
        /// Writes the day-end count and closes the reconciliation. It returns true after announcing
        /// DailyReportCreated. On any exception it logs the error, shows it in a dialog and returns
        /// false, and both callers stop at that point.
        /// </summary>
        private async Task<bool> AutomaticDailyReport(KasseAfstemningTableModel kasseOpen, decimal cardPayment)
        {
            try
            {
                // get Z report data
                List<MoneyModel> money = new List<MoneyModel>();
                List<CashDroPieceItemModel> pieces = new List<CashDroPieceItemModel>();
                
              
                // The null-conditional chain makes a missing company, computer or CashDro setting
                // skip the machine query. A CashMachineId of 0 skips it too.
                if (GlobalInfo.CompanyInfo?.Computer?.CashDro?.CashMachineId > 0)
                {
                    // The machine's DKK piece list replaces the empty list, and it supplies the
                    // recycler counts used below.
                    using (CashDroClientService client = new CashDroClientService())
                        pieces = await client.GetPiecesCurrencyAsync("DKK"); 
                }

                List<MoneyModel> moneyAll = await _getData.MoneyByCountryIdAsync();

                // count is declared outside the loop. An empty pieces list never enters the
                // branch, so every denomination keeps a quantity of 0.
                int count = 0;
                foreach (var item in moneyAll)
                {
                    if (pieces?.Count > 0)
                    {
                        // Denominations are matched by value, and the first match wins. A
                        // denomination the machine does not report gets 0.
                        var piece = pieces.FirstOrDefault(x => x.ValueAmount == item.Value);

                        if (piece != null)
                            count = piece.RecyclerCount;
                        else
                            count = 0;
                    }

                    money.Add(new MoneyModel
                    {
                        Id = item.Id,
                        Name = item.Name.Replace(" ", "").Replace(".", ""),
                        Qty = count,
                        Value = item.Value,
                        IsCoin = item.IsCoin
                    });
                }

                // Order matters here. The day-end update runs first, PengOptalingAsync then
                // creates the count header and returns its id, and KasseAlEnd closes the
                // reconciliation. Every row written after that references endOfDayReportId.
                await _updateData.DailyReportEndAsync();

                int endOfDayReportId = await _addData.PengOptalingAsync();
                await _addData.KasseAlEnd(kasseOpen.KasserapportId, GlobalInfo.UserId, GlobalInfo.Fuldnavn);
                foreach (var item in money)
                {
                    // Denomination rows carry a MoneyId and a PaymentId of 0; payment rows below
                    // do the reverse.
                    PengOptalingMoneyModel peng =
                        new PengOptalingMoneyModel
                        {
                            PengOptalingId = endOfDayReportId,
                            MoneyId = item.Id,
                            Qty = item.Qty,
                            Amount = item.Amount,
                            PaymentId = 0
                        };

                    await _addData.PengOptalingMoneyAsync(peng);
                }

                // Stored payment totals for this reconciliation and this computer, looked up per
                // payment id in the next loop.
                List<PaymentModel> KasseAfstemningPayment =
                    await _getData.KasseAfstemningPaymentAsync(kasseOpen.KasserapportId, GlobalInfo.ComputerId);

                decimal amount = 0;
                // One row is written per active payment, with MoneyId 0 and Qty 1, so the whole
                // amount sits in Amount.
                foreach (var item in GlobalInfo.ActivePayments)
                {
                    // Internal payments with ids 1, 4, 5 or 12 take cardPayment only when it is
                    // non-zero. Otherwise the stored total is used, and a payment with no stored
                    // total gets 0.
                    if (item.IsInternalPayment && (item.Id == 1 ||
                                                   item.Id == 4 ||
                                                   item.Id == 5 ||
                                                   item.Id == 12) && cardPayment != 0)
                    {
                        amount = cardPayment;
                    }
                    else
                        amount = KasseAfstemningPayment.FirstOrDefault(x => x.Id == item.Id)?.Amount ?? 0;

                    var peng = new PengOptalingMoneyModel
                    {
                        PengOptalingId = endOfDayReportId,
                        MoneyId = 0,
                        Qty = 1,
                        Amount = amount,
                        PaymentId = item.Id
                    };

                    await _addData.PengOptalingMoneyAsync(peng);
                }

                // The status is broadcast only after all rows have been written.
                Messenger.Send(SupportedDailyReportStatus.DailyReportCreated);
                return true;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                GlobalInfo.WriteLog("AutomaticDailyReport", "SaleEndView", ex.Message);

                var custom = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                custom.ShowDialog();

                return false;
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter with a non-blank user name acts like the end-of-sale button. An empty password
            // then simply fails in CheckUser.
            if (e.Key == Key.Return && !string.IsNullOrWhiteSpace(UserName))
            {
                SaleEnd_Click(null, new RoutedEventArgs());
            }
        }

        private async void WithdrawCash_Click(object sender, RoutedEventArgs e)
        {
            using (CashDroClientService client = new CashDroClientService())
            {


            }
        }

        /// <summary>
        /// Starts a transfer operation labelled "DAY_CLOSE_TRANSFER" and acknowledges it. It then
        /// waits for that operation and imports it as a TransferToCassette transaction, all within
        /// the same client.
        /// </summary>
        private async void TransferToCassette_Click(object sender, RoutedEventArgs e)
        {
            using (CashDroClientService client = new CashDroClientService())
            {
                var operationId = await client.StartTransferToCassetteAsync("DAY_CLOSE_TRANSFER");
                await client.AcknowledgeOperationAsync(operationId);

                var url = client.GetTransferToCassetteUrl(operationId);
                await client.WaitAndImportAsync(operationId, CashDroTransactionType.TransferToCassette);
            }
        }

        /// <summary>
        /// Sums TotalValue over the DKK pieces the machine reports.
        /// </summary>
        private async void LeaveForTomorrow_Click(object sender, RoutedEventArgs e)
        {
            using (CashDroClientService client = new CashDroClientService())
            {
                var pieces = await client.GetPiecesCurrencyAsync("DKK");
                var forTomorrowAmount = pieces.Sum(x => x.TotalValue);
            }
        }
    }
}
