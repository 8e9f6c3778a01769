/*
 * Handles card and other digital payments and the Fiskaly signing transaction of a sale. The
 * payment handlers reset the payment id and amounts, and let the user choose a payment when
 * several exist. The choice then leads to one of three paths: taking a gift card, adding an
 * external gift card as a negative-price line, or passing the id to PayDegital. PayDegital splits
 * the input between card, cash and change. On a TSS computer, a Fiskaly transaction starts with
 * the first item, is updated while a table order is open, and is ended or cancelled with the
 * payment totals. It is then linked to an invoice number.
 */
using MaterialDesignThemes.Wpf;
using Pos_dk.Dankort;
using Pos_dk.Fiskaly;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.Fiskaly;
using Pos_dk.Repository;
using Pos_dk.Services;
using RestSharp;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.View.Sale;
/// <summary>
/// Interaction logic for DynamicSaleView.xaml
/// </summary>
public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Older variant of BtnDankort_Click. It always opens the payment window when more than one
    /// payment exists, and its auto-start check also accepts DankortNetherland.
    /// </summary>
    private async void BtnDankort_ClickOld(object sender, RoutedEventArgs e)
    {
        if (SaleItemsList.Count == 0)
        {
            return;
        }

        // Clearing the amounts first means a cancelled dialog leaves no card amount or change from
        // an earlier attempt. Setting DankortProperty to zero also re-enables the card button.
        PaymentId = 0;
        DankortProperty = 0m;
        RefaundProperty = 0m;
        if (GlobalInfo.ComputerPayments.Count > 1)
        {
            PaymentWindow paymentWin = new(1);
            bool? res = paymentWin.ShowDialog();
            if (!res.GetValueOrDefault())
            {
                return;
            }

            // The touch item area is blocked for one second after the dialog closes. Re-enabling
            // goes through the dispatcher because the delay finishes on a thread-pool thread, and
            // WPF controls may only be changed on the UI thread.
            TouchItemBorder.IsEnabled = false;
            _ = Task.Run(async () =>
            {
                await Task.Delay(1000);
                Application.Current.Dispatcher.Invoke(delegate
               {
                   TouchItemBorder.IsEnabled = true;
               });
            });
            // A chosen payment that is not revenue is handled as a gift card through
            // GaveKortFunktion. Only one gift card payment line is allowed per invoice.
            if (GlobalInfo.ActivePayments.Any((PaymentModel x) => !x.IsRevenue && x.Id == paymentWin.PaymentResult.Id))
            {
                if (SaleItemsList.Any((SaleLineModel X) => X.ItemNumber == (int)Enums.SupportedSaleItems.GiftCardPayment))
                {
                    MessageBoxCustom infoMessageBoxCustom = new("Only one Gift card can be used in each invoice.", MessageType.Error, MessageButtons.Ok);
                    infoMessageBoxCustom.ShowDialog();
                    return;
                }

                await GaveKortFunktion(paymentWin.PaymentResult.GiftCardNo);
                return;
            }
            else if (GlobalInfo.ActivePayments.Any((PaymentModel x) => x.IsExternalGiftCard && x.Id == paymentWin.PaymentResult.Id))
            {
                // An external gift card is added as the item with identity 105, with the payment
                // name and card number as its comment. The amount comes from the input and must be
                // at least 1. It becomes a negative price only when it does not exceed
                // GlobalTotal. With a total of 200, an input of 50 gives a price of -50, while an
                // input of 250 leaves the item's own price.
                ItemModel item = await _getData.ItemByIdentityAsync("105");
                item.Kommontar = GlobalInfo.ActivePayments.FirstOrDefault((PaymentModel x) => x.Id == paymentWin.PaymentResult.Id).Name + " " + Environment.NewLine + paymentWin.PaymentResult.GiftCardNo;
                decimal giftCardAmount = TryParse.Return2DecimalFromText(tbInput.Text);
                if (giftCardAmount < 1m)
                {
                    MessageBoxCustom infoMessageBoxCustom2 = new("Missing gift card value", MessageType.Warning, MessageButtons.Ok);
                    infoMessageBoxCustom2.ShowDialog();
                    return;
                }
                if (giftCardAmount <= GlobalTotal)
                {
                    item.Price = (-1m * giftCardAmount).ToString();
                }

                SaleLineModel giftCardSaleItem = new(item);
                await AddItem(giftCardSaleItem, 1);
                tbInput.Text = "";
            }
            else
            {
                PayDegital(paymentWin.PaymentResult.Id);
            }
        }
        else if (GlobalInfo.ComputerPayments.Count == 1)
        {
            PayDegital(GlobalInfo.ComputerPayments.FirstOrDefault().PaymentId);
        }

        // The sale starts at once only when three conditions hold. First, the auto-start setting
        // is on. Second, the card amount is positive. Third, either the terminal id is 5 with one
        // of the listed card payments, or a MobilePay payment is used on a company with MobilePay
        // integration and the payment is marked internal.
        if (GlobalInfo.CompanyInfo.Computer.IsAutoStartSaleInDigitalPayment && DankortProperty > 0m && ((GlobalInfo.CompanyInfo.TerminalId == 5 && (PaymentId == (int)Common.SupportedPayments.DankortDenmark || PaymentId == (int)Common.SupportedPayments.DankortGermany || PaymentId == (int)Common.SupportedPayments.DankortSweden || PaymentId == (int)Common.SupportedPayments.DankortNetherland)) || ((PaymentId == (int)Common.SupportedPayments.MobilePayDenmark || PaymentId == (int)Common.SupportedPayments.MobilePayWeb || PaymentId == (int)Common.SupportedPayments.MobilePaySweden) && DankortProperty != 0m && GlobalInfo.CompanyInfo.IsMobilePayIntegrated && GlobalInfo.ActivePayments.FirstOrDefault((PaymentModel x) => x.Id == PaymentId)?.IsInternalPayment == true)))
        {
            BtnSale_Click(null, null);
        }
    }

    private async void BtnDankort_Click(object sender, RoutedEventArgs e)
    {
        if (SaleItemsList.Count == 0)
        {
            return;
        }

        PaymentId = 0;
        DankortProperty = 0m;
        RefaundProperty = 0m;
        if (GlobalInfo.ComputerPayments.Count > 1)
        {
            // When the action panel holds the imageBtnDigitalPayment button, the window is skipped
            // here and the first computer payment is used. That button's own handler offers the
            // other payments.
            if (!ActionButtonsControl.Items.OfType<Button>().Any((Button x) => x.Name == "imageBtnDigitalPayment"))
            {
                PaymentWindow paymentWin = new(1);
                bool? res = paymentWin.ShowDialog();
                if (!res.GetValueOrDefault())
                {
                    return;
                }

                TouchItemBorder.IsEnabled = false;
                _ = Task.Run(async () =>
                {
                    await Task.Delay(1000);
                    Application.Current.Dispatcher.Invoke(delegate
                   {
                       TouchItemBorder.IsEnabled = true;
                   });
                });
                if (GlobalInfo.ActivePayments.Any((PaymentModel x) => !x.IsRevenue && x.Id == paymentWin.PaymentResult.Id))
                {
                    if (SaleItemsList.Any((SaleLineModel X) => X.ItemNumber == (int)Enums.SupportedSaleItems.GiftCardPayment))
                    {
                        MessageBoxCustom infoMessageBoxCustom = new("Only one Gift card can be used in each invoice.", MessageType.Error, MessageButtons.Ok);
                        infoMessageBoxCustom.ShowDialog();
                        return;
                    }

                    await GaveKortFunktion(paymentWin.PaymentResult.GiftCardNo);
                    return;
                }
                else if (GlobalInfo.ActivePayments.Any((PaymentModel x) => x.IsExternalGiftCard && x.Id == paymentWin.PaymentResult.Id))
                {
                    ItemModel item = await _getData.ItemByIdentityAsync("105");
                    item.Kommontar = GlobalInfo.ActivePayments.FirstOrDefault((PaymentModel x) => x.Id == paymentWin.PaymentResult.Id).Name + " " + Environment.NewLine + paymentWin.PaymentResult.GiftCardNo;
                    decimal giftCardAmount = TryParse.Return2DecimalFromText(tbInput.Text);
                    if (giftCardAmount < 1m)
                    {
                        MessageBoxCustom infoMessageBoxCustom2 = new("Missing gift card value", MessageType.Warning, MessageButtons.Ok);
                        infoMessageBoxCustom2.ShowDialog();
                        return;
                    }
                    if (giftCardAmount <= GlobalTotal)
                    {
                        item.Price = (-1m * giftCardAmount).ToString();
                    }

                    SaleLineModel giftCardSaleItem = new(item);
                    await AddItem(giftCardSaleItem, 1);
                    tbInput.Text = "";
                }
                else
                {
                    PayDegital(paymentWin.PaymentResult.Id);
                }
            }
            else
            {
                PayDegital(GlobalInfo.ComputerPayments.FirstOrDefault().PaymentId);
            }
        }
        else if (GlobalInfo.ComputerPayments.Count == 1)
        {
            PayDegital(GlobalInfo.ComputerPayments.FirstOrDefault().PaymentId);
        }

        // Applies the same auto-start rule as the older handler, without the DankortNetherland
        // payment.
        if (GlobalInfo.CompanyInfo.Computer.IsAutoStartSaleInDigitalPayment && DankortProperty > 0m && ((GlobalInfo.CompanyInfo.TerminalId == 5 && PaymentId is (int)Common.SupportedPayments.DankortDenmark or (int)Common.SupportedPayments.DankortGermany or (int)Common.SupportedPayments.DankortSweden) || ((PaymentId == (int)Common.SupportedPayments.MobilePayDenmark || PaymentId == (int)Common.SupportedPayments.MobilePayWeb || PaymentId == (int)Common.SupportedPayments.MobilePaySweden) && DankortProperty != 0m && GlobalInfo.CompanyInfo.IsMobilePayIntegrated && GlobalInfo.ActivePayments.FirstOrDefault((PaymentModel x) => x.Id == PaymentId)?.IsInternalPayment == true)))
        {
            BtnSale_Click(null, null);
        }
    }

    private async void imageBtnDigitalPayment_Click(object sender, RoutedEventArgs e)
    {
        // The excluded payment ids are set once and kept in the field, and only the remaining
        // computer payments are offered. If none remain, no payment is chosen and the auto-start
        // check below fails, because DankortProperty stays zero.
        excludedPayments ??= new int[5] { 1, 12, 4, 5, 23 };
        var filteredPayments = GlobalInfo.ComputerPayments.Where(x => !excludedPayments.Contains(x.PaymentId)).ToList();

        if (SaleItemsList.Count == 0)
        {
            return;
        }

        PaymentId = 0;
        DankortProperty = 0m;
        RefaundProperty = 0m;

        if (filteredPayments.Count > 1)
        {
            // The filtered list is handed to the window so only those payments can be chosen. The
            // branches after it follow the same gift card and PayDegital paths as
            // BtnDankort_Click.
            PaymentWindow paymentWin = new(1, filteredPayments);
            bool? res = paymentWin.ShowDialog();

            if (!res.GetValueOrDefault())
            {
                return;
            }

            TouchItemBorder.IsEnabled = false;
            _ = Task.Run(async () =>
            {
                await Task.Delay(1000);
                Application.Current.Dispatcher.Invoke(delegate
                {
                    TouchItemBorder.IsEnabled = true;
                });
            });

            if (GlobalInfo.ActivePayments.Any((PaymentModel x) => !x.IsRevenue && x.Id == paymentWin.PaymentResult.Id))
            {
                if (SaleItemsList.Any((SaleLineModel X) => X.ItemNumber == (int)Enums.SupportedSaleItems.GiftCardPayment))
                {
                    MessageBoxCustom infoMessageBoxCustom = new("Only one Gift card can be used in each invoice.", MessageType.Error, MessageButtons.Ok);
                    infoMessageBoxCustom.ShowDialog();
                    return;
                }

                await GaveKortFunktion(paymentWin.PaymentResult.GiftCardNo);
                return;
            }
            else if (GlobalInfo.ActivePayments.Any((PaymentModel x) => x.IsExternalGiftCard && x.Id == paymentWin.PaymentResult.Id))
            {
                ItemModel item = await _getData.ItemByIdentityAsync("105");
                item.Kommontar = GlobalInfo.ActivePayments.FirstOrDefault((PaymentModel x) => x.Id == paymentWin.PaymentResult.Id).Name + " " + Environment.NewLine + paymentWin.PaymentResult.GiftCardNo;
                decimal giftCardAmount = TryParse.Return2DecimalFromText(tbInput.Text);

                if (giftCardAmount < 1m)
                {
                    MessageBoxCustom infoMessageBoxCustom2 = new("Missing gift card value", MessageType.Warning, MessageButtons.Ok);
                    infoMessageBoxCustom2.ShowDialog();
                    return;
                }

                if (giftCardAmount <= GlobalTotal)
                {
                    item.Price = (-1m * giftCardAmount).ToString();
                }

                SaleLineModel giftCardSaleItem = new(item);
                await AddItem(giftCardSaleItem, 1);
                tbInput.Text = "";
            }
            else
            {
                PayDegital(paymentWin.PaymentResult.Id);
            }
        }
        else if (filteredPayments.Count == 1)
        {
            PayDegital(filteredPayments.FirstOrDefault().PaymentId);
        }

        if (GlobalInfo.CompanyInfo.Computer.IsAutoStartSaleInDigitalPayment && DankortProperty > 0m && ((GlobalInfo.CompanyInfo.TerminalId == 5 && PaymentId is (int)Common.SupportedPayments.DankortDenmark or (int)Common.SupportedPayments.DankortGermany or (int)Common.SupportedPayments.DankortSweden) || ((PaymentId == (int)Common.SupportedPayments.MobilePayDenmark || PaymentId == (int)Common.SupportedPayments.MobilePayWeb || PaymentId == (int)Common.SupportedPayments.MobilePaySweden) && DankortProperty != 0m && GlobalInfo.CompanyInfo.IsMobilePayIntegrated && GlobalInfo.ActivePayments.FirstOrDefault((PaymentModel x) => x.Id == PaymentId)?.IsInternalPayment == true)))
        {
            BtnSale_Click(null, null);
        }
    }

    /// <summary>
    /// Sets PaymentId and shows the payment's name next to the card amount. With empty input and a
    /// non-zero total, the whole total goes on the card and cash is zeroed. Otherwise the input
    /// becomes the card amount, and input plus cash must cover the total; if not, message m5 is
    /// shown and the input is cleared.
    /// </summary>
    private void PayDegital(int localPaymentId)
    {
        if (SaleItemsList.Count == 0)
        {
            return;
        }

        PaymentId = 0;
        DankortProperty = 0m;
        RefaundProperty = 0m;
        PaymentId = localPaymentId;
        TextBlockDankort.Text = GlobalInfo.ActivePayments.FirstOrDefault((PaymentModel x) => x.Id == localPaymentId).Name;
        if (tbInput.Text == "" && GlobalTotal != 0m)
        {
            CashProperty = 0m;
            DankortProperty = GlobalTotal;
            BtnSaleEnable();
            return;
        }

        if (TryParse.Return2DecimalFromText(tbInput.Text) + CashProperty < GlobalTotal)
        {
            MessageBoxCustom infoMessageBoxCustom = new(messageName["m5"], MessageType.Info, MessageButtons.Ok);
            infoMessageBoxCustom.ShowDialog();
            tbInput.Text = "";
            return;
        }

        decimal refundAmount = 0m;
        DankortProperty = TryParse.Return2DecimalFromText(tbInput.Text);
        // With a card amount, the change is card plus cash minus total, passed through
        // gf.AfrundingTilbagBetaling. For example, cash 20 and card 90 on a total of 100 give 10
        // before that call. With a card amount of zero, the change is cash minus the total after
        // that call.
        refundAmount = DankortProperty != 0m ? gf.AfrundingTilbagBetaling(CashProperty + DankortProperty - GlobalTotal) : (CashProperty - gf.AfrundingTilbagBetaling(GlobalTotal));
        if (refundAmount == 0m)
        {
            RefaundProperty = 0m;
        }

        // Positive change is shown through RefaundProperty. A negative result shows m5 again but
        // keeps the card amount already set.
        switch (refundAmount)
        {
            case > 0m:
                RefaundProperty = TryParse.Return2DecimalFromText(gf.ShowAmount(refundAmount, roundNumber: false));
                break;

            case < 0m:
                {
                    MessageBoxCustom infoMessageBoxCustom2 = new(messageName["m5"], MessageType.Info, MessageButtons.Ok);
                    infoMessageBoxCustom2.ShowDialog();
                    break;
                }
        }

        tbInput.Text = "";
        BtnSaleEnable();
    }

    /// <summary>
    /// The amount is sent as a positive number of minor units with separators removed, so 12.50 and
    /// -12.50 both become "1250". Nothing is sent when DankortProperty is zero. Any exception is
    /// logged and shown rather than thrown.
    /// </summary>
    private void CallDankort(string transactionType, decimal _dankort)
    {
        try
        {
            if (_dankort < 0m)
            {
                _dankort *= -1m;
            }

            string money = _dankort.ToString("0.00").Replace(".", "").Replace(",", "");
            if (DankortProperty != 0m)
            {
                point.StartTransaction(transactionType, money);
            }
        }
        catch (Exception ex)
        {
            GlobalInfo.WriteLog("CallDankort", "DynamicSaleView", ex.Message);
            new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
        }
    }

    private async Task<bool> FiskalyEndTransactionAsync(TxState txState, ProcessDataStandardV1ReceiptReceipt_type receiptType, string transactionId)
    {

        // A computer that is not a TSS computer returns true without calling Fiskaly.
        if (!GlobalInfo.IsTssComputer) return true;
        else
        {
            if (string.IsNullOrEmpty(transactionId))
            {
                new MessageBoxCustom("Fisklay error: transactionId is empty", MessageType.Error, MessageButtons.Ok).ShowDialog();
                return false;
            }
            // Cash is counted net of change, and card includes the credit total field. So cash 200
            // with change 30 and card 0 sends 170 and 0. When both are zero, the sum of
            // TotalPriceWithTax over all lines is sent as cash. Any error text returned by
            // FiskalyAPI is shown and makes the result false.
            decimal cashTotal = CashProperty - RefaundProperty;
            decimal dankortTotal = DankortProperty + TryParse.Return2DecimalFromText(tbKreditTotal.Text);
            if (cashTotal == 0m && dankortTotal == 0m)
                cashTotal = SaleItemsList.Sum(x => x.TotalPriceWithTax);
            string error = await FiskalyAPI.EndTransactionAsync(SaleItemsList.ToList(), cashTotal, dankortTotal, txState, receiptType, IsExportInvoice, transactionId);
            if (!string.IsNullOrWhiteSpace(error))
            {
                new MessageBoxCustom("Fisklay error: " + Environment.NewLine + error, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Stores the transaction id against this computer and the given invoice number. It then
    /// replaces FiskalyTransaction so the next sale starts without an id. On failure the error is
    /// logged and shown, and the current transaction is kept.
    /// </summary>
    private async Task FiskalyUpdateHeaderId(int invoiceNo)
    {
        if (GlobalInfo.IsTssComputer && !string.IsNullOrWhiteSpace(FiskalyTransaction.TransactionId))
        {
            try
            {
                await _updateData.FiskalySaleHeaderIdAsync(GlobalInfo.ComputerId, invoiceNo, FiskalyTransaction.TransactionId);
                FiskalyTransaction = new FiskalyModel();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("FiskalyUpdateHeaderId", "DynamicSaleView", ex.Message);
                MessageBoxCustom infoMessageBoxCustom = new(ex.Message, MessageType.Error, MessageButtons.Ok);
                infoMessageBoxCustom.ShowDialog();
            }
        }
    }

    /// <summary>
    /// Cancels the transaction recorded in the sale header stored for this computer. When none is
    /// found, the id is null and the overload below returns without acting.
    /// </summary>
    private async Task FiskalyCancelOldTransaction()
    {
        if (GlobalInfo.IsTssComputer)
        {
            try
            {
                FiskalySaleHeaderModel modelB = await _getData.FiskalySaleHeaderAsync(GlobalInfo.ComputerId);
                await FiskalyCancelOldTransaction(modelB?.TransactionId);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("FiskalyCancelOldTransaction", "DynamicSaleView", ex.Message);
                MessageBoxCustom infoMessageBoxCustom = new(ex.Message, MessageType.Error, MessageButtons.Ok);
                infoMessageBoxCustom.ShowDialog();
            }
        }
    }

    /// <summary>
    /// Ends the given transaction as CANCELLED with a CANCELLATION receipt, then replaces
    /// FiskalyTransaction with an empty model.
    /// </summary>
    private async Task FiskalyCancelOldTransaction(string transActionId)
    {
        if (!GlobalInfo.IsTssComputer || string.IsNullOrEmpty(transActionId))
        {
            return;
        }

        try
        {
            await FiskalyEndTransactionAsync(TxState.CANCELLED, ProcessDataStandardV1ReceiptReceipt_type.CANCELLATION, transActionId);
            FiskalyTransaction = new FiskalyModel();
        }
        catch (Exception ex)
        {
            GlobalInfo.WriteLog("FiskalyCancelOldTransaction", "DynamicSaleView", ex.Message);
            MessageBoxCustom infoMessageBoxCustom = new(ex.Message, MessageType.Error, MessageButtons.Ok);
            infoMessageBoxCustom.ShowDialog();
        }
    }

    /// <summary>
    /// Starts a RECEIPT transaction only when none is held yet, so an existing transaction id is
    /// kept.
    /// </summary>
    private async Task FiskalyStartTransactionOnOpenOrder()
    {
        string transId = string.Empty;
        if (GlobalInfo.IsTssComputer && string.IsNullOrEmpty(FiskalyTransaction.TransactionId))
        {
            transId = await FiskalyAPI.StartTransactionAsync(ProcessDataStandardV1ReceiptReceipt_type.RECEIPT);
            FiskalyTransaction.TransactionId = transId;
            FiskalyTransaction.Receipt_type = ProcessDataStandardV1ReceiptReceipt_type.RECEIPT;
        }
    }

    /// <summary>
    /// Acts only on a TSS computer with an empty sale list. It starts an ORDER transaction when
    /// TableNo is one of the TableDictionart values, and a RECEIPT otherwise. It returns false only
    /// when no id came back; every other case returns true without calling Fiskaly.
    /// </summary>
    private async Task<bool> StartTransactionOnAddItem()
    {
        if (!GlobalInfo.IsTssComputer || SaleItemsList.Count > 0) return true;
        string transId = string.Empty;
        ProcessDataStandardV1ReceiptReceipt_type receipt_Type = (TableDictionart.ContainsValue(TableNo))
            ? ProcessDataStandardV1ReceiptReceipt_type.ORDER
            : ProcessDataStandardV1ReceiptReceipt_type.RECEIPT;

        transId = await FiskalyAPI.StartTransactionAsync(receipt_Type);
        FiskalyTransaction.TransactionId = transId;
        FiskalyTransaction.Receipt_type = receipt_Type;
        return !string.IsNullOrWhiteSpace(transId);
    }

    /// <summary>
    /// For a table order that already has lines, sends an ACTIVE update with the current receipt
    /// type and id and returns its result. Every other case returns true.
    /// </summary>
    private async Task<bool> UpdateOrderTransactionOnAddItem()
    {
        if (!GlobalInfo.IsTssComputer || SaleItemsList.Count == 0 || !TableDictionart.ContainsValue(TableNo)) return true;
        return await FiskalyEndTransactionAsync(TxState.ACTIVE, FiskalyTransaction.Receipt_type, FiskalyTransaction.TransactionId);
    }

    /// <summary>
    /// With neither cash nor card the payment is invalid. Cash alone must reach TotalAmount, while
    /// any card amount is compared with AmountNotRounding. For example, with a total of 100 and an
    /// unrounded amount of 99.75, a card amount of 99.75 passes but the same amount in cash does
    /// not.
    /// </summary>
    public bool IsPaymentValid()
    {
        bool hasCash = CashProperty != 0m;
        bool hasDankort = DankortProperty != 0m;
        if (!hasCash && !hasDankort)
        {
            return false;
        }

        if (hasCash && !hasDankort)
        {
            return CashProperty >= TotalAmount;
        }

        if (!hasCash && hasDankort)
        {
            return DankortProperty >= AmountNotRounding;
        }

        return CashProperty + DankortProperty >= AmountNotRounding;
    }
}
