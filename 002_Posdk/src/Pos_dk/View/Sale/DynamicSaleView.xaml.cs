/*
 * Supports the sale screen with line pricing, weighing, deletion, keyboard shortcuts and receipt
 * registration. Weight-unit quantities come from a serial scale. Prices move between gross, net
 * and customer price levels. Lines are removed together with their comment and offer lines, and
 * each deletion is logged. Swedish receipts are posted to an external register. All of these
 * members share SaleItemsList, TableItems, listViewItems and the payment properties, so a deletion
 * or price change is followed by CreateJsonData or UpdateTotalPrice to keep the totals and saved
 * data in step.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Printing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using Microsoft.Win32;
using Newtonsoft.Json;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.Fiskaly;
using Pos_dk.Models.PosPlus;
using Pos_dk.Models.SAFT;
using Pos_dk.Services.Scale;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;
using Point = System.Windows.Point;

namespace Pos_dk.View.Sale
{
    public partial class DynamicSaleView
    {

        #region Funcs

        /// <summary>
        /// Finds the line that auto-added child, scanning backwards over the non-offer, non-comment
        /// lines. A line counts as the parent only if every line between it and child is also one
        /// of its auto-add children. Example: lines [A, B, C] where A auto-adds B and C; for C, i=1
        /// checks B (no match), i=0 finds A, and B lies between them and is A's child, so A is
        /// returned. A child missing from the filtered list gives index -1, so the loop never runs
        /// and null is returned.
        /// </summary>
        private async Task<SaleLineModel> FindParentLineAsync(SaleLineModel child)
        {
            // With related items shown in a popup, no line is treated as having a parent.
            if (GlobalInfo.CompanyInfo.IsShowRelatedItemsInPopupWindow)
            {
                return null;
            }

            var lines = SaleItemsList.Where(x => !x.IsOffer && !x.IsComment).ToList();
            var index = lines.IndexOf(child);
            for (int i = index - 1; i >= 0; i--)
            {
                // One lookup is awaited per earlier line until the first line that lists child as
                // an auto-add child.
                var results = await _getData.ItemParentChildAsync(lines[i].ItemId);
                var children = results.Where(x => x.IsAutoAddItem).ToList();
                if (children.Any(x => x.ChildId == child.ItemId))
                {
                    var isAfterChildAllAutoItems = lines.Skip(i + 1).Take(index - i - 1).All(l => children.Any(c => c.ChildId == l.ItemId));
                    if (isAfterChildAllAutoItems)
                    {
                        return lines[i];
                    }

                    // The nearest line that lists child decides the result; the search does not
                    // continue past it even if it is rejected.
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// For weight-unit items, a quantity below 2 counts as missing and is read from the scale
        /// when a COM port is configured. A return value of 0 tells the caller the item cannot be
        /// added. Other units return qty unchanged.
        /// </summary>
        private async Task<int> GetItemQuantity(int unitId, int qty)
        {
            if (unitId == (int)SupportedUnits.Weight)
            {
                if (GlobalInfo.CompanyInfo.SerialPortOfWeifgt.StartsWith("COM") && qty < 2)
                {
                    try
                    {
                        qty = WeightCommand("weight");
                        // A scale reading still below 2 returns 0 right away, without the total
                        // recalculation done by the later check.
                        if (qty < 2)
                        {
                            new MessageBoxCustom(messageName["m137"], MessageType.Warning, MessageButtons.Ok).ShowDialog();
                            return 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        // After a scale error qty keeps its incoming value, so the check below
                        // still applies to it.
                        GlobalInfo.WriteLog("GetItemQuantity Get weight from scale", nameof(DynamicSaleView), ex.Message);
                        new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();

                    }
                }
                if (qty < 2)
                {
                    new MessageBoxCustom(messageName["m137"], MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    await UpdateTotalPrice();
                    return 0;
                }
            }

            return qty;
        }
        /// <summary>
        /// Clears the entered payments, totals and VAT text, and hides the terminal message area.
        /// </summary>
        private void ResetPaymentDetails()
        {
            tbKreditTotal.Text = "";
            PaymentId = 0;
            DankortProperty = decimal.Zero;
            CashProperty = decimal.Zero;
            RefaundProperty = decimal.Zero;
            TotalAmount = decimal.Zero;
            AmountNotRounding = decimal.Zero;
            tbSubTotalNetto.Text = "";
            TextBoxMoms.Text = "";

            // Clear payment terminal display message section
            tbTerminalDisplayMessage.Text = string.Empty;
            gridTerminalDisplayMessage.Visibility = Visibility.Collapsed;

            // A customer display on a COM port is blanked with empty text and zero amounts.
            if (GlobalInfo.CompanyInfo.SerialPortOfLED.StartsWith("COM")) //serial port for LED display
                serialPortComunication.writeTextToLedDisplay("", "0", "0");
        }

        /// <summary>
        /// old price function is using in case we didn't define the price level for each customer but we defined different price level for each item
        /// </summary>
        /// <param name="saleLineModel"> required to get the price list </param>
        /// <returns> TotalPrice of saleLineModel with correct price level </returns>
        private decimal GetCustomerPriceOld(SaleLineModel saleLineModel)
        {
            // The base price comes from the line's displayed PriceAsIs text.
            var totalPrice = TryParse.ReturnDecimalFromText(saleLineModel.PriceAsIs);
            // ignore service or eventually item type 
            if (saleLineModel.ItemNumber == 102)
            {
                return totalPrice;
            }

            // Level ids 1 to 10 map to SpecialPrice1 to SpecialPrice10. A special price of zero or
            // less, or any other id, keeps the base price.
            if (Customer?.SelectedPriceLevel?.Id > 0)
            {
                switch (Customer?.SelectedPriceLevel?.Id)
                {
                    case 1:
                        totalPrice = saleLineModel.SpecialPrice1 > 0 ? saleLineModel.SpecialPrice1 : totalPrice;
                        break;
                    case 2:
                        totalPrice = saleLineModel.SpecialPrice2 > 0 ? saleLineModel.SpecialPrice2 : totalPrice;
                        break;
                    case 3:
                        totalPrice = saleLineModel.SpecialPrice3 > 0 ? saleLineModel.SpecialPrice3 : totalPrice;
                        break;
                    case 4:
                        totalPrice = saleLineModel.SpecialPrice4 > 0 ? saleLineModel.SpecialPrice4 : totalPrice;
                        break;
                    case 5:
                        totalPrice = saleLineModel.SpecialPrice5 > 0 ? saleLineModel.SpecialPrice5 : totalPrice;
                        break;
                    case 6:
                        totalPrice = saleLineModel.SpecialPrice6 > 0 ? saleLineModel.SpecialPrice6 : totalPrice;
                        break;
                    case 7:
                        totalPrice = saleLineModel.SpecialPrice7 > 0 ? saleLineModel.SpecialPrice7 : totalPrice;
                        break;
                    case 8:
                        totalPrice = saleLineModel.SpecialPrice8 > 0 ? saleLineModel.SpecialPrice8 : totalPrice;
                        break;
                    case 9:
                        totalPrice = saleLineModel.SpecialPrice9 > 0 ? saleLineModel.SpecialPrice9 : totalPrice;
                        break;
                    case 10:
                        totalPrice = saleLineModel.SpecialPrice10 > 0 ? saleLineModel.SpecialPrice10 : totalPrice;
                        break;
                    default:
                        break;
                }
            }
            return totalPrice;
        }
        /// <summary>
        /// Retrieves the price based on the specified customer's price level.
        /// This method iterates through the price levels from the customer's selected level down to level 1,
        /// returning the first non-zero price found. If the customer has no specific price level or no price is found,
        /// the original price is used.
        /// </summary>
        private decimal GetCustomerPrice(SaleLineModel saleLineModel)
        {
            var totalPrice = TryParse.ReturnDecimalFromText(saleLineModel.PriceAsIs);
            // ignore service or eventually item type 
            if ((Customer?.SelectedPriceLevel?.Id ?? 0) == 0)
            {
                return totalPrice;
            }

            // Item numbers 101 to 105 always keep the base price, whatever the customer's level.
            if (saleLineModel.ItemNumber >= 101 && saleLineModel.ItemNumber <= 105)
            {
                return totalPrice;
            }

            //this logic works fo all price level for backward and in future levels will still works so no need to correct
            //but edit or correct if they reduce or increase new level count
            for (int i = Customer.SelectedPriceLevel.Id; i >= 1; i--)
            {
                string specialPriceKey = $"SpecialPrice{i}";
                var property = typeof(SaleLineModel).GetProperty(specialPriceKey);
                if (property != null)
                {
                    object value = property.GetValue(saleLineModel);
                    // Only decimal-typed properties with a positive value are accepted.
                    if (value != null && value is decimal)
                    {
                        decimal specialPrice = (decimal)value;
                        if (specialPrice > 0)
                        {
                            return specialPrice;
                        }
                    }
                }
            }
            return totalPrice;
        }

        /// <summary>
        /// Picks the identifier shown for a line from the company setting: the item number, the
        /// barcode, and otherwise Modelnr.
        /// </summary>
        private string ShowModelNo(SaleLineModel saleLineModel)
        {
            string modelNo = string.Empty;
            if (GlobalInfo.CompanyInfo.VarenrStegkodeModelnr ==
                (Enums.VarenrStegkodeModelnr.Varenr.ToString() ?? ""))
            {
                modelNo = saleLineModel.ItemNumber.ToString() ?? "";
            }
            else if (GlobalInfo.CompanyInfo.VarenrStegkodeModelnr ==
                     (Enums.VarenrStegkodeModelnr.Stregkode.ToString() ?? ""))
            {
                modelNo = saleLineModel.Barcode;
            }
            else
            {
                modelNo = saleLineModel.Modelnr;
            }

            return modelNo;
        }

        /// <summary>
        /// Fills a line's unit and total prices from a gross price string. For weight units the
        /// displayed PriceAsIs is scaled by 1000, while totals use price times Quantity unscaled.
        /// Example: price 125 with 25% tax and quantity 2 gives TotalPriceWithTax 250 and
        /// TotalTaxValue 50. With Computer.Tax false it shows PriceAsIs 100 and TotalPriceAsIs 200.
        /// </summary>
        private SaleLineModel SetItemPrice(SaleLineModel line, string priceWithTax)
        {
            var numberMultiplier = line.UnitId == (int)SupportedUnits.Weight ? 1000 : 1;
            var price = TryParse.ReturnDecimalFromText(priceWithTax);

            // Export invoices carry no tax: every price field holds the net amount and
            // TotalTaxValue is zero.
            if (IsExportInvoice)
            {
                var amountWithOutTax = GetAmountWithOutTax(line.TaxPercent, price);
                line.PriceAsIs = gf.ShowAmount(amountWithOutTax * numberMultiplier, false);
                line.PriceWithTax = amountWithOutTax;
                line.TotalPriceAsIs = TryParse.Return2DecimalFromDecimal(amountWithOutTax * line.Quantity);
                line.TotalPriceWithTax = TryParse.Return2DecimalFromDecimal(amountWithOutTax * line.Quantity);
                line.TotalTaxValue = decimal.Zero;
            }
            else
            {
                line.PriceWithTax = price;
                line.TotalPriceWithTax = TryParse.Return2DecimalFromDecimal(price * line.Quantity);
                // The tax is taken out of the gross total, not added on top of it.
                line.TotalTaxValue =
                    TryParse.Return2DecimalFromDecimal(GetTaxFromAmount(line.TaxPercent, line.TotalPriceWithTax));


                // Computer.Tax decides whether the displayed prices are net (false) or gross
                // (true). PriceWithTax and the totals with tax stay gross either way.
                if (!GlobalInfo.CompanyInfo.Computer.Tax)
                {
                    var amountWithOutTax = GetAmountWithOutTax(line.TaxPercent, price);
                    line.PriceAsIs = gf.ShowAmount(amountWithOutTax * numberMultiplier, false);
                    line.TotalPriceAsIs = TryParse.Return2DecimalFromDecimal(line.Quantity * amountWithOutTax);
                }
                else
                {
                    var priceValue = gf.ShowAmount(price * numberMultiplier, false);
                    line.PriceAsIs = priceValue;
                    line.TotalPriceAsIs = TryParse.Return2DecimalFromDecimal(price * line.Quantity);
                }
            }

            return line;
        }

        /// <summary>
        /// Returns the tax contained in a gross amount; 125 at 25% gives 125 - 125/1.25 = 25.
        /// </summary>
        private decimal GetTaxFromAmount(decimal tax, decimal amount)
        {
            //10 =0,1 ===10*100=1000 // 1000/100=10 or 10/100=1/10 = 0.1
            tax = tax / 100;
            return amount - amount / (Decimal.One + tax);
        }
        /// <summary>
        /// Converts gross to net; 125 at 25% gives 100.
        /// </summary>
        private decimal GetAmountWithOutTax(decimal tax, decimal amount)
        {
            //10 =0,1 ===10*100=1000 // 1000/100=10 or 10/100=1/10 = 0.1
            tax = tax / 100;
            return amount / (Decimal.One + tax);

        }

        /// <summary>
        /// Converts net to gross; 100 at 25% gives 125.
        /// </summary>
        private decimal AddTaxToAmount(decimal tax, decimal amount)
        {
            //10 =0,1 ===10*100=1000 // 1000/100=10 or 10/100=1/10 = 0.1
            tax = tax / 100;
            return amount * (Decimal.One + tax);
        }

        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of the requested
        /// type. Each child is tested before its own subtree, in child order, and null is returned
        /// if none matches.
        /// </summary>
        private static childItem FindVisualChild<childItem>(DependencyObject obj)
                        where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes the last line when lineId is 0, otherwise the line with that Id. Only deletion
        /// by Id also records a correction event for the SAF-T event report. Nothing happens while
        /// a sale is being completed.
        /// </summary>
        private async void DeleteLine(int lineId)
        {
            if (isBtnSaleClicked) return;

            try
            {
                if (SaleItemsList.Count() == 0)
                {
                    return;
                }

                SaleLineModel line;
                if (lineId == 0)
                {
                    line = SaleItemsList.LastOrDefault();
                    await DeleteFunc(line);
                    // The history file receives the line's unit price, not its total.
                    WriteToHistoryFile(line.DecimalPriceAsIs);
                }
                else
                {
                    line = SaleItemsList.FirstOrDefault(x => x.Id == lineId);

                    if (line != null)
                    {
                        await DeleteFunc(line);
                        WriteToHistoryFile(line.DecimalPriceAsIs);

                        EventReportCorrLineModel eventReportCorrLine = new EventReportCorrLineModel();
                        eventReportCorrLine.CorrLineType =
                            SupportedSAFTEventReportCorr.DeleteLine.GetDisplayName();
                        // The correction amount is the line total as displayed, not the unit
                        // price.
                        eventReportCorrLine.CorrLineAmnt = line.TotalPriceAsIs;

                        await _addData.EventReportCorrLineAsync(eventReportCorrLine);
                    }
                }

                if (line != null)
                {
                    await _addData.LogAsync(new LogModel
                    {
                        Class = GetType().Name,
                        FunctionName = gf.GetCurrentFunctionName(nameof(DeleteLine)),
                        Event = SupportedLogEvents.DeleteLine.ToString(),
                        Data = JsonConvert.SerializeObject(line),
                        DataId = line.ItemId
                    });
                }
                // Once the last line is gone, the pending fiscal transaction is cancelled.
                if (SaleItemsList.Count == 0)
                    await FiskalyCancelOldTransaction(FiskalyTransaction.TransactionId);

                if (!SaleItemsList.Any())
                    IsItemIncludedVisibility = false;

                // In restaurant mode the removed line is kept in deletedLines.
                if (GlobalInfo.CompanyInfo.Computer.IsRestaurant)
                {
                    deletedLines.Add(line);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("DeleteLine", nameof(DynamicSaleView), ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }


            // Runs after the catch so visibility, focus and totals are refreshed even when
            // deletion failed.
            if (!SaleItemsList.Any())
                IsItemIncludedVisibility = false;

            tbInput.Focus();
            await UpdateTotalPrice();
        }

        /// <summary>
        /// Removes a line from SaleItemsList and TableItems together with its dependent lines, then
        /// rebuilds any offer it belonged to. Every path ends with CreateJsonData so the saved sale
        /// matches the list.
        /// </summary>
        private async Task DeleteFunc(SaleLineModel line)
        {
            // With a single row left, the first entry is taken to be the line itself and is
            // removed by position.
            if (listViewItems.Items.Count == 1)
            {
                TableItems.Remove(line);
                SaleItemsList.RemoveAt(0);

                if (line.OfferId > 0)
                {
                    await gf.CalculateOffer(0, line.OfferId, 0, 0M, false);
                }
            }
            else
            {
                if (!(line.IsComment || line.IsOffer))
                {
                    var offerId = 0;
                    var itemQty = 0;
                    if (!line.Quantity.Equals(DBNull.Value)) itemQty = line.Quantity;
                    if (!line.OfferId.Equals(DBNull.Value)) offerId = line.OfferId;


                    if (line.PriceAsIs != null)
                    {
                        var itemPrice = decimal.Parse(line.PriceAsIs);
                    }


                    if (!line.ItemId.Equals(DBNull.Value))
                    {
                        var itemId = line.ItemId;
                    }
                    var weHaveOffer = false;



                    itemList = new List<ListOfferAfterDeleteItem>();

                    if (itemQty > 0)
                    {
                        if (!string.IsNullOrEmpty(line.Kommentar))
                        {
                            // The comment attached to an item is the nearest later comment line
                            // with the same ItemId.
                            var lastLine = SaleItemsList.Where(x => x.IsComment && x.ItemId == line.ItemId && x.Id > line.Id).OrderBy(x => x.Id).FirstOrDefault();
                            if (lastLine?.Id > 0)
                                SaleItemsList.Remove(lastLine);

                            // The current position is advanced past the line before it is removed.
                            listViewItems.Items.MoveCurrentTo(line);
                            listViewItems.Items.MoveCurrentToNext();
                        }
                        TableItems.Remove(line);
                        SaleItemsList.Remove(line);
                    }

                    if (offerId > 0)
                    {
                        // Offer lines for this OfferId are taken out first. Each removal calls
                        // CalculateOffer with item 0 before the remaining priced items are passed
                        // back in below.
                        var deleteOfferLines =
                            SaleItemsList.Where(x => x.IsOffer && x.OfferId == offerId).ToList();
                        if (deleteOfferLines != null)
                        {
                            foreach (var item in deleteOfferLines)
                            {
                                weHaveOffer = true;
                                SaleItemsList.Remove(item);
                                TableItems.Remove(item);
                                await gf.CalculateOffer(0, item.OfferId, 0, 0M, false);
                            }

                            // The quantity passed is -Quantity when no offer line was removed and
                            // +Quantity otherwise. Example: quantity 3 with no offer line gives
                            // -3.
                            int localQty = -1;
                            var lstOfferItems =
                                SaleItemsList.Where(x => x.OfferId == offerId && decimal.Parse(x.PriceAsIs) > 0).ToList();

                            foreach (var item in lstOfferItems)
                            {
                                if (weHaveOffer)
                                {
                                    localQty = 1;
                                }

                                var deleteItem = await gf.CalculateOffer(item.ItemId, offerId,
                                    localQty * item.Quantity, decimal.Parse(item.PriceAsIs), true);


                                // A negative result becomes a new offer line, described from the
                                // first entry of Offer.
                                if (deleteItem < 0)
                                {
                                    itemList.Add(new ListOfferAfterDeleteItem
                                    {
                                        ModelNo = Offer.FirstOrDefault().Modelnr,
                                        Description = Offer.FirstOrDefault().Modelnr,
                                        OfferPrice = deleteItem,
                                        ItemId = Offer.FirstOrDefault().Id,
                                        OfferId = offerId
                                    });
                                }
                            }
                            // New offer lines copy tax, unit, offer and item ids from the first
                            // remaining priced offer line, and are priced through SetItemPrice
                            // with quantity 1.
                            var firstOfferLine = lstOfferItems.FirstOrDefault();
                            foreach (var item in itemList)
                            {
                                SaleLineModel newOfferItem = new SaleLineModel();
                                {
                                    newOfferItem.Quantity = 1;
                                    newOfferItem.TaxPercent = firstOfferLine.TaxPercent;
                                    newOfferItem.TaxId = firstOfferLine.TaxId;
                                    newOfferItem.UnitId = firstOfferLine.UnitId;
                                    newOfferItem = SetItemPrice(newOfferItem, item.OfferPrice.ToString());
                                    newOfferItem.OfferId = firstOfferLine.OfferId;
                                    newOfferItem.Description = Offer.FirstOrDefault().Modelnr;
                                    newOfferItem.ItemId = firstOfferLine.ItemId;
                                    newOfferItem.ItemNumber = Offer.FirstOrDefault().ItemNumber;
                                    newOfferItem.Modelnr = Offer.FirstOrDefault().ItemNumber.ToString();

                                    newOfferItem.IsOffer = true;
                                    newOfferItem.IsComment = false;
                                    newOfferItem.IsItemIncluded = true;
                                    // One above the current highest Id keeps Ids unique and places
                                    // the line after all existing lines.
                                    newOfferItem.Id = SaleItemsList.Max(x => x.Id) + 1;
                                }

                                SaleItemsList.Add(newOfferItem);


                                // The line is added to TableItems only when the current TableNo is
                                // one of TableDictionart's values.
                                if (TableDictionart.ContainsValue(TableNo))
                                {
                                    TableItems.Add(newOfferItem);
                                }
                                listViewItems.ScrollIntoView(newOfferItem);
                            }
                        }
                    }
                }

                // A standalone offer line has no dependent lines, so it is simply removed.
                if (!line.IsComment && line.IsOffer)
                {
                    SaleItemsList.Remove(line);
                }
                else
                {
                    // The nearest earlier line with the same ItemId is treated as related. Item
                    // numbers 104 and 105 are removed; any other match has its Kommentar cleared.
                    var item = SaleItemsList.Where(x => x.ItemId == line.ItemId && x.Id < line.Id).OrderByDescending(x => x.Id).FirstOrDefault();
                    if (item != null)
                    {
                        if (item.ItemNumber is 104 or 105)
                        {
                            SaleItemsList.Remove(item);
                        }
                        else
                        {
                            SaleItemsList.Where(x => x.Id == item.Id).ToList().Update(x => x.Kommentar = "");
                        }
                    }
                    SaleItemsList.Remove(line);

                    try
                    {
                        // Moves the selection up one row; any failure to reposition is ignored.
                        var indexOflistViewItems = listViewItems.Items.CurrentPosition - 1;
                        listViewItems.Items.MoveCurrentToPosition(indexOflistViewItems);
                    }
                    catch (Exception)
                    {


                    }

                }
            }

            CreateJsonData();
        }

        /// <summary>
        /// Handles keyboard shortcuts. Ctrl+L opens the language editor, Ctrl+S saves the document,
        /// Ctrl+B prints A4, Ctrl+P prints, and Escape closes the autocomplete popup. Errors are
        /// only logged.
        /// </summary>
        private async void MainGrid_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                    Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    switch (e.Key)
                    {
                        case Key.L:
                            LanguageView languageView = new LanguageView("kasse", "DynamicSaleView");
                            languageView.Show();
                            break;
                        case Key.S:
                            await DialogSaveBilag(GlobalInfo.CountryLanguage["SavedAttachment"] ?? "Order");
                            break;
                        case Key.B:
                            BtPrintA4_Click(this, new RoutedEventArgs());
                            break;
                        case Key.P:
                            BtPrint_Click(this, new RoutedEventArgs());
                            break;
                    }
                }
                else if (e.Key == Key.Escape)
                {
                    gridListbox.Visibility = Visibility.Collapsed;
                    gridListbox.IsOpen = false;
                    listboxItemAuto.ItemsSource = null;
                }

                // Ctrl+Enter settles in cash, but only when the sale has lines and no card or cash
                // amount is entered yet.
                if (e.Key == Key.Return && SaleItemsList.Count > 0)
                {
                    if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                        Keyboard.IsKeyDown(Key.RightCtrl))
                    {
                        if (DankortProperty == decimal.Zero
                            && CashProperty == decimal.Zero)
                        {
                            // A positive typed amount is booked as cash through BtKontant_Click.
                            if (TryParse.Return2DecimalFromText(tbInput.Text) > decimal.Zero)
                            {
                                BtKontant_Click(sender, e);
                            }
                            else
                            {
                                // Otherwise cash is set to the displayed total, parsed back to two
                                // decimals, so the payment matches the total exactly.
                                CashProperty = TryParse.Return2DecimalFromText(gf.ShowAmount(GlobalTotal, true));
                            }

                            BtnSale_Click(sender, e);
                        }

                        return;
                    }
                }

                // Shift+Enter pays with the first active payment method. With none configured, the
                // resulting exception is logged and no sale is started.
                if (e.Key == Key.Return && SaleItemsList.Count > 0)
                {
                    if (Keyboard.IsKeyDown(Key.LeftShift) ||
                        Keyboard.IsKeyDown(Key.RightShift))
                    {
                        if (DankortProperty == decimal.Zero
                            && CashProperty == decimal.Zero)
                        {
                            PayDegital(GlobalInfo.ActivePayments.FirstOrDefault().Id);

                            BtnSale_Click(sender, e);
                        }

                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("MainGrid_KeyDown", nameof(DynamicSaleView), ex.Message);
            }
        }


        /// <summary>
        /// A new ScaleService is created on each call from the configured port and scale name.
        /// "weight" returns the reading truncated to an int; "zero", "tare" and any other command
        /// return 0.
        /// </summary>
        private int WeightCommand(string comand)
        {
            int result = 0;
            ScaleService scaleService =
                new ScaleService(GlobalInfo.CompanyInfo.SerialPortOfWeifgt, GlobalInfo.CompanyInfo.WeightName);
            switch (comand)
            {
                case "weight":
                    result = (int)scaleService.GetWeight();
                    break;
                case "zero":
                    scaleService.zero();
                    break;
                case "tare":
                    scaleService.Tare();
                    break;
            }

            return result;
        }

        /// <summary>
        /// Appends a line to history.txt in EvmeBexFolder with a message text, the current time and
        /// the amount. A write failure is logged and does not stop the deletion.
        /// </summary>
        private void WriteToHistoryFile(decimal amount)
        {
            try
            {
                StreamWriter sw = new StreamWriter(GlobalInfo.EvmeBexFolder + "history.txt", true);
                sw.WriteLine(messageName["m96"] + DateTime.Now.ToString() + "    " + amount);
                sw.Close();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("WriteToHistoryFile", nameof(DynamicSaleView), ex.Message);
            }
        }


        private void TbStartnr_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Input is rejected unless every character passes the numeric-and-sign check.
            e.Handled = !AreAllValidNumericCharsAndSymbolNigativ(e.Text);
            base.OnPreviewTextInput(e);
        }
        #endregion

        #region unprinted lines func.

        /// <summary>
        /// Posts the included sale lines as a receipt when the company is in Sweden and the
        /// register integration is active; in every other case it returns true right away. A false
        /// result means the purchase should not proceed.
        /// </summary>
        private async Task<bool> PosPlusAddInvoice(PosPlusSaleHeader posPlusSaleHeader = null)
        {
            if (GlobalInfo.CompanyInfo.CountryId != (int)SupportedCountries.Sweden || !GlobalInfo.CompanyInfo.Computer.IsPosPlusActive)
            {
                return true;
            }

            try
            {
                // An invoice date in year 1900 is treated as a wrong system clock and stops the
                // sale.
                if (invoiceDate.Year == 1900)
                {
                    new MessageBoxCustom("Computer datetime is wrong!", MessageType.Error, MessageButtons.OkCancel).ShowDialog();
                    return false;
                }

                if (posPlusSaleHeader == null)
                {
                    // The header is created only on the first attempt; retries pass it back in, so
                    // they reuse the same receipt number.
                    posPlusSaleHeader = await _addData.PosPlusSaleHeaderAsync(invoiceDate);
                }

                posPlusSaleHeaderId = posPlusSaleHeader.Id;
                var response = await _posPlusApi.PostTransactionAsync(posPlusSaleHeader.ReceiptNumber,
                    SaleItemsList.Where(x => x.IsItemIncluded).ToList(), invoiceDate, false, false, null);
                var responseContent = response.Content;
                // The response is stored against the header whether or not the call succeeded.
                await _updateData.PosPlusSaleHeaderResponseAsync(posPlusSaleHeader.Id, responseContent);

                if (!response.IsSuccessStatusCode)
                {
                    if (new MessageBoxCustom("_Unable to contact Srv4pos server. " + Environment.NewLine +
                                             "Click OK to retry or click Cancel to cancel the purchase",
                            MessageType.Error, MessageButtons.OkCancel).ShowDialog().Value)
                    {
                        // Choosing OK retries recursively with the same header until the call
                        // succeeds or the user cancels.
                        return await PosPlusAddInvoice(posPlusSaleHeader);
                    }

                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("PosPlusAddInvoice", nameof(DynamicSaleView), ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return false;
            }
        }

        #endregion

    }
}
