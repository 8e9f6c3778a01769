/*
 * Drives the restaurant-style touch menu and the order list inside the sale view. Menu levels are
 * navigated through a stack of saved levels, and the visible cards are a reused pool of view
 * models that is refreshed from the current level's items. Tapping a card does one of four things:
 * it drills into child items, adds an extra to target order lines, opens a container overlay whose
 * result rewrites a line's container modifiers, or loads the item and adds it as a sale line.
 * Quantity buttons scale each modifier by its per-unit share and rebuild any offer the line
 * belongs to, then call UpdateSummary and SyncLeftQuantitiesWithOrder. The isTouchIconClickked
 * flag makes taps ignored while an awaited load or overlay is still open.
 */
using Pos_dk.Repository;
using Pos_dk.Helper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.CompilerServices;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for DynamicSaleView.xaml
    /// </summary>
    public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Fills ExtraItems with one dim gray card per stock record the filter returns for the
        /// given group. The list is cleared only after the await, so the old cards stay on screen
        /// until the new data has arrived.
        /// </summary>
        private async Task DrawExtraItemsAsync(int groupId)
        {
            var allvarelager = await _getData.VarelagerLightFilterAsync("", groupId, 0, 0);

            ExtraItems.Clear();
            foreach (var item in allvarelager)
            {
                ExtraItems.Add(new Pos_dk.View.HelperView.Restaurant.MenuNodeVmCopy
                {
                    Title = item.Name,
                    Price = item.Price,
                    ItemNumber = item.Number,
                    Quantity = item.Quantity,
                    ItemId = item.Id,
                    UnitId = item.UnitId,
                    GroupId = item.GroupId,
                    ButtonBrush = Brushes.DimGray
                });
            }
        }

        /// <summary>
        /// A long press on a restaurant card opens the item editor only when the computer setting
        /// allows editing in the sale window. Afterwards the restaurant lines for touchHeaderId are
        /// redrawn so the edited item shows its new data.
        /// </summary>
        private async void OnLongPressRestaurant(object parameter)
        {
            if (!GlobalInfo.CompanyInfo.Computer.IsEnableEditItemInSaleWindow) return;

            var item = parameter as Pos_dk.View.HelperView.Restaurant.MenuNodeVmCopy;
            await ShowEditItemOverlayAsync("", item.ItemId);
            await DrawTouchLinesRestaurant(touchHeaderId); // Now await
        }
        /// <summary>
        /// Same flow for the non-restaurant touch layout. Here the parameter is an ItemTouchModel
        /// whose VareId identifies the item, and the standard touch lines are redrawn afterwards.
        /// </summary>
        private async void OnLongPressNotRestaurant(object parameter)
        {
            if (!GlobalInfo.CompanyInfo.Computer.IsEnableEditItemInSaleWindow) return;
            
            var item = parameter as Pos_dk.Models.ItemTouchModel;
            await ShowEditItemOverlayAsync("", item.VareId);
            await DrawTouchLines(touchHeaderId); // Now await
        }

        /// <summary>
        /// Refreshes the breadcrumb and the back button, then re-syncs the card pool with the
        /// current level. Back is hidden exactly when the path is "Home", which happens when
        /// neither the stack nor the current level contributes a title.
        /// </summary>
        private void RenderCurrentLevel()
        {
            PathText.Text = BuildPathText();
            BackButton.Visibility = PathText.Text == "Home"
                ? Visibility.Hidden
                : Visibility.Visible;

            ApplyFilter();
        }

        /// <summary>
        /// Stack enumeration yields the top first, so Reverse puts the root first. For example,
        /// pushing A then B with current level C gives "A  &gt;  B  &gt;  C". On an empty path the
        /// method returns "Home" before PathTitleVisibility is set, so that property keeps its
        /// previous value. Otherwise the title is visible only when there are two or more parts.
        /// </summary>
        private string BuildPathText()
        {
            // Вершины «сверху вниз»: сначала корень, в конце — верх стека.
            var parts = _navStack.Reverse().Select(s => s.PathTitle).ToList();

            // Текущий уровень (если он уже выбран — например, нажата кнопка с крошкой)
            if (!string.IsNullOrWhiteSpace(_currentLevel?.PathTitle))
                parts.Add(_currentLevel.PathTitle);

            if (parts.Count == 0)
                return "Home";

            PathTitleVisibility = parts.Count > 1
                ? Visibility.Visible
                : Visibility.Collapsed;

            return string.Join("  >  ", parts);
        }

        /// <summary>
        /// Every keystroke in the search box rebuilds the card pool through ApplyFilter.
        /// </summary>
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e) => ApplyFilter();

        /// <summary>
        /// Sync variant that trims, updates and appends until FilteredMenuItems matches the level's
        /// items one to one. With no level or no items, the collection is emptied instead.
        /// </summary>
        private void ApplyFilterOld()
        {
            // Если нет данных — просто очищаем
            if (_currentLevel?.Items == null)
            {
                FilteredMenuItems.Clear();
                return;
            }

            var source = _currentLevel.Items;

            // 1) Удаляем "лишние" элементы с конца
            while (FilteredMenuItems.Count > source.Count)
                FilteredMenuItems.RemoveAt(FilteredMenuItems.Count - 1);

            // 2) Обновляем существующие (рабочие)
            int commonCount = Math.Min(FilteredMenuItems.Count, source.Count);
            // Existing card objects are updated in place from the source instead of being
            // replaced.
            for (int i = 0; i < commonCount; i++)
                FilteredMenuItems[i].UpdateFrom(source[i]);

            // 3) Добавляем недостающие
            for (int i = FilteredMenuItems.Count; i < source.Count; i++)
                FilteredMenuItems.Add(source[i]);

            // After this, the level's Items holds the displayed card objects themselves, so later
            // changes to the cards also change the level's data.
            _currentLevel.Items = FilteredMenuItems.ToList();
        }

        /// <summary>
        /// The pool only grows and never shrinks: surplus cards are collapsed, not removed. For
        /// example, with 6 cards and a level of 4 items, cards 0 to 3 are updated and shown and
        /// cards 4 and 5 are collapsed. A level of 8 items first appends 2 new empty cards.
        /// </summary>
        private void ApplyFilter()
        {
            // Если нет данных — делаем все «2x2» невидимыми
            if (_currentLevel?.Items == null)
            {
                // With no level or no items, every existing card is collapsed but kept for reuse
                // by a later level.
                foreach (var item in FilteredMenuItems)
                    item.ItemVisibility = Visibility.Collapsed;
                return;
            }

            var source = _currentLevel.Items;

            // 1) Выравниваем число «2x2»-элементов с числом данных
            while (FilteredMenuItems.Count < source.Count)
                FilteredMenuItems.Add(new Pos_dk.View.HelperView.Restaurant.MenuNodeVmCopy());

            // 2) ВСЕ карточки обновляем: данные + видимость (не трогаем Width!)
            for (int i = 0; i < FilteredMenuItems.Count; i++)
            {
                if (i < source.Count)
                {
                    FilteredMenuItems[i].UpdateFrom(source[i]);
                    // Selection is restored from _selectedEditItemIds by ItemId, so edit-mode
                    // selections survive navigation and rebuilds of the pool.
                    FilteredMenuItems[i].IsSelected = _selectedEditItemIds.Contains(source[i].ItemId);
                    FilteredMenuItems[i].ItemVisibility = Visibility.Visible;
                }
                else
                {
                    FilteredMenuItems[i].ItemVisibility = Visibility.Collapsed;
                }
            }

            // The level's Items is rebound to the first source.Count pooled cards. This is why a
            // level must be cloned before it is pushed onto the navigation stack.
            _currentLevel.Items = FilteredMenuItems.Take(source.Count).ToList();
        }

        /// <summary>
        /// Removal is ignored while isBtnSaleClicked is set. The Button's Tag carries the
        /// SaleLineModel, and the line is deleted by its Id before totals and quantities are
        /// refreshed.
        /// </summary>
        private void RemoveOrderItem_Click(object sender, RoutedEventArgs e)
        {
            
            if (isBtnSaleClicked)
                return;

            if (sender is Button btn && btn.Tag is Models.SaleLineModel line)
            {
                DeleteLine(line.Id);
                UpdateSummary();
                SyncLeftQuantitiesWithOrder();
            }
        }

        private void ClearOrder_Click(object sender, RoutedEventArgs e)
        {
            // Empties the whole order list, then refreshes totals and the quantity sync.
            SaleItemsList.Clear();
            UpdateSummary();
            SyncLeftQuantitiesWithOrder();
        }

        /// <summary>
        /// Unprinted lines change in place. Each modifier grows by its per-unit share, which must
        /// be computed before the increment because it divides by the old quantity: a line of 2
        /// with a modifier of 4 gives 4 + 4/2 = 6, and the line becomes 3. A printed line is not
        /// changed; one more unit is added through AddItem instead.
        /// </summary>
        private async void IncreaseQty_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not Models.SaleLineModel line)
                return;

            // Check if line is already saved to DB
            if (line.IsPrinted == false)
            {
                //change modifier quantity field
                line.Modifiers?.Update(x => x.Quantity += x.Quantity / line.Quantity);

                // increment the quantity
                line.Quantity++;
                // Set the item price
                line = SetItemPrice(line, line.PriceAsIs);
                // SetItemPrice reprices the line from PriceAsIs, and then any offer the line
                // belongs to is rebuilt.
                await RecalculateOfferAsync(line.OfferId);
            }
            else
            {
                // Each modifier's quantity divided by the line quantity gives the per-unit amount
                // sent with the added unit. For example, a modifier of 6 on a line of 3 sends 2.
                var modifiers = line.Modifiers.Select(m =>
                {
                    var copy = m.Clone();
                    copy.Quantity = m.Quantity / line.Quantity;
                    return copy;
                }).ToList();

                await AddItem(line, 1, 0, modifiers);
            }

            UpdateSummary();
            SyncLeftQuantitiesWithOrder();
        }

        /// <summary>
        /// Decreasing stops at 1; a line is deleted only through the remove button. Modifiers
        /// shrink by their per-unit share before the decrement: a line of 3 with a modifier of 6
        /// gives 6 - 6/3 = 4, and the line becomes 2.
        /// </summary>
        private async void DecreaseQty_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not Models.SaleLineModel line)
                return;

            if (line.Quantity == 1)
                return;

            //change modifier quantity field
            line.Modifiers?.Update(x => x.Quantity -= x.Quantity / line.Quantity);

            // decrement the quantity
            line.Quantity--;
            // Set the item price
            line = SetItemPrice(line, line.PriceAsIs);
            await RecalculateOfferAsync(line.OfferId);
            UpdateSummary();
            SyncLeftQuantitiesWithOrder();
        }

        /// <summary>
        /// An offer id of zero or below means the line belongs to no offer. Otherwise every
        /// generated offer line with this id is removed from both SaleItemsList and TableItems.
        /// Then gf.CalculateOffer runs for the id, and each priced, non-comment, non-offer line
        /// still carrying the id is passed to CheckOffer with its quantity and its parsed
        /// PriceAsIs.
        /// </summary>
        private async Task RecalculateOfferAsync(int offerId)
        {
            if (offerId <= 0)
                return;

            var offerLines = SaleItemsList
                .Where(x => x.IsOffer && x.OfferId == offerId)
                .ToList();

            foreach (var line in offerLines)
            {
                SaleItemsList.Remove(line);
                TableItems.Remove(line);
            }
            await gf.CalculateOffer(0, offerId, 0, 0, false);

            var lines = SaleItemsList
            .Where(x =>
                !x.IsOffer &&
                !x.IsComment &&
                x.OfferId == offerId &&
                TryParse.ReturnDecimalFromText(x.PriceAsIs) > (decimal)0
            )
            .ToList();

            foreach (var item in lines)
                await CheckOffer(item, item.Quantity, TryParse.ReturnDecimalFromText(item.PriceAsIs));
        }                    

        /// <summary>
        /// Flips IsExpanded on the line carried in the Button's Tag.
        /// </summary>
        private void ToggleExtras_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not Models.SaleLineModel line)
                return;

            // tersini al
            line.IsExpanded = !line.IsExpanded;
        }

        /// <summary>
        /// Wraps the container overlay in a task. The view is created and added to OverlayHost on
        /// first use, or when it has been removed from the host, and is reused otherwise. Any
        /// previous close handler is detached first so that only one request is listening. The
        /// handler detaches itself, hides the view and the host, and completes with the view when
        /// the result is true, or with null otherwise. Z-indexes 999 and 1000 place the host above
        /// other content and the view above the host.
        /// </summary>
        private Task<HelperView.Restaurant.SaleContainerView> ShowSaleContainerOverlayAsync(IEnumerable<Pos_dk.Models.Restaurant.ItemOptionRowModel> rows,
            IEnumerable<Pos_dk.View.HelperView.Restaurant.OrderItemModifierCopy> existingModifiers = null)
        {
            var tcs = new TaskCompletionSource<HelperView.Restaurant.SaleContainerView>();

            if (_saleContainerView == null || !OverlayHost.Children.Contains(_saleContainerView))
            {
                _saleContainerView = new HelperView.Restaurant.SaleContainerView();
                OverlayHost.Children.Add(_saleContainerView);
            }

            if (_saleContainerCloseHandler != null)
                _saleContainerView.RequestClose -= _saleContainerCloseHandler;

            _saleContainerCloseHandler = (_, result) =>
            {
                _saleContainerView.RequestClose -= _saleContainerCloseHandler;
                _saleContainerCloseHandler = null;
                _saleContainerView.Visibility = Visibility.Hidden;
                OverlayHost.Visibility = Visibility.Hidden;
                tcs.TrySetResult(result == true ? _saleContainerView : null);
            };

            _saleContainerView.RequestClose += _saleContainerCloseHandler;
            _saleContainerView.Reset(rows, existingModifiers);
            OverlayHost.Visibility = Visibility.Visible;
            _saleContainerView.Visibility = Visibility.Visible;

            Panel.SetZIndex(OverlayHost, 999);
            Panel.SetZIndex(_saleContainerView, 1000);

            return tcs.Task;
        }

        /// <summary>
        /// Works only for lines with ItemId above 0 and GroupId above -1. isTouchIconClickked stays
        /// set while containers load and the overlay is open, so other taps are ignored. The line's
        /// current modifiers are passed to the overlay's Reset, and the selections are applied only
        /// when the overlay returns a non-null result.
        /// </summary>
        private async void EditItemContainer_Click(object sender, RoutedEventArgs e)
        {
            if (isTouchIconClickked) return;

            if (sender is Button btn && btn.Tag is Models.SaleLineModel line && line.ItemId > 0 && line.GroupId > -1)
            {
                isTouchIconClickked = true;
                var itemContainers = await _getData.ItemContainerAsync(line.ItemId);

                if (itemContainers.Any())
                {
                    var result = await ShowSaleContainerOverlayAsync(itemContainers, line.Modifiers);

                    if (result != null)
                    {
                        var selectedOptions = result.ViewModel.SelectedOptions;
                        ApplyContainerSelectionsToLine(line, itemContainers, selectedOptions);
                    }
                }
                // Releases mouse capture and returns focus to tbInput, whatever the overlay's
                // result was.
                Mouse.Capture(null);
                Keyboard.ClearFocus();
                tbInput.Focus();
                isTouchIconClickked = false;
            }
        }

        /// <summary>
        /// Replaces the container-item modifiers on the line with the currently selected
        /// container options, leaving non-container modifiers untouched.
        ///
        /// Cases handled:
        ///   Container selected (still has selection) → modifier is re-added fresh
        ///   Container deselected (no selection)      → the modifier is removed entirely
        ///   Mixed: one container selected, one deselected → independent per modifier
        /// </summary>
        private void ApplyContainerSelectionsToLine(
            Models.SaleLineModel line,
            List<Pos_dk.Models.Restaurant.ItemOptionRowModel> itemContainers,
            List<Pos_dk.Models.Restaurant.OptionChoiceViewModel> selectedOptions)
        {
            // This setting decides whether each modifier is named "Container - Item" or just
            // "Item".
            bool addContainerName = GlobalInfo.CompanyInfo.Computer.IsAddContainerNameToItemName;

            // Set of all item IDs that belong to any container — we scope our
            // remove/update logic to only these IDs, never touching regular modifiers.
            var containerItemIds = itemContainers.Select(r => r.ItemId).ToHashSet();

            // Step 1: Remove ALL container-item modifiers from the line.
            // This is the critical step — it covers:
            //   - Containers that are no longer selected (deselect)
            //   - Containers that are replaced by a different selection
            var toRemove = line.Modifiers
                .Where(m => containerItemIds.Contains(m.ItemId))
                .ToList();
            foreach (var existing in toRemove)
                line.Modifiers.Remove(existing);

            // Step 2: Re-add the currently selected container modifiers.
            // Since they were just removed above, they will always be added fresh
            // with the correct state (IsAdded=true, correct price, correct quantity).
            foreach (var opt in selectedOptions)
            {
                line.Modifiers.Add(new Pos_dk.View.HelperView.Restaurant.OrderItemModifierCopy
                {
                    Name = addContainerName
                        ? opt.ContainerName + " - " + opt.ItemName
                        : opt.ItemName,
                    IsAdded = true,
                    Price = opt.Price,
                    ItemId = opt.ItemId,
                    GroupId = opt.GroupId,
                    ItemNumber = opt.ItemNumber,
                    TaxId = opt.TaxId,
                    UnitId = opt.UnitId,
                    TaxPercent = opt.TaxPercent,
                    Quantity = opt.Quantity
                });
            }

            // Step 3: Notify UI that modifiers changed —
            // required for the expander text and grid line to refresh correctly
            line.OnModifiersChanged();

            // Flags the order list as changed, then refreshes totals and the quantity sync for the
            // rewritten modifiers.
            IsSaleItemsListChanged = true;
            UpdateSummary();
            SyncLeftQuantitiesWithOrder();
        }

        /// <summary>
        /// Keeps IsSelected and _selectedEditItemIds in step. The set is what ApplyFilter reads to
        /// restore selection on rebuilt cards.
        /// </summary>
        private void ToggleEditSelection(Pos_dk.View.HelperView.Restaurant.MenuNodeVmCopy node)
        {            
            node.IsSelected = !node.IsSelected;
            if (node.IsSelected)
                _selectedEditItemIds.Add(node.ItemId);
            else
                _selectedEditItemIds.Remove(node.ItemId);

            UpdateEditSelectedUi(); // Header yazısını güncelle
        }

        /// <summary>
        /// A tap is ignored while another tap is being processed, right after a long press, or when
        /// item editing is enabled. After a long press the flag is cleared here so that the next
        /// tap works. Otherwise container items are handled first. An item with children drills
        /// down, a negative GroupId is treated as an extra, and anything else is added to the
        /// order.
        /// </summary>
        private async void TouchItemRestaurant_Click(object sender, RoutedEventArgs e)
        {
            if (isTouchIconClickked) return;
            if (sender is not Button btn || btn.Tag is not Pos_dk.View.HelperView.Restaurant.MenuNodeVmCopy node)
                return;

            // After a long press, suppress the trailing click and do nothing else.
            if (Pos_dk.Helper.LongPressBehavior.GetSuppressClickAfterLongPress(btn)
                && Pos_dk.Helper.LongPressBehavior.GetWasLongPress(btn))
            {
                Pos_dk.Helper.LongPressBehavior.SetWasLongPress(btn, false);
                return;
            }

            if (GlobalInfo.CompanyInfo.Computer.IsEnableEditItemInSaleWindow)
                return;
            else
            {
                isTouchIconClickked = true;

                try
                {
                    // Check for containers
                    if (await TryAddItemWithContainerAsync(node))
                    {
                        // The container flow handled the tap, so focus and the flag are reset
                        // here. The finally block repeats both steps.
                        Mouse.Capture(null);
                        Keyboard.ClearFocus();
                        tbInput.Focus();
                        isTouchIconClickked = false;
                        return;
                    }

                    try
                    {
                        //continue as is
                        var groupList = await _getData.ItemParentChildAsync(node.ItemId);
                        if (groupList.Count > 0)
                        {
                            // Push the current state so we can go back
                            if (_currentLevel != null)
                                _navStack.Push(new Pos_dk.View.HelperView.Restaurant.MenuLevelCopy
                                {
                                    ParentId = _currentLevel.ParentId,
                                    NodeId = _currentLevel.NodeId,
                                    PathTitle = _currentLevel.PathTitle,
                                    Items = _currentLevel.Items.Select(vm => vm.Clone()).ToList()
                                });
                            // Draw the next level
                            await DrawTouchLineRestaurantAsync(0, node.ItemId, false, node.Title);
                        }
                        else if (node.GroupId < 0)
                        {
                            node.Quantity = 1;
                            AddExtraItem(node, true);
                        }
                        else
                        {
                            // For weight units the node price is divided by 1000, so 25000 becomes
                            // 25. A node priced 0 takes the amount parsed from tbInput instead.
                            decimal price = 0;
                            if (node.UnitId == (int)Enums.SupportedUnits.Weight)
                                price = (node.Price / 1000);
                            else
                                price = node.Price;

                            if (node.Price == 0)
                            {
                                price = TryParse.Return2DecimalFromText(tbInput.Text);
                            }

                            await AddToOrder(node, false, false, price);
                        }

                        // Back is enabled only while a saved level exists on the stack.
                        BackButton.IsEnabled = _navStack.Count > 0;
                    }
                    catch (Exception ex) { new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog(); }
                }
                finally { isTouchIconClickked = false; tbInput.Focus(); }
            }
        }

        /// <summary>
        /// In the extra branch, the extra attaches to the last line with GroupId above -1, matched
        /// by name. For an existing match only IsAdded changes, and nothing happens when no such
        /// line exists. Otherwise the item is loaded by id, titled after the card and priced. Its
        /// quantity is the node quantity when above 1, else 1, or the number typed before "*" in
        /// tbInput, so "3*" gives 3. The new line becomes SelectedOrderItem and the input is
        /// cleared.
        /// </summary>
        private async Task AddToOrder(
            Pos_dk.View.HelperView.Restaurant.MenuNodeVmCopy node,
            bool isExtra,
            bool isRemoveExtra,
            decimal price)
        {
            if (SaleItemsList is null)
                SaleItemsList = new ObservableCollection<Models.SaleLineModel>();

            if (isExtra)
            {
                // find the last parent in the SaleHeaders
                var parentData = SaleItemsList.LastOrDefault(x => x.GroupId > -1);
                if (parentData == null)
                    return;

                // find Extra item
                var existing = parentData.Modifiers.FirstOrDefault(x => x.Name == node.Title);

                // if not exist, Add new Extra
                if (existing == null)
                {
                    parentData.Modifiers.Add(new Pos_dk.View.HelperView.Restaurant.OrderItemModifierCopy
                    {
                        Name = node.Title,
                        IsAdded = !isRemoveExtra,
                        Price = node.Price,
                        Quantity = node.Quantity
                    });
                }
                else
                {
                    existing.IsAdded = !isRemoveExtra;
                }

                parentData.OnModifiersChanged();

                SyncLeftQuantitiesWithOrder();
                UpdateSummary();
            }
            else
            {
                var subtitle = BuildSubtitlePath(node.Title);
                var parentIds = BuildParentIdsPath();

                var itemModel = await _getData.ItemByIdAsync(node.ItemId);

                itemModel.DescriptionOrModelNo = node.Title;

                // A node priced 0 uses the price passed in. Otherwise the price is recomputed from
                // the node price with the same weight division as the caller.
                if (node.Price == 0)
                    itemModel.Price = price.ToString() ?? "";
                else
                    itemModel.Price = (node.UnitId == (int)Enums.SupportedUnits.Weight ? (node.Price / 1000).ToString() : node.Price.ToString()) ?? "";

                var quantity = node.Quantity > 1 ? node.Quantity : 1;
                if (tbInput.Text.Trim().EndsWith("*"))
                    quantity = int.Parse(tbInput.Text.Trim().Replace("*", ""));

                var newSaleLine = new Models.SaleLineModel(itemModel);
                await AddItem(newSaleLine, quantity);
                SelectedOrderItem = SaleItemsList.LastOrDefault();

                tbInput.Text = "";

                UpdateSummary();
                SyncLeftQuantitiesWithOrder();
            }
        }
        
        /// <summary>
        /// Tapping an extra card always adds one unit, which AddExtraItem multiplies by each target
        /// line's quantity.
        /// </summary>
        private void ExtraItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not Pos_dk.View.HelperView.Restaurant.MenuNodeVmCopy node)
                return;
            node.Quantity = 1;
            AddExtraItem(node, true);
        }
        /// <summary>
        /// For comment nodes with a single target, earlier comment modifiers are removed first, so
        /// the new comment is always added fresh. Kommentar and Comment become "+ " plus the title.
        /// Other modifiers toggle by name: a missing one is added, an added one is marked not
        /// added, and a not-added one is removed. So three taps on the same extra add it, mark it
        /// removed, then delete it.
        /// </summary>
        private void AddExtraItem(Pos_dk.View.HelperView.Restaurant.MenuNodeVmCopy node, bool timesWithItemQuantity = true)
        {
            var targets = GetExtraTargets();
            if (targets.Count == 0)
                return;

            IsSaleItemsListChanged = true;
            foreach (var target in targets)
            {
                if (targets.Count == 1 && node.IsComment)
                {
                    var data = target.Modifiers.Where(x => x.IsComment == true).ToList();
                    foreach (var item in data)
                    {
                        target.Modifiers.Remove(item);
                    }
                }
                if (node.IsComment)
                {
                    target.Kommentar = "+ " + node.Title;
                    target.Comment = "+ " + node.Title;
                }
                var existing = target.Modifiers.FirstOrDefault(x => x.Name == node.Title);
                if (existing == null)
                {
                    // A title starting with "-" is stored as not added. With
                    // timesWithItemQuantity, the quantity is target.Quantity × node.Quantity, so a
                    // line of 3 gets 3.
                    target.Modifiers.Add(new Pos_dk.View.HelperView.Restaurant.OrderItemModifierCopy
                    {
                        Name = node.Title,
                        IsAdded = !node.Title.StartsWith("-"),
                        Price = node.Price,
                        ItemId = node.ItemId,
                        GroupId = node.GroupId,
                        ItemNumber = node.ItemNumber,
                        TaxId = node.TaxId,
                        UnitId = node.UnitId,
                        TaxPercent = node.TaxPercent,
                        Quantity = timesWithItemQuantity ? target.Quantity * node.Quantity : node.Quantity,
                        IsComment = node.IsComment
                    });
                }
                else if (existing.IsAdded)
                {
                    existing.IsAdded = false;
                    existing.Name = node.Title;
                }
                else
                {
                    target.Modifiers.Remove(existing);
                }

                target.OnModifiersChanged();
            }

            UpdateSummary();
        }

        /// <summary>
        /// Lines that should receive the extra: targeted lines (selected via the header button),
        /// otherwise the currently selected line, otherwise the last parent line in the order.
        /// </summary>
        private List<Models.SaleLineModel> GetExtraTargets()
        {
            var targeted = SaleItemsList.Where(x => x.IsTargeted).ToList();
            if (targeted.Count > 0)
                return targeted;

            if (SelectedOrderItem != null)
                return new List<Models.SaleLineModel> { SelectedOrderItem };

            // Falls back to the last line whose GroupId is above -1. An empty list makes
            // AddExtraItem do nothing.
            var fallback = SaleItemsList.LastOrDefault(x => x.GroupId > -1);
            return fallback != null ? new List<Models.SaleLineModel> { fallback } : new List<Models.SaleLineModel>();
        }

        /// <summary>
        /// Flips a single modifier between added and removed. The owning line, found through
        /// FindLineByModifier, is notified only when one is found.
        /// </summary>
        private void ToggleModifierState_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn
                || btn.Tag is not Pos_dk.View.HelperView.Restaurant.OrderItemModifierCopy mod)
                return;

            mod.IsAdded = !mod.IsAdded;
            FindLineByModifier(mod)?.OnModifiersChanged();
        }

    }
}
