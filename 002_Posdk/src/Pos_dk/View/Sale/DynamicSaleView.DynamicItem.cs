/*
 * Handles a tap on a dynamic item button in the sale view. The item id comes from the button name,
 * and the item then takes one of three paths: it is shown with its related items in a popup, it is
 * toggled onto or off every included order line as a group modifier, or it is added once as a sale
 * line. For the single add, text typed in tbInput before the tap sets the quantity, the price, or
 * both in "qty*price" form. Tax gross-up and weight scaling are applied before AddItem is called.
 * The group path works directly on the shared SaleItemsList and calls UpdateTotalPrice itself.
 */
using Pos_dk.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;
using Pos_dk.Helper;
using Pos_dk.View.HelperView;
using System.Windows.Threading;
using System.Diagnostics;
using System.ServiceProcess;
using System.ComponentModel;
using Pos_dk.Services;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using FontWeight = System.Windows.FontWeight;
using FontStyle = System.Windows.FontStyle;
using Button = System.Windows.Controls.Button;
using TextBox = System.Windows.Controls.TextBox;
using CheckBox = System.Windows.Controls.CheckBox;
using System.Windows.Interop;
using DocumentFormat.OpenXml.Packaging;
using System.Printing;
using System.Windows.Shapes;
using System.Net.NetworkInformation;
using System.Windows.Documents;
using Microsoft.Web.WebView2.Core;
using System.IO;
using Path = System.IO.Path;
using System.Windows.Media.Effects;
using System.Diagnostics.Eventing.Reader;
using QRCoder;
using Pos_dk.Models.User;
using System.IO.Compression;
using Newtonsoft.Json;
using MessageBox = System.Windows.MessageBox;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for DynamicSaleView.xaml
    /// </summary>
    public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Every return before the end leaves tbInput's text in place, so a rejected entry can be
        /// corrected and tried again. Only a completed single add clears it.
        /// </summary>
        private async void BtnDynamicItem_Click(object sender, RoutedEventArgs e)
        {
            // Ignores taps while isBtnSaleClicked is set or while any dialog is open on the
            // RootDialog host, so no item is added behind a popup.
            if (isBtnSaleClicked || DialogHost.IsDialogOpen("RootDialog"))
                return;
            var senderBtn = sender as Button;
            // A name shorter than three characters has nothing after the two leading characters to
            // read an id from.
            if (senderBtn == null || senderBtn.Name.Length < 3)
                return;

            // When the button suppresses the click that follows a long press, that click is
            // swallowed once. The flag is then reset, so the next normal tap goes through.
            if (LongPressBehavior.GetSuppressClickAfterLongPress(senderBtn) && LongPressBehavior.GetWasLongPress(senderBtn))
            {
                LongPressBehavior.SetWasLongPress(senderBtn, false);
                return;
            }

            
            // The id is read from the third character of the button name onward; for example, two
            // leading characters followed by "42" give 42.
            int clickedItemId = TryParse.ReturnIntFromText(senderBtn.Name.Substring(2));

            // With the popup option on, an item that has related parent/child items goes to
            // RelatedItemsPopup. The method returns once the dialog closes, and no line is added
            // here.
            if (GlobalInfo.CompanyInfo.IsShowRelatedItemsInPopupWindow)
            {
                var parentChildItems = await _getData.ItemParentChildAsync(clickedItemId);

                if (parentChildItems.Any())
                {
                    var rootData = await _getData.ItemByIdAsync(clickedItemId);
                    var dialog = new Pos_dk.View.HelperView.Restaurant.RelatedItemsPopup
                    {
                        RootName = rootData.Modelnr,
                        RootId = clickedItemId
                    };
                    dialog.Confirmed += (s, order) =>
                    {
                    };

                    await DialogHost.Show(dialog, "RootDialog");
                    return;
                }
            }

            var item = await _getData.ItemByIdAsync(clickedItemId);
            var saleItem = new SaleLineModel(item);
            // The leading spaces and '+' mark the line as a modifier. The group path below flips
            // this sign between '+' and '-' to switch the modifier on and off.
            saleItem.Description = "   +" + saleItem.Description;
            int lineId = 0;
            // A negative GroupId marks a modifier that is applied across the order's lines rather
            // than added once.
            if (item.GroupId < 0)
            {
                // The Yes/No prompt appears only when more than one included line has a positive
                // GroupId. Answering No stops before anything changes.
                if (SaleItemsList.Where(x => x.GroupId > 0 && x.IsItemIncluded).Count() > 1)
                {
                    var counterPartNeedsOrNotDialog = new MessageBoxCustom("Apply changes to all items in the order?", MessageType.Confirmation, MessageButtons.YesNo).ShowDialog();
                    if (!counterPartNeedsOrNotDialog.Value)
                        return;
                }

                lineId = 0;
                // Parents are all included lines not in group -1. Children are included lines
                // already in this modifier's group, i.e. copies of it added earlier.
                List<SaleLineModel> parentItems = SaleItemsList.Where(x => x.IsItemIncluded && x.GroupId != -1).ToList();
                List<SaleLineModel> childItems = SaleItemsList.Where(x => x.IsItemIncluded && x.GroupId == item.GroupId).ToList();

                if (parentItems.Count == 0 && childItems.Count == 0)
                    return;

                // Adds one copy per parent. A parent is skipped when the lowest-Id line sharing
                // its HeaderId is in the list. Otherwise the copy takes the first free Id after
                // the parent's; for example, parent 5 with Ids 6 and 7 taken gives 8.
                foreach (var i in parentItems)
                {
                    int nextLineId = SaleItemsList.Where(x => x.HeaderId == i.HeaderId)
                                                  .OrderBy(x => x.Id)?
                                                  .FirstOrDefault()?.Id ?? -1;
                    if (!SaleItemsList.Any(x => x.Id == nextLineId))
                        lineId = i.Id + 1;
                    else
                        continue;
                    while (SaleItemsList.Any(x => x.Id == lineId))
                    {
                        lineId++;
                    }

                    await AddItem(saleItem, 1, lineId);
                }

                // Toggles the existing copies as a set. If any is marked '+', all become '-' at
                // price 0; otherwise all return to '+' at the item's PriceAsIs. Replace changes
                // every matching sign character in the description, not just the leading one.
                if (childItems.Any(x => x.Description.Trim().StartsWith("+")))
                {
                    foreach (var c in childItems)
                    {
                        c.Description = c.Description.Replace("+", "-");
                        SetItemPrice(c, "0");
                    }
                }
                else
                {
                    foreach (var c in childItems)
                    {
                        c.Description = c.Description.Replace("-", "+");
                        SetItemPrice(c, saleItem.PriceAsIs);
                    }
                }

                // Rebuilds the list in Id order, so copies inserted with Ids between existing
                // lines appear directly after their parent line.
                ObservableCollection<SaleLineModel> reorder = new ObservableCollection<SaleLineModel>(SaleItemsList.OrderBy(x => x.Id));
                SaleItemsList.Clear();
                SaleItemsList.AddRange(reorder);
                
                
                await UpdateTotalPrice();
                return;
            }

            // Sets the default quantity from the typed number, and input that parses to 0 counts
            // as 1. The price branches below may overwrite this value.
            int qty = TryParse.ReturnIntFromText(tbInput.Text);
            if (qty == 0) qty = 1;

            // For weight items the typed price is divided by 1000 to get the unit price; for
            // example, a typed 50 becomes 0.05.
            decimal unit = item.UnitId == (int)Enums.SupportedUnits.Weight ? 1000 : 1;

            // True when the price for the customer's selected level (0 = Price, 1–10 =
            // SpecialPrice1–10) is zero. With no customer or no selected level every test is
            // false, so this branch is skipped.
            if (Customer?.SelectedPriceLevel?.Id == 0 && TryParse.ReturnDecimalFromText(item.Price) == 0 ||
                Customer?.SelectedPriceLevel?.Id == 1 && TryParse.ReturnDecimalFromText(item.SpecialPrice1) == 0 ||
                Customer?.SelectedPriceLevel?.Id == 2 && TryParse.ReturnDecimalFromText(item.SpecialPrice2) == 0 ||
                Customer?.SelectedPriceLevel?.Id == 3 && TryParse.ReturnDecimalFromText(item.SpecialPrice3) == 0 ||
                Customer?.SelectedPriceLevel?.Id == 4 && TryParse.ReturnDecimalFromText(item.SpecialPrice4) == 0 ||
                Customer?.SelectedPriceLevel?.Id == 5 && TryParse.ReturnDecimalFromText(item.SpecialPrice5) == 0 ||
                Customer?.SelectedPriceLevel?.Id == 6 && TryParse.ReturnDecimalFromText(item.SpecialPrice6) == 0 ||
                Customer?.SelectedPriceLevel?.Id == 7 && TryParse.ReturnDecimalFromText(item.SpecialPrice7) == 0 ||
                Customer?.SelectedPriceLevel?.Id == 8 && TryParse.ReturnDecimalFromText(item.SpecialPrice8) == 0 ||
                Customer?.SelectedPriceLevel?.Id == 9 && TryParse.ReturnDecimalFromText(item.SpecialPrice9) == 0 ||
                Customer?.SelectedPriceLevel?.Id == 10 && TryParse.ReturnDecimalFromText(item.SpecialPrice10) == 0)
            {

                // The "qty*price" form sets both values; for example, "3*20" gives 3 at 20. When
                // Computer.Tax is off and this is not an export invoice, the typed price is
                // grossed up by TaxPercent, so 20 at 25% becomes 25 before the division by unit.
                if (tbInput.Text.Contains('*'))
                {
                    var itemQtyAndPrice = tbInput.Text.Split('*');
                    qty = TryParse.ReturnIntFromText(itemQtyAndPrice[0]);
                    if (!GlobalInfo.CompanyInfo.Computer.Tax && !IsExportInvoice)
                        itemQtyAndPrice[1] = (TryParse.Return2DecimalFromText(itemQtyAndPrice[1]) * (1 + (item.TaxPercent / 100))).ToString();
                    // The typed price is written to the field for GlobalInfo.SpecialPriceLevel,
                    // which is read separately from the customer's level tested above.
                    if (GlobalInfo.SpecialPriceLevel == 0) item.Price = (TryParse.Return2DecimalFromText(itemQtyAndPrice[1]) / unit).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 1) item.SpecialPrice1 = (TryParse.Return2DecimalFromText(itemQtyAndPrice[1]) / unit).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 2) item.SpecialPrice2 = (TryParse.Return2DecimalFromText(itemQtyAndPrice[1]) / unit).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 3) item.SpecialPrice3 = (TryParse.Return2DecimalFromText(itemQtyAndPrice[1]) / unit).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 4) item.SpecialPrice4 = (TryParse.Return2DecimalFromText(itemQtyAndPrice[1]) / unit).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 5) item.SpecialPrice5 = (TryParse.Return2DecimalFromText(itemQtyAndPrice[1]) / unit).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 6) item.SpecialPrice6 = (TryParse.Return2DecimalFromText(itemQtyAndPrice[1]) / unit).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 7) item.SpecialPrice7 = (TryParse.Return2DecimalFromText(itemQtyAndPrice[1]) / unit).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 8) item.SpecialPrice8 = (TryParse.Return2DecimalFromText(itemQtyAndPrice[1]) / unit).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 9) item.SpecialPrice9 = (TryParse.Return2DecimalFromText(itemQtyAndPrice[1]) / unit).ToString();
                    else if (GlobalInfo.SpecialPriceLevel == 10) item.SpecialPrice10 = (TryParse.Return2DecimalFromText(itemQtyAndPrice[1]) / unit).ToString();
                }
                else
                {
                    // Without '*', the whole input is the price of a single unit and is written to
                    // Price only.
                    qty = 1;
                    if (!GlobalInfo.CompanyInfo.Computer.Tax && !IsExportInvoice)
                        item.Price = (TryParse.Return2DecimalFromText(tbInput.Text) * (1 + (item.TaxPercent / 100)) / unit).ToString();
                    else
                        item.Price = (TryParse.Return2DecimalFromText(tbInput.Text) / unit).ToString();
                }
            }
            else if (TryParse.Return2DecimalFromText(item.Price) != 0)
            {
                // This branch covers items whose stored Price is not zero. Typed input changes the
                // price only if the user holds the ChangePriceOnSale right. operSign is -1 when
                // the stored price is negative and is multiplied into the price that gets written.
                decimal operSign = 1.0M;
                if (TryParse.Return2DecimalFromText(item.Price) < 0) operSign = -1.0M;
                {
                    if (tbInput.Text.Contains('*'))
                    {
                        var itemQtyAndPrice = tbInput.Text.Split('*');
                        // int.Parse throws on non-integer text before '*', unlike the TryParse
                        // helpers used elsewhere.
                        qty = int.Parse(itemQtyAndPrice[0]);
                        if (!GlobalInfo.CompanyInfo.Computer.Tax && !IsExportInvoice)
                            itemQtyAndPrice[1] = (operSign * (TryParse.Return2DecimalFromText(itemQtyAndPrice[1]) * (1 + (item.TaxPercent / 100)))).ToString();
                        // A zero price part, e.g. "3*0", keeps the stored price and changes only
                        // the quantity.
                        if (TryParse.Return2DecimalFromText(itemQtyAndPrice[1]) != 0)
                        {
                            if (!GlobalInfo.UserFunctionRights.Any(x => x.IsEnable && x.UserFunctionId == (int)Enums.SupportedUserFunctions.ChangePriceOnSale))
                            {
                                new MessageBoxCustom("You do not have permission to change price _", MessageType.Warning,
                                    MessageButtons.Ok).ShowDialog();
                                return;
                            }

                            item.Price = (operSign * (TryParse.Return2DecimalFromText(itemQtyAndPrice[1]) / unit)).ToString();
                        }
                    }
                    else
                    {
                        // A bare positive number becomes the new unit price with quantity 1, so
                        // typing 3 sets the price to 3 rather than the quantity. No tax gross-up
                        // is applied on this path. Zero or negative input leaves the price as it
                        // is and keeps the quantity parsed earlier.
                        if (TryParse.Return2DecimalFromText(tbInput.Text) > 0)
                        {
                            if (!GlobalInfo.UserFunctionRights.Any(x => x.IsEnable && x.UserFunctionId == (int)Enums.SupportedUserFunctions.ChangePriceOnSale))
                            {
                                new MessageBoxCustom("You do not have permission to change price _", MessageType.Warning,
                                    MessageButtons.Ok).ShowDialog();
                                return;
                            }

                            item.Price = (operSign * (TryParse.Return2DecimalFromText(tbInput.Text) / unit)).ToString();
                            qty = 1;
                        }
                    }
                }
            }

            // The line is built after the price edits so it carries the typed price. It is passed
            // lineId 0, unlike the explicit Ids chosen in the group path.
            var lineItem = new SaleLineModel(item);

            await AddItem(lineItem, qty, 0);
            tbInput.Text = "";
            if (GlobalInfo.CompanyInfo.Computer.IsEnableMaximizeTouchItemView)
                ApplyBorderSettings(TouchItemBorderValue, "TouchItemBorder", TouchItemBorder, false);
        }
    }
}
