/*
 * Adds items to the sale from number buttons and from item containers. NumberButton_Click takes
 * the item id from the clicked button's name. It reads tbInput as a quantity, a quantity with a
 * price, a plain price, or a percentage, depending on whether the item's price at the customer's
 * level is zero or the item's Price is -1. It then wraps the item in a SaleLineModel and passes it
 * to AddItem. TryAddItemWithContainerAsync fetches an item's container options, shows an overlay,
 * and adds the main item followed by each chosen option. Options are repriced at the customer's
 * special price level when one above 0 is selected.
 */
using Caliburn.Micro;
using Microsoft.Win32;
using Pos_dk.Models;
using Pos_dk.Helper;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Pos_dk.View.HelperView.Restaurant;
using RadioButton = System.Windows.Controls.RadioButton;
using Label = System.Windows.Controls.Label;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using System.Printing;
using System.Printing.Interop;
using Page = System.Windows.Controls.Page;
using System.Linq.Expressions;
using System.Windows.Threading;

namespace Pos_dk.View.Sale
{
    public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
    {
        private async void NumberButton_Click(object sender, RoutedEventArgs e)
        {
            ResetPaymentDetails();
            var button = sender as Button;
            // The item id is everything after the first two characters of the button name. A name
            // such as "xx15" yields 15.
            var id = TryParse.ReturnIntFromText(button.Name.Substring(2, button.Name.Length - 2));

            var multiplyQty = TryParse.ReturnIntFromText(tbInput.Text);
            // A parsed quantity of 0 becomes 1, so a button press with no number adds one item.
            if (multiplyQty == 0) multiplyQty = 1;

            var item = await _getData.ItemByIdAsync(id);
            // For weight items, the entered amount is divided by 1000 to get the stored unit
            // price. An input of 125 becomes 0.125.
            decimal unitDivisor = item.UnitId == (int)Enums.SupportedUnits.Weight ? 1000 : 1;


            // This branch applies when the item's price at the customer's selected level is zero,
            // so the typed input supplies the price. If Customer or its level is null, every test
            // is false.
            if (Customer?.SelectedPriceLevel?.Id == 0 && TryParse.ReturnDecimalFromText(item.Price) == decimal.Zero
                || Customer?.SelectedPriceLevel?.Id == 1 && TryParse.ReturnDecimalFromText(item.SpecialPrice1) == decimal.Zero
                || Customer?.SelectedPriceLevel?.Id == 2 && TryParse.ReturnDecimalFromText(item.SpecialPrice2) == decimal.Zero
                || Customer?.SelectedPriceLevel?.Id == 3 && TryParse.ReturnDecimalFromText(item.SpecialPrice3) == decimal.Zero
                || Customer?.SelectedPriceLevel?.Id == 4 && TryParse.ReturnDecimalFromText(item.SpecialPrice4) == decimal.Zero
                || Customer?.SelectedPriceLevel?.Id == 5 && TryParse.ReturnDecimalFromText(item.SpecialPrice5) == decimal.Zero
                || Customer?.SelectedPriceLevel?.Id == 6 && TryParse.ReturnDecimalFromText(item.SpecialPrice6) == decimal.Zero
                || Customer?.SelectedPriceLevel?.Id == 7 && TryParse.ReturnDecimalFromText(item.SpecialPrice7) == decimal.Zero
                || Customer?.SelectedPriceLevel?.Id == 8 && TryParse.ReturnDecimalFromText(item.SpecialPrice8) == decimal.Zero
                || Customer?.SelectedPriceLevel?.Id == 9 && TryParse.ReturnDecimalFromText(item.SpecialPrice9) == decimal.Zero
                || Customer?.SelectedPriceLevel?.Id == 10 && TryParse.ReturnDecimalFromText(item.SpecialPrice10) == decimal.Zero)
            {                
                // The "quantity*price" form splits on '*': "3*50" gives quantity 3 and price 50.
                // Without tax and outside export, the price is first grossed up; at a TaxPercent
                // of 25, 50 becomes 62.5. The field written is chosen by
                // GlobalInfo.SpecialPriceLevel, not by the customer level tested above.
                if (tbInput.Text.Contains('*'))
                {
                    var multibleQty = tbInput.Text.Split('*');
                    multiplyQty = TryParse.ReturnIntFromText(multibleQty[0]);

                    if (GlobalInfo.CompanyInfo.Computer.Tax == false && IsExportInvoice == false) multibleQty[1] = (TryParse.Return2DecimalFromText(multibleQty[1]) * (1 + (item.TaxPercent / 100))).ToString();

                    if (GlobalInfo.SpecialPriceLevel == 0)
                        item.Price = (TryParse.Return2DecimalFromText(multibleQty[1]) / unitDivisor).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 1)
                        item.SpecialPrice1 = (TryParse.Return2DecimalFromText(multibleQty[1]) / unitDivisor).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 2)
                        item.SpecialPrice2 = (TryParse.Return2DecimalFromText(multibleQty[1]) / unitDivisor).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 3)
                        item.SpecialPrice3 = (TryParse.Return2DecimalFromText(multibleQty[1]) / unitDivisor).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 4)
                        item.SpecialPrice4 = (TryParse.Return2DecimalFromText(multibleQty[1]) / unitDivisor).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 5)
                        item.SpecialPrice5 = (TryParse.Return2DecimalFromText(multibleQty[1]) / unitDivisor).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 6)
                        item.SpecialPrice6 = (TryParse.Return2DecimalFromText(multibleQty[1]) / unitDivisor).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 7)
                        item.SpecialPrice7 = (TryParse.Return2DecimalFromText(multibleQty[1]) / unitDivisor).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 8)
                        item.SpecialPrice8 = (TryParse.Return2DecimalFromText(multibleQty[1]) / unitDivisor).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 9)
                        item.SpecialPrice9 = (TryParse.Return2DecimalFromText(multibleQty[1]) / unitDivisor).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 10)
                        item.SpecialPrice10 = (TryParse.Return2DecimalFromText(multibleQty[1]) / unitDivisor).ToString();
                }
                else
                {
                    // Without '*', the whole input is the price and the quantity is 1. The
                    // gross-up and the weight division apply as in the starred form.
                    multiplyQty = 1;
                    if (!GlobalInfo.CompanyInfo.Computer.Tax && IsExportInvoice == false) item.Price = (TryParse.Return2DecimalFromText(tbInput.Text) * (1 + (item.TaxPercent / 100)) / unitDivisor).ToString();
                    else
                        item.Price = (TryParse.Return2DecimalFromText(tbInput.Text) / unitDivisor).ToString();
                }
            }
            else if (TryParse.Return2DecimalFromText(item.Price) == -1)
            {
                // Items priced -1 take a factor from the input. Text before any '%' is parsed
                // first, and a 0 becomes 1, so empty input gives a price of -1 × 1 = -1.
                var persenn = TryParse.ReturnDecimalFromText(tbInput.Text.Split('%')[0]);
                if (persenn == 0) persenn = 1;
                multiplyQty = 1;
                if (tbInput.Text.Contains('%'))
                {
                    var last = SaleItemsList.LastOrDefault();
                    // The percentage is not added when the last line's total is negative, and an
                    // input above 100 percent also adds nothing. In both cases tbInput keeps its
                    // text.
                    if (last != null && last.TotalPriceAsIs < 0) return;
                    var lastPrice = (last != null && last.TotalPriceAsIs > 0)
                                ? last.TotalPriceAsIs : 1;

                    if (persenn > 100) return;

                    item.Modelnr += $" {persenn} %";
                    item.Beskrivelse += $" {persenn} %";
                    // The percentage applies to the last line's total, or to 1 when there is no
                    // positive line. With "10%", a last line of 200 and Price -1, the price is -1
                    // × (10 × 200) / 100 = -20.
                    item.Price = ((TryParse.Return2DecimalFromText(item.Price) * (persenn * lastPrice)) / 100).ToString();
                }
                else
                {
                    // Without '%', the input multiplies the -1 price, so "30" gives -30.
                    item.Price = (TryParse.Return2DecimalFromText(item.Price) * (persenn)).ToString();
                }
            }

            var itemModel = new SaleLineModel(item);
            await AddItem(itemModel, multiplyQty);
            // The input is cleared only on paths that reach AddItem; the early returns leave it
            // unchanged.
            tbInput.Text = "";
        }

        private enum SupportedXReportAndHistoryResult
        {
            CurrentAmountAreSaved = 1,
            Retry = 3,
            PostNewTransaction = 4,
            StopSale = 5
        }
        private async Task<bool> TryAddItemWithContainerAsync(MenuNodeVmCopy node)
        {
            var container = await _getData.ItemContainerAsync(node.ItemId);
            // Returns false without adding anything when the item has no container options. When
            // the overlay returns null, the method returns true and adds nothing.
            if (!container.Any()) return false;
            var containerResult = await ShowSaleContainerOverlayAsync(container);

            if (containerResult == null) return true;
            var itemsSelected = containerResult.ViewModel.SelectedOptions;
            // The main item is added before its options, at the node's own price.
            await AddToOrder(node, node.GroupId < 0, false, node.Price);
            var isShowContainerName = GlobalInfo.CompanyInfo.Computer.IsAddContainerNameToItemName;
            foreach (var item in itemsSelected)
            {
                var selectedItem = new MenuNodeVmCopy
                {
                    ItemId = item.ItemId,
                    Title = isShowContainerName ? $"{item.ContainerName} - {item.ItemName}" : item.ItemName,
                    Price = item.Price,
                    GroupId = item.GroupId,
                    Quantity = item.Quantity,
                    UnitId = item.UnitId,
                    TaxId = item.TaxId,
                    ItemNumber = item.ItemNumber,
                    Weight = 0,
                    Volume = 0,
                    TaxPercent = item.TaxPercent
                };
                // Only levels above 0 reprice an option. The level's price replaces the option's
                // price only when it parses above 0: with level 2 and SpecialPrice2 "15" the
                // option costs 15, and with "0" it keeps its container price.
                if (Customer?.SelectedPriceLevel?.Id > 0)
                {
                    var itemInfo = await _getData.ItemByIdAsync(item.ItemId);
                    var priceLevel = Customer?.SelectedPriceLevel?.Id switch
                    {
                        0 => itemInfo.Price,
                        1 => itemInfo.SpecialPrice1,
                        2 => itemInfo.SpecialPrice2,
                        3 => itemInfo.SpecialPrice3,
                        4 => itemInfo.SpecialPrice4,
                        5 => itemInfo.SpecialPrice5,
                        6 => itemInfo.SpecialPrice6,
                        7 => itemInfo.SpecialPrice7,
                        8 => itemInfo.SpecialPrice8,
                        9 => itemInfo.SpecialPrice9,
                        10 => itemInfo.SpecialPrice10,
                        _ => null
                    };
                    var contPrice = TryParse.Return2DecimalFromText(priceLevel);

                    if (contPrice > 0) selectedItem.Price = contPrice;
                }
                AddExtraItem(selectedItem);
            }

            return true;
        }
    }
}
