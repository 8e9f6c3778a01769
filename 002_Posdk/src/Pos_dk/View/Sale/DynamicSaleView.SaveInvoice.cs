/*
 * Stores the current sale as a receipt and then runs the work that follows a completed sale.
 * SaveInvoice first checks the sale lines and payment state. It may store a separate receipt for
 * an external gift card, then stores the main receipt through dbconnection.SaveRecept. Using the
 * new invoice id, it records gift-card lines and updates the POS+ and fiskaly headers. It then
 * resets the view's amounts and lines, opens the cash drawer, prints, optionally emails a PDF, and
 * moves to the table view or signs out. The result is the stored invoice id, or 0 when a check
 * fails or the receipt was not stored.
 */
using Dapper;
using Pos_dk.Helper;
using Pos_dk.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Pos_dk.Enums;

namespace Pos_dk.View.Sale
{
    public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Every rejected case shows a message box, except an empty list, and returns 0. Once the
        /// main receipt is stored, the id is returned even if a later step throws. kredit only
        /// turns off the check for item number 103. dankortInfo, cardScheme, paymentGuId and
        /// cardTerminalRequest are passed unchanged to SaveRecept for the main receipt.
        /// </summary>
        private async Task<int> SaveInvoice(bool kredit, string dankortInfo, string cardScheme, string paymentGuId, string cardTerminalRequest = "", bool waitingForCBS = false)
        {
            int _invoiceId;

            // An empty list returns 0 silently, with no message box.
            if (SaleItemsList.Count == 0)
                return 0;

            // For non-credit sales, any line with item number 103 blocks saving. The warning shows
            // text m61 followed by the Modelnr of the first such line.
            if (!kredit)
                if (SaleItemsList.Where(x => x.ItemNumber == 103).ToList().Count > 0)
                {
                    MessageBoxCustom messageBoxCustom1 = new(messageName["m61"] + SaleItemsList.Where(x => x.ItemNumber == 103).FirstOrDefault().Modelnr, MessageType.Warning, MessageButtons.Ok);
                    messageBoxCustom1.ShowDialog();
                    return 0;
                }

            // A card amount without a payment id is rejected, because PaymentId is what SaveRecept
            // stores for the card part.
            if (DankortProperty != decimal.Zero && PaymentId == 0)
            {
                MessageBoxCustom messageBoxCustomPayment = new("Error, PaymentId is 0", MessageType.Error, MessageButtons.Ok);
                messageBoxCustomPayment.ShowDialog();
                return 0;
            }

            // At least one included line must carry a real ItemId (greater than 0).
            if (!SaleItemsList.Any(x => x.ItemId > 0 && x.IsItemIncluded))
            {
                MessageBoxCustom messageBoxCustom1 = new("Error, Item id missing", MessageType.Error, MessageButtons.Ok);
                messageBoxCustom1.ShowDialog();
                return 0;
            }

            // The check requires a non-comment line with zero tax. Once it passes, the update sets
            // the default tax id on every included line with a positive ItemId and zero TaxId,
            // comment lines included.
            if (SaleItemsList.Any(x => x.ItemId > 0 && x.TaxId == decimal.Zero && x.IsItemIncluded && !x.IsComment))
            {
                int _taxID = GlobalInfo.Taxs.FirstOrDefault(x => x.DefaultTax).Id;
                SaleItemsList.Where(x => x.ItemId > 0 && x.TaxId == decimal.Zero && x.IsItemIncluded).Update(x => x.TaxId = _taxID);
            }

            _invoiceId = 0;
            // receiptStored is set right after the main receipt is saved. The catch block relies
            // on it to keep the id when printing, email or navigation fails later.
            bool receiptStored = false;

            try
            {
                // Only included lines go on this receipt. Excluded lines are kept and become the
                // next sale further down.
                var saleLines = SaleItemsList.Where(x => x.IsItemIncluded).ToList();

                // A year of 1900 is treated as a broken clock. The dialog offers OK and Cancel,
                // but either choice returns 0.
                if (invoiceDate.Year == 1900)  //  If Datetime computer is crashed
                {
                    MessageBoxCustom messageBoxCustomFunc = new("Computer datetime is wrong!", MessageType.Error, MessageButtons.OkCancel);
                    messageBoxCustomFunc.ShowDialog();
                    return 0;
                }

                // diff is what the customer overpaid. For example, rounded cash 100 plus card 0
                // minus total 87.50 gives a diff of 12.50.
                decimal diff = gf.RoundCash(CashProperty) + DankortProperty - TotalAmount;

                // The refund is replaced by diff only when cash exceeds the total and an existing
                // non-zero refund disagrees with it. A zero refund is left at zero.
                if (CashProperty > 0 && RefaundProperty != decimal.Zero && RefaundProperty != diff && CashProperty > TotalAmount)
                    RefaundProperty = diff;

                bool needToSendToKitchen = false;

                // For a table sale, the customer name falls back to the table number. The flag
                // later reopens the table after saving.
                if (!string.IsNullOrEmpty(TableNo))
                {
                    if (string.IsNullOrEmpty(Customer.Name))
                        Customer.Name = TableNo;

                    needToSendToKitchen = true;
                }

                // When a gift-card payment line exists, the code looks for the first active
                // external gift-card payment whose name appears, case-insensitively, in some
                // line's Kommentar. It creates the card and stores it as a receipt of its own
                // before the main receipt. The break means at most one such card is handled.
                if (saleLines.Any(x => x.ItemNumber == (int)SupportedSaleItems.GiftCardPayment))
                {
                    var externalPayments = GlobalInfo.ActivePayments.Where(x => x.IsExternalGiftCard).ToList();

                    foreach (var externalGiftCardPayment in externalPayments)
                    {
                        if (saleLines.Any(x => x.Kommentar.ToLower().Contains(externalGiftCardPayment.Name.ToLower())))
                        {
                            SaleLineModel gift = saleLines.FirstOrDefault(x => x.Kommentar.ToLower().Contains(externalGiftCardPayment.Name.ToLower()));
                            // The card name is the comment with the payment name removed, ignoring
                            // case. The price is the line price negated, so a payment line of -200
                            // gives a card worth 200.
                            string name = Regex.Replace(gift.Kommentar, Regex.Escape(externalGiftCardPayment.Name), "", RegexOptions.IgnoreCase).Trim();
                            decimal price = decimal.MinusOne * TryParse.Return2DecimalFromText(gift.PriceAsIs);

                            if (await CreateGiftCard(name, price))
                            {
                                ItemModel giftCardItem = await _getData.ItemGiftCardAsync(name);

                                var giftCard = await AddItemCopy(new SaleLineModel(giftCardItem), 1, 0);

                                List<SaleLineModel> _giftCard = new() { giftCard };

                                // This receipt has no cash, the card value as its card amount, and
                                // the external payment's id as payment id. It is not sent to the
                                // kitchen.
                                _invoiceId = await dbconnection.SaveRecept(0, price, Customer, _giftCard, 0, IsExportInvoice, dankortInfo, externalGiftCardPayment.Id, string.Empty, string.Empty, gf.CreateInvoiceDate(invoiceDate), string.Empty, false);

                                if (_invoiceId == 0)
                                {
                                    MessageBoxCustom messageBoxCustomInvoice = new("Error Gavekort, invoiceId=" + _invoiceId, MessageType.Error, MessageButtons.Ok);
                                    messageBoxCustomInvoice.ShowDialog();
                                    return 0;
                                }

                                // Advancing invoiceDate by one second gives the main receipt a
                                // later date than the gift-card receipt stored just before it.
                                invoiceDate = invoiceDate.AddSeconds(1);
                                break;
                            }
                            else
                            {
                                MessageBoxCustom messageBoxCustomCard = new("Gavekortet kunne ikke oprettes, prøv igen!", MessageType.Error, MessageButtons.Ok);
                                messageBoxCustomCard.ShowDialog();
                                return 0;
                            }
                        }
                    }
                }

                // The main receipt carries all included lines, the cash, card and refund amounts,
                // and the kitchen flag.
                _invoiceId = await dbconnection.SaveRecept(CashProperty, DankortProperty, Customer, saleLines, RefaundProperty, IsExportInvoice, dankortInfo, PaymentId, cardScheme, paymentGuId, gf.CreateInvoiceDate(invoiceDate), cardTerminalRequest, needToSendToKitchen);


                if (_invoiceId == 0)
                {
                    MessageBoxCustom messageBoxCustomInvoice = new("Error no=" + _invoiceId, MessageType.Error, MessageButtons.Ok);
                    messageBoxCustomInvoice.ShowDialog();

                    return 0;

                }

                receiptStored = true;

                // POS+ Add Invoice

                await PosPlusAddInvoice();

                // PosPlus lines Gavekort Lines (gavekort should not be in posplus database but they put it there)

                foreach (SaleLineModel invoiceLine in saleLines.Where(x => x.ItemNumber == (int)SupportedSaleItems.GiftCard))
                {
                    // Each sold gift-card line and each gift-card payment line is written against
                    // the new invoice id, with its total including tax and its comment.
                    await _addData.GiftCardLineAsync(_invoiceId, invoiceLine.TotalPriceWithTax, invoiceLine.Kommentar);
                }

                foreach (SaleLineModel invoiceLine in saleLines.Where(x => x.ItemNumber == (int)SupportedSaleItems.GiftCardPayment))
                {
                    await _addData.GiftCardLineAsync(_invoiceId, invoiceLine.TotalPriceWithTax, invoiceLine.Kommentar);
                }

                // POS+ Update Headerer

                await PosPlusUpdate(_invoiceId);


                // fiskaly 
                await FiskalyUpdateHeaderId(_invoiceId);

                // The lines that were not on this receipt become the new list and are marked
                // included, so they form the next sale.
                SaleItemsList = new(SaleItemsList.Where(x => !x.IsItemIncluded).ToList());
                SaleItemsList.Update(x => x.IsItemIncluded = true);

                // A customer display on a non-restaurant computer is given the new list.
                if (GlobalInfo.CompanyInfo.ShowCustomerDisplay && !GlobalInfo.CompanyInfo.Computer.IsRestaurant)
                    cd.SaleItemsList = SaleItemsList;


                GlobalInfo.WriteLog("SaveInvoice", "DynamicSaleView", "2 ..");

                gf.ResetOfferIndo();

                // With EmailAfterSale enabled, the header is read back to find the customer. A PDF
                // is mailed only if the customer has an email address, using email text id 3 with
                // the invoice id added to the subject. The sending dialog is closed here, or in
                // the catch block on failure.
                if (GlobalInfo.FunctionsList.Where(x => x.Name == "EmailAfterSale").Count() > 0)
                {
                    Dispatcher.Invoke(() => { sendingEmailDialogBox.DialogHost.IsOpen = true; });

                    var _SaleHeader = await _getData.SaleHeaderAsync(_invoiceId);

                    if (_SaleHeader != null)
                    {
                        var _customer = await _getData.CustomerByIdAsync(_SaleHeader.CustomerLineId);

                        if (_customer != null && !string.IsNullOrWhiteSpace(_customer.Email))
                        {
                            string pdfFile = await _printServices.CreateSaleInvoicePDF(_invoiceId, SupportedPrint.Invoice);
                            if (!string.IsNullOrWhiteSpace(pdfFile))
                            {
                                List<string> pdfFiles = new();
                                pdfFiles.Add(pdfFile);
                                EmailTextModel Content = GlobalInfo.EmailTexts.FirstOrDefault(x => x.Id == 3);

                                await _emailService.Email_send(_customer.Email, pdfFiles, Content.EmailBody, Content.EmailSubject + " " + _invoiceId);
                            }
                            _customer = null;
                        }
                        else
                        {
                            MessageBoxCustom messageBoxCustomEmail = new("No email ! ", MessageType.Warning, MessageButtons.Ok);
                            messageBoxCustomEmail.ShowDialog();
                        }

                    }
                    sendingEmailDialogBox.DialogHost.IsOpen = false;
                }

                #region Set Value to 0 and clear

                // The paid amounts are copied before they are zeroed, because the cash-drawer
                // decision below needs them.
                decimal paidCash = CashProperty;
                decimal paidDankort = DankortProperty;

                // If lines remain for a next sale, the totals are zeroed and recomputed from those
                // lines. Otherwise the included-item control is hidden.
                if (SaleItemsList.Any())
                {
                    tbKreditTotal.Text = "0";

                    DankortProperty = decimal.Zero;
                    CashProperty = decimal.Zero;
                    RefaundProperty = decimal.Zero;
                    TotalAmount = decimal.Zero;
                    AmountNotRounding = decimal.Zero;
                    tbSubTotalNetto.Text = "0";
                    TextBoxMoms.Text = "0";

                    await UpdateTotalPrice();
                }
                else
                    IsItemIncludedVisibility = false;

                // The drawer opens at most once. A cash payment takes precedence over a card
                // payment, and the same control bytes go to the small printer either way.
                if (GlobalInfo.CompanyInfo.AutoOpenCashDrowerForCash && paidCash != decimal.Zero)
                    await RawPrinterHelper.OpenCashDrawer(GlobalInfo.CompanyInfo.PrinterNameSmall, Encoding.ASCII.GetString(new byte[] { 27, 112, 48, 55, 121 }));
                else if (GlobalInfo.CompanyInfo.AutoOpenCashDrowerForDankort && paidDankort != decimal.Zero)
                    await RawPrinterHelper.OpenCashDrawer(GlobalInfo.CompanyInfo.PrinterNameSmall, Encoding.ASCII.GetString(new byte[] { 27, 112, 48, 55, 121 }));

                // With AutoPrintPos, the receipt is always printed. Without it, the receipt is
                // printed only when lines remain for a next sale.
                if (GlobalInfo.CompanyInfo.AutoPrintPos)
                    await _printServices.Print80(_invoiceId, SupportedPrint.Invoice);

                if (!GlobalInfo.CompanyInfo.AutoPrintPos && SaleItemsList.Any())
                    await _printServices.Print80(_invoiceId, SupportedPrint.Invoice);

                //if kittchen printer Is there print kittchen list
                if (GlobalInfo.CompanyInfo.Computer.IsKitchenPrinterActive)
                {
                    // The kitchen copy is printed either as one list or with items separated,
                    // depending on the computer setting.
                    if (!GlobalInfo.CompanyInfo.Computer.IsPrintKitchenItemsSeparately)
                        await _printServices.Print80Kitchen(_invoiceId, SupportedPrint.Invoice);
                    else
                        await _printServices.Print80KitchenSeperatedItems(_invoiceId, SupportedPrint.Invoice);
                }

                #region Need to clear for payment --> before payment have became Ixbenix  ClearAll before showing confirmation PopUP (ex: PosPlus..)

                ClearAll(false);

                #endregion

                CreateJsonData();

                await PengIkassen();

                tbInput.Text = "";
                tbInput.Focus();

                PlayMp3File();

                BtnSaleEnable();

                // After a table sale, the table is reopened and the code waits one second before
                // deciding on sign-out or the table view.
                if (needToSendToKitchen)
                {
                    await TableClick(TableNo);
                    await Task.Delay(1000);
                }


                // Signing out or opening the table view happens only when no lines are left.
                // Signing out takes precedence.
                if (!SaleItemsList.Any() && GlobalInfo.CompanyInfo.Computer.IsSignOutAfterEachSale)
                    Switcher.SigOut();

                else if (!SaleItemsList.Any() && GlobalInfo.CompanyInfo.Computer.IsOpenTableViewWhenClosingTable)
                {
                    Dispatcher.Invoke(() =>
                    {
                        vexelPayDialogBox.DialogHost.IsOpen = false;
                        vexelPayDialogBox.Status = string.Empty;
                    });

                    await OpenTablesBtnClickFunction();
                }

                #endregion
            }
            catch (Exception ex)
            {
                // The error is logged and shown, and the email dialog is closed. The id falls back
                // to 0 only if the main receipt was never stored.
                GlobalInfo.WriteLog("SaveInvoice", "DynamicSaleView", ex.Message);
                sendingEmailDialogBox.DialogHost.IsOpen = false;
                MessageBoxCustom messageBox = new(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBox.ShowDialog();
                if (!receiptStored)
                    _invoiceId = 0;
            }


            return _invoiceId;
        }
    }
}
