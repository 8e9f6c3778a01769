/*
 * Drives the restaurant side of the sale view: a touch menu drawn level by level from a touch-line
 * header or a parent item, plus the order-line events around it. DrawTouchLineRestaurantAsync
 * writes each level into the reused FilteredMenuItems nodes and stores it as _currentLevel. When
 * asked, it first pushes a cloned snapshot of the level being left onto _navStack, which
 * BackButton_Click pops to go back, and which BuildSubtitlePath and BuildParentIdsPath read in
 * root-to-current order. OnOrderItemsChanged and OrderItems_CollectionChanged keep per-line
 * PropertyChanged handlers attached, so UpdateSummary and CanSave follow every edit. The remaining
 * handlers delete lines, move Swedish 12% lines to 6% takeaway VAT, and send orders to the kitchen
 * printer.
 */
using MaterialDesignThemes.Wpf;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using Pos_dk.Services;
using Pos_dk.Services.Print;
using Pos_dk.View.HelperView.Restaurant;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for DynamicSaleView.xaml
    /// </summary>
    public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
    {
        private void btnCloseGridCashDroDetails_Click(object sender, RoutedEventArgs e)
        {
            // Only the CashDro details panel is hidden; no payment state is touched.
            gridCashDroDetails.Visibility = Visibility.Collapsed;
        }

        private void DeleteLineButton_Click(object sender, RoutedEventArgs e)
        {
            // Lines cannot be deleted while isBtnSaleClicked is set, so a sale being completed
            // keeps the lines it is settling.
            if (isBtnSaleClicked)
                return;
            var button = sender as Button;
            if (button != null)
            {
                // The button's Tag carries the Id of the sale line it belongs to, which is parsed
                // and looked up in SaleItemsList to build the confirmation text.
                var id = int.Parse(button.Tag.ToString());
                var saleLine = SaleItemsList.FirstOrDefault(x => x.Id == id);
                var result = new MessageBoxCustom("Delete: " + saleLine.Description + " " + saleLine.TotalPriceAsIs.ToString("N2"), MessageType.Warning, MessageButtons.YesNo).ShowDialog().Value;
                // Only a Yes answer deletes; the same description and total shown in the prompt
                // are written to the log after DeleteLine.
                if (result)
                {
                    DeleteLine(id);
                    GlobalInfo.WriteLog(nameof(DynamicSaleView), nameof(DynamicSaleView), "Delete: " + saleLine.Description + " " + saleLine.TotalPriceAsIs.ToString("N2"));
                }
            }
        }

        private async void SwedishTakeAwayForTaxChangesBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button does nothing unless the company's country is Sweden.
                if (GlobalInfo.CompanyInfo.CountryId != (int)SupportedCountries.Sweden)
                    return;

                var tax12 = GlobalInfo.Taxs.FirstOrDefault(x => x.Percent == 12);
                // Stops unless at least one line with a positive tax-inclusive price uses the 12%
                // tax; if no 12% tax is configured, tax12?.Id is null and no line matches.
                if (SaleItemsList.Any(x => x.PriceWithTax > decimal.Zero && x.TaxId == tax12?.Id) == false)
                    return;

                // Nothing is changed until the user confirms the switch to 6% takeaway VAT.
                var result = new MessageBoxCustom("Är du säker på att du vill ändra momsen till 6 % för takeaway-mat?", MessageType.Warning, MessageButtons.YesNo).ShowDialog().Value;

                if (!result)
                    return;

                // The progress dialog is closed after the catch block, so it closes both on
                // success and after an error message.
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

                decimal newPriceAsIs, priceWithNewVat, newVat;
                newPriceAsIs = priceWithNewVat = newVat = default;

                var tax6 = GlobalInfo.Taxs.FirstOrDefault(x => x.Percent == 6);
                var itemsToChange = SaleItemsList.Where(x => x.TaxId == GlobalInfo.Taxs.FirstOrDefault(tax => tax.Percent == 12).Id).ToList();
                foreach (var item in itemsToChange)
                {
                    // Each 12% line is re-priced so its net amount stays the same: a PriceAsIs of
                    // 112.00 gives 100 net, 106 at 6%, and 106 - 106/1.06 = 6 tax per unit; with
                    // Quantity 2 the line totals become 212 with tax 12.
                    newPriceAsIs = TryParse.Return2DecimalFromText(item.PriceAsIs) / 1.12m;
                    priceWithNewVat = newPriceAsIs * 1.06m;
                    newVat = priceWithNewVat - (priceWithNewVat / 1.06m);

                    // Every field that carries the line's tax id, unit price, totals, tax value
                    // and tax percent is rewritten, so the displayed line and anything summed from
                    // it agree on the new rate.
                    SaleItemsList.Where(x => x.Id == item.Id).Update(x => x.TaxId = tax6.Id);
                    SaleItemsList.Where(x => x.Id == item.Id).Update(x => x.PriceAsIs = priceWithNewVat.ToString("N2"));
                    SaleItemsList.Where(x => x.Id == item.Id).Update(x => x.TotalPriceAsIs = item.Quantity * priceWithNewVat);
                    SaleItemsList.Where(x => x.Id == item.Id).Update(x => x.PriceWithTax = priceWithNewVat);
                    SaleItemsList.Where(x => x.Id == item.Id).Update(x => x.DecimalPriceAsIs = priceWithNewVat);
                    SaleItemsList.Where(x => x.Id == item.Id).Update(x => x.TotalPriceWithTax = item.Quantity * priceWithNewVat);
                    SaleItemsList.Where(x => x.Id == item.Id).Update(x => x.Totalpris = (item.Quantity * priceWithNewVat).ToString("N2"));
                    SaleItemsList.Where(x => x.Id == item.Id).Update(x => x.TotalTaxValue = newVat * item.Quantity);
                    SaleItemsList.Where(x => x.Id == item.Id).Update(x => x.TaxPercent = tax6.Percent);
                }

                // A zero-priced misc line described as takeaway 6% is added to mark the change on
                // the order; DiversItem is shared, so its own description is saved first and
                // restored afterwards.
                var beskrivelse = "";
                beskrivelse = DiversItem.Description;
                DiversItem.Description = "Takeaway 6% moms";
                DiversItem.PriceAsIs = "0";
                tbInput.Text = "";
                await AddItem(DiversItem);

                // DiversItem is reset so later misc lines do not inherit the takeaway description
                // or a price.
                DiversItem.PriceAsIs = "0";
                DiversItem.Description = beskrivelse;
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        private async void SendToKitchenPrinterBtn_Click(object sender, RoutedEventArgs e)
        {
            // With a table selected, TableClick stores the order on that table and returns the id
            // the kitchen ticket is printed from; the table view may then be reopened.
            if (string.IsNullOrWhiteSpace(TableNo) == false)
            {
                var id = await TableClick(TableNo);
                await _printServices.Print80Kitchen(id, SupportedPrint.Order);

                if (GlobalInfo.CompanyInfo.Computer.IsOpenTableViewWhenClosingTable)
                    await OpenTablesBtnClickFunction();
            }
            else
            {
                // With no table and no lines, the last saved document is reprinted to the kitchen
                // instead of saving an empty order.
                if (SaleItemsList.Any() == false)
                {
                    await _printServices.Print80Kitchen(0, SupportedPrint.LastSaved);
                    return;
                }

                // The lines are saved as an order titled with the translated word for Order, or
                // "Order" when the language table returns null; the returned id selects what is
                // printed.
                var id = await SaveOrder(GlobalInfo.CountryLanguage["Order"] ?? "Order", SaleItemsList);

                // The computer setting chooses between one kitchen ticket for the whole order and
                // separate tickets per item.
                if (GlobalInfo.CompanyInfo.Computer.IsPrintKitchenItemsSeparately == false)
                    await _printServices.Print80Kitchen(id, SupportedPrint.Order);
                else
                    await _printServices.Print80KitchenSeperatedItems(id, SupportedPrint.Order);
            }
        }

        private void TouchLineScroll_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking boundary feedback as handled stops WPF from moving the window when a touch
            // pan reaches the end of the scroll area.
            e.Handled = true;
        }

        private static void OnOrderItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Dependency property callback: the CollectionChanged handler is moved from the old
            // collection to the new one, so a replaced collection no longer raises updates and its
            // successor does.
            var view = (DynamicSaleView)d;
            var oldItems = e.OldValue as ObservableCollection<OrderItemModel>;
            var newItems = e.NewValue as ObservableCollection<OrderItemModel>;

            if (oldItems != null)
                oldItems.CollectionChanged -= view.OrderItems_CollectionChanged;

            if (newItems != null)
                newItems.CollectionChanged += view.OrderItems_CollectionChanged;
        }

        public ObservableCollection<MenuNodeVmCopy> ExtraItems
        {
            get { return _extraItems; }
            set
            {
                _extraItems = value;
                OnPropertyChanged(nameof(ExtraItems));
            }
        }

        public SaleLineModel SelectedOrderItem
        {
            get { return _selectedOrderItem; }
            set
            {
                // Assigning the same instance again raises no PropertyChanged.
                if (ReferenceEquals(_selectedOrderItem, value))
                    return;
                _selectedOrderItem = value;
                OnPropertyChanged(nameof(SelectedOrderItem));
            }
        }

        public string OrderSummaryText
        {
            get { return _orderSummaryText; }
            set
            {
                _orderSummaryText = value;
                OnPropertyChanged(nameof(OrderSummaryText));
            }
        }

        public bool CanSave
        {
            get
            {
                // Saving is possible only when some line has GroupId above -1; a null list, an
                // empty list or one holding only lines with GroupId -1 or lower gives false. The
                // value is re-raised from OrderItems_CollectionChanged.
                if (SaleItemsList == null)
                    return false;
                return SaleItemsList.Any(x => x.GroupId > -1);
            }
        }

        private async Task DrawTouchLinesRestaurant(int id)
        {
            try
            {
                // Clearing the navigation stack makes this header the new root, so Back cannot
                // return to levels of a previously shown header.
                _navStack.Clear();
                var title = "Home";
                await DrawTouchLineRestaurantAsync(id, 0, false, title);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("DrawTouchLines", nameof(DynamicSaleView), ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private void OrderItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every add or remove marks the list as changed and refreshes the button states before
            // the per-line handlers are adjusted.
            UpdateButtonsState();
            IsSaleItemsListChanged = true;

            if (e.NewItems != null)
            {
                // Each added line gets a PropertyChanged handler and each removed line loses it,
                // so only lines still in the collection trigger UpdateSummary.
                foreach (var newItem in e.NewItems)
                    ((SaleLineModel)newItem).PropertyChanged += OrderLine_PropertyChanged;
            }

            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems)
                    ((SaleLineModel)oldItem).PropertyChanged -= OrderLine_PropertyChanged;
            }

            UpdateSummary();
            OnPropertyChanged(nameof(CanSave));

            // After an add, the last new line is scrolled into view at Background priority, which
            // lets the ListBox create that item's container before ScrollIntoView runs.
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems?.Count > 0)
            {
                var lastItem = e.NewItems[e.NewItems.Count - 1];
                Dispatcher.BeginInvoke(new Action(() => OrderItemsListBox.ScrollIntoView(lastItem)), DispatcherPriority.Background);
            }
        }

        private void OrderLine_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only quantity, total, modifier and selected-extras changes alter the summary; other
            // property changes are ignored.
            if (e.PropertyName == "Quantity" || e.PropertyName == "Total" || e.PropertyName == "Modifiers" || e.PropertyName == "HasSelectedExtras")
                UpdateSummary();
        }

        private string BuildSubtitlePath(string leafTitle)
        {
            // Stack enumeration starts at the most recent push, so Reverse gives root-to-current
            // order, and blank titles are skipped. With Home and Drinks on the stack (Drinks
            // pushed last) and Beer as the current level, the result is "Home - Drinks - Beer".
            var parts = _navStack.Reverse()
                .Select(x => x.PathTitle)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToList();

            if (!string.IsNullOrWhiteSpace(_currentLevel?.PathTitle))
                parts.Add(_currentLevel.PathTitle);

            return string.Join(" - ", parts);
        }

        private List<int> BuildParentIdsPath()
        {
            // Uses the same order as BuildSubtitlePath. Ids of zero or below are dropped, so a
            // root level with NodeId 0 does not appear: stack levels 0 and 12 with current level
            // 34 give [12, 34].
            var ids = _navStack.Reverse().Select(l => l.NodeId).ToList();

            if (_currentLevel != null)
                ids.Add(_currentLevel.NodeId);

            return ids.Where(x => x > 0).ToList();
        }

        private async void BackButton_Click(object sender, RoutedEventArgs e)
        {
            // At the root there is nothing to pop.
            if (_navStack.Count == 0)
                return;

            var button = sender as Button;
            // When the button was long-pressed and is set to suppress the following click, the
            // flag is reset and this click is ignored, so a long press does not also navigate
            // back.
            if (button != null && LongPressBehavior.GetSuppressClickAfterLongPress(button) && LongPressBehavior.GetWasLongPress(button))
            {
                LongPressBehavior.SetWasLongPress(button, false);
                return;
            }

            // The popped level is a cloned snapshot, so its items still hold the values they had
            // before the deeper level overwrote FilteredMenuItems; rendering and quantity sync
            // then show it.
            _currentLevel = _navStack.Pop();
            RenderCurrentLevel();
            SyncLeftQuantitiesWithOrder();
            // Back is disabled once the stack is empty, which is the root level.
            BackButton.IsEnabled = _navStack.Count > 0;
            await Task.CompletedTask;
        }

        /// <summary>
        /// Builds the level as new MenuNodeVmCopy objects rather than reusing FilteredMenuItems,
        /// and shows it through RenderCurrentLevel.
        /// </summary>
        private async Task DrawTouchLineRestaurantAsyncOLD__(int headerId, int parentId, bool pushToStack, string titleForPath)
        {
            try
            {
                if (headerId > 0)
                {
                    var touchItems = await _getData.TouchLineSearchAsync(headerId, "");

                    if (!GlobalInfo.CompanyInfo.Computer.IsExtraItemsAlwaysVisible)
                        ExtraItems.Clear();

                    _currentLevel = new MenuLevelCopy
                    {
                        ParentId = parentId,
                        NodeId = parentId,
                        PathTitle = titleForPath,
                        Items = touchItems.Select(r => new MenuNodeVmCopy
                        {
                            Title = r.Name,
                            Price = r.Price,
                            Quantity = 1,
                            GroupId = r.GroupId,
                            IsAutoAddItem = false,
                            ItemId = r.VareId,
                            OfferId = r.OfferId,
                            TaxId = r.TaxId,
                            UnitId = r.UnitId,
                            ItemNumber = r.ItemNumber,
                            Weight = r.Weight,
                            Volume = r.Volume,
                            TaxPercent = r.TaxPercent,
                            TextColor = string.IsNullOrEmpty(r.TextColor) ? primaryHueMidBrush.ToString() : r.TextColor,
                            ButtonBrush = gf.GetBackgroundBrush(r.Image, r.BackgroundColor)
                        }).ToList()
                    };
                }
                else if (parentId > 0)
                {
                    var children = await _getData.ItemParentChildAsync(parentId);

                    _currentLevel = new MenuLevelCopy
                    {
                        ParentId = parentId,
                        NodeId = parentId,
                        PathTitle = titleForPath,
                        Items = children.Select(r => new MenuNodeVmCopy
                        {
                            Id = r.ChildId,
                            Title = r.ChildName,
                            Price = r.Price,
                            Quantity = 0,
                            GroupId = r.GroupId,
                            IsAutoAddItem = false,
                            ItemId = r.ItemId,
                            OfferId = r.OfferId,
                            TaxId = r.TaxId,
                            UnitId = r.UnitId,
                            ItemNumber = r.ItemNumber,
                            Weight = r.Weight,
                            Volume = r.Volume,
                            TaxPercent = r.TaxPercent,
                            ButtonBrush = gf.GetBackgroundBrush(r.Image, r.BackgroundColor),
                            TextColor = string.IsNullOrEmpty(r.TextColor) ? primaryHueMidBrush.ToString() : r.TextColor
                        }).ToList()
                    };
                }
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }

            RenderCurrentLevel();
            SyncLeftQuantitiesWithOrder();
        }

        /// <summary>
        /// headerId takes precedence: a positive headerId loads that header's visible touch items,
        /// otherwise a positive parentId loads the item's children. With both at zero or below
        /// nothing is loaded and _currentLevel keeps its previous value.
        /// </summary>
        private async Task DrawTouchLineRestaurantAsync(int headerId, int parentId, bool pushToStack = false, string titleForPath = "Home")
        {
            try
            {
                if (headerId > 0)
                {
                    var touchItems = await _getData.TouchLineSearchAsync(headerId, "");
                    // Entries with Show false are removed before sizing, so hidden items take no
                    // button slot.
                    touchItems = touchItems.Where(x => x.Show).ToList();

                    // Extra items are cleared on each header load unless the computer is set to
                    // keep them visible.
                    if (!GlobalInfo.CompanyInfo.Computer.IsExtraItemsAlwaysVisible)
                        ExtraItems.Clear();

                    // FilteredMenuItems is grown to at least the item count and surplus nodes are
                    // collapsed; the loop then overwrites nodes 0 to Count-1 in place and makes
                    // each visible again.
                    ResizeAndUpdateFilteredItems(touchItems.Count);

                    for (int i = 0; i < touchItems.Count; i++)
                    {
                        var source = touchItems[i];
                        var node = FilteredMenuItems[i];
                        node.DisplayQuantity = 0;
                        node.ItemVisibility = Visibility.Visible;
                        node.Title = source.Name;
                        node.Price = source.Price;
                        // Header items start with Quantity 1, while child items below start at 0.
                        node.Quantity = 1;
                        node.GroupId = source.GroupId;
                        node.IsAutoAddItem = false;
                        node.ItemId = source.VareId;
                        node.OfferId = source.OfferId;
                        node.TaxId = source.TaxId;
                        node.UnitId = source.UnitId;
                        node.ItemNumber = source.ItemNumber;
                        node.Weight = source.Weight;
                        node.Volume = source.Volume;
                        node.TaxPercent = source.TaxPercent;
                        node.TextColor = string.IsNullOrEmpty(source.TextColor) ? primaryHueMidBrush.ToString() : source.TextColor;
                        node.ButtonBrush = gf.GetBackgroundBrush(source.Image, source.BackgroundColor);
                    }

                    // Items refers to the same node objects as FilteredMenuItems, so this level's
                    // items change whenever the nodes are rewritten for another level.
                    _currentLevel = new MenuLevelCopy
                    {
                        ParentId = parentId,
                        NodeId = parentId,
                        PathTitle = titleForPath,
                        Items = FilteredMenuItems.Take(touchItems.Count).ToList()
                    };
                }
                else if (parentId > 0)
                {
                    var children = await _getData.ItemParentChildAsync(parentId);

                    // Before the nodes are overwritten, the level being left is pushed as a deep
                    // copy; cloning each item is required because _currentLevel.Items points at
                    // the shared nodes, and without clones Back would show the new level's data.
                    if (pushToStack && _currentLevel != null)
                    {
                        var snapshot = new MenuLevelCopy
                        {
                            ParentId = _currentLevel.ParentId,
                            NodeId = _currentLevel.NodeId,
                            PathTitle = _currentLevel.PathTitle,
                            Items = _currentLevel.Items.Select(vm => vm.Clone()).ToList()
                        };
                        _navStack.Push(snapshot);
                    }

                    ResizeAndUpdateFilteredItems(children.Count);

                    for (int i = 0; i < children.Count; i++)
                    {
                        var source = children[i];
                        var node = FilteredMenuItems[i];
                        node.DisplayQuantity = 0;
                        node.ItemVisibility = Visibility.Visible;
                        node.Id = source.ChildId;
                        node.Title = source.ChildName;
                        node.Price = source.Price;
                        node.Quantity = 0;
                        node.GroupId = source.GroupId;
                        node.IsAutoAddItem = false;
                        node.ItemId = source.ItemId;
                        node.OfferId = source.OfferId;
                        node.TaxId = source.TaxId;
                        node.UnitId = source.UnitId;
                        node.ItemNumber = source.ItemNumber;
                        node.Weight = source.Weight;
                        node.Volume = source.Volume;
                        node.TaxPercent = source.TaxPercent;
                        node.TextColor = string.IsNullOrEmpty(source.TextColor) ? primaryHueMidBrush.ToString() : source.TextColor;
                        node.ButtonBrush = gf.GetBackgroundBrush(source.Image, source.BackgroundColor);
                    }

                    _currentLevel = new MenuLevelCopy
                    {
                        ParentId = parentId,
                        NodeId = parentId,
                        PathTitle = titleForPath,
                        Items = FilteredMenuItems.Take(children.Count).ToList()
                    };
                }
            }
            catch (Exception ex)
            {
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }

            // The path text and Back visibility are refreshed even when loading threw; Back is
            // hidden only when the path reads exactly "Home".
            PathText.Text = BuildPathText();
            BackButton.Visibility = PathText.Text == "Home" ? Visibility.Hidden : Visibility.Visible;
            SyncLeftQuantitiesWithOrder();
        }

        private void ResizeAndUpdateFilteredItemsOld(int targetCount)
        {
            // Trims the list to exactly targetCount by removing trailing nodes, then adds empty
            // nodes until it is long enough.
            while (FilteredMenuItems.Count > targetCount)
                FilteredMenuItems.RemoveAt(FilteredMenuItems.Count - 1);

            while (FilteredMenuItems.Count < targetCount)
                FilteredMenuItems.Add(new MenuNodeVmCopy());
        }

        private void ResizeAndUpdateFilteredItems(int targetCount)
        {
            // This only grows the list: surplus nodes stay in the collection and are collapsed, so
            // existing button containers are reused. With 10 nodes and targetCount 6, nodes 6 to 9
            // are collapsed; with targetCount 12, two new nodes are added and none are collapsed.
            while (FilteredMenuItems.Count < targetCount)
                FilteredMenuItems.Add(new MenuNodeVmCopy());

            for (int i = targetCount; i < FilteredMenuItems.Count; i++)
                FilteredMenuItems[i].ItemVisibility = Visibility.Collapsed;
        }
    }
}
