/*
 * Runs the sale view's card, wallet and terminal payments and ends each one with SaveInvoice when
 * it is approved or StopSale when it is not. PayWithMobilePayQR and PayWithMobilePayWebRedirect
 * create a payment through MobilePayApi, show its page, read its state and capture it.
 * PayWithFlatpay posts one sale to a terminal client, and PayWithVerifoneP400 sends a purchase
 * request through Messenger and returns once its dialog is open. PayWithDALVARIOGatewayCloud runs
 * a sale or refund through SwitchioSaleService, which a background monitor can cancel.
 * PostDALVARIOTransaction and IsTransactionApproved check, log and judge a terminal transaction,
 * and amounts sent out are in minor units, made by formatting with two decimals and removing the
 * separator.
 */
using ClosedXML.Excel;
using Dapper;
using MiroTec.Helper.IpHelper;
using Notifications.Wpf.Controls;
using Pos_dk.FlatPayApi;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.FlatPay;
using Pos_dk.Models.Mobilepay;
using Pos_dk.Models.Vexel;
using Pos_dk.Models.VexelPay;
using Pos_dk.Repository;
using Pos_dk.Services.Email;
using Pos_dk.Services.MobilePay;
using Pos_dk.Services.Print;
using Pos_dk.Services.DALVARIO;
using Pos_dk.Services.DALVARIO.SwitchIo;
using Pos_dk.View.Terminals;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using GlobalInfo = Pos_dk.Helper.GlobalInfo;
using IpHelper = MiroTec.Helper.IpHelper;
using LinqUpdates = Pos_dk.Helper.LinqUpdates;
using Messenger = Pos_dk.Helper.Messenger;
using Newtonsoft.Json;
using static Pos_dk.Helper.GlobalInfo;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for DynamicSaleView.xaml
    /// </summary>
    public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
    {
        private async Task PayWithMobilePayQR(decimal _dankort)
        {

            try
            {
                // The reference and the idempotency key are built from the same tick count, so
                // both belong to this one payment and are reused for the status and capture calls.
                var now = DateTime.Now.Ticks;
                var reference = string.Format("{0}-{1}-{2}-{3}", GlobalInfo.EvmeBexPosName, GlobalInfo.CompanyInfo.CVR,
                    GlobalInfo.ComputerId, now);
                var idempotencyKey = string.Format("{0}-{1}-{2}", GlobalInfo.EvmeBexPosName, GlobalInfo.ComputerId,
                    now);
                this.Dispatcher.Invoke(() =>
                {
                    mobilePayQRView = new MobilePayQRView();
                    mobilePayQRView.amount.Text = _dankort.ToString("F2");
                    mobilePayQRView.Reference = reference;
                    mobilePayQRView.IdempotencyKey = idempotencyKey;
                    mobilePayQRView.Show();
                    // The QR window always opens; on a machine with more than one screen, the
                    // dialog on this view is also filled in and opened.
                    if (System.Windows.Forms.Screen.AllScreens.Length > 1)
                    {
                        mobilePayDialogBox.DialogHost.IsOpen = true;
                        mobilePayDialogBox.Reference = reference;
                        mobilePayDialogBox.IdempotencyKey = idempotencyKey;
                        mobilePayDialogBox.amount.Text = _dankort.ToString("F2");
                    } 
                });

                var mobilePayApi = new MobilePayApi();
                var model = new
                {
                    amount = new
                    {
                        currency = GlobalInfo.CompanyInfo.CountryCurrency ?? "",
                        value = TryParse.ReturnIntFromText(_dankort.ToString("0.00").Replace(",", "").Replace(".", ""))
                    },
                    paymentMethod = new { type = "WALLET" },
                    reference = reference ?? "",
                    returnUrl = "https://developer.vippsmobilepay.com/docs/example-pages/result-page",
                    userFlow = "QR",
                    qrFormat = new { format = "IMAGE/SVG+XML", size = 1024 }
                };

                // The capture request uses the same amount and currency as the payment.
                var captureModel = new
                {
                    modificationAmount = new
                    {
                        currency = GlobalInfo.CompanyInfo.CountryCurrency ?? "",
                        value = TryParse.ReturnIntFromText(_dankort.ToString("0.00").Replace(",", "").Replace(".", ""))
                    }
                };

                var response = await mobilePayApi.PostPaymentQRAsync(idempotencyKey, model);
                // A blank redirectUrl means there is no page to show, so the sale is stopped.
                if (!string.IsNullOrWhiteSpace(response.redirectUrl))
                {
                    mobilePayQRView.NavigateToQrPage(response.redirectUrl);
                    var transaction = await mobilePayApi.GetPaymentStatusAsync(reference);
                    // Any state other than AUTHORIZED returned by the status call stops the sale.
                    if (transaction.state == "AUTHORIZED")
                    {
                        //Reserved, that keeps the amount from user's wallet or card while not captured or canceled.
                        var status = await mobilePayApi.PostPaymentCaptureAsync(idempotencyKey, reference, captureModel);
                        // The invoice is saved with the reference and idempotency key only when
                        // the capture returns 200; any other code stops the sale.
                        if (status == 200)//available state
                        {
                            await SaveInvoice(false, reference, idempotencyKey, "", "");
                        }
                        else
                        {
                            StopSale("");
                        }
                    }
                    else
                    {
                        StopSale("");
                    }

                    // The dialog and the QR window are closed after both the save and the stop
                    // paths.
                    this.Dispatcher.Invoke(() =>
                    {
                        mobilePayDialogBox.DialogHost.IsOpen = false;
                        mobilePayQRView.Close();
                    });
                    return;
                }

                StopSale("");
            }
            catch (Exception exception)
            {
                GlobalInfo.WriteLog(nameof(PayWithMobilePayQR), nameof(DynamicSaleView), exception.Message);
                // On an error, the dialog is closed and the QR window is closed only if it is
                // still open; the message is then shown in a modal box.
                this.Dispatcher.Invoke(() =>
                {
                    mobilePayDialogBox.DialogHost.IsOpen = false;
                    if (LinqUpdates.IsWindowOpen<MobilePayQRView>(out mobilePayQRView))
                        mobilePayQRView.Close();
                });
                new MessageBoxCustom(exception.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Follows the same flow as PayWithMobilePayQR but with the WEB_REDIRECT user flow, showing
        /// the page in the web redirect dialog instead of a separate window.
        /// </summary>
        private async Task PayWithMobilePayWebRedirect(decimal _dankort)
        {
            try
            {
                var now = DateTime.Now.Ticks;
                var reference = string.Format("{0}-{1}-{2}-{3}", GlobalInfo.EvmeBexPosName, GlobalInfo.CompanyInfo.CVR,
                    GlobalInfo.ComputerId, now);
                var idempotencyKey = string.Format("{0}-{1}-{2}", GlobalInfo.EvmeBexPosName, GlobalInfo.ComputerId,
                    now);

                this.Dispatcher.Invoke(() =>
                {
                    mobilePayWebRedirectDialogBox.DialogHost.IsOpen = true;
                    mobilePayDialogBox.Reference = reference;
                    mobilePayDialogBox.IdempotencyKey = idempotencyKey;
                    mobilePayDialogBox.amount.Text = _dankort.ToString("F2");
                });


                var mobilePayApi = new MobilePayApi();
                var model = new
                {
                    amount = new
                    {
                        currency = GlobalInfo.CompanyInfo.CountryCurrency ?? "",
                        value = TryParse.ReturnIntFromText(_dankort.ToString("0.00").Replace(",", "").Replace(".", ""))
                    },
                    paymentMethod = new { type = "WALLET" },
                    reference = reference,
                    returnUrl = "https://developer.vippsmobilepay.com/docs/example-pages/result-page",
                    userFlow = "WEB_REDIRECT",
                    qrFormat = new { format = "IMAGE/SVG+XML", size = 1024 }
                };

                var captureModel = new
                {
                    modificationAmount = new
                    {
                        currency = GlobalInfo.CompanyInfo.CountryCurrency ?? "",
                        value = TryParse.ReturnIntFromText(_dankort.ToString("0.00").Replace(",", "").Replace(".", ""))
                    }
                };

                var response = await mobilePayApi.PostPaymentQRAsync(idempotencyKey, model);
                if (!string.IsNullOrWhiteSpace(response.redirectUrl))
                {
                    // Navigation is awaited here before the payment state is read.
                    await mobilePayWebRedirectDialogBox.NavigateToQrPage(response.redirectUrl);
                    var transaction = await mobilePayApi.GetPaymentStatusAsync(reference);
                    if (transaction.state == "AUTHORIZED")
                    {
                        //Reserved, that keeps the amount from user's wallet or card while not captured or canceled.
                        var status = await mobilePayApi.PostPaymentCaptureAsync(idempotencyKey, reference, captureModel);
                        if (status == 200)//available state
                        {
                            await SaveInvoice(false, reference, idempotencyKey, "", "");
                        }
                        else
                        {
                            StopSale("");
                        }
                    }
                    else
                    {
                        StopSale("");
                    }

                    // Both dialogs are closed and the redirect page is reset, so the next payment
                    // starts on a blank page.
                    this.Dispatcher.Invoke(() =>
                    {
                        mobilePayDialogBox.DialogHost.IsOpen = false;
                        mobilePayWebRedirectDialogBox.DialogHost.IsOpen = false;
                        mobilePayWebRedirectDialogBox.ResetPage();
                    });
                    return;
                }

                StopSale("");
            }
            catch (Exception exception)
            {
                GlobalInfo.WriteLog(nameof(PayWithMobilePayWebRedirect), nameof(DynamicSaleView), exception.Message);
                this.Dispatcher.Invoke(() =>
                {
                    mobilePayDialogBox.DialogHost.IsOpen = false;
                    mobilePayWebRedirectDialogBox.DialogHost.IsOpen = false;
                    mobilePayWebRedirectDialogBox.ResetPage();
                });
                new MessageBoxCustom(exception.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Posts a SALE with a new GUID reference. An approved response saves the invoice with the
        /// serialized response, the card scheme and the Uti; a null or unapproved response stops
        /// the sale. An exception is logged, stops the sale and is shown to the user.
        /// </summary>
        private async Task PayWithFlatpay(decimal _dankort)
        {
            try
            {
                this.flatPayConnectApiClient = new FlatPayConnectApiClient();
                this.flatPayConnectTransactionRequestModel = new FlatPayConnectTransactionRequestModel();
                this.Dispatcher.Invoke(() =>
                {
                    flatpayDialogBox.DialogHost.IsOpen = true;
                });
                // Same minor-unit conversion as above: 49.95 becomes 4995.
                this.flatPayConnectTransactionRequestModel.amount = TryParse.ReturnIntFromText(_dankort.ToString("0.00").Replace(",", "").Replace(".", ""));
                this.flatPayConnectTransactionRequestModel.transactionType = "SALE";
                this.flatPayConnectTransactionRequestModel.reference = $"{Guid.NewGuid()}";
                var t = await this.flatPayConnectApiClient.PostTransactionAsync(this.flatPayConnectTransactionRequestModel);
                if (t != null && t.TransApproved)
                {
                    await this.SaveInvoice(false, JsonConvert.SerializeObject(t), t.CardScheme, t.Uti, "");
                }
                else
                {
                    this.StopSale("");
                }
                this.Dispatcher.Invoke(() =>
                {
                    flatpayDialogBox.DialogHost.IsOpen = false;
                });

            }
            catch (Exception exception)
            {
                GlobalInfo.WriteLog(nameof(PayWithFlatpay), nameof(DynamicSaleView), exception.Message);
                this.StopSale("");
                new MessageBoxCustom(exception.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }

        }

        private void PayWithVerifoneP400(decimal _dankort)
        {
            try
            {
                // CountryCurrency must match a CurrencyType member name; otherwise Enum.Parse
                // throws, and the error is caught, logged and shown.
                var currencyType = (Verifone.Vim.Api.Common.CurrencyType)Enum.Parse(typeof(Verifone.Vim.Api.Common.CurrencyType), GlobalInfo.CompanyInfo.CountryCurrency);

                // The ECR transaction id is built from EcrId and the current time, and a unique
                // token is requested with the purchase.
                Pos_dk.Helper.Messenger.Send(new Verifone.Vim.Api.Parameters.TransactionParameters.PurchaseBuilder()
                    .EcrId(GlobalInfo.EcrId)
                    .ForceOffline(false)
                     .EcrTransactionId(new Verifone.Vim.Api.Common.TransactionId(GlobalInfo.EcrId, DateTime.Now))
                    .Amount(_dankort)  // Provide a numerical value which represents the amount
                    .Currency(currencyType)
                    .AddTokenRequest(new Verifone.Vim.Api.Common.Token.TokenRequest.Builder().Type(Verifone.Vim.Api.Common.Token.TokenType.UNIQUE).Build())
                    .Build());
                this.Dispatcher.Invoke(() =>
                {
                    verifoneDialogBox.tbTerminalDisplayMessage.Text = string.Empty;
                    verifoneDialogBox.DialogHost.IsOpen = true;
                });

            }
            catch (Exception exception)
            {
                GlobalInfo.WriteLog(nameof(PayWithVerifoneP400), nameof(DynamicSaleView), exception.Message);
                new MessageBoxCustom(exception.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Returns the saved invoice id when approved, -1 when SwitchioSaleService.IsRetryable
        /// accepts the outcome, and 0 after a cancel or a decline. A positive DankortProperty runs
        /// a sale; zero or a negative value runs a refund.
        /// </summary>
        private async Task<int> PayWithDALVARIOGatewayCloud(int i)
        {
            var invoiceId = 0;
            // Abs makes refunds send a positive amount: -49.95 becomes 4995.
            int amount = TryParse.ReturnIntFromText(Math.Abs(DankortProperty).ToString("0.00").Replace(",", "").Replace(".", ""));
            // The reference is ApplicationId-invoiceDate-i, so calls with a different i give
            // different references for the same invoice date.
            string _transactionId = Pos_dk.Helper.GlobalInfo.ComputerDal.ApplicationId + "-" + invoiceDate + "-" + i;

            if (string.IsNullOrWhiteSpace(_transactionId))
            {
                StopSale("");
                return invoiceId;
            }

            // The dialog is reset for a new transaction: the cancel button is visible and
            // IsBtnClicked is cleared before the monitor starts reading them.
            this.Dispatcher.Invoke(() =>
            {
                vexelPayDialogBox.Status = "Start transaction...";
                vexelPayDialogBox.StackPanelCancelAndProgressBarVisibility = Visibility.Visible;
                vexelPayDialogBox.CardAnimationContainer.Visibility = Visibility.Collapsed;
                vexelPayDialogBox.DialogHost.IsOpen = true;
                vexelPayDialogBox.IsBtnClicked = false;
                vexelPayDialogBox.CancelButtonVisibility = Visibility.Visible;
                vexelPayDialogBox.TransactionType = DankortProperty > 0 ? "SALE" : "REFUND";
                vexelPayDialogBox.Uti = _transactionId;
                vexelPayDialogBox.Amount = DankortProperty.ToString("N2");
            });

            int currencyIsoNumeric = 0;

            // Picks a numeric currency code from the company's country; any CountryId not listed
            // leaves it at 0.
            switch (Pos_dk.Helper.GlobalInfo.CompanyInfo.CountryId)
            {
                case (int)Enums.SupportedCountries.Denmark:
                    currencyIsoNumeric = 208;
                    break;
                case (int)Enums.SupportedCountries.Sweden:
                    currencyIsoNumeric = 752;
                    break;
                case (int)Enums.SupportedCountries.Norway:
                    currencyIsoNumeric = 578;
                    break;
                case (int)Enums.SupportedCountries.Germany:
                case (int)Enums.SupportedCountries.Finland:
                case (int)Enums.SupportedCountries.France:
                case (int)Enums.SupportedCountries.Netherlands:
                    currencyIsoNumeric = 978;
                    break;
            }

            var payload = new
            {
                payment = new
                {
                    transactionReference = _transactionId,
                    amount = amount,
                    currencyIsoNumeric = currencyIsoNumeric
                }
            };

            // Cancels the actual DALVARIO Sale/Refund HTTP call.
            using var saleCts = new System.Threading.CancellationTokenSource();
            // saleCts cancels the service call, while monitorStopCts only ends the monitor loop
            // once the call has returned.
            using var monitorStopCts = new System.Threading.CancellationTokenSource();

            // Start monitor task that watches UI cancel button
            var monitorTask = System.Threading.Tasks.Task.Run(async () =>
            {
                // Polls every 50 ms on a pool thread. A cancel click or a hidden cancel button
                // cancels saleCts and ends the monitor; stopping monitorStopCts interrupts the
                // delay and exits the loop.
                while (!monitorStopCts.IsCancellationRequested)
                {
                    if (
                        vexelPayDialogBox.IsBtnClicked == true
                        || vexelPayDialogBox.CancelButtonVisibility == Visibility.Collapsed)
                    {
                        saleCts.Cancel();
                        return;
                    }

                    try
                    {
                        await System.Threading.Tasks.Task.Delay(50, monitorStopCts.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }
            });

            SwitchioSaleOutcome outcome;
            try
            {
                // DankortProperty above zero sells; zero or below refunds, both with the same
                // payload and status callback.
                if (DankortProperty > 0)
                {
                    outcome = await SwitchioSaleService.SellAsync(
                        amount,
                        currencyIsoNumeric,
                        _transactionId,
                        payload,
                        onStatus: (status) => this.Dispatcher.Invoke(() => vexelPayDialogBox.Status = status),
                        ct: saleCts.Token
                    );
                }
                else
                {
                    outcome = await SwitchioSaleService.RefundAsync(
                        amount,
                        currencyIsoNumeric,
                        _transactionId,
                        payload,
                        onStatus: (status) => this.Dispatcher.Invoke(() => vexelPayDialogBox.Status = status),
                        ct: saleCts.Token
                    );
                }
            }
            finally
            {
                // Stop and wait for monitor task to finish
                monitorStopCts.Cancel();
                // The finally block stops and awaits the monitor even when the call throws, and
                // the exception still reaches the caller afterwards.
                await monitorTask;
            }

            // Outcomes are checked in order. Approved saves the invoice with the serialized
            // result, Conto, TransactionId and payload. Cancelled stops the sale with the response
            // message or "Cancelled". Retryable returns -1 without stopping the sale. Anything
            // else stops it with the error message, the response message or "Declined".
            if (outcome.Approved)
            {
                invoiceId = await SaveInvoice(false, JsonConvert.SerializeObject(outcome.Result),
                    outcome.Result.Conto, outcome.Result.TransactionId, Newtonsoft.Json.JsonConvert.SerializeObject(payload));
            }
            else if (outcome.Cancelled)
            {
                StopSale(outcome.ResponseMessage ?? "Cancelled");
            }
            else if (SwitchioSaleService.IsRetryable(outcome))
            {
                invoiceId = -1;
            }
            else
            {
                StopSale(outcome.ErrorMessage ?? outcome.ResponseMessage ?? "Declined");
            }

            return invoiceId;
        }

        /// <summary>
        /// Logs the request, checks the amounts, posts the request to the terminal and logs the
        /// result; it returns (null, "") when the check fails or an exception occurs.
        /// </summary>
        private async Task<(VexelPayTransactionResponsModel, string)> PostDALVARIOTransaction(VexelPayTransactionRequestModel request)
        {
            int amount = TryParse.ReturnIntFromText(Math.Abs(DankortProperty).ToString("0.00").Replace(",", "").Replace(".", ""));
            // The request amount must equal the card amount in minor units.
            var isCardAndTransactionAmountNotEquels = request.amountTrans != amount;

            await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel
            {
                Reference = request.reference,
                Amount = (decimal)request.amountTrans / 100,
                Title = nameof(PostDALVARIOTransaction),
                Description = JsonConvert.SerializeObject(request),
                Status = "Start new transaction",
            });

            var postTransactoin = (new VexelPayTransactionResponsModel(), string.Empty);

            try
            {
                vexelPayDialogBox.Amount = string.Empty;
                // Card plus cash minus refund, truncated to whole units, must match GlobalTotal
                // truncated the same way. Card 100.40 against a total of 100.90 gives 100 and 100
                // and passes; card 99.90 against 100.00 gives 99 and 100 and fails.
                if ((int)(DankortProperty + CashProperty - RefaundProperty) != (int)GlobalTotal || isCardAndTransactionAmountNotEquels)
                {
                    new MessageBoxCustom("Card or cash payemnt is wrong", MessageType.Error, MessageButtons.Ok).ShowDialog();
                    return (null, string.Empty);
                }

                var submitToTerminal = new DALVARIOPaxTerminalApi();
                postTransactoin = await submitToTerminal.PostTransactionAsync(request);


                await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel
                {
                    Reference = request.reference,
                    Uti = postTransactoin.Item1?.uti,
                    Amount = (decimal)request.amountTrans / 100,
                    Title = nameof(PostDALVARIOTransaction),
                    Description = (postTransactoin.Item1 != null) ? JsonConvert.SerializeObject(postTransactoin) : postTransactoin.Item2,
                    Status = "End new transaction",
                });

                return postTransactoin;
            }
            catch (Exception exception)
            {
                GlobalInfo.WriteLog(nameof(PostDALVARIOTransaction), nameof(DynamicSaleView), exception.Message);
                WriteLog($"{System.DateTime.Now};{JsonConvert.SerializeObject(exception)}");
                // Any terminal status message is shown before the exception message, and the
                // failure is written to the terminal log.
                var message = IpHelper.IpScanner.GetTerminalStatus();
                if (!string.IsNullOrEmpty(message))
                {
                    new MessageBoxCustom(message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                }
                new MessageBoxCustom(exception.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();

                await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel
                {
                    Reference = request.reference,
                    Amount = (decimal)request.amountTrans / 100,
                    Title = nameof(PostDALVARIOTransaction),
                    Description = exception.Message,
                    Status = "Exception new transaction",
                });
                return (null, string.Empty);
            }
        }

        /// <summary>
        /// Judges the status list in order. Aborted returns false with the abort description.
        /// Declined prints the receipt and returns false with the decline description. A validated
        /// signature that was not required prints the receipt and returns an error. Otherwise
        /// approval needs PIN verification, an APPROVED_AUTH status and a cardholder receipt.
        /// </summary>
        private async Task<(bool, string)> IsTransactionApproved(DALVARIOResponseModel result)
        {
            var statuses = result.GetStatusesList();
            var IsPinVerify = false;
            var IsApproved = statuses.Any(x => x.statusValue == (long)VexelStatusEnums.APPROVED_AUTH);
            var IsDeclined = statuses.Any(x => x.statusValue == (long)VexelStatusEnums.DECLINED);
            var IsAborted = statuses.Any(x => x.statusValue == (long)VexelStatusEnums.ABORTED);
            var isValidateSignature = statuses.Any(x => x.statusValue == (long)VexelStatusEnums.SIGNATURE_VALIDATED);
            var isSignatureRequired = statuses.Any(x => x.statusValue == (long)VexelStatusEnums.SIGNATURE_REQUIRED);
            var hasCardholdeRecipe = result.CardholderReceipt != null;

            if (IsAborted)
            {
                return (false, statuses.FirstOrDefault(x => x.statusValue == (long)VexelStatusEnums.ABORTED).statusDescription);
            }

            if (IsDeclined)
            {
                // The print runs through Dispatcher.Invoke with an async lambda, so this method
                // doesn't wait for the print to finish.
                this.Dispatcher.Invoke(async () =>
                {
                    await _printServices.PrintCardTerminalResultBackground(result.CardholderReceipt?.ToList());
                });

                return (false, statuses.FirstOrDefault(x => x.statusValue == (long)VexelStatusEnums.DECLINED).statusDescription);
            }

            if (isValidateSignature && !isSignatureRequired)
            {
                this.Dispatcher.Invoke(async () =>
                {
                    await _printServices.PrintCardTerminalResultBackground(result.CardholderReceipt?.ToList());
                });

                return (false, "Error, Signature not registered, please check DALVARIO Portal");
            }

            if (statuses != null)
            {
                if (statuses.Count >= 2)
                {
                    // PIN verification is read from the second-to-last status, not the last: a
                    // list ending PIN_VERIFIED, APPROVED_AUTH counts as verified. Fewer than two
                    // statuses leave it false.
                    var lastValue = (VexelStatusEnums)statuses[statuses.Count - 2].statusValue;
                    IsPinVerify = lastValue == VexelStatusEnums.PIN_VERIFIED;

                    // Having both the signature-validated and signature-required statuses counts
                    // in place of PIN verification.
                    if (isValidateSignature && isSignatureRequired)
                    {
                        IsPinVerify = true;
                    }
                }
            }

            if (IsPinVerify && IsApproved && hasCardholdeRecipe)
            {
                var dankortInt = TryParse.ReturnIntFromText(Math.Abs(DankortProperty).ToString("0.00").Replace(",", "").Replace(".", ""));

                // The terminal amount and the card amount in minor units are compared as strings.
                // On a mismatch, the details and a screenshot are logged and emailed to
                // DALVARIOReportEmail, an "Incorrect amount" terminal log is written, and the
                // method returns false.
                if (result.AmountTrans.ToString() != dankortInt.ToString())
                {
                    var message = @$"OBS!! Kunden har betalt {(decimal)result.AmountTrans/100:N2}
                                    Card amount: {DankortProperty.ToString("N2")},  
                                    Cash amount: {CashProperty.ToString("N2")},  
                                    Refaund amount: {RefaundProperty.ToString("N2")},  
                                    Invoice amount: {GlobalTotal.ToString("N2")}";

                    message += Environment.NewLine + GlobalInfo.CompanyInfo.Navn;
                    message += Environment.NewLine + GlobalInfo.CompanyInfo.CVR;
                    message += Environment.NewLine + GlobalInfo.CompanyInfo.Adresse + " " +
                                        GlobalInfo.CompanyInfo.Postnr + " " + GlobalInfo.CompanyInfo.City;
                    message += Environment.NewLine + @"Tid" + GlobalInfo.VexelPayInfo.Tid;
                    message += Environment.NewLine + "Respons:" + JsonConvert.SerializeObject(result);

                    GlobalInfo.WriteLog("DALVARIO payment", "invoice amount != amountTrans", message);
                    var filePaths = new List<string>();
                    var filePath = gf.TakeScreenshot();
                    filePaths.Add(filePath);
                    await _emailService.Email_send(GlobalInfo.DALVARIOReportEmail, filePaths, message, "Email");

                    await _addData.TerminalLogAsync(new DALVARIOTerminalLogModel
                    {
                        Uti = result.Uti,
                        Reference = result.MerchantReference,
                        Amount = (decimal)dankortInt / 100,
                        Title = nameof(IsTransactionApproved),
                        Description = JsonConvert.SerializeObject(result),
                        Status = "Incorrect amount",
                    });
                    return (false, "Incorrect amount");
                }
                return (true, string.Empty);
            }

            // Any other combination of statuses returns false with an empty message.
            return (false, string.Empty);
        }
    }
}
