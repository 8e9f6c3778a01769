/*
 * Manages the lines of the sale view: it deletes all of them after confirmation, saves them as an
 * order or loads the last saved order back, and merges equal lines into one. Merging groups lines
 * on item, price text, description, comment, offer flag and a text key of their modifiers. It then
 * sums the totals, the quantity and the modifier quantities, renumbers the lines and swaps in a
 * new collection before UpdateTotalPrice recomputes the totals. DeleteEveryThing logs each removed
 * line, then resets payment, customer and restaurant counters through ClearAll. Static helpers
 * check whether input text is made only of digits.
 */
using Caliburn.Micro;
using MaterialDesignThemes.Wpf;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Notifications.Wpf;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.Fiskaly;
using Pos_dk.Models.SAFT;
using Pos_dk.Repository;
using Pos_dk.View.HelperView.Restaurant;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interactivity;

namespace Pos_dk.View.Sale
{
    public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
    {
        #region Class Funcs
        /// <summary>
        /// Does work only for Swedish companies with PosPlus active, storing posPlusSaleHeaderId
        /// against invoiceNo. Every other case returns true, and so does success. A failure is
        /// logged and shown, then false is returned so the caller can stop.
        /// </summary>
        private async Task<bool> PosPlusUpdate(int invoiceNo)
        {
            if (GlobalInfo.CompanyInfo.CountryId != (int)SupportedCountries.Sweden)
                return true;
            if (!GlobalInfo.CompanyInfo.Computer.IsPosPlusActive)
                return true;
            try
            {
                await _updateData.PosPlusSaleHeaderIdAsync(posPlusSaleHeaderId, invoiceNo);
                return true;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("PosPlusUpdate", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// True only when every character is a digit; after a miss the loop keeps checking, but the
        /// result stays false. An empty string has no characters and yields true. For example,
        /// "123" gives true and "12a" gives false.
        /// </summary>
        static bool AreAllValidNumericChars(string str)
        {
            bool ret = true;
            foreach (Char c in str)
            {
                ret &= Char.IsDigit(c);
            }
            return ret;
        }
        /// <summary>
        /// Accepts a whole string that is exactly the current culture's percent decimal separator
        /// or its negative sign; otherwise only digits pass. With "-" as the sign, "-" passes but
        /// "-5" fails, since '-' is not a digit.
        /// </summary>
        static bool AreAllValidNumericCharsAndSymbolNigativ(string str)
        {
            bool ret = true;
            if (str == NumberFormatInfo.CurrentInfo.PercentDecimalSeparator || str == NumberFormatInfo.CurrentInfo.NegativeSign)
                return ret;
            foreach (Char c in str)
            {
                ret &= Char.IsDigit(c);
            }
            return ret;
        }

        /// <summary>
        /// Does the same digit check, but also accepts the current culture's percent decimal
        /// separator on its own. If that separator is ',', then "," passes while "1,5" fails.
        /// </summary>
        static bool AreAllValidNumericCharsAndSymbol(string str)
        {
            bool ret = true;
            if (str == NumberFormatInfo.CurrentInfo.PercentDecimalSeparator)
                return ret;
            foreach (Char c in str)
            {
                ret &= Char.IsDigit(c);
            }
            return ret;
        }

        /// <summary>
        /// An open table takes priority: the lines go through TableClick and nothing is saved as an
        /// order here. Otherwise the terminal message is hidden, and only when there are lines are
        /// they saved under name, with CreateJsonData run afterwards. Errors are logged and shown,
        /// not thrown.
        /// </summary>
        private async Task DialogSaveBilag(string name)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(TableNo))
                {
                    await TableClick(TableNo,false);
                    return;
                }
                tbTerminalDisplayMessage.Text = string.Empty;
                gridTerminalDisplayMessage.Visibility = Visibility.Collapsed;

                if (SaleItemsList.Any())
                {                   
                    await SaveOrder(name, SaleItemsList,false);
                    CreateJsonData();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("DialogSaveBilag", "DynamicSaleView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();

            }
        }

        private void ClearAll(bool deleteLines)
        {
            PaymentId = 0;
            posPlusSaleHeaderId = 0;
            isExportInvoice = false;
            CustomerSearchText = string.Empty;
            if (deleteLines)
            {
                SaleItemsList.Clear();
                gf.ResetOfferIndo();
                OnPropertyChanged("SaleItemsList");
            }

            // Menu and extra item counters are zeroed only in restaurant mode and only when no
            // lines remain, so a call with deleteLines false that leaves lines in place keeps the
            // counters.
            if (!SaleItemsList.Any() && GlobalInfo.CompanyInfo.Computer.IsRestaurant)
            {
                foreach (var item in FilteredMenuItems)
                {
                    item.DisplayQuantity = 0;
                }
                foreach (var item in ExtraItems)
                {
                    item.Quantity = 0;
                    item.DisplayQuantity = 0;
                }

            }

            // A fresh customer gets the first price level; PriceLevels must hold at least one
            // entry, as First throws otherwise.
            Customer = new CustomerModel();
            Customer.SelectedPriceLevel = PriceLevels.First();
            TextBlockItemsCount.Text = "";
            textBoxItemKommentar.Text = "";
        }
        /// <summary>
        /// Asks for confirmation, using messageName["m10"] when no message is given; declining
        /// returns false and changes nothing. On yes it writes the history file and logs one
        /// multi-line delete event. For each line it adds a correction record with the line total
        /// and a log of the serialized line, then clears everything. It returns true after a yes
        /// even when a later step threw, because the catch only logs and shows the error.
        /// </summary>
        private async Task<bool> DeleteEveryThing(string message = "")
        {
            if (string.IsNullOrWhiteSpace(message))
            {
                message = messageName["m10"];
            }

            var cd1 = new MessageBoxCustom(message, MessageType.Confirmation, MessageButtons.YesNo).ShowDialog();

            if (cd1 != null && cd1.Value)
            {
                IsItemIncludedVisibility = false;

                WriteToHistoryFile(GlobalTotal);
                IsSaleItemsListChanged = true;

                try
                {
                    await _addData.LogAsync(new LogModel()
                    {
                        Class = this.GetType().Name,
                        FunctionName = gf.GetCurrentFunctionName($"DeleteEveryThing"),
                        Event = SupportedLogEvents.DeleteMultiLines.ToString(),
                    });
                    foreach (var line in SaleItemsList)
                    {
                        var e = new EventReportCorrLineModel();
                        e.CorrLineType = SupportedSAFTEventReportCorr.DeleteLine.GetDisplayName();
                        e.CorrLineAmnt = line.TotalPriceAsIs;
                        await _addData.EventReportCorrLineAsync(e);
                        await _addData.LogAsync(new LogModel()
                        {
                            Class = this.GetType().Name,
                            FunctionName = gf.GetCurrentFunctionName($"DeleteEveryThing"),
                            Event = SupportedLogEvents.DeleteLine.ToString(),
                            Data = JsonConvert.SerializeObject(line),
                        });
                    }

                    if (GlobalInfo.CompanyInfo.Computer.IsRestaurant)
                    {
                        // ToList builds a separate list, so the later clear of SaleItemsList in
                        // ClearAll leaves deletedLines filled.
                        deletedLines.AddRange(SaleItemsList.ToList());
                        await PrintDeleteItems();

                    }
                    dalvaRioFailedTransActionModel = new DALVARIOFailedTransActionModel()
                    {
                        IsCompleted = true,
                    };
                    tbTerminalDisplayMessage.Text = string.Empty;
                    gridTerminalDisplayMessage.Visibility = Visibility.Collapsed;
                    ClearAll(true);

                    gf.ResetOfferIndo();

                    CreateJsonData();
                    await FiskalyCancelOldTransaction(this.FiskalyTransaction.TransactionId);


                    if (touchHeaderId < 10)
                    {
                        await DrawTouchLines(touchHeaderId);
                    }
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("DeleteEveryThing", "DynamicSaleView", ex.Message);
                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();

                }
                return true;
            }
            else
                return false;
        }
        #region Button Funcs
        /// <summary>
        /// With no lines, the button loads the last saved order back: lines are rebuilt from the
        /// stored ones, the customer is fetched when CustomerId is positive, and totals are
        /// recomputed. With lines present it saves them under the localized name, or "Order" when
        /// the lookup gives null.
        /// </summary>
        private async void ButtonGemBilag_Click(object sender, RoutedEventArgs e)
        {
            OrderPopupToggle.IsChecked = false;
            if (SaleItemsList.Count == 0)
            {
                var lastOrder = await _getData.ImmediateBilagHeaderLastSavedAsync();
                if (lastOrder?.Id > 0)
                {
                    var items = await _getData.ImmediateBilagLinesAsync(lastOrder.Id);
                    SaleItemsList.Clear();
                    if (lastOrder.CustomerId > 0)
                        GetCustomer(lastOrder.CustomerId.ToString());

                    IsExportInvoice = lastOrder.Export;
                    foreach (var item in items)
                    {
                        var line = new SaleLineModel();
                        line.ItemId = item.ItemId;
                        line.Quantity = item.Quantity;
                        line.UnitQuantity = item.UnitQuantity;
                        line.Modelnr = item.ItemNumber.ToString();
                        line.Barcode = item.Barcode;
                        line.Description = item.Description;
                        // The price is stored as text with two decimals and the current culture's
                        // separator, so 12.5 becomes "12.50".
                        line.PriceAsIs = string.Format("{0:0.00}", item.PriceAsIs);
                        line.TotalPriceAsIs = item.TotalPriceAsIs;
                        line.VatValue = item.VatValue;
                        line.TotalTaxValue = item.TotalTaxValue;
                        line.PriceWithTax = item.PriceWithTax;
                        // The line total is recomputed rather than read: quantity 3 at 12.50 gives
                        // 37.50.
                        line.TotalPriceWithTax = item.Quantity * item.PriceWithTax;
                        line.UnitId = item.UnitId;
                        line.IsItemIncluded = true;
                        line.OfferId = item.OfferId;
                        // Ids follow the collection count, so comment lines take numbers too: an
                        // item, its comment and the next item get 1, 2 and 3.
                        line.Id = SaleItemsList.Count + 1;
                        line.Weight = item.Weight;
                        line.Volume = item.Volume;
                        line.TaxId = item.TaxId;
                        line.TaxPercent = item.TaxPercent;
                        SaleItemsList.Add(line);
                        // A stored comment becomes its own line placed right after its item, with
                        // ItemId 0 and IsComment set.
                        if (!string.IsNullOrEmpty(item.Comment))
                        {
                            SaleLineModel comment = new SaleLineModel();
                            comment.ItemId = 0;
                            comment.IsItemIncluded = true;
                            comment.IsComment = true;
                            comment.Description = item.Comment;
                            comment.Id = SaleItemsList.Count + 1;
                            SaleItemsList.Add(comment);
                        }
                    }


                    await UpdateTotalPrice();
                }
            }
            else
            {
                await DialogSaveBilag(GlobalInfo.CountryLanguage["SavedAttachment"] ?? "Order");
            }
        }

        private void ButtonSletLine_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            if (b != null)
            {
                // The line id comes from the button's CommandParameter; text that is not an
                // integer makes int.Parse throw.
                int id = int.Parse(b.CommandParameter.ToString());
                DeleteLine(id);
            }
        }

        /// <summary>
        /// Accepts digits only, or the current culture's percent decimal separator on its own; a
        /// lone negative sign is not accepted.
        /// </summary>
        static bool AreAllValidNumericCharsAndSymbolNigativRabat(string str)
        {
            bool ret = true;
            if (str == NumberFormatInfo.CurrentInfo.PercentDecimalSeparator)
                return ret;
            foreach (Char c in str)
            {
                ret &= Char.IsDigit(c);
            }
            return ret;
        }
        private void ButtonUpdateLines_Click(object sender, RoutedEventArgs e)
        {
            UpdateLinesFunc();
        }

        /// <summary>
        /// Merges equal lines on item, price text, description, comment and offer flag, without a
        /// modifier key and without merging modifiers. In restaurant mode it shows a message and
        /// returns whatever the answer is.
        /// </summary>
        private async void UpdateLinesFuncOld()
        {

            if (GlobalInfo.CompanyInfo.Computer.IsRestaurant)
            {
                new MessageBoxCustom("Sum is not available in the Restaurant View", MessageType.Confirmation, MessageButtons.YesNo).ShowDialog();
                return;
            }

            if (SaleItemsList.Where(x => !x.IsOffer).Any(x => x.TotalPriceAsIs < 0))
                return;
            List<SaleLineModel> merged = SaleItemsList
               .GroupBy(item => new { item.ItemId, item.PriceAsIs, item.Description, item.Kommentar, item.IsOffer })
               .Select(group =>
               {
                   SaleLineModel first = group.First(); // get the first item of the group
                   SaleLineModel sum = new SaleLineModel(); // create a new item that will contain the sum of the items of the group
                   foreach (PropertyInfo property in typeof(SaleLineModel).GetProperties())
                   {
                       if (property.CanWrite && property.CanRead && property.GetIndexParameters().Length == 0)
                       {
                           if (property.PropertyType == typeof(decimal) && property.Name == "TotalPriceAsIs")
                           {
                               property.SetValue(sum, group.Sum(i => (decimal)property.GetValue(i)));
                           }
                           else if (property.PropertyType == typeof(decimal) && property.Name == "TotalPriceWithTax")
                           {
                               property.SetValue(sum, group.Sum(i => (decimal)property.GetValue(i)));
                           }
                           else if (property.PropertyType == typeof(decimal) && property.Name == "TotalTaxValue")
                           {
                               property.SetValue(sum, group.Sum(i => (decimal)property.GetValue(i)));
                           }
                           else if (property.PropertyType == typeof(int) && property.Name == "Quantity")
                           {
                               property.SetValue(sum, group.Sum(i => (int)property.GetValue(i)));
                           }
                           else
                           {
                               property.SetValue(sum, property.GetValue(first));
                           }
                       }
                   }
                   return sum;
               })
               .ToList();
            int counter = 1;
            foreach (var item in merged)
            {
                item.Id = counter++;
            }
            SaleItemsList.Clear();
            SaleItemsList = new ObservableCollection<SaleLineModel>(merged.ToList().OrderBy(x => x.Id));
            if (GlobalInfo.CompanyInfo.ShowCustomerDisplay && !GlobalInfo.CompanyInfo.Computer.IsRestaurant) { cd.SaleItemsList = SaleItemsList; }
            await UpdateTotalPrice();
            IsSaleItemsListChanged = true;
        }

        private async void UpdateLinesFunc()
        {

            // Any non-offer line with a negative total stops the merge and leaves the list as it
            // is.
            if (SaleItemsList.Where(x => !x.IsOffer).Any(x => x.TotalPriceAsIs < 0))
                return;

            // Lines are grouped only when all six key parts are equal. PriceAsIs is compared as
            // text, so "10.00" and "10.0" stay apart. GroupBy keeps the order in which each group
            // first appears.
            var merged = SaleItemsList
                .GroupBy(item => new
                {
                    item.ItemId,
                    item.PriceAsIs,
                    item.Description,
                    item.Kommentar,
                    item.IsOffer,
                    ModsKey = GetModifiersKey(item.Modifiers)
                })
                .Select(group =>
                {
                    var first = group.First();
                    var sum = new SaleLineModel();

                    // vi clearer sum.Modifiers og laver vores egne samlede objekter
                    foreach (var property in typeof(SaleLineModel).GetProperties())
                    {
                        if (!(property.CanWrite && property.CanRead && property.GetIndexParameters().Length == 0))
                            continue;

                        // The three totals and Quantity are summed over the group, and every other
                        // property takes the first line's value. For example, item 5 at "10.00"
                        // with quantities 1 and 2 and totals 10 and 20 becomes one line with
                        // quantity 3 and total 30.
                        if (property.PropertyType == typeof(decimal) && property.Name == nameof(SaleLineModel.TotalPriceAsIs))
                            property.SetValue(sum, group.Sum(i => (decimal)property.GetValue(i)));
                        else if (property.PropertyType == typeof(decimal) && property.Name == nameof(SaleLineModel.TotalPriceWithTax))
                            property.SetValue(sum, group.Sum(i => (decimal)property.GetValue(i)));
                        else if (property.PropertyType == typeof(decimal) && property.Name == nameof(SaleLineModel.TotalTaxValue))
                            property.SetValue(sum, group.Sum(i => (decimal)property.GetValue(i)));
                        else if (property.PropertyType == typeof(int) && property.Name == nameof(SaleLineModel.Quantity))
                            property.SetValue(sum, group.Sum(i => (int)property.GetValue(i)));
                        else
                            property.SetValue(sum, property.GetValue(first));
                    }

                    // Modifiers are replaced by the group's merged set, in which equal modifiers
                    // have their quantities added.
                    sum.Modifiers.Clear();
                    sum.Modifiers.AddRange(MergeModifiers(group));  // dine samlede modifiers

                    return sum;
                })
                .ToList();

            // Ids are renumbered 1..n in group order, so the OrderBy below keeps that order.
            int counter = 1;
            foreach (var item in merged)
                item.Id = counter++;

            // A new collection replaces SaleItemsList, so the old one is cleared first. When the
            // customer display is shown outside restaurant mode, cd.SaleItemsList is pointed at
            // the new instance.
            SaleItemsList.Clear();
            SaleItemsList = new ObservableCollection<SaleLineModel>(merged.OrderBy(x => x.Id));

            if (GlobalInfo.CompanyInfo.ShowCustomerDisplay && !GlobalInfo.CompanyInfo.Computer.IsRestaurant)
                cd.SaleItemsList = SaleItemsList;

            await UpdateTotalPrice();
            IsSaleItemsListChanged = true;
        }




        /// <summary>
        /// Builds a text key for grouping: modifiers are sorted by ItemId, Id and GroupId, each is
        /// written as its fields joined by ';', and the modifiers are joined by '|'. Sorting makes
        /// the key independent of list order, so [B, A] and [A, B] match. Null and an empty list
        /// both give "", so they group together. Quantity is left out, so lines that differ only in
        /// modifier quantity still merge.
        /// </summary>
        private static string GetModifiersKey(IEnumerable<OrderItemModifierCopy> modifiers)
        {
            if (modifiers == null) return "";

            // deterministic ordering, fx efter ItemId + Id + GroupId
            return string.Join("|",
                modifiers
                    .OrderBy(x => x.ItemId)
                    .ThenBy(x => x.Id)
                    .ThenBy(x => x.GroupId)
                    .Select(x => $"{x.Id};{x.ItemId};{x.Name};{x.IsAdded};{x.IsComment};{x.Price};{x.TaxId};{x.UnitId};{x.ItemNumber};{x.TaxPercent};{x.GroupId}")
            );
        }




        /// <summary>
        /// Gathers the modifiers of all given lines and groups them on the same fields the key
        /// uses. Each group yields one clone of its first modifier with Quantity set to the group's
        /// sum, so two lines that each carry the same modifier at quantity 1 give one modifier at
        /// quantity 2. Each line's Modifiers must be non-null, since SelectMany throws otherwise.
        /// </summary>
        private static List<OrderItemModifierCopy> MergeModifiers(IEnumerable<SaleLineModel> items)
        {
            // flat-map -> group -> sum quantities
            var merged = items
                .SelectMany(x => x.Modifiers)
                .GroupBy(m => new { m.Id, m.ItemId, m.Name, m.IsAdded, m.IsComment, m.Price, m.TaxId, m.UnitId, m.ItemNumber, m.TaxPercent, m.GroupId })
                .Select(g =>
                {
                    var proto = g.First(); // kun til felter
                    var m = proto.Clone(); // nyt objekt
                    m.Quantity = g.Sum(x => x.Quantity);
                    m.Price = g.First().Price; // eksplicit sælgpris (ikke cost)
                    return m;
                })
                .ToList();

            return merged;
        }
        #endregion Button Funcs

        #endregion Class Funcs
    }
}
