/*
 * Recovers card payments from a DALVARIO PAX terminal when a transaction's outcome is unknown, and
 * saves the sale through SaveInvoice when the payment is found. BlackBox checks the terminal and
 * cancels a pending transaction if it can. It then tries the terminal's X report totals, its last
 * transaction history, and a cloud API, each only when a named function is enabled in
 * GlobalInfo.FunctionsList. Each check returns CurrentAmountAreSaved once it has saved the sale,
 * and otherwise PostNewTransaction, Retry or StopSale. PayWithDALVARIOFromCloud repeats the cloud
 * check for about a minute. Other helpers store a forced divers receipt, test internet and
 * terminal status, compare the sale lines with a stored failed transaction, and close all payment
 * dialogs.
 */
using Dapper;
using DocumentFormat.OpenXml.Drawing;
using MiroTec.Helper.IpHelper;

using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using PdfSharp.Pdf;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.VexelPay;
using Pos_dk.Repository;
using Pos_dk.Services.Print;
using Pos_dk.Services.DALVARIO;

using Pos_dk.View.Terminals;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using System.Web.UI.WebControls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Caliburn.Micro;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for DynamicSaleView.xaml
    /// </summary>
    public partial class DynamicSaleView : UserControl
    {
        /// <summary>
        /// The method waits one second before doing anything. A terminal status of empty text
        /// counts as reachable: a cancel without an error returns PostNewTransaction after three
        /// seconds, and a failed cancel moves on to the X report and then the history check. A
        /// non-empty status is shown and both checks are skipped. The cloud check runs in either
        /// case if a TerminalCPId is set. Results other than CurrentAmountAreSaved are not passed
        /// on, so the method ends with PostNewTransaction, also after an exception. It returns
        /// StopSale only when the cloud check finds no internet.
        /// </summary>
        private async Task<SupportedXReportAndHistoryResult> BlackBox(Pos_dk.Models.VexelPay.VexelPayTransactionRequestModel request)
        {
            DALVARIOPaxTerminalApi vexelPayApi = new DALVARIOPaxTerminalApi();


            SupportedXReportAndHistoryResult mvpStatus = SupportedXReportAndHistoryResult.StopSale;
            await Task.Delay(1000);
            try
            {

                // Non-empty status text is treated as a connection problem and shown to the user.
                string status = IpScanner.GetTerminalStatus();
                if (string.IsNullOrWhiteSpace(status))
                {

                    // A cancel that reports no error lets the caller post a fresh transaction, so
                    // the recovery checks are skipped.
                    var cencel = await vexelPayApi.CancelTransactionAsync();
                    if (string.IsNullOrWhiteSpace(cencel.errorMessage))
                    {
                        await Task.Delay(3000);
                        return SupportedXReportAndHistoryResult.PostNewTransaction;
                    }


                    if (GlobalInfo.FunctionsList.Any(x => x.Name == "DALVARIOPaxTerminalCheckXReport"))
                    {
                        mvpStatus = await SaveInvoiceFromXReport(request);
                        if (mvpStatus == SupportedXReportAndHistoryResult.CurrentAmountAreSaved)
                            return mvpStatus;
                    }


                    if (GlobalInfo.FunctionsList.Any(x => x.Name == "DALVARIOPaxTerminalCheckHistory"))
                    {
                        mvpStatus = await SaveInvoiceFromHistory(request); ;
                        if (mvpStatus == SupportedXReportAndHistoryResult.CurrentAmountAreSaved)
                            return mvpStatus;
                    }
                }
                else
                {
                    vexelPayDialogBox.Status = status + ", try connecting again..._";
                }

                if (!string.IsNullOrWhiteSpace(GlobalInfo.VexelPayInfo.TerminalCPId))
                {
                    if (GlobalInfo.FunctionsList.Any(x => x.Name == "DALVARIOPaxTerminalCheckCloud"))
                    {
                        // Without internet, the sale is stopped, the event is logged, and StopSale
                        // is returned to the caller.
                        if (!gf.CheckInternetConnection())
                        {
                            vexelPayDialogBox.Status = "No Internet!";
                            StopSale();
                            await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel()
                            {
                                Reference = request.reference,
                                Amount = 0,
                                Title = "BlackBox",
                                Description = "StopSale",
                                Status = "No internet or Terminal not Avaiable"
                            });
                            return SupportedXReportAndHistoryResult.StopSale;
                        }

                        mvpStatus = await SaveInvoiceFromCloud(request);
                        if (mvpStatus == SupportedXReportAndHistoryResult.CurrentAmountAreSaved)
                            return mvpStatus;
                    }
                }



            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BlackBox", "DynamicSaleView", ex.Message);

                await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel()
                {
                    Reference = request.reference,
                    Amount = 0,
                    Title = "BlackBox",
                    Description = ex.Message,
                    Status = "Exception"
                });
            }

            return SupportedXReportAndHistoryResult.PostNewTransaction;
        }
        /// <summary>
        /// The method compares the terminal's X report net card total with the card payments
        /// already recorded today on this computer plus the current card amount. When they are
        /// equal, the current amount is taken as paid and the sale is saved. A null report returns
        /// PostNewTransaction, as do an empty report, a mismatch and any exception.
        /// </summary>
        private async Task<SupportedXReportAndHistoryResult> SaveInvoiceFromXReport(Pos_dk.Models.VexelPay.VexelPayTransactionRequestModel request)
        {
            int cent = 100;
            try
            {
                vexelPayDialogBox.Status = "First Control...";
                DALVARIOPaxTerminalApi vexelPayApi = new DALVARIOPaxTerminalApi();
                var xReportResult = await vexelPayApi.GetReportAsync("XReport", true);
                var xReport = xReportResult.report;
                var errorMessage = xReportResult.errorMessage;

                await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel()
                {
                    Reference = request.reference,
                    Amount = 0,
                    Title = "SaveInvoiceFromXReport",
                    Description = xReport != null ? JsonConvert.SerializeObject(xReport) : errorMessage,
                    Status = "Start XReport"
                });

                if (!string.IsNullOrWhiteSpace(errorMessage))
                {
                    vexelPayDialogBox.Status = errorMessage;
                }

                if (xReport is null)
                {
                    return SupportedXReportAndHistoryResult.PostNewTransaction;
                }

                if (!string.IsNullOrWhiteSpace(xReport))
                {
                    VexelPayZXReportModel xReportModel = JsonConvert.DeserializeObject<VexelPayZXReportModel>(xReport);
                    // The recorded card total comes from one payment id per country: 1 for
                    // Denmark, 12 for Sweden and 4 for Germany. For any other country it stays 0.
                    List<PaymentModel> list = await _getData.KasseAfstemningPaymentAsync(0, GlobalInfo.ComputerId, DateTime.Now);
                    int countryId = GlobalInfo.CompanyInfo.CountryId;
                    decimal totalNets = 0;
                    if (countryId == (int)SupportedCountries.Denmark)
                    {
                        totalNets = list.FirstOrDefault((PaymentModel x) => x.Id == 1).Amount;
                    }
                    else if (countryId == (int)SupportedCountries.Sweden)
                    {
                        totalNets = list.FirstOrDefault((PaymentModel x) => x.Id == 12).Amount;

                    }
                    else if (countryId == (int)SupportedCountries.Germany)
                    {
                        totalNets = list.FirstOrDefault((PaymentModel x) => x.Id == 4).Amount;
                    }
                    // The report amounts are in cents. For example, a sale amount of 15000 minus a
                    // refund amount of 2000 gives 130.00, which matches recorded payments of
                    // 100.00 plus a current card amount of 30.00. A null report model makes the
                    // comparison false.
                    if (((xReportModel?.saleAmount - xReportModel?.refundAmount) / (decimal)cent) ==
                        (totalNets + DankortProperty)
                       )
                    {


                        vexelPayDialogBox.Status = "Transaction Approved";
                        await SaveInvoice(kredit: false,
                                          dankortInfo: JsonConvert.SerializeObject(request),
                                          cardScheme: "MasterCard",
                                          paymentGuId: request.reference,
                                          cardTerminalRequest: "XReport");

                        await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel()
                        {
                            Reference = request.reference,
                            Amount = Convert.ToDecimal(request.amountTrans) / 100,
                            Title = "SaveInvoiceFromXReport",
                            Description = JsonConvert.SerializeObject(request),
                            Status = "XReport Done"
                        });

                        return SupportedXReportAndHistoryResult.CurrentAmountAreSaved;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SaveInvoiceFromXReport", "DynamicSaleView", ex.Message);
                await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel()
                {
                    Amount = 0,
                    Title = "SaveInvoiceFromXReport",
                    Description = ex.Message,
                    Status = "Exception"
                });
            }

            return SupportedXReportAndHistoryResult.PostNewTransaction;
        }
        /// <summary>
        /// The method reads the terminal's last transaction and saves the sale if that transaction
        /// is approved for exactly the current card amount and its receipt number is not already
        /// stored. A null history or an exception returns Retry. Everything else that does not save
        /// returns PostNewTransaction, and most of those paths hide the cancel button and progress
        /// bar first.
        /// </summary>
        private async Task<SupportedXReportAndHistoryResult> SaveInvoiceFromHistory(VexelPayTransactionRequestModel request)
        {
            try
            {
                vexelPayDialogBox.Status = "Second Control...";
                // The card amount becomes whole cents by formatting it with two decimals and
                // stripping the separators. For example, 123.45 becomes "123.45", then "12345",
                // then 12345. The sign is dropped, so refunds match by size only.
                int amountTrans = TryParse.ReturnIntFromText(Math.Abs(DankortProperty).ToString("0.00").Replace(",", "").Replace(".", ""));
                DALVARIOPaxTerminalApi vexelPayApi = new DALVARIOPaxTerminalApi();
                var lastHistory = await vexelPayApi.GetLastHistoryAsync(true);

                await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel()
                {
                    Reference = request.reference,
                    Amount = 0,
                    Title = "SaveInvoiceFromHistory",
                    Description = lastHistory.history != null ? JsonConvert.SerializeObject(lastHistory.history) : lastHistory.errorMessage,
                    Status = "Start GetHistory"
                });

                if (!string.IsNullOrWhiteSpace(lastHistory.errorMessage))
                {
                    vexelPayDialogBox.Status = lastHistory.errorMessage;
                }

                if (lastHistory.history is null)
                {
                    return SupportedXReportAndHistoryResult.Retry;
                }

                if (lastHistory.history?.ReceiptNumber > 0)
                {
                    if (lastHistory.history.TransApproved == "APPROVED" && lastHistory.history.TotalAmountTrans == amountTrans)
                    {
                        var lastReceiptNumber = await _getData.FlatPay_SaleHeaderLastByComputerIdAsync();
                        // If the newest stored sale header already has this receipt number, the
                        // payment is taken as saved and nothing is stored again.
                        if (lastReceiptNumber.ReceiptNumber == lastHistory.history.ReceiptNumber)
                        {
                            vexelPayDialogBox.StackPanelCancelAndProgressBarVisibility = Visibility.Collapsed;
                        }
                        else
                        {
                            vexelPayDialogBox.Status = "Transaction Approved";
                            await SaveInvoice(kredit: false,
                                              dankortInfo: JsonConvert.SerializeObject(lastHistory),
                                              cardScheme: "MasterCard",
                                              paymentGuId: lastHistory.history.RetrievalReferenceNumber,
                                              cardTerminalRequest: "GetHistory");
                            await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel()
                            {
                                Reference = request.reference,
                                Amount = Convert.ToDecimal(request.amountTrans) / 100,
                                Title = "SaveInvoiceFromHistory",
                                Description = JsonConvert.SerializeObject(request),
                                Status = "GetHistory Done"
                            });
                            return SupportedXReportAndHistoryResult.CurrentAmountAreSaved;
                        }

                    }
                    else
                        vexelPayDialogBox.StackPanelCancelAndProgressBarVisibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SaveInvoiceFromHistory", "DynamicSaleView", ex.Message);
                await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel()
                {
                    Reference = request.reference,
                    Amount = 0,
                    Title = "SaveInvoiceFromHistory",
                    Description = ex.Message,
                    Status = "Exception"
                });
                return SupportedXReportAndHistoryResult.Retry;
            }



            return SupportedXReportAndHistoryResult.PostNewTransaction;
        }

        /// <summary>
        /// The method needs a TerminalCPId and the last payment id stored in the sale headers.
        /// Without either it returns PostNewTransaction at once. It asks the cloud API for the last
        /// transaction up to 31 times. A response code of "0" with an amount equal to
        /// DankortProperty, compared in currency units rather than cents, saves the sale. Running
        /// out of attempts returns PostNewTransaction, and an exception returns Retry.
        /// </summary>
        private async Task<SupportedXReportAndHistoryResult> SaveInvoiceFromCloud(Pos_dk.Models.VexelPay.VexelPayTransactionRequestModel request)
        {
            try
            {
                vexelPayDialogBox.Status = "Bank Control...";
                var lastPaymentId = await _getData.FlatPaySaleHeaderGetLastPaymentIdAsync();

                if (string.IsNullOrWhiteSpace(GlobalInfo.VexelPayInfo.TerminalCPId) || string.IsNullOrWhiteSpace(lastPaymentId))
                {
                    return SupportedXReportAndHistoryResult.PostNewTransaction;
                }
                for (int i = 0; i < 31; i++)
                {
                    var (cloudLastTransaction, errorMessage) = await _dalvaRioApi
                                            .GetLastTransactionAsync(GlobalInfo.VexelPayInfo.TerminalCPId, lastPaymentId);
                    if (!string.IsNullOrWhiteSpace(errorMessage))
                    {
                        vexelPayDialogBox.Status = errorMessage;
                    }

                    await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel()
                    {
                        Reference = request.reference,
                        Amount = Convert.ToDecimal(request.amountTrans) / 100,
                        Title = "SaveInvoiceFromCloud",
                        Description = JsonConvert.SerializeObject(cloudLastTransaction),
                        Status = "Start Cloud api"
                    });

                    // Only an empty result (null or Id 0) waits three seconds before the next
                    // attempt, so 31 empty results take at least 93 seconds. A transaction that is
                    // present but does not match is queried again without a pause.
                    if (cloudLastTransaction == null || cloudLastTransaction.Id == 0)
                    {
                        await Task.Delay(3000);

                        continue;
                    }
                    else if (cloudLastTransaction?.trx_response_code == "0" && cloudLastTransaction?.trx_amount == this.DankortProperty)
                    {
                        vexelPayDialogBox.Status = "Transaction Approved";
                        // Copying reference_number into paymentId puts it into the serialized
                        // dankortInfo passed to SaveInvoice.
                        cloudLastTransaction.paymentId = cloudLastTransaction.reference_number;

                        await SaveInvoice(kredit: false,
                                          dankortInfo: JsonConvert.SerializeObject(cloudLastTransaction),
                                          cardScheme: "MasterCard",
                                          paymentGuId: request.reference,
                                          cardTerminalRequest: "Cloud Api");

                        await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel()
                        {
                            Reference = request.reference,
                            Amount = Convert.ToDecimal(request.amountTrans) / 100,
                            Title = "SaveInvoiceFromXReport",
                            Description = JsonConvert.SerializeObject(request),
                            Status = "Cloud api Done"
                        });

                        return SupportedXReportAndHistoryResult.CurrentAmountAreSaved;
                    }
                    continue;
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SaveInvoiceFromCloud", "DynamicSaleView", ex.Message);
                await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel()
                {
                    Amount = 0,
                    Title = "SaveInvoiceFromCloud",
                    Description = ex.Message,
                    Status = "Exception"
                });
                return SupportedXReportAndHistoryResult.Retry;
            }


            return SupportedXReportAndHistoryResult.PostNewTransaction;
        }

        /// <summary>
        /// The method requires a terminal log entry for this computer and returns silently without
        /// one. It opens the payment dialog and builds a request with the amount in cents, marked
        /// SALE for a positive card amount and REFUND otherwise. It then repeats the cloud check
        /// until the sale is saved, the dialog button is clicked, or about a minute has passed. A
        /// saved result ends with no message. PostNewTransaction and Retry each show their own
        /// message.
        /// </summary>
        private async Task PayWithDALVARIOFromCloud()
        {
            string reference = Guid.NewGuid().ToString();
            try
            {
                var terminalLog = await _getData.TerminalLogByComputerIdAsync();
                if (terminalLog is null)
                {
                    return;
                }

                this.Dispatcher.Invoke(() =>
                {
                    vexelPayDialogBox.Status = "Start transaction...";
                    vexelPayDialogBox.StackPanelCancelAndProgressBarVisibility = Visibility.Visible;
                    vexelPayDialogBox.CardAnimationContainer.Visibility = Visibility.Collapsed;
                    vexelPayDialogBox.CancelButtonVisibility = Visibility.Visible;
                    vexelPayDialogBox.DialogHost.IsOpen = true;
                    vexelPayDialogBox.IsBtnClicked = false;
                    vexelPayDialogBox.TransactionType = DankortProperty > 0 ? "SALE" : "REFUND";
                });

                VexelPayTransactionRequestModel request = new VexelPayTransactionRequestModel();
                DALVARIOPaxTerminalApi vexelPayApi = new DALVARIOPaxTerminalApi();
                request.reference = reference;
                request.amountTrans = TryParse.ReturnIntFromText(Math.Abs(DankortProperty).ToString("0.00").Replace(",", "").Replace(".", ""));
                request.transType = DankortProperty > 0 ? "SALE" : "REFUND";
                VexelPayTransactionResponsModel vexelPayTransactionResponsModel = new VexelPayTransactionResponsModel();
                vexelPayTransactionResponsModel.uti = terminalLog.Uti ?? "";
                // reference now holds the stored log's reference. The exception log below uses it,
                // while the request keeps the new GUID.
                reference = terminalLog.Reference ?? "";
                var startTime = DateTime.Now;
                SupportedXReportAndHistoryResult result = 0;
                // The one-minute limit is checked only between calls. A single
                // SaveInvoiceFromCloud call can poll for well over a minute, so the total time can
                // be longer.
                while (DateTime.Now - startTime < TimeSpan.FromMinutes(1))
                {
                    result = await SaveInvoiceFromCloud(request);

                    if (result == SupportedXReportAndHistoryResult.CurrentAmountAreSaved || vexelPayDialogBox.IsBtnClicked)
                        break;
                    await Task.Delay(3000);
                }

                if (result == SupportedXReportAndHistoryResult.PostNewTransaction)
                {
                    MessageBoxCustom msg1 = new MessageBoxCustom(text: "Payment not completed. Click Sale to collect payment.", MessageType.Error, MessageButtons.Ok);

                    msg1.ShowDialog();
                    return;
                }
                else
                if (result == SupportedXReportAndHistoryResult.Retry)
                {
                    MessageBoxCustom msg1 = new MessageBoxCustom(text: "Check internet and try again later..", MessageType.Error, MessageButtons.Ok);

                    msg1.ShowDialog();
                    return;
                }
            }
            catch (Exception ex)
            {
                // On failure the sale is stopped and the error is logged. The terminal status is
                // shown if there is any, followed by the exception message.
                GlobalInfo.WriteLog("PayWithDALVARIO", "DynamicSaleView", ex.Message);

                WriteLog($"{DateTime.Now};{JsonConvert.SerializeObject(ex)}");
                StopSale();
                await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel()
                {
                    Reference = reference,
                    Amount = 0,
                    Title = "PayWithDALVARIO",
                    Description = "StopSale",
                    Status = "Exception"
                });
                var status = IpScanner.GetTerminalStatus();
                if (!string.IsNullOrEmpty(status))
                {
                    MessageBoxCustom msg = new MessageBoxCustom(text: status, MessageType.Error, MessageButtons.Ok);
                    msg.ShowDialog();
                }
                MessageBoxCustom msg1 = new MessageBoxCustom(text: ex.Message, MessageType.Error, MessageButtons.Ok);

                msg1.ShowDialog();
            }
        }
        /// <summary>
        /// The method stores a one-line receipt for the divers item with the given amount as the
        /// card amount. The line has quantity 1, the default tax and the piece unit. The receipt
        /// has an empty customer, the current PaymentId and the label "XReport Forced transaction".
        /// It prints the receipt and then resets invoiceDate to the database's current time.
        /// </summary>
        private async Task SaveDevirseAmount(decimal amount)
        {
            var guid = Guid.NewGuid().ToString();
            SaleLineModel line = new SaleLineModel()
            {
                Id = 1,
                ItemId = DiversItem.ItemId,
                TaxPercent = GlobalInfo.Taxs.FirstOrDefault(x => x.DefaultTax).Percent,
                Quantity = 1,
                Description = DiversItem.Modelnr,
                IsItemIncluded = true,
                UnitId = (int)SupportedUnits.Piece,
                TaxId = GlobalInfo.Taxs.FirstOrDefault(x => x.DefaultTax).Id,
                ItemNumber = DiversItem.ItemNumber
            };

            _ = await _getData.DataBaseGetDateTimeNowAsync();
            // The price is set from the amount's default string form, so the line's value depends
            // on how SetItemPrice reads that text.
            SetItemPrice(line, amount.ToString());
            List<SaleLineModel> list = new List<SaleLineModel>();
            list.Add(line);
            var headerId = await dbconnection.SaveRecept(
                           0,
                           amount,
                           new CustomerModel(),
                           list,
                           0,
                           isExportInvoice: IsExportInvoice,
                           "",
                           PaymentId,
                           "Mastercard",
                           "",
                           gf.CreateInvoiceDate(invoiceDate),
                           "XReport Forced transaction");

            await _printServices.Print80(headerId, SupportedPrint.Invoice);

            invoiceDate = await _getData.DataBaseGetDateTimeNowAsync();
        }
        /// <summary>
        /// The method hides the cancel button and waits one second. It returns false, with a status
        /// message, when there is no internet or the terminal reports a non-empty status. Internet
        /// is checked first.
        /// </summary>
        private async Task<bool> CheckTerminalStatusAsync(DateTime startTime, TimeSpan duration)
        {
            vexelPayDialogBox.CancelButtonVisibility = Visibility.Collapsed;
            await Task.Delay(1000);



            if (!gf.CheckInternetConnection())
            {
                vexelPayDialogBox.Status = "No Internet!, try connecting again..._";
                return false;
            }

            string status = IpScanner.GetTerminalStatus();
            if (!string.IsNullOrWhiteSpace(status))
            {
                vexelPayDialogBox.Status = status + ", try connecting again..._";
                return false;
            }

            vexelPayDialogBox.Status = "Internet connected";
            return true;
        }

        /// <summary>
        /// This is true only when the stored failed transaction has a lastUti and the current lines
        /// equal its ItemsList one by one, in the same order, under SaleLineModelComparer.
        /// </summary>
        private bool IsSaleItemListEquleToReponseAmount()
        {

            if (!string.IsNullOrWhiteSpace(dalvaRioFailedTransActionModel.lastUti))
            {
                var comparer = new SaleLineModelComparer();
                return SaleItemsList.SequenceEqual(dalvaRioFailedTransActionModel.ItemsList, comparer);
            }
            return false;
        }
        /// <summary>
        /// An unfinished failed transaction never skips. A finished one skips when it has no
        /// lastUti, or when the current lines differ from its stored list.
        /// </summary>
        private bool SkipLastTransActionHistoryVersion()
        {
            if (!dalvaRioFailedTransActionModel.IsCompleted)
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(dalvaRioFailedTransActionModel.lastUti))
            {
                var comparer = new SaleLineModelComparer();
                return !SaleItemsList.SequenceEqual(dalvaRioFailedTransActionModel.ItemsList, comparer);
            }
            return true;
        }
        /// <summary>
        /// The method returns true only after saving an approved history entry whose amount in
        /// cents equals amountTrans and whose receipt number is not yet stored. An amount of 0, a
        /// missing history, a status code of 400 or more, or a message from the terminal returns
        /// false at once. With a positive receipt number and nothing saved, it marks the
        /// failed-transaction state as completed and closes the dialog.
        /// </summary>
        private async Task<bool> SaveInvoiceFromGetHistoryOLD(DALVARIOPaxTerminalApi vexelPayApi,
                                                              DateTime startTime,
                                                              TimeSpan duration,
                                                              int amountTrans)
        {
            if (amountTrans == 0)
            {
                return false;
            }

            try
            {
                var lastHistory = await vexelPayApi.GetLastHistoryAsync(true);

                if (lastHistory.history is null)
                {
                    if (!string.IsNullOrWhiteSpace(lastHistory.errorMessage))
                        vexelPayDialogBox.Status = lastHistory.errorMessage;
                    return false;
                }

                if (lastHistory.history.StatusCode >= 400)
                {
                    return false;
                }

                if (!string.IsNullOrWhiteSpace(lastHistory.history.Message))
                {
                    vexelPayDialogBox.Status = lastHistory.history.Message;
                    return false;
                }

                if (lastHistory.history?.ReceiptNumber > 0)
                {
                    if (lastHistory.history.TransApproved == "APPROVED" && lastHistory.history.TotalAmountTrans == amountTrans)
                    {
                        var lastReceiptNumber = await _getData.FlatPay_SaleHeaderLastByComputerIdAsync();
                        if (lastReceiptNumber.ReceiptNumber == lastHistory.history.ReceiptNumber)
                        {
                            vexelPayDialogBox.StackPanelCancelAndProgressBarVisibility = Visibility.Collapsed;
                        }
                        else
                        {
                            vexelPayDialogBox.Status = "Transaction Approved";
                            await SaveInvoice(kredit: false,
                                              dankortInfo: JsonConvert.SerializeObject(lastHistory),
                                              cardScheme: "MasterCard",
                                              paymentGuId: lastHistory.history.RetrievalReferenceNumber,
                                              cardTerminalRequest: "GetHistory");
                            return true;
                        }
                    }
                    else
                        vexelPayDialogBox.StackPanelCancelAndProgressBarVisibility = Visibility.Collapsed;

                    dalvaRioFailedTransActionModel = new DALVARIOFailedTransActionModel()
                    {
                        IsCompleted = true
                    };
                    vexelPayDialogBox.DialogHost.IsOpen = false;
                    return false;
                }
            }
            catch (Exception ex)
            {
                // On an exception, the status text prefers, in this order, no internet, then the
                // terminal's status, then the exception message.
                GlobalInfo.WriteLog("SaveInvoiceFromGetHistoryOLD", "DynamicSaleView", ex.Message);
                vexelPayDialogBox.CancelButtonVisibility = Visibility.Collapsed;
                var status = IpScanner.GetTerminalStatus();
                if (!gf.CheckInternetConnection())
                {
                    vexelPayDialogBox.Status = "No Internet!, try connecting again..._";
                }
                else if (!string.IsNullOrWhiteSpace(status))
                {
                    vexelPayDialogBox.Status = status + ", try connecting again..._";
                }
                else
                    vexelPayDialogBox.Status = ex.Message + ", Try connecting again_";
            }

            // This point is reached only after an exception or when the history has no positive
            // receipt number. The cancel button is re-enabled here if the company setting allows
            // it.
            this.Dispatcher.Invoke(() =>
            {
                if (GlobalInfo.CompanyInfo.EnableCancelButtonInDALVARIOPayement)
                {
                    vexelPayDialogBox.CancelButtonVisibility = Visibility.Visible;
                }
            });
            return false;
        }
        /// <summary>
        /// Returns true only when internet is available and the terminal status is empty. No
        /// internet is reported first, even though the terminal status is read before that check.
        /// </summary>
        private bool CeckNetwork()
        {
            var status = IpScanner.GetTerminalStatus();

            if (!gf.CheckInternetConnection())
            {
                vexelPayDialogBox.Status = "No Internet!, try connecting again..._";
                return false;
            }
            if (!string.IsNullOrWhiteSpace(status))
            {
                vexelPayDialogBox.Status = status + ", try connecting again..._";
                return false;
            }

            return true;
        }
        /// <summary>
        /// Writes one semicolon-separated line: the current time, the message, and the details as
        /// JSON.
        /// </summary>
        private void LogTransactionError(string message, object details)
        {
            WriteLog($"{DateTime.Now};{message};{JsonConvert.SerializeObject(details)}");
        }
        /// <summary>
        /// On the UI thread, this closes the QR view, ignoring any error. It shows the error dialog
        /// with the given text, which is empty by default, and closes every payment dialog and the
        /// web redirect page. PlayMp3File(false) runs after that dispatched block.
        /// </summary>
        private async void StopSale(string errorMesage = "")
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    mobilePayQRView.Close();
                }
                catch (Exception ex)
                {

                }
                errorDialogBox.ErrorMessage = errorMesage;
                errorDialogBox.DialogHost.IsOpen = true;
                flatpayDialogBox.DialogHost.IsOpen = false;
                verifoneDialogBox.DialogHost.IsOpen = false;
                mobilePayDialogBox.DialogHost.IsOpen = false;
                vexelPayDialogBox.DialogHost.IsOpen = false;
                mobilePayWebRedirectDialogBox.ResetPage();
                mobilePayWebRedirectDialogBox.DialogHost.IsOpen= false;
            });
            PlayMp3File(false);
        }
    }
}
