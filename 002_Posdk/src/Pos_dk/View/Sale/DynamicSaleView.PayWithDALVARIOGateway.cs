/*
 * Runs one card payment through the SwitchIo GSA terminal gateway for the sale shown in the view
 * and turns the outcome into an integer result for the caller. First it reads the last stored
 * terminal transaction record. If that record is still open and no invoice uses its id, it asks
 * the gateway whether that same transaction was already authorized for the same amount; if so, it
 * confirms it and calls SaveInvoice instead of charging again. Otherwise it stores a new terminal
 * transaction record and starts the payment. It then polls status, then result, then confirmation,
 * each against a deadline measured from one start time, and calls SaveInvoice only after
 * confirmation. Steps write terminal log entries, and the payment dialog's Status text follows the
 * gateway state.
 */
using System;
using System.ComponentModel;
using System.Data.OleDb;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.SwitchIo;
using Pos_dk.Repository;
using Pos_dk.Services;
using Pos_dk.Services.DALVARIO.SwitchIo;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using Pos_dk.Models.VexelPay;
using Newtonsoft.Json.Serialization;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for DynamicSaleView.xaml
    /// </summary>
    public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the value from SaveInvoice on approval; -1 for a failed start, a gateway status
        /// of 400 or more, or a decline code; -2 when StartTransactionAsync returns 0; and 0 on
        /// paths that call StopSale. The argument i is appended to the id, so each new i gives a
        /// new transactionId for the same ApplicationId and invoiceDate.
        /// </summary>
        private async Task<int> PayWithDALVARIOGateway(int i)
        {
            //-1:error, -2: error but inform customer
            int result = 0;

            SwitchIoGsaApi switchIo = new SwitchIoGsaApi();
            // Converts the amount to whole hundredths for the gateway and drops the sign: -12.5
            // becomes "12.50", then "1250", then 1250. Both separators are stripped, so either
            // decimal separator of the current culture works.
            int TotalCard = TryParse.ReturnIntFromText(System.Math.Abs(DankortProperty).ToString("0.00").Replace(",", "").Replace(".", ""));
            string transactionId = GlobalInfo.ComputerDal.ApplicationId + "-" + invoiceDate + "-" + i;
            if (string.IsNullOrWhiteSpace(transactionId))
            {
                StopSale("");
                return result;
            }
            // Opens and resets the payment dialog through the control's Dispatcher before any
            // gateway call is made.
            Dispatcher.Invoke(() => ShowXmodalCustomerferShow());

            TerminalTransactionModel currentTerminalTransaction;
            currentTerminalTransaction = await _getData.TerminalTransactionLastAsync();
            // A missing record, an id of 0, or a status that marks a finished, cancelled, declined
            // or failed attempt means there is nothing to resume, so a new record is stored for
            // this transactionId.
            if (currentTerminalTransaction == null || currentTerminalTransaction.Id == 0 ||
                currentTerminalTransaction.Status.StartsWith("40") ||
                (currentTerminalTransaction.Status == "") ||
                (currentTerminalTransaction.Status=="OK") ||
                currentTerminalTransaction.Status.Contains("Not found") ||
                currentTerminalTransaction.Status.Contains("CANCEL") ||
                (currentTerminalTransaction.Status == "Not confirmed") ||
                (currentTerminalTransaction.Status == "NoCardTimeout") ||
                (currentTerminalTransaction.Status == "READING_CARD_FAILED") ||
                (currentTerminalTransaction.Status == "DeclinedGeneral") ||
                (currentTerminalTransaction.Status.StartsWith("Declined")))
            {
                currentTerminalTransaction = await _addData.TerminalTransactionAsync(transactionId, DankortProperty); //none or ended currentTerminalTransaction
            }


            else//has currentTerminalTransaction
            {
                // he has proceeded device terminal
                if (!await _getData.TerminalTransactionIsTransactionIdSoldAsync(currentTerminalTransaction.TransactionId))//not sold yet
                {//not exist Invoice
                    // An open record whose id no invoice uses yet is resumed only when the
                    // gateway's last authorized transaction has the same id and the same amount in
                    // hundredths.
                    SwitchIoGsaApi.TransactionResultResponseModel transactionResultTemp = await switchIo.GetLastAuthorizedTransactionAsync();
                    if (!string.IsNullOrWhiteSpace(transactionResultTemp.TransactionId) //try to load Transaction
                        && (currentTerminalTransaction.TransactionId == transactionResultTemp.TransactionId) //Same TransactionId
                        && (transactionResultTemp.Amount == TotalCard))//Same Amount
                    {
                        SwitchIoGsaApi.TransactionResultResponseModel transactionResult = await switchIo.GetTransactionResultAsync(currentTerminalTransaction.TransactionId); //Exist Same TransactionId

                        if (transactionResult.ResponseCode == "OK")
                        {
                            SwitchIoGsaApi.SwitchIoGsaConfirmatinResponse confirmationResult = await switchIo.ConfirmTransactionAsync(currentTerminalTransaction.TransactionId, true);
                            // Approved and confirmed, so the invoice is saved from the earlier
                            // transaction and the method returns here without starting a new
                            // payment.
                            if (confirmationResult.isConfirmed == true)
                            {
                                vexelPayDialogBox.Status = "Transaction Approved";
                                result = await SaveInvoice(false, JsonConvert.SerializeObject(transactionResult), transactionResult.Conto, transactionResult.TransactionId, "");
                                // Surcharge and tip are divided by 100, the same hundredths scale
                                // as Amount, before they go into the daily report.
                                _ = await _updateData.DailyReportTipsAndSurchargeAsync(transactionResult.Surcharge / 100, transactionResult.TipAmount / 100);

                                await _updateData.TerminalTransactionAsync(currentTerminalTransaction.Id, transactionResult.ResponseCode);

                                await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel { Reference = currentTerminalTransaction.TransactionId, Amount = TotalCard / 100m, Title = "PayWithDALVARIOGateway", Description = "ConfirmTransactionAsync", Status = "Last transaction" });
                                return result;
                            }
                        }
                        transactionResult = null; // invoke another transaction
                    }
                }
                // Every case that did not return above, including a record whose id is already
                // sold, gets a fresh record before the new payment starts.
                currentTerminalTransaction = await _addData.TerminalTransactionAsync(transactionId, DankortProperty);
            }

            SwitchIoGsaApi.SwitchIoGsaPaymentData paymentData = new SwitchIoGsaApi.SwitchIoGsaPaymentData
            {
                Amount = TotalCard,
                TransactionId = transactionId
            };

            // A negative DankortProperty marks the payment as a refund. The returned status picks
            // the branch below: 200 starts polling, 0 gives -2, and any other value gives -1.
            var paymentStartStatus = await switchIo.StartTransactionAsync(paymentData, DankortProperty < 0);

            await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel { Reference = transactionId, Amount = TotalCard / 100m, Title = "PayWithDALVARIOGateway", Description = "StartTransactionAsync", Status = paymentStartStatus.ToString() });
            // All deadlines below are measured from this one start time, so the result and
            // confirmation loops share whatever time is left, up to three minutes in all.
            DateTime start = DateTime.Now;
            if (paymentStartStatus == 200)
            {
                string temp = "";
                // Polls every 500 ms for up to two minutes until the status is Finished. A log
                // entry is written only when the status text changes, so a long wait leaves one
                // entry per state.
                while (DateTime.Now - start < System.TimeSpan.FromMinutes(2))
                {
                    SwitchIoGsaApi.SwitchIoStatusResponseModel statusProceed = await switchIo.GetTransactionStatusAsync(transactionId);
                    if (temp != statusProceed.Status)
                    {
                        temp = statusProceed.Status;
                        await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel { Reference = transactionId, Amount = TotalCard / 100m, Title = "PayWithDALVARIOGateway", Description = "GetTransactionStatusAsync", Status = temp });
                    }
                    vexelPayDialogBox.Status = statusProceed.Status;
                    if (statusProceed.Status == "Finished") break;
                    else
                    {
                        // A gateway status code of 400 or more ends the attempt. The record is
                        // marked with "code-status", and -1 is returned after a two second pause.
                        if (statusProceed.StatusCode >= 400)
                        {
                            await _updateData.TerminalTransactionAsync(currentTerminalTransaction.Id, $"{statusProceed.StatusCode}-{statusProceed.Status}");
                            await Task.Delay(2000);
                            return -1;
                        }
                        await Task.Delay(500);
                        statusProceed = null;
                    }
                }

                // The loop can also end by timeout without reaching Finished; the result is
                // fetched in either case.
                SwitchIoGsaApi.TransactionResultResponseModel transactionResult = await switchIo.GetTransactionResultAsync(transactionId);
                string oldStatus = transactionResult.TransactionId;

                await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel { Reference = transactionId, Amount = TotalCard / 100m, Title = "PayWithDALVARIOGateway", Description = "GetTransactionResultAsync", Status = transactionResult.ResponseCode });

                // An empty TransactionId means the result is not ready yet, so it is fetched again
                // every 500 ms until three minutes after start.
                while (string.IsNullOrWhiteSpace(transactionResult.TransactionId) && DateTime.Now - start < System.TimeSpan.FromMinutes(3))
                {
                    transactionResult = await switchIo.GetTransactionResultAsync(transactionId);
                    if (oldStatus != transactionResult.TransactionId)
                    {
                        oldStatus = transactionResult.TransactionId;
                        await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel { Reference = transactionId, Amount = TotalCard / 100m, Title = "PayWithDALVARIOGateway", Description = "GetTransactionResultAsync", Status = transactionResult.ResponseCode });
                    }
                    await Task.Delay(500);
                }
                vexelPayDialogBox.Status = transactionResult?.ResponseCode ?? "";
                if (transactionResult?.ResponseCode == "OK")
                {
                    var confirmationResult = await switchIo.ConfirmTransactionAsync(transactionId, true);
                    string oldStatus2 = confirmationResult?.isConfirmed.ToString() ?? "confirmationResult is null";

                    await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel { Reference = transactionId, Amount = TotalCard / 100m, Title = "PayWithDALVARIOGateway", Description = "ConfirmTransactionAsync", Status = oldStatus2 });
                    string s = "";
                    // A null confirmation is retried every 500 ms until three minutes after start.
                    // A non-null answer stops the loop at once, even when isConfirmed is false.
                    while (confirmationResult == null && DateTime.Now - start < System.TimeSpan.FromMinutes(3)) //customer did not tab  in Triger
                    {
                        confirmationResult = await switchIo.ConfirmTransactionAsync(transactionId, true);
                        await Task.Delay(500);
                        s = confirmationResult?.isConfirmed.ToString() ?? "confirmationResult is null";

                        if (oldStatus2 != s)
                        {
                            oldStatus2 = s;
                            await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel { Reference = transactionId, Amount = TotalCard / 100m, Title = "PayWithDALVARIOGateway", Description = "ConfirmTransactionAsync", Status = oldStatus2 });
                        }
                    }
                    if (confirmationResult != null && confirmationResult.isConfirmed)
                    {
                        vexelPayDialogBox.Status = "Transaction Approved";
                        // Unlike the resumed path, this path also serializes the start request's
                        // paymentData into the invoice.
                        result = await SaveInvoice(false, JsonConvert.SerializeObject(transactionResult), transactionResult.Conto, transactionResult.TransactionId, JsonConvert.SerializeObject(paymentData));
                        _ = await _updateData.DailyReportTipsAndSurchargeAsync(transactionResult.Surcharge / 100, transactionResult.TipAmount / 100);

                        await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel { Reference = transactionId, Amount = TotalCard / 100m, Title = "PayWithDALVARIOGateway", Description = "GetTransactionResultAsync", Status = "Transaction Approved" });
                    }
                    else
                    {
                        // A confirmation that stayed null or came back false stops the sale, with
                        // the isConfirmed text or "StopSale" as the reason.
                        StopSale(confirmationResult?.isConfirmed.ToString() ?? "StopSale");
                        await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel { Reference = transactionId, Amount = TotalCard / 100m, Title = "PayWithDALVARIOGateway", Description = "GetTransactionResultAsync", Status = confirmationResult?.isConfirmed.ToString() ?? "StopSale" });
                    }
                    confirmationResult = null;
                }
                else
                {
                    // Decline, card-reading and no-card-timeout codes give -1 after a one second
                    // pause. Any other code stops the sale and leaves result at 0.
                    if ((transactionResult?.ResponseCode == "NoCardTimeout") ||
                        (transactionResult?.ResponseCode == "READING_CARD_FAILED") ||
                        (transactionResult?.ResponseCode == "DeclinedGeneral") ||
                        (transactionResult?.ResponseCode == "EMV_DENIAL")
                        || (transactionResult?.ResponseCode.StartsWith("Declined") ?? false))
                    {
                        result = -1;
                        await Task.Delay(1000);
                    }
                    else
                    {
                        StopSale(transactionResult?.ResponseCode ?? "ResponseCode not 200");
                    }
                    await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel { Reference = transactionId, Amount = TotalCard / 100m, Title = "PayWithDALVARIOGateway", Description = "GetTransactionResultAsync", Status = transactionResult.ResponseCode });
                }
                // The record keeps the final response code. Codes in the status check at the top,
                // such as OK or any Declined code, let the next call start fresh instead of
                // resuming this record.
                await _updateData.TerminalTransactionAsync(currentTerminalTransaction.Id, transactionResult.ResponseCode);
            }
            else if (paymentStartStatus == 0)
            {
                result = -2;
            }
            else
            {
                result = -1;
                await Task.Delay(2000);
            }
            return result;
        }

        /// <summary>
        /// Resets the payment dialog for a new attempt: start text, cancel button and progress bar
        /// shown, card animation hidden, dialog opened, IsBtnClicked cleared. A positive amount
        /// shows SALE, zero or negative shows REFUND, and the amount is formatted with two
        /// decimals.
        /// </summary>
        private void ShowXmodalCustomerferShow()
        {
            vexelPayDialogBox.Status = "Start transaction...";
            vexelPayDialogBox.StackPanelCancelAndProgressBarVisibility = Visibility.Visible;
            vexelPayDialogBox.CardAnimationContainer.Visibility = Visibility.Collapsed;
            vexelPayDialogBox.DialogHost.IsOpen = true;
            vexelPayDialogBox.IsBtnClicked = false;
            vexelPayDialogBox.TransactionType = DankortProperty > 0 ? "SALE" : "REFUND";
            vexelPayDialogBox.Amount = DankortProperty.ToString("N2");
        }
    }
}
