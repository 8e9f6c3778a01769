/*
 * Handles layout editing and several touch actions of the sale view. When EnableResizeWindow is
 * on, cards on MainCanvas are moved by mouse drag and resized by corner thumbs; with
 * AutoSaveResizeTouchLine on, their positions and sizes are written back through
 * SaveResizeMovments. The copy-last-item handlers read tbInput as a price, as a quantity*price
 * pair or as nothing, then reprice or re-add the last non-offer line. The newer handler also finds
 * a parent line and its auto-added children through GetMainAndRelatedAsync so the group changes
 * together. Table selection and item editing run as overlays in OverlayHost whose closing
 * completes a TaskCompletionSource awaited by the caller, and FocusReset hands keyboard focus back
 * to tbInput once the dispatcher is idle.
 */
using Caliburn.Micro;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using Newtonsoft.Json;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.View.HelperView.Table;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Media;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Pos_dk.View.Item;
using static MaterialDesignThemes.Wpf.Theme;
using Pos_dk.Services.Print;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for DynamicSaleView.xaml
    /// </summary>
    public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Moves a card by the pointer movement since the previous event, because clickPosition is
        /// reset to the current point each time. For example, a click at (100,50) that moves to
        /// (110,45) shifts the card 10 right and 5 up. Nothing moves unless isDragging is set.
        /// </summary>
        private void Card_MouseMove(object sender, MouseEventArgs e)
        {
            if (GlobalInfo.CompanyInfo?.Computer?.EnableResizeWindow != true) return;
            if (isDragging)
            {
                if (sender is Border border)
                {
                    Point position = e.GetPosition(MainCanvas);
                    double offsetX = position.X - clickPosition.X;
                    double offsetY = position.Y - clickPosition.Y;
                    double left = Canvas.GetLeft(border) + offsetX;
                    double top = Canvas.GetTop(border) + offsetY;
                    Canvas.SetLeft(border, left);
                    Canvas.SetTop(border, top);
                    clickPosition = position;
                }
            }
        }
        /// <summary>
        /// Ends a drag and releases the mouse capture on the card. With AutoSaveResizeTouchLine on,
        /// the layout of every named card is saved at once.
        /// </summary>
        private async void Card_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (GlobalInfo.CompanyInfo?.Computer?.EnableResizeWindow != true) return;
            isDragging = false;
            (sender as Border).ReleaseMouseCapture();
            if (GlobalInfo.CompanyInfo.Computer.AutoSaveResizeTouchLine)
            {
                await SaveResizeMovments();
            }


        }

        /// <summary>
        /// Resizes a card from the corner named in the thumb's Tag; the card is the Border two
        /// parents above the Thumb, through its Grid. Left and top corners shift the Canvas
        /// position by the same delta so the opposite edge stays put: a width of 200 dragged by -20
        /// becomes 220 and Left drops by 20. Each axis is checked against the 50 pixel minimum on
        /// its own, so one axis can stop while the other keeps changing. An unknown Tag changes
        /// nothing.
        /// </summary>
        private void ResizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (GlobalInfo.CompanyInfo?.Computer?.EnableResizeWindow != true) return;
            const double minWidth = 50;
            const double minHeight = 50;
            var thumb = sender as Thumb;
            var thumbName = thumb.Tag as string;
            var border = (thumb.Parent as Grid)?.Parent as Border;
            if (border == null) return;

            double delta_h = e.HorizontalChange;
            double delta_v = e.VerticalChange;

            double newWidth = border.Width;
            double newHeight = border.Height;
            double currentTop = Canvas.GetTop(border);
            double currentLeft = Canvas.GetLeft(border);

            switch (thumbName)
            {
                case "TopLeft":
                    // Computing from ActualWidth and ActualHeight gives a number even when Width
                    // or Height was never set and is NaN.
                    newWidth = border.ActualWidth - delta_h;
                    newHeight = border.ActualHeight - delta_v;
                    if (newWidth >= minWidth)
                    {
                        border.Width = newWidth;
                        Canvas.SetLeft(border, currentLeft + delta_h);
                    }
                    if (newHeight >= minHeight)
                    {
                        border.Height = newHeight;
                        Canvas.SetTop(border, currentTop + delta_v);
                    }
                    break;

                case "TopRight":
                    newWidth = border.ActualWidth + delta_h;
                    newHeight = border.ActualHeight - delta_v;
                    if (newWidth >= minWidth)
                        border.Width = newWidth;
                    if (newHeight >= minHeight)
                    {
                        border.Height = newHeight;
                        Canvas.SetTop(border, currentTop + delta_v);
                    }
                    break;

                case "BottomLeft":
                    newWidth = border.ActualWidth - delta_h;
                    newHeight = border.ActualHeight + delta_v;
                    if (newWidth >= minWidth)
                    {
                        border.Width = newWidth;
                        Canvas.SetLeft(border, currentLeft + delta_h);
                    }
                    if (newHeight >= minHeight)
                        border.Height = newHeight;
                    break;

                case "BottomRight":
                    newWidth = border.ActualWidth + delta_h;
                    newHeight = border.ActualHeight + delta_v;
                    if (newWidth >= minWidth)
                        border.Width = newWidth;
                    if (newHeight >= minHeight)
                        border.Height = newHeight;
                    break;
            }
        }

        /// <summary>
        /// The layout is saved once, when a thumb drag ends, rather than on each DragDelta.
        /// </summary>
        private async void ResizeThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (GlobalInfo.CompanyInfo?.Computer?.EnableResizeWindow != true) return;
            if (GlobalInfo.CompanyInfo.Computer.AutoSaveResizeTouchLine)
            {
                await SaveResizeMovments();
            }
        }
        /// <summary>
        /// Saves where every moved or resized card of the sale window now stands.
        /// </summary>
        private async Task SaveResizeMovments()
        {
            // Unnamed borders are skipped. Each named one is written with its Name as BorderName
            // under WindowName "Sale", one awaited update at a time. Values are taken as they
            // stand, so an unset Width, Height or Canvas position is stored as NaN.
            foreach (Border border in MainCanvas.Children.OfType<Border>().Where(x => !string.IsNullOrEmpty(x.Name)))
            {
                await _updateData.DynamicBorderAsync(new DynamicBorderModel
                {
                    WindowName = "Sale",
                    BorderName = border.Name,
                    Height = border.Height,
                    Width = border.Width,
                    X = Canvas.GetLeft(border),
                    Y = Canvas.GetTop(border)
                });
            }
        }
        /// <summary>
        /// Column order is saved only when layout editing is enabled for this computer.
        /// </summary>
        private async void DataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            if (GlobalInfo.CompanyInfo?.Computer?.EnableResizeWindow != true) return;
            SaveDataGridColumns();
        }
        /// <summary>
        /// When both the cash and card buttons are disabled, they are hidden and btnSale spreads
        /// over rows 0 to 6 of one column, drawn above its neighbours. Otherwise both are shown and
        /// btnSale goes back to row 4 with a row span of 1.
        /// </summary>
        private void BtnCashAndBtnCardVisibility()
        {
            if (imageBtnCash.IsEnabled == false && imageBtnCard.IsEnabled == false)
            {
                imageBtnCash.Visibility = Visibility.Collapsed;
                imageBtnCard.Visibility = Visibility.Collapsed;
                Grid.SetRow(btnSale, 0);
                Grid.SetRowSpan(btnSale, 7);
                Grid.SetColumnSpan(btnSale, 1);
                btnSale.HorizontalAlignment = HorizontalAlignment.Stretch;
                btnSale.VerticalAlignment = VerticalAlignment.Stretch;
                Panel.SetZIndex(btnSale, 1);
            }
            else
            {
                imageBtnCash.Visibility = Visibility.Visible;
                imageBtnCard.Visibility = Visibility.Visible;
                Grid.SetRow(btnSale, 4);
                Grid.SetRowSpan(btnSale, 1);
            }
        }
        /// <summary>
        /// Acts on the last line that is not an offer and reads tbInput three ways. A value above
        /// zero is a new unit price, allowed only with the ChangePriceOnSale right. Text with * is
        /// quantity*price. Empty text adds the line again with its quantity, or adds its parent
        /// when FindParentLineAsync returns one. Weight items need an entered value and cannot be
        /// copied as they are.
        /// </summary>
        private async void imageBtnCopyLastItem_ClickOld(object sender, RoutedEventArgs e)
        {
            if (SaleItemsList.Any())
            {
                string priceP = tbInput.Text;
                SaleLineModel line = SaleItemsList.Last(x => x.IsOffer == false);
                if (string.IsNullOrWhiteSpace(priceP) && line.UnitId == (int)Enums.SupportedUnits.Weight)
                {
                    new MessageBoxCustom("Error, cannot copy scle item", MessageType.Error, MessageButtons.Ok).ShowDialog();
                    return;
                }

                int quantityP = 1;
                if (TryParse.Return2DecimalFromText(tbInput.Text) > 0)
                {
                    if (!GlobalInfo.UserFunctionRights.Any(x => x.IsEnable == true && x.UserFunctionId == (int)Enums.SupportedUserFunctions.ChangePriceOnSale))
                    {
                        new MessageBoxCustom("You do not have permission to change price _", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                        return;
                    }
                    if (line.UnitId == (int)Enums.SupportedUnits.Weight)
                    {
                        // For weight items the entered price is divided by 1000 before it is set,
                        // so 25 becomes 0.025.
                        priceP = (TryParse.Return2DecimalFromText(priceP) / 1000).ToString();
                    }
                    line = SetItemPrice(line, priceP);
                    line.OnModifiersChanged();
                    await RecalculateOfferAsync(line.OfferId);
                }
                else if (tbInput.Text.Contains("*"))
                {
                    // Reached only when the text does not read as a positive number, so input such
                    // as 2*10 splits into quantity 2 and price 10.
                    string[] split = tbInput.Text.Split('*');
                    quantityP = int.Parse(split[0]);
                    line.Quantity = quantityP;
                    // When Computer.Tax is off and the invoice is not an export, the entered price
                    // is multiplied by 1 plus TaxPercent/100, so 10 at 25 percent becomes 12.5.
                    if (!GlobalInfo.CompanyInfo.Computer.Tax && !IsExportInvoice)
                    {
                        split[1] = (TryParse.Return2DecimalFromText(split[1]) * ((decimal)1 + (line.TaxPercent / 100))).ToString() ?? "";
                    }
                    if (line.UnitId == (int)Enums.SupportedUnits.Weight)
                    {
                        split[1] = (TryParse.Return2DecimalFromText(split[1]) / 1000).ToString();
                    }
                    // A converted price of zero or less keeps the line's own PriceAsIs instead,
                    // divided by 1000 for weight items.
                    if (TryParse.Return2DecimalFromText(split[1]) > 0)
                    {
                        line = SetItemPrice(line, TryParse.Return2DecimalFromText(split[1]).ToString());
                    }
                    else
                    {
                        if (line.UnitId == (int)Enums.SupportedUnits.Weight)
                        {
                            line = SetItemPrice(line, (TryParse.Return2DecimalFromText(line.PriceAsIs) / 1000).ToString());
                        }
                        else
                        {
                            line = SetItemPrice(line, line.PriceAsIs);
                        }
                    }
                    await RecalculateOfferAsync(line.OfferId);
                }
                else
                {
                    var parent = await FindParentLineAsync(line);
                    var targetLine = parent ?? line;
                    await AddItem(targetLine, targetLine.Quantity, 0);
                }
                tbInput.Text = "";
                await UpdateTotalPrice();
                IsSaleItemsListChanged = true;
            }
        }
        /// <summary>
        /// Same input rules as the handler above, but applied to the group from
        /// GetMainAndRelatedAsync. When the last line is an auto-added child, the price, quantity
        /// or copy goes to its parent, and the related lines follow.
        /// </summary>
        private async void imageBtnCopyLastItem_Click(object sender, RoutedEventArgs e)
        {
            if (SaleItemsList.Any())
            {
                string priceP = tbInput.Text;
                SaleLineModel line = SaleItemsList.Last(x => x.IsOffer == false);
                if (string.IsNullOrWhiteSpace(priceP) && line.UnitId == (int)Enums.SupportedUnits.Weight)
                {
                    new MessageBoxCustom("Error, cannot copy scle item", MessageType.Error, MessageButtons.Ok).ShowDialog();
                    return;
                }

                int quantityP = 1;
                var (main, related) = await GetMainAndRelatedAsync(line);
                if (TryParse.Return2DecimalFromText(tbInput.Text) > 0)
                {
                    if (!GlobalInfo.UserFunctionRights.Any(x => x.IsEnable == true && x.UserFunctionId == (int)Enums.SupportedUserFunctions.ChangePriceOnSale))
                    {
                        new MessageBoxCustom("You do not have permission to change price _", MessageType.Warning, MessageButtons.Ok).ShowDialog();
                        return;
                    }
                    if (main.UnitId == (int)Enums.SupportedUnits.Weight)
                    {
                        priceP = (TryParse.Return2DecimalFromText(priceP) / 1000).ToString();
                    }
                    main = SetItemPrice(main, priceP);
                    main.OnModifiersChanged();
                    await RecalculateOffersAsync(main, related);
                }
                else if (tbInput.Text.Contains("*"))
                {
                    string[] split = tbInput.Text.Split('*');
                    // A left part that is not a whole number ends the handler without a message
                    // and leaves tbInput as typed.
                    if (!int.TryParse(split[0], out quantityP))
                        return;
                    main.Quantity = quantityP;
                    if (!GlobalInfo.CompanyInfo.Computer.Tax && !IsExportInvoice)
                    {
                        split[1] = (TryParse.Return2DecimalFromText(split[1]) * ((decimal)1 + (main.TaxPercent / 100))).ToString() ?? "";
                    }
                    if (main.UnitId == (int)Enums.SupportedUnits.Weight)
                    {
                        split[1] = (TryParse.Return2DecimalFromText(split[1]) / 1000).ToString();
                    }
                    if (TryParse.Return2DecimalFromText(split[1]) > 0)
                    {
                        main = SetItemPrice(main, TryParse.Return2DecimalFromText(split[1]).ToString());
                    }
                    else
                    {
                        if (main.UnitId == (int)Enums.SupportedUnits.Weight)
                        {
                            main = SetItemPrice(main, (TryParse.Return2DecimalFromText(main.PriceAsIs) / 1000).ToString());
                        }
                        else
                        {
                            main = SetItemPrice(main, main.PriceAsIs);
                        }
                    }
                    // Each auto-added child gets its per-parent quantity times quantityP, so a
                    // child added 2 per parent becomes 6 for an input of 3*. Its price is reset
                    // from PriceAsIs.
                    foreach (var r in related)
                    {
                        var rl = r.line;
                        var relQty = r.quantity;
                        rl.Quantity = relQty * quantityP;
                        SetItemPrice(rl, rl.PriceAsIs);
                    }
                    // Every distinct offer touched by the parent or its children is recalculated
                    // once.
                    await RecalculateOffersAsync(main, related);
                }
                else
                {
                    // Empty input passes only the main line, with its current quantity, to
                    // AddItem.
                    await AddItem(main, main.Quantity, 0);
                }
                tbInput.Text = "";
                await UpdateTotalPrice();
                IsSaleItemsListChanged = true;
            }
        }

        /// <summary>
        /// Finds whether last is an auto-added child that follows its parent line. With
        /// IsShowRelatedItemsInPopupWindow on, no grouping is done. Otherwise it walks back over
        /// non-offer, non-comment lines to the nearest earlier line whose auto-add children include
        /// last's item. That line becomes main only if every line after it is one of its auto
        /// children, each paired with its configured quantity. Example: with lines A, B, C, where A
        /// auto-adds B (1) and C (2) and B does not auto-add C, main is A and related is
        /// (B,1),(C,2).
        /// </summary>
        private async Task<(SaleLineModel main, List<(SaleLineModel line, int quantity)> related)> GetMainAndRelatedAsync(SaleLineModel last)
        {
            var related = new List<(SaleLineModel, int)>();

            bool v = GlobalInfo.CompanyInfo.IsShowRelatedItemsInPopupWindow;

            if (v)
                return (last, related);
            var lines = SaleItemsList
                .Where(x => !x.IsOffer && !x.IsComment)
                .ToList();

            var lastIndex = lines.IndexOf(last);

            // One ItemParentChildAsync query runs per line scanned. If last is not in the filtered
            // list, its index is -1 and no scan runs.
            for (int i = lastIndex - 1; i >= 0; i--)
            {
                var children = await _getData.ItemParentChildAsync(lines[i].ItemId);
                var autoChildren = children.Where(x => x.IsAutoAddItem).ToList();

                if (autoChildren.Any(x => x.ChildId == last.ItemId))
                {
                    var subsequent = lines.Skip(i + 1).ToList();
                    if (!subsequent.All(l => autoChildren.Any(c => c.ChildId == l.ItemId)))
                        return (last, related);

                    foreach (var l in subsequent)
                        related.Add((l, autoChildren.First(c => c.ChildId == l.ItemId).Quantity));

                    return (lines[i], related);
                }
            }

            return (last, related);
        }

        /// <summary>
        /// Collects the OfferId of main and of each related line, drops ids of 0 or less and
        /// duplicates, and recalculates each remaining offer once.
        /// </summary>
        private async Task RecalculateOffersAsync(SaleLineModel main,
            IEnumerable<(SaleLineModel line, int quantity)> related)
        {
            var offerGroups = new[] { main }
                .Concat(related.Select(r => r.line))
                .Select(l => l.OfferId)
                .Where(id => id > 0)
                .Distinct()
                .ToList();

            foreach (var offerId in offerGroups)
                await RecalculateOfferAsync(offerId);
        }

        /// <summary>
        /// A double click clears the control that had focus; if none is set, tbInput is focused and
        /// cleared.
        /// </summary>
        private void btnc_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (focusedControl != null)
            {
                focusedControl.Text = "";
                return;
            }
            tbInput.Focus();
            tbInput.Text = "";
        }
        /// <summary>
        /// Returns at once while isChnageTabFromSourse is set. SelectionChanged bubbles up from
        /// selectors inside the tabs, so the Source check keeps only changes of the tab control
        /// itself. The search and order tabs load today's entries by short date text, and the sale
        /// tab resets focus.
        /// </summary>
        private async void SaleTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isChnageTabFromSourse)
                return;
            if (e.Source is TabControl)
            {
                var selectedTab = SaleTabControl.SelectedItem as TabItem;
                if (selectedTab != null)
                {
                    if (selectedTab.Name == "TabItemSearch")
                    {
                        invoiceViewUI.SearchText = DateTime.Today.ToShortDateString();
                        await invoiceViewUI.SearchHeader();
                    }
                    else if (selectedTab.Name == "TabItemOrder")
                    {
                        orderViewUI.SearchText = DateTime.Today.ToShortDateString();
                        await orderViewUI.SearchHeader();
                    }
                    else if (selectedTab.Name == "TabItemSale")
                    {
                        FocusReset();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the last non-offer line's unit price from an entered line total, so 90 with a
        /// quantity of 3 gives a unit price of 30. ResetPaymentDetails runs before the empty-input
        /// check, so it runs even when nothing is entered.
        /// </summary>
        private async void btnUpdateItemAmount_Click(object sender, RoutedEventArgs e)
        {
            if (SaleItemsList.Any())
            {
                ResetPaymentDetails();
                string price = tbInput.Text;
                SaleLineModel line = SaleItemsList.Last(x => x.IsOffer == false);
                if (string.IsNullOrWhiteSpace(price))
                {
                    return;
                }
                decimal unitPrice = TryParse.Return2DecimalFromText(price);
                unitPrice /= line.Quantity;
                line = SetItemPrice(line, unitPrice.ToString());

                tbInput.Text = "";
                await UpdateTotalPrice();
            }
        }
        private void TouchLineMaximize_Click(object sender, RoutedEventArgs e)
        {
            ApplyBorderSettings(TouchItemBorderValue, "TouchItemBorder", TouchItemBorder, true);
        }
        public void SetBarcode(string barcode)
        {
            tbInput.Focus();
        }

        /// <summary>
        /// Queues the input reset twice. ContextIdle has the higher priority and runs first;
        /// ApplicationIdle runs after all other pending work, so focus ends in tbInput even if work
        /// queued in between moved it.
        /// </summary>
        private void FocusReset()
        {
            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                ResetInputNow();
                tbInput.Focus();
            }), DispatcherPriority.ApplicationIdle);

            this.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                ResetInputNow();
                tbInput.Focus();
            }), DispatcherPriority.ContextIdle);
        }
        /// <summary>
        /// Releases mouse and stylus capture and clears keyboard focus so that tbInput.Focus can
        /// take it. Capture is released again if any is still held after focus is cleared.
        /// </summary>
        private void ResetInputNow()
        {
            Mouse.Capture(null);
            Stylus.Capture(null);
            Keyboard.ClearFocus();
            if (Mouse.Captured != null) Mouse.Capture(null);
            if (Stylus.Captured != null) Stylus.Capture(null);
        }

        private async void OpenTablesBtn_Click(object sender, RoutedEventArgs e)
        {
            await OpenTablesBtnClickFunction();
        }

        /// <summary>
        /// _openingTables blocks a second open while the overlay is awaited. A table that is
        /// already set in TableNo goes through TableClick before the overlay shows. The overlay's
        /// result then goes to TableClick, and a null or blank result does nothing. The finally
        /// block clears the flag and resets focus even if a step throws.
        /// </summary>
        private async Task OpenTablesBtnClickFunction()
        {
            if (_openingTables)
                return;

            _openingTables = true;

            try
            {
                IsItemIncludedVisibility = false;

                if (!string.IsNullOrWhiteSpace(TableNo))
                {
                    await TableClick(TableNo);
                }

                var selected = await ShowTableSelectionOverlayAsync();

                if (!string.IsNullOrWhiteSpace(selected))
                {
                    await TableClick(selected);
                }
            }
            finally
            {
                _openingTables = false;
                FocusReset();
            }
        }
        /// <summary>
        /// Detaches the handlers so the discarded overlay raises nothing more here, runs its
        /// Cleanup, then empties and hides OverlayHost. The awaiting task is completed with result,
        /// where null means no table was chosen. TrySetResult lets a second close pass without
        /// error on an already completed task.
        /// </summary>
        private void CloseOverlay(string? result)
        {
            if (_tableLayoutOverlay != null)
            {
                _tableLayoutOverlay.TableClicked -= OnOverlayTableClicked;
                _tableLayoutOverlay.CloseRequested -= OnOverlayCloseRequested;
                _tableLayoutOverlay.TableRestoreRequested -= OnOverlayTableRestoreRequested;
                _tableLayoutOverlay.Cleanup();
            }

            if (OverlayHost != null)
            {
                OverlayHost.Children.Clear();
                OverlayHost.Visibility = Visibility.Collapsed;
            }

            _tableLayoutOverlay = null;
            _tableSelectionTcs?.TrySetResult(result);
        }
        /// <summary>
        /// Replaces whatever OverlayHost holds with a read-only table layout and returns a task
        /// that CloseOverlay completes.
        /// </summary>
        private Task<string?> ShowTableSelectionOverlayAsync()
        {
            _tableSelectionTcs = new TaskCompletionSource<string?>();
            _tableLayoutOverlay = new TableLayoutDesignerView
            {
                IsReadOnlyMode = true,
            };
            _tableLayoutOverlay.TableClicked += OnOverlayTableClicked;
            _tableLayoutOverlay.CloseRequested += OnOverlayCloseRequested;
            _tableLayoutOverlay.TableRestoreRequested += OnOverlayTableRestoreRequested;
            OverlayHost.Children.Clear();
            OverlayHost.Children.Add(_tableLayoutOverlay);
            OverlayHost.Visibility = Visibility.Visible;
            return _tableSelectionTcs.Task;
        }

        /// <summary>
        /// After confirmation, the occupied table is restored and the overlay closes with null so
        /// the awaiting open does nothing more. The table is then opened here by its name.
        /// </summary>
        private async void OnOverlayTableRestoreRequested(object sender, (string TableName, int RestaurantTableOccupiedId) e)
        {
            string tableName = e.TableName;
            if (new MessageBoxCustom($"Are your you want to Restore Table: {tableName} ", MessageType.Warning, MessageButtons.YesNo).ShowDialog() == true)
            {
                await _updateData.RestaurantRestorTableAsync(e.RestaurantTableOccupiedId);
                CloseOverlay(null);
                await TableClick(tableName);
            }

        }

        /// <summary>
        /// Shows the item editor in OverlayHost and waits until Save completes the task with true
        /// or Close completes it with false.
        /// </summary>
        private async Task<bool> ShowEditItemOverlayAsync(string barcode, int itemId)
        {
            _editOverlayTcs = new TaskCompletionSource<bool>();

            _itemEditViewOverlay = new ItemEditView(barcode, itemId, false, 0, true);
            _itemEditViewOverlay.SaveClicked += (_, _) => CloseEditOverlay(true);
            _itemEditViewOverlay.CloseClicked += (_, _) => CloseEditOverlay(false);

            OverlayHost.Children.Clear();
            OverlayHost.Children.Add(_itemEditViewOverlay);
            OverlayHost.Visibility = Visibility.Visible;

            return await _editOverlayTcs.Task;
        }
        /// <summary>
        /// Clearing _editOverlayTcs after setting the result makes any later close a no-op for the
        /// finished wait.
        /// </summary>
        private void CloseEditOverlay(bool saved)
        {
            OverlayHost.Children.Clear();
            OverlayHost.Visibility = Visibility.Collapsed;
            _itemEditViewOverlay = null;
            _editOverlayTcs?.TrySetResult(saved);
            _editOverlayTcs = null;
        }
        /// <summary>
        /// The clicked table's TableOccupiedId becomes the result that the awaiting open passes to
        /// TableClick.
        /// </summary>
        private void OnOverlayTableClicked(object sender, (string TableName, string TableOccupiedId) e)
        {
            CloseOverlay(e.TableOccupiedId);
        }
        private void OnOverlayCloseRequested(object sender, System.EventArgs e)
        {
            CloseOverlay(null);
        }
        private async void DesignerControl_TableClicked(object sender, (string TableName, string TableOccupiedId) e)
        {
            await TableClick(e.TableOccupiedId);
        }
        /// <summary>
        /// When IsPrintDeletedItemInKitchen is on, prints the deleted lines to the kitchen as an
        /// order, using the first positive HeaderId among them. deletedLines is cleared in every
        /// case, so each batch is handled once whether or not it was printed.
        /// </summary>
        private async Task PrintDeleteItems()
        {

            if (GlobalInfo.CompanyInfo.Computer.IsPrintDeletedItemInKitchen && deletedLines.Any())
            {
                int headerId = deletedLines.FirstOrDefault(x => x.HeaderId > 0)?.HeaderId ?? 0;
                if (headerId > 0)
                {
                    await _printServices.Print80Kitchen(headerId, Enums.SupportedPrint.Order, deletedLines, true);
                }
            }
            deletedLines.Clear();
        }
    }
}
