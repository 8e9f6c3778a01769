/*
 * Handles two actions on the sale screen: saving the dragged position and size of a resizable
 * border, and splitting the current bill. The drag handler snaps the border's canvas position and
 * size, applies them, and stores them through _updateData under the "Sale" window name. The split
 * handler asks DivideInvoiceView how to divide the bill and removes lines with item numbers 106
 * and 107. It then either lets the user pick items, or adds one negative 106 line for the full
 * amount plus one 107 line per person. The person paths flag the last lines of SaleItemsList by
 * index and recalculate totals with UpdateTotalPrice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for DynamicSaleView.xaml
    /// </summary>
    public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Runs while a thumb inside a resize border is dragged; nothing happens unless the thumb's
        /// parent Grid sits directly inside a Border.
        /// </summary>
        private async void Border_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Resizing is a per-computer setting; when it is off, the drag is ignored and nothing
            // is saved.
            if ((bool)GlobalInfo.CompanyInfo?.Computer?.EnableResizeWindow == false)
            {
                return;
            }
            Grid? parent = (sender as Thumb).Parent as Grid;
            if (parent?.Parent is Border resizeBorder)
            {
                // Left, top, height and width are each passed through Snap and written back, so
                // the border shows exactly the values that are saved.
                double newX = Snap(Canvas.GetLeft(resizeBorder));
                double newY = Snap(Canvas.GetTop(resizeBorder));
                double newHeight = Snap(resizeBorder.Height);
                double newWidth = Snap(resizeBorder.Width);

                Canvas.SetLeft(resizeBorder, newX);
                Canvas.SetTop(resizeBorder, newY);
                resizeBorder.Height = newHeight;
                resizeBorder.Width = newWidth;
                DynamicBorderModel dynamicBorderModel = new()
                {
                    WindowName = "Sale",
                    BorderName = resizeBorder.Name,
                    Height = newHeight,
                    Width = newWidth,
                    X = newX,
                    Y = newY,
                };
                // Every drag event saves the layout, keyed by the "Sale" window name and the
                // border's Name.
                await _updateData.DynamicBorderAsync(dynamicBorderModel);
                // TouchItemBorderValue is refreshed only for the touch item border, keeping it
                // equal to what was just saved.
                if (resizeBorder.Name == "TouchItemBorder")
                {
                    TouchItemBorderValue = dynamicBorderModel;
                }

            }
        }

        /// <summary>
        /// With lines on the bill, the user chooses a split; with no lines but a positive unrounded
        /// amount, the amount is divided by the quantity of a 107 line.
        /// </summary>
        private async void Undercover_Button_Click(object sender, RoutedEventArgs e)
        {
            // counter stays 0 unless the else branch finds a 107 line.
            var counter = 0;

            if (SaleItemsList.Any())
            {
                DivideInvoiceView view = new();
                view.Owner = Application.Current.MainWindow;
                var result = view.ShowDialog();
                if (result == true)
                {
                    var tempView = view;

                    // Before a new split, every line is included and the inclusion toggles are
                    // hidden, undoing any earlier item split.
                    IsItemIncludedVisibility = false;
                    foreach (var item in SaleItemsList)
                    {
                        item.IsItemIncluded = true;
                    }

                    int[] itemNumbersToDelete = { 106, 107 };

                    foreach (SaleLineModel item in SaleItemsList.Where(x => itemNumbersToDelete.Contains(x.ItemNumber)).ToList())
                    {
                        SaleItemsList.Remove(item);
                    }

                    await UpdateTotalPrice();

                    // An empty person count from the dialog falls back to 2.
                    var personsQuantity = tempView.PersonsQuantity ?? 2;

                    if (tempView.SelectedSplitType == "Items")
                    {
                        // ExpandSaleItemsQuantity is called only when some line has quantity above
                        // 1; afterwards every line starts excluded and the toggles are shown.
                        if (SaleItemsList.Any(x => x.Quantity > 1))
                        {
                            ExpandSaleItemsQuantity();
                        }

                        foreach (var item in SaleItemsList)
                        {
                            item.IsItemIncluded = false;
                        }

                        IsItemIncludedVisibility = true;
                    }
                    else if (tempView.SelectedSplitType == "Persons")
                    {
                        if (personsQuantity > 0)
                        {
                            IsItemIncludedVisibility = true;
                            // Item 106 carries the negative of the whole unrounded amount, and the
                            // 107 lines add that amount back in per-person parts, so together they
                            // net to zero.
                            var sale = new SaleLineModel(await _getData.ItemByIdentityAsync("106"));
                            decimal amountNotRounding = AmountNotRounding;

                            var amount = AmountNotRounding / personsQuantity;
                            // No split is made when a share would be below 1; for example, 5.00
                            // over 6 persons gives about 0.83, so nothing is added.
                            if (amount >= 1)
                            {
                                sale.PriceAsIs = ((-1 * amountNotRounding)).ToString() ?? "";
                                await AddItem(sale);

                                sale = new SaleLineModel(await _getData.ItemByIdentityAsync("107"));
                                string description = sale.Description;
                                for (int i = 1; i <= personsQuantity; i++)
                                {
                                    sale.Description = $"{description} " + $"{i}/{personsQuantity}";
                                    // Each share is rounded to cents away from zero, and the last
                                    // person takes the remainder so the parts sum exactly: 100.00
                                    // over 3 gives 33.33, 33.33 and 100.00 - 66.66 = 34.34 is
                                    // wrong, it is 33.34. Descriptions are numbered 1/3, 2/3, 3/3.
                                    decimal share = Math.Round(amount, 2, MidpointRounding.AwayFromZero);
                                    sale.PriceAsIs = (i == personsQuantity ? amountNotRounding - share * (personsQuantity - 1) : share).ToString("N2");
                                    await AddItem(sale);
                                }

                                tbInput.Text = "";
                                tbInput.Focus();
                                // These passes work on the trailing lines. The last
                                // personsQuantity lines are included and targeted, then those
                                // lines plus one line further back are set excluded. The net
                                // result is that the person lines stay targeted but not included.
                                foreach (var item1 in SaleItemsList.Where((x, index) => index >= SaleItemsList.Count - personsQuantity))
                                {
                                    item1.IsItemIncluded = true;
                                }

                                foreach (var item1 in SaleItemsList.Where((x, index) => index >= SaleItemsList.Count - personsQuantity))
                                {
                                    item1.IsTargeted = true;
                                }

                                foreach (var item1 in SaleItemsList.Where((x, index) => index >= (SaleItemsList.Count - personsQuantity - 1)))
                                {
                                    item1.IsItemIncluded = false;
                                }

                                await UpdateTotalPrice();
                            }
                        }
                    }
                }
            }
            else if (AmountNotRounding > 0)
            {
                var sale = new SaleLineModel(await _getData.ItemByIdentityAsync("106"));
                decimal amountNotRounding = AmountNotRounding;
                // The number of parts is the quantity of the first 107 line in SaleItemsList.
                var item = SaleItemsList.FirstOrDefault(item => item.ItemNumber == 107);
                if (item != null)
                {
                    counter = item.Quantity;
                }

                var amount = AmountNotRounding / counter;
                if (amount >= 1)
                {
                    sale.PriceAsIs = ((-1 * amountNotRounding)).ToString() ?? "";
                    await AddItem(sale);

                    sale = new SaleLineModel(await _getData.ItemByIdentityAsync("107"));
                    string description = sale.Description;
                    for (int i = 1; i <= counter; i++)
                    {
                        sale.Description = $"{description} " + $"{i}/{counter}";
                        // Every part gets the same amount formatted to two decimals; unlike the
                        // person split, no remainder goes to the last line.
                        sale.PriceAsIs = amount.ToString("N2");
                        await AddItem(sale);
                    }

                    tbInput.Text = "";
                    tbInput.Focus();
                    // Uses the same trailing-line flagging as the person split, with counter as
                    // the count.
                    foreach (var item1 in SaleItemsList.Where((x, index) => index >= SaleItemsList.Count - counter))
                    {
                        item1.IsItemIncluded = true;
                    }

                    foreach (var item1 in SaleItemsList.Where((x, index) => index >= SaleItemsList.Count - counter))
                    {
                        item1.IsTargeted = true;
                    }

                    foreach (var item1 in SaleItemsList.Where((x, index) => index >= (SaleItemsList.Count - counter - 1)))
                    {
                        item1.IsItemIncluded = false;
                    }

                    await UpdateTotalPrice();
                }
            }
        }
    }
}
