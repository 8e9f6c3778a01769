/*
 * Stores sales in the database: receipts, credit notes, immediate orders and table orders. Each
 * public save method flattens the on-screen sale lines with GetDataBaseSaleLineModel and sums
 * amount, VAT and net from the flattened rows. It creates a customer when needed, builds a
 * SaleHeaderModel plus a table of line rows, and passes both to the repository objects made in the
 * constructor. Receipts (when IsSAFT is on) and every credit note also write a signed event cash
 * transaction, chained to the last signature stored for this computer. SaveRecept can call
 * SaveOrder to send the sale to a kitchen display. Failures are logged and shown in a message box,
 * and a return of 0 means no invoice number was obtained.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Pos_dk.Enums;
using Pos_dk.Models;
using Pos_dk.Models.SAFT;
using Pos_dk.SAFT;
using Pos_dk.View;
using Pos_dk.View.HelperView.Restaurant;

namespace Pos_dk.Helper
{
    class DBConnection
    {
        /// <summary>
        /// Repository helpers are created once per DBConnection in the constructor and shared by
        /// every save method, so one instance serves several saves.
        /// </summary>
        Repository.AddData _addData;
        Repository.GetData _getData;

        Repository.UpdateData _updateData;
        Repository.DeleteData _deleteData;

        /// <summary>
        /// Used only to turn the dankort amount, payment id and payment info into the payment code
        /// stored on event cash transactions.
        /// </summary>
        GlobalFunctions gf;

        public DBConnection()
        {
            _addData = new Repository.AddData();
            _getData = new Repository.GetData();
            _deleteData = new Repository.DeleteData();
            _updateData = new Repository.UpdateData();
            gf = new GlobalFunctions();
        }

        /// <summary>
        /// Flattens sale lines into database rows. Lines with ItemId 0 or IsComment set are
        /// dropped. Each kept line yields its own row, followed by one row per non-comment
        /// modifier. An empty input gives an empty list, which callers treat as nothing to save.
        /// </summary>
        private List<SaleLineToDBModel> GetDataBaseSaleLineModel(List<SaleLineModel> lines)
        {


            var diff = lines.Where(x => x.ItemId != 0 && x.IsComment == false).ToList().SelectMany(line =>
            {

                List<SaleLineToDBModel> list = new List<SaleLineToDBModel>();

                list.Add(new SaleLineToDBModel(line));

                if (line.Modifiers != null)
                {
                    // Modifier rows get ids that follow the parent's id, counting only non-comment
                    // modifiers. For example, a line with Id 10 and modifiers [comment, A, B]
                    // yields A=11 and B=12. A null Modifiers list adds no rows.
                    list.AddRange(line.Modifiers.Where(x => x.IsComment == false).Select((mod, index) => new SaleLineToDBModel(line, mod) { Id = line.Id + index + 1 }));
                }
                return list;
            }).ToList();


            return diff;
        }

        /// <summary>
        /// Saves a paid receipt and returns its invoice number, or 0 when nothing was stored. The
        /// order of steps is: customer, header and lines with retries, SAFT transaction, then the
        /// kitchen order. isThisTableSale suppresses the kitchen-display order.
        /// </summary>
        public async Task<int> SaveRecept(decimal kontant, decimal dankort, CustomerModel customer, List<SaleLineModel> dataTable, decimal tilbageBetaling, bool isExportInvoice, string paymentInfo, int paymentId, string cardScheme, string paymentGuId, DateTime invoiceDate, string cardTerminalRequest, bool isThisTableSale = false)
        {
            int localKreditId = 0;
            int localKundeId = 0;
            int localBilagnrId = 0;

            // Weight-unit lines add Quantity/1000, and other lines add Weight*Quantity/1000. For
            // example, a weight line with Quantity 500 plus a line with Weight 200 and Quantity 3
            // gives 0.5 + 0.6 = 1.1.
            var kilogram = (decimal)dataTable.Where(x => x.UnitId == (int)SupportedUnits.Weight).Sum(x => x.Quantity) / 1000 + (decimal)dataTable.Where(x => x.UnitId != (int)SupportedUnits.Weight).Sum(x => x.Weight * x.Quantity) / 1000;

            var totalVeagt = kilogram;

            List<SaleLineToDBModel> saleLineToDB = GetDataBaseSaleLineModel(dataTable);

            // Totals come from the flattened rows, so modifiers count. For example, PriceWithTax
            // 125, Antal 2 and TotalTaxValue 50 give amount 250, VAT 50 and net 200.
            decimal _netAmount = saleLineToDB.Sum(x => x.PriceWithTax * x.Antal - x.TotalTaxValue);
            decimal vatAmount = saleLineToDB.Sum(x => x.TotalTaxValue);
            decimal amount = saleLineToDB.Sum(x => x.PriceWithTax * x.Antal);

            // Kunde
            localKundeId = customer.Id;
            // A customer is inserted only when it has no id but has a non-blank name. If the
            // insert fails, the error is shown and the sale continues with KundeId 0.
            if (customer.Id == 0 && !string.IsNullOrWhiteSpace(customer.Name))
            {
                try
                {
                    var __customer = await _addData.CustomerAsync(customer);
                    localKundeId = __customer.Id;
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("SaveRecept", "Error save customer", ex.Message);

                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                }
            }

            try
            {
                // Returns 0 before any database write when every line was a comment or had ItemId
                // 0. The original lines are logged as JSON.
                if (saleLineToDB.Count == 0)
                {
                    var json = JsonConvert.SerializeObject(dataTable);
                    GlobalInfo.WriteLog("SaveRecept", "1 invoice no=0", json);
                    return 0;
                }

                var __header = new SaleHeaderModel()
                {
                    Date = invoiceDate,
                    SalerId = GlobalInfo.UserId,

                    KundeId = localKundeId,
                    Kontant = (double)kontant,
                    Dankort = (double)dankort,
                    CreditId = localKreditId,

                    Export = isExportInvoice,
                    Amount = (double)amount,
                    Refund = (double)tilbageBetaling,
                    NetAmount = (double)_netAmount,
                    Weight = (double)totalVeagt,
                    VatAmount = (double)vatAmount,
                    PaymentId = paymentId,
                    PaymentInfo = paymentInfo,
                    CardScheme = cardScheme,
                    PaymentGuId = paymentGuId,
                    CardTerminalRequest = cardTerminalRequest,
                };

                // Converts the rows into the table passed to InvoiceAsync. An empty result is
                // rejected the same way as an empty line list.
                var __dt = GlobalInfo.BuildSaleLineTvp(saleLineToDB);

                if (__dt.Rows.Count == 0)
                {
                    var json = JsonConvert.SerializeObject(__dt);
                    GlobalInfo.WriteLog("SaveRecept", "2 invoice no=0", json);
                    return 0;
                }

                // Tries the insert up to 30 times, pausing 2 seconds after each result of 0 or
                // less. This gives roughly a minute of waiting before the sale is logged and 0 is
                // returned.
                for (int i = 0; i < 30; i++)
                {
                    localBilagnrId = await _addData.InvoiceAsync(__header, __dt);
                    if (localBilagnrId > 0)
                    {
                        break;
                    }
                    else {
                        await Task.Delay(2000);
                    }
                }
                if (localBilagnrId < 1)
                {
                    var json = JsonConvert.SerializeObject(__dt);
                    GlobalInfo.WriteLog("SaveRecept", "3 invoice no=0", json);
                    return 0;
                }

                // The SAFT transaction is written only after the invoice number exists, because
                // that number becomes both Nr and TransID.
                if (GlobalInfo.CompanyInfo.IsSAFT == true)
                {
                    var payment = gf.GetPaymentCodeId(dankort, paymentId, paymentInfo);

                    EventCashtransactionModel __ect = new EventCashtransactionModel();
                    __ect.Nr = localBilagnrId;
                    __ect.TransID = localBilagnrId;
                    __ect.TransTypeId = GlobalInfo.EventTypes.FirstOrDefault(x => x.PredefinedBasicID == (int)SupportedVoucherTransactionType.P_Og_H).Id;

                    // A non-negative amount is recorded as type C with the P_Og_H event type. A
                    // negative total switches to type D with the Credit_Note event type.
                    if (amount >= 0)
                    {
                        __ect.AmntTp = char.Parse(SupportedSAFTAmntTps.C.ToString());
                        __ect.TransTypeId = GlobalInfo.EventTypes.FirstOrDefault(x => x.PredefinedBasicID == (int)SupportedVoucherTransactionType.P_Og_H).Id;
                    }
                    else
                    {
                        __ect.AmntTp = char.Parse(SupportedSAFTAmntTps.D.ToString());
                        __ect.TransTypeId = GlobalInfo.EventTypes.FirstOrDefault(x => x.PredefinedBasicID == (int)SupportedVoucherTransactionType.Credit_Note).Id;
                    }

                    __ect.EmpID = GlobalInfo.UserId;
                    // Uses the same flattened sum as amount, so TransAmntIn equals the header
                    // Amount.
                    __ect.TransAmntIn = saleLineToDB.Sum(x => x.PriceWithTax * x.Antal);
                    __ect.TransAmntEx = _netAmount;
                    __ect.DegitalPaymentTypeId = payment;
                    __ect.TransDateTime = invoiceDate;

                    // Reads the last stored signature for this computer and passes it into the new
                    // signature. This chains transactions, so this read must come right before
                    // signing and saving.
                    var previousHash =
                            await _getData.EventCashTransactionLastSignatureAsync(GlobalInfo.ComputerId);


                    // Every transaction field above must be set before this call, since the
                    // signature result is computed from the model passed in.
                    var resSign = DigitalSignature.SignTransaction(__ect, previousHash, GlobalInfo.EvmeBexPosLicense);

                    __ect.Signature = resSign.Signature;
                    __ect.KeyVersion = resSign.KeyVersion;
                    __ect.CertificateData = resSign.CertificateData;
                    __ect.ReceiptData = resSign.ReceiptDataWithOutSignature;
                    __ect.IsSignatureValid = resSign.IsSignatureValid;

                    __ect.ComputerId = GlobalInfo.ComputerId;

                    var ectId = await _addData.EventCashTransactionAsync(__ect);

                    // Reloads the lines just stored under the new invoice number, so the
                    // transaction lines match the database rows rather than the in-memory list.
                    var __saleLines = await _getData.SaleLinesAsync(localBilagnrId);

                    // Links the stored lines to the new transaction under the event type whose
                    // English description is "Sale". If no event type matches, FirstOrDefault
                    // yields null and the outer catch handles the exception.
                    await _addData.EventCashtransactionLineAsync(ectId, GlobalInfo.EventTypes.FirstOrDefault(x => x.EnglishDescription == "Sale").Id, __saleLines);
                }

                if (GlobalInfo.CompanyInfo.IsAnyKitchenDisplayActive && !isThisTableSale)
                {
                    GlobalInfo.WriteLog("SaveRecept", "7 is any kitchen display", "");
                    // Builds the kommentar as "invoice|time|", with the time one second before
                    // invoiceDate in yyyy-MM-ddTHH:mm:ss form. For example, invoice 1234 gives
                    // "1234|<time>|". SaveOrder reads the second segment back as its sale date.
                    var kommentar = localBilagnrId.ToString() + "|" + invoiceDate.AddSeconds(-1).ToString("yyyy-MM-ddTHH:mm:ss") + "|";

                    // Writes the resolved id back onto the shared customer object. SaveOrder then
                    // sees a non-zero id and does not insert the customer a second time.
                    customer.Id = localKundeId;
                    await SaveOrder(kontant, dankort, customer,
                        new System.Collections.ObjectModel.ObservableCollection<SaleLineModel>(dataTable),
                        kommentar, GlobalInfo.CountryLanguage["SavedAttachment"] ?? "Order", 0, false, false);
                }

            }
            catch (Exception ex)
            {
                // If the invoice was already stored when a later step failed, its number is still
                // returned rather than 0.
                GlobalInfo.WriteLog("SaveRecept", "Error", ex.Message);

                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return localBilagnrId;
            }
            return localBilagnrId;
        }
        /// <summary>
        /// Returns true only for "T" followed by one to three digits whose value is 1 to 200. For
        /// example, "T7" and "T200" pass, while "T0", "T201", "T1234" and "t5" fail.
        /// </summary>
        private bool IsCustomerNameIsTable(string cusomerName)
        {
            // Check if the input string matches the pattern of "T" followed by a number of up to three digits
            if (Regex.IsMatch(cusomerName, @"^T(\d{1,3})$"))
            {
                // Extract the number part and parse it
                int number = int.Parse(Regex.Match(cusomerName, @"\d+").Value);

                // Check if the number is between 1 and 200
                if (number >= 1 && number <= 200)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Saves a credit note against invoice creditId and returns the new invoice number, or 0 if
        /// the header insert failed. Unlike SaveRecept, it always writes a signed event cash
        /// transaction, then records gift-card, customer-line and payment links.
        /// </summary>
        public async Task<int> SaveCredit(int creditId, decimal kontant, decimal dankort, CustomerModel customer, List<SaleLineModel> dataTable, bool isExportInvoice, string paymentInfo, int paymentId, string cardScheme, string paymentGuId, DateTime invoiceDate)
        {
            int localKundeId = 0;
            int localBilagnrId = 0;

            List<SaleLineToDBModel> saleLineToDB = GetDataBaseSaleLineModel(dataTable);

            // Prices and tax are negated, but Antal is not, so all totals below turn negative. For
            // example, PriceWithTax 100 with tax 20 and Antal 1 gives amount -100, VAT -20 and net
            // -80.
            saleLineToDB.Update(x => x.PriceAsIs = x.PriceAsIs * -1);
            saleLineToDB.Update(x => x.PriceWithTax = x.PriceWithTax * -1);

            saleLineToDB.Update(x => x.TotalPriceAsIs = x.TotalPriceAsIs * -1);
            saleLineToDB.Update(x => x.TotalTaxValue = x.TotalTaxValue * -1);

            decimal amount = saleLineToDB.Sum(x => x.PriceWithTax * x.Antal);
            decimal vatAmount = saleLineToDB.Sum(x => x.TotalTaxValue);
            decimal _netAmount = saleLineToDB.Sum(x => x.PriceWithTax * x.Antal - x.TotalTaxValue);
            var kilogram = (decimal)dataTable.Where(x => x.UnitId == (int)SupportedUnits.Weight).Sum(x => x.Quantity) / 1000 + (decimal)dataTable.Where(x => x.UnitId != (int)SupportedUnits.Weight).Sum(x => x.Weight * x.Quantity) / 1000;
            var totalVeagt = kilogram;

            // Kunde
            localKundeId = customer.Id;
            if (customer.Id == 0 && !string.IsNullOrWhiteSpace(customer.Name))
            {
                try
                {
                    var __customer = await _addData.CustomerAsync(customer);
                    localKundeId = __customer.Id;
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("SaveCredit", "Error customer", ex.Message);

                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                }
            }


            try
            {
                var __header = new SaleHeaderModel()
                {
                    Date = invoiceDate,
                    SalerId = GlobalInfo.UserId,

                    KundeId = localKundeId,
                    Kontant = (double)kontant,
                    Dankort = (double)dankort,
                    CreditId = creditId,

                    Export = isExportInvoice,
                    Amount = (double)amount,
                    Refund = 0,
                    NetAmount = (double)_netAmount,
                    Weight = (double)totalVeagt,
                    VatAmount = (double)vatAmount,
                    PaymentId = paymentId,
                    PaymentInfo = paymentInfo,
                    CardScheme = cardScheme,
                    PaymentGuId = paymentGuId,
                    CardTerminalRequest = "",
                };

                // Unlike SaveRecept, there is no check for an empty line list before this. Such
                // input only stops here, on an empty table.
                var __dt = GlobalInfo.BuildSaleLineTvp(saleLineToDB);

                if (__dt.Rows.Count == 0)
                {
                    var json = JsonConvert.SerializeObject(__dt);
                    GlobalInfo.WriteLog("SaveRecept", "2 invoice no=0", json);
                    return 0;
                }

                // Uses the same 30 attempts with 2-second pauses as SaveRecept.
                for (int i = 0; i < 30; i++)
                {
                    localBilagnrId = await _addData.InvoiceAsync(__header, __dt);
                    if (localBilagnrId > 0)
                    {
                        break;
                    }
                    else {
                        await Task.Delay(2000);
                    }
                }

                if (localBilagnrId < 1)
                {
                    var json = JsonConvert.SerializeObject(__dt);
                    GlobalInfo.WriteLog("SaveCredit", "3 invoice no=0", json);
                    return 0;
                }

                // Links the original invoice to the new credit invoice number. This happens inside
                // the try, so a failure here returns 0 even though the credit invoice exists.
                await _updateData.SaleHeaderUpdateCreditInvoiceAsync(creditId, localBilagnrId);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SaveCredit", "Error", ex.Message);

                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return 0;
            }

            // The gift card refund is requested once for each matching item kind. A credit with
            // both GiftCardPayment and GiftCard lines calls it twice.
            if (dataTable.Any(x => x.ItemNumber == (int)SupportedSaleItems.GiftCardPayment))
            {
                await _addData.GiftCardRefundAsync(creditId, localBilagnrId);
            }
            if (dataTable.Any(x => x.ItemNumber == (int)SupportedSaleItems.GiftCard))
            {
                await _addData.GiftCardRefundAsync(creditId, localBilagnrId);
            }
            // Runs for every credit once the invoice number exists, whatever the lines contain.
            await _addData.CustomerLineRefundAsync(creditId, localBilagnrId);
            // Overwrites Id on every line in the caller's list with the new invoice number. The
            // caller sees this change after the method returns.
            dataTable.Update(x => x.Id = localBilagnrId);
            // Failures in this block are logged and shown, but they do not stop the payment steps
            // or change the returned number.
            try
            {
                var payment = gf.GetPaymentCodeId(dankort,paymentId,paymentInfo);
                
                EventCashtransactionModel __ect = new EventCashtransactionModel();
                __ect.Nr = localBilagnrId;
                __ect.TransID = localBilagnrId;
                // The event type is always Credit_Note here. AmntTp still follows the sign, so a
                // normal negative credit gets D.
                __ect.TransTypeId = GlobalInfo.EventTypes.FirstOrDefault(x => x.PredefinedBasicID == (int)SupportedVoucherTransactionType.Credit_Note).Id;
                __ect.AmntTp = amount >= 0 ? char.Parse(SupportedSAFTAmntTps.C.ToString()) : char.Parse(SupportedSAFTAmntTps.D.ToString());

                __ect.EmpID = GlobalInfo.UserId;
                __ect.TransAmntIn = amount;
                __ect.TransAmntEx = _netAmount;
                __ect.DegitalPaymentTypeId = payment;
                __ect.TransDateTime = invoiceDate;

                // The chain signature is read and used in the same order as in SaveRecept.
                var previousHash =
                      await _getData.EventCashTransactionLastSignatureAsync(GlobalInfo.ComputerId);


                var resSign = DigitalSignature.SignTransaction(__ect, previousHash, GlobalInfo.EvmeBexPosLicense);

                __ect.Signature = resSign.Signature;
                __ect.KeyVersion = resSign.KeyVersion;
                __ect.CertificateData = resSign.CertificateData;
                __ect.ReceiptData = resSign.ReceiptDataWithOutSignature;
                __ect.IsSignatureValid = resSign.IsSignatureValid;

                __ect.ComputerId = GlobalInfo.ComputerId;

                var ectId = await _addData.EventCashTransactionAsync(__ect);

                var __saleLines = await _getData.SaleLinesAsync(localBilagnrId);

                // Lines are linked under the event type described as "Returns".
                await _addData.EventCashtransactionLineAsync(ectId, GlobalInfo.EventTypes.FirstOrDefault(x => x.EnglishDescription == "Returns").Id, __saleLines);


            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SaveCredit", "Error", ex.Message);

                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }

            // Payment id 2, when it is an active internal payment with a non-zero dankort, gets a
            // MobilePaySaleHeader record. Otherwise, a non-empty paymentInfo leads to a terminal
            // record.
            if (dankort != 0 && paymentId == 2 && GlobalInfo.ActivePayments.Any(x => x.Id == paymentId && x.IsInternalPayment == true))
            {
                await _addData.MobilePaySaleHeaderAsync(localBilagnrId, paymentInfo, cardScheme);
            }
            else if (dankort != 0 && !String.IsNullOrEmpty(paymentInfo) && localBilagnrId > 0)
            {
                try
                {
                    // Only the four listed terminal types write a terminal record. A missing card
                    // scheme is stored as "Mastercard".
                    if (GlobalInfo.CompanyInfo.TerminalId == (int)Terminal.WorldLine || GlobalInfo.CompanyInfo.TerminalId == (int)Terminal.Bambora || GlobalInfo.CompanyInfo.TerminalId == (int)Terminal.Nets || GlobalInfo.CompanyInfo.TerminalId == (int)Terminal.QPay)
                    {
                        if (cardScheme == null) {
                            cardScheme = "Mastercard";
                        }
                        await _addData.FlatPaySaleHeaderAsync(localBilagnrId, cardScheme, paymentInfo, paymentGuId);
                    }
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("SaveCredit", "Error payment", ex.Message);

                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                }
            }
            // Any non-zero dankort with a positive payment id also links that payment. This can be
            // in addition to the terminal record above.
            if (dankort != 0 && localBilagnrId > 0 && paymentId > 0)
            {
                await _addData.PaymentSaleHeaderAsync(paymentId, localBilagnrId);
            }

            // Credits that contain a gift card payment line are linked to the first active payment
            // not marked IsRevenue, if one exists.
            if (dataTable.Any(x => x.ItemNumber == (int)SupportedSaleItems.GiftCardPayment) && localBilagnrId > 0)
            {
                var payment = GlobalInfo.ActivePayments.FirstOrDefault(x => !x.IsRevenue);
                if (payment?.Id > 0)
                {
                    await _addData.PaymentSaleHeaderAsync(payment.Id, localBilagnrId);
                }
            }

            return localBilagnrId;
        }

        /// <summary>
        /// Stores an immediate order, such as a kitchen order or a web order, and returns the
        /// number given by ImmediateBilagAsync, or 0 on error. Its sale date comes from the
        /// kommentar rather than from a parameter.
        /// </summary>
        public async Task<int> SaveOrder(decimal kontant, decimal dankort, CustomerModel customer, System.Collections.ObjectModel.ObservableCollection<SaleLineModel> dataTable, string kommentar, string OrderType, decimal tilbageBetaling, bool isExportInvoice, bool isOrderPayedInWP = false)
        {
            int localKreditId = 0;
            int localKundeId = 0;
            int localBilagnrId = 0;

            // Weight and totals are computed as in SaveRecept: modifiers count toward the money
            // totals, but only the parent lines count toward weight.
            var kilogram = (decimal)dataTable.Where(x => x.UnitId == (int)SupportedUnits.Weight).Sum(x => x.Quantity) / 1000 + (decimal)dataTable.Where(x => x.UnitId != (int)SupportedUnits.Weight).Sum(x => x.Weight * x.Quantity) / 1000;

            var totalVeagt = kilogram;
            List<SaleLineToDBModel> saleLineToDB = GetDataBaseSaleLineModel(dataTable.ToList());
            decimal amount = saleLineToDB.Sum(x => x.PriceWithTax * x.Antal);
            decimal vatAmount = saleLineToDB.Sum(x => x.TotalTaxValue);
            decimal _netAmount = saleLineToDB.Sum(x => x.PriceWithTax * x.Antal - x.TotalTaxValue);

            localKundeId = customer.Id;
            // SaveRecept sets customer.Id before calling this method, so in that path this insert
            // is skipped.
            if (customer.Id == 0 && !string.IsNullOrWhiteSpace(customer.Name))
            {
                try
                {
                    var __customer = await _addData.CustomerAsync(customer);
                    localKundeId = __customer.Id;
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("SaveOrder", "Error", ex.Message);

                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                }
            }

            try
            {
                DateTime saleDate;

                // The date is taken from the second '|' segment of kommentar. For example,
                // "1234|<time>|" splits into three parts and parses part [1]. With no '|' or an
                // unparseable segment, the current time is used. A null kommentar throws and
                // returns 0.
                if (kommentar.Split('|').Count() <= 1 || DateTime.TryParse(kommentar.Split('|').ToList()[1], out saleDate) == false)
                {
                    saleDate = DateTime.Now;
                }


                var __header = new SaleHeaderModel()
                {
                    ImmHeaderId = dataTable.FirstOrDefault(x => x.HeaderId > 0)?.HeaderId ?? 0,
                    Date = saleDate,
                    SalerId = GlobalInfo.UserId,

                    KundeId = localKundeId,
                    Kontant = (double)kontant,
                    Dankort = (double)dankort,
                    CreditId = localKreditId,

                    Export = isExportInvoice,
                    Amount = (double)amount,
                    Refund = (double)tilbageBetaling,
                    NetAmount = (double)_netAmount,
                    Weight = (double)totalVeagt,
                    VatAmount = (double)vatAmount,
                    Kommentar = kommentar,
                    Kommentar2 = OrderType
                };

                // Uses ToDataTable rather than BuildSaleLineTvp, and an empty line table is not
                // checked before the insert.
                var __dt = GlobalInfo.ToDataTable(saleLineToDB);

                // isOrderPayedInWP is passed straight through to the repository.
                localBilagnrId = await _addData.ImmediateBilagAsync(__header, __dt, isOrderPayedInWP);

            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SaveOrder", "Error", ex.Message);

                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return 0;
            }
            return localBilagnrId;
        }

        /// <summary>
        /// Saves the current lines as an order for the named table and returns the stored number.
        /// An empty list, an unknown table or any error returns 0.
        /// </summary>
        public async Task<int> SaveTableOrder(string customeName, List<SaleLineModel> dataTable, string orderType, DateTime? orderDate = null)
        {
            // Checks for an empty list before any lookup or dialog.
            if (dataTable.Count() == 0)
            {
                return 0;
            }

            int localBilagnrId = 0;

            int customerId = 0;

            // get customer id for table
            if (!string.IsNullOrEmpty(customeName))
            {

                try
                {
                    // The table name must resolve to a customer record. If it does not, the user
                    // is warned and nothing is saved. An empty name skips this lookup and saves
                    // with customer id 0.
                    var customer = await _getData.CustomerByTableNameAsync(customeName);

                    if (customer != null)
                    {
                        customerId = customer.Id;
                    }
                    else
                    {
                        new MessageBoxCustom("The table does not exist", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                        return 0;
                    }
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("SaveTableOrder", "Error", ex.Message);

                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                    return 0;
                }
            }

            try
            {


                List<SaleLineToDBModel> saleLineToDB = GetDataBaseSaleLineModel(dataTable);
                decimal amount = saleLineToDB.Sum(x => x.PriceWithTax * x.Antal);
                decimal vatAmount = saleLineToDB.Sum(x => x.TotalTaxValue);
                decimal _netAmount = saleLineToDB.Sum(x => x.PriceWithTax * x.Antal - x.TotalTaxValue);

                var __header = new SaleHeaderModel()
                {
                    ImmHeaderId = dataTable.FirstOrDefault(x => x.HeaderId > 0)?.HeaderId ?? 0,
                    Date = orderDate ?? DateTime.Now,
                    SalerId = GlobalInfo.UserId,

                    KundeId = customerId,

                    Export = GlobalInfo.ExportInvoice,
                    Kommentar2 = orderType,
                    ComputerId = GlobalInfo.ComputerId,
                    Amount = (double)amount,
                    NetAmount = (double)_netAmount,
                    VatAmount = (double)vatAmount,
                };

                var __dt = GlobalInfo.BuildSaleLineTvp(saleLineToDB);

                // Rows that are all comments or have ItemId 0 leave this table empty, and the
                // method stops before deleting or inserting anything.
                if (__dt.Rows.Count == 0)
                {
                    var json = JsonConvert.SerializeObject(__dt);
                    Console.WriteLine(json);
                    GlobalInfo.WriteLog("SaveRecept", "2 order no=0", json);
                    return 0;
                }
                // check if table order exits
                if (!dataTable.Any(x => x.HeaderId > 0))
                {
                    await _deleteData.TableByTableNameAsync(customeName);
                }
                // Passes false for isOrderPayedInWP, unlike SaveOrder, which lets the caller
                // choose.
                localBilagnrId = await _addData.ImmediateBilagAsync(__header, __dt, false);

                return localBilagnrId;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SaveTableOrder", "Error", ex.Message);

                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return 0;
            }
        }
    }
}
