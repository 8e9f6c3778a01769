/*
 * Runs a touch menu popup in which the user walks a tree of menu items, builds an order from the
 * leaves, and attaches extras to order lines before confirming. Each menu level is loaded from
 * GetData into _currentLevel, while the ancestors wait on _navStack so Back can restore them
 * without loading again. FilteredMenuItems is the shown, search-filtered copy of the current
 * level's items, and SyncLeftQuantitiesWithOrder writes the ordered quantities back onto those
 * items. Order lines are watched through CollectionChanged and PropertyChanged, so the summary
 * text and CanSave follow every change. Rows in the order list can be swiped left to reveal
 * actions, with at most one row held open at a time.
 */
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Pos_dk.Models;
using Pos_dk.Repository;
using MaterialDesignThemes.Wpf;
using Pos_dk.View.Sale;

namespace Pos_dk.View.HelperView.Restaurant
{
    public partial class RelatedItemsPopupCopy : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Changing this property calls OnOrderItemsChanged, which moves the CollectionChanged
        /// handler from the old collection to the new one.
        /// </summary>
        public static readonly DependencyProperty OrderItemsProperty = DependencyProperty.Register("OrderItems", typeof(ObservableCollection<OrderLineCopy>), typeof(RelatedItemsPopupCopy), new PropertyMetadata(null, OnOrderItemsChanged));

        /// <summary>
        /// The callback loads the level for the new id, using RootName as the path title. Ids of 0
        /// or below are ignored, so setting RootId back to 0 does not return to the home level.
        /// </summary>
        public static readonly DependencyProperty RootIdProperty =
            DependencyProperty.Register(
                nameof(RootId),
                typeof(int),
                typeof(RelatedItemsPopupCopy),
                new PropertyMetadata(0, async (d, e) =>
                {
                    // The callback is an async lambda, so the load runs in the background and the
                    // property setter returns before the level is shown.
                    if (d is RelatedItemsPopupCopy view && e.NewValue is int id && id > 0)
                    {
                        var title = view.RootName ?? "Root";
                        await view.LoadLevelAsync(id, false, title);
                    }
                }));

        public static readonly DependencyProperty RootNameProperty =
                DependencyProperty.Register(nameof(RootName), typeof(string), typeof(RelatedItemsPopupCopy),
                    new PropertyMetadata("Root"));

        public int RootId
        {
            get => (int)GetValue(RootIdProperty);
            set => SetValue(RootIdProperty, value);
        }

        /// <summary>
        /// Bound list of the current level's items after the search filter. ApplyFilter clears it
        /// and fills it again, so it holds no state of its own.
        /// </summary>
        public ObservableCollection<MenuNodeVmCopy> FilteredMenuItems { get; } = new();

        private ObservableCollection<MenuNodeVmCopy> _extraItems = new();
        private string _orderSummaryText = "0 item(s)";

        /// <summary>
        /// Holds the levels above the current one, with the most recent parent on top. Reversing it
        /// gives the path from the top level down.
        /// </summary>
        private readonly Stack<MenuLevelCopy> _navStack = new Stack<MenuLevelCopy>();
        private MenuLevelCopy _currentLevel;
        private string _searchText = "";
        /// <summary>
        /// Raised by each LoadLevelAsync call. A load whose number is no longer the latest drops
        /// its result, so a slow earlier load cannot overwrite a later one.
        /// </summary>
        private int _loadVersion;

        private readonly GetData _getData = new GetData();

        private OrderLineCopy? _selectedOrderItem;

        /// <summary>
        /// The row that is currently swiped open. OpenSwipe closes any other row first, so only one
        /// row stays open.
        /// </summary>
        private Border? _openedSwipeBorder;
        /// <summary>
        /// The row being dragged right now, set on mouse down and cleared on mouse up.
        /// </summary>
        private Border? _activeSwipeBorder;
        private Point _swipeStartPoint;
        private bool _isDragging;
        /// <summary>
        /// An open row shifts 110 pixels to the left. Drag offsets are clamped between this value
        /// and 0.
        /// </summary>
        private const double SwipeOpenOffset = -110;
        /// <summary>
        /// On release, a row that was dragged past -55 snaps open. Anything short of that snaps
        /// closed.
        /// </summary>
        private const double SwipeThreshold = -55;

        public RelatedItemsPopupCopy()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control itself.
            DataContext = this;

            // Setting the dependency property runs OnOrderItemsChanged, which hooks
            // CollectionChanged before any line is added.
            OrderItems = new ObservableCollection<OrderLineCopy>();
            UpdateSummary();
#pragma warning disable 4014
            // Both loads start without being awaited. They share the UI thread, and their results
            // land whenever their queries finish.
            LoadExtraItemsAsync();
            LoadLevelAsync(0, false, "Home");
#pragma warning restore 4014
        }

        public ObservableCollection<OrderLineCopy> OrderItems
        {
            get => (ObservableCollection<OrderLineCopy>)GetValue(OrderItemsProperty);
            set => SetValue(OrderItemsProperty, value);
        }

        private static void OnOrderItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (RelatedItemsPopupCopy)d;

            if (e.OldValue is ObservableCollection<OrderLineCopy> oldValue)
                oldValue.CollectionChanged -= view.OrderItems_CollectionChanged;

            if (e.NewValue is ObservableCollection<OrderLineCopy> newValue)
                newValue.CollectionChanged += view.OrderItems_CollectionChanged;
        }

        public string RootName
        {
            get => (string)GetValue(RootNameProperty);
            set => SetValue(RootNameProperty, value);
        }

        public event EventHandler<IReadOnlyList<OrderLineCopy>>? Confirmed;

        public ObservableCollection<MenuNodeVmCopy> ExtraItems
        {
            get => _extraItems;
            set { _extraItems = value; OnPropertyChanged(nameof(ExtraItems)); }
        }

        public OrderLineCopy? SelectedOrderItem
        {
            get => _selectedOrderItem;
            set
            {
                // Setting the same line again does not raise a change notification.
                if (ReferenceEquals(_selectedOrderItem, value)) return;
                _selectedOrderItem = value;
                OnPropertyChanged(nameof(SelectedOrderItem));
            }
        }

        public string OrderSummaryText
        {
            get => _orderSummaryText;
            set { _orderSummaryText = value; OnPropertyChanged(nameof(OrderSummaryText)); }
        }

        /// <summary>
        /// Extras carry GroupId -1 and main items a higher value, so saving needs at least one main
        /// item in the order.
        /// </summary>
        public bool CanSave => OrderItems != null && OrderItems.Any(x => x.GroupId > -1);

        private void OrderItems_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Each line added to the collection is subscribed and each removed line unsubscribed,
            // so changes to a line's quantity or modifiers also refresh the summary.
            if (e.NewItems != null)
                foreach (OrderLineCopy line in e.NewItems) line.PropertyChanged += OrderLine_PropertyChanged;
            if (e.OldItems != null)
                foreach (OrderLineCopy line in e.OldItems) line.PropertyChanged -= OrderLine_PropertyChanged;

            UpdateSummary();
            OnPropertyChanged(nameof(CanSave));

            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add &&
                e.NewItems?.Count > 0)
            {
                // The scroll is queued at Background priority so that it runs after the ListBox
                // has created the container for the new item.
                var lastItem = e.NewItems[e.NewItems.Count - 1];
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    OrderItemsListBox.ScrollIntoView(lastItem);
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        private void OrderLine_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(OrderLineCopy.Quantity) ||
                e.PropertyName == nameof(OrderLineCopy.Total) ||
                e.PropertyName == nameof(OrderLineCopy.Modifiers) ||
                e.PropertyName == nameof(OrderLineCopy.HasSelectedExtras))
            {
                UpdateSummary();
            }
        }

        /// <summary>
        /// Joins the path titles from the top level down to the current level, skipping blank ones.
        /// For example, a stack of Home and Pizza with current level Sizes gives "Home - Pizza -
        /// Sizes".
        /// </summary>
        private string BuildSubtitlePath(string leafTitle)
        {
            var parts = _navStack
                .Reverse()
                .Select(x => x.PathTitle)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .ToList();

            if (!string.IsNullOrWhiteSpace(_currentLevel?.PathTitle))
                parts.Add(_currentLevel.PathTitle);

            return string.Join(" - ", parts);
        }

        private List<int> BuildParentIdsPath()
        {
            // Builds the node ids from the top level down to the current level. The home level has
            // NodeId 0 and is filtered out, so Home, then 12, then current level 30 gives [12,
            // 30].
            var ids = _navStack.Reverse().Select(l => l.NodeId).ToList();
            if (_currentLevel != null)
                ids.Add(_currentLevel.NodeId);
            return ids.Where(x => x > 0).ToList();
        }

        private async void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not MenuNodeVmCopy node) return;

            try
            {
                // The children are fetched first to decide whether the button is a folder or a
                // leaf.
                var children = await _getData.ItemParentChildAsync(node.ItemId);

                if (children.Count > 0)
                {
                    // The current level is pushed here, before loading, so Back can return to it.
                    // LoadLevelAsync itself never touches the stack.
                    if (_currentLevel != null) _navStack.Push(_currentLevel);
                    await LoadLevelAsync(node.ItemId, pushToStack: false, titleForPath: node.Title);
                }
                else
                {
                    // A leaf is added to the order, then its button turns green for 180 ms as
                    // feedback.
                    AddToOrder(node, isExtra: false, isRemoveExtra: false);

                    var old = node.ButtonBrush;
                    node.ButtonBrush = Brushes.SeaGreen;
                    await Task.Delay(180);
                    node.ButtonBrush = old;
                }

                BackButton.IsEnabled = _navStack.Count > 0;
            }
            catch (Exception ex)
            {
                // The button state is worked out again on failure because a push may already have
                // happened.
                BackButton.IsEnabled = _navStack.Count > 0;
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// With isExtra set, the node becomes a named modifier on the last main line, and no
        /// quantity or price is copied. Otherwise it either raises the quantity of a matching plain
        /// line or creates a new line.
        /// </summary>
        private void AddToOrder(MenuNodeVmCopy node, bool isExtra, bool isRemoveExtra)
        {
            if (OrderItems == null)
                OrderItems = new ObservableCollection<OrderLineCopy>();

            if (isExtra)
            {
                // Extras attach only to the last line with GroupId above -1. With no such line,
                // nothing happens.
                var mainItem = OrderItems.LastOrDefault(x => x.GroupId > -1);
                if (mainItem == null) return;

                var extra = mainItem.Modifiers.FirstOrDefault(x => x.Name == node.Title);
                if (extra == null)
                {
                    mainItem.Modifiers.Add(new OrderItemModifierCopy
                    {
                        Name = node.Title,
                        IsAdded = !isRemoveExtra
                    });
                }
                else
                {
                    extra.IsAdded = !isRemoveExtra;
                }

                mainItem.OnModifiersChanged();
                UpdateSummary();
                return;
            }

            var pathText = BuildSubtitlePath(node.Title);
            var parentIds = BuildParentIdsPath();

            // Only lines without modifiers are merged, so a line that carries extras stays
            // separate and a second plain one is started.
            var existing = OrderItems.FirstOrDefault(x =>
                !x.Modifiers.Any() &&
                x.ItemId == node.ItemId &&
                x.GroupId > -1);

            if (existing != null)
            {
                existing.Quantity += 1;
                // Removing and adding again moves the line to the end of the list. The removal
                // also unsubscribes its PropertyChanged and the add subscribes it again.
                OrderItems.Remove(existing);
                OrderItems.Add(existing);
                SelectedOrderItem = existing;

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    OrderItemsListBox.ScrollIntoView(existing);
                }), System.Windows.Threading.DispatcherPriority.Background);
            }
            else
            {
                // New ids are the highest existing id plus 10, so with ids 1 and 11 the next one
                // is 21. The first line gets 1.
                int nextId = 1;
                if (OrderItems.Any())
                    nextId = OrderItems.Max(x => x.Id) + 10;

                var line = new OrderLineCopy
                {
                    Id = nextId,
                    Title = node.Title,
                    ParentIds = parentIds,
                    Subtitle = pathText,
                    Quantity = 1,
                    Price = node.Price,
                    ItemId = node.ItemId,
                    ItemNumber = node.ItemNumber,
                    TaxId = node.TaxId,
                    OfferId = node.OfferId,
                    UnitId = node.UnitId,
                    Weight = node.Weight,
                    Volume = node.Volume,
                    GroupId = node.GroupId,
                    TaxPercent = node.TaxPercent
                };

                OrderItems.Add(line);
                SelectedOrderItem = line;

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    OrderItemsListBox.ScrollIntoView(line);
                }), System.Windows.Threading.DispatcherPriority.Background);
            }

            UpdateSummary();
            // Shows the new ordered quantities on the menu buttons of the current level.
            SyncLeftQuantitiesWithOrder();
        }

        private async void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_navStack.Count == 0) return;
            // The previous level is restored from the stack with its cached items, with no query.
            _currentLevel = _navStack.Pop();
            RenderCurrentLevel();
            BackButton.IsEnabled = _navStack.Count > 0;

            // Awaits nothing. It only gives the async method an await.
            await Task.CompletedTask;
        }

        private async Task LoadLevelAsync(int parentId, bool pushToStack, string titleForPath)
        {
            // Numbers this load. If, for example, the home load started by the constructor gets 1
            // and a RootId load gets 2, a late home result is discarded by the checks below.
            var version = ++_loadVersion;
            // Level 0 is the top level and is filled by TouchLineSearchAsync. Any other id lists
            // that item's children through ItemParentChildAsync.
            if (parentId == 0)
            {
                var rows = await _getData.TouchLineSearchAsync(11, "");
                if (version != _loadVersion) return;

                _currentLevel = new MenuLevelCopy
                {
                    ParentId = parentId,
                    NodeId = parentId,
                    PathTitle = titleForPath,
                    Items = rows.Select(r => new MenuNodeVmCopy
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
                        IconKind = "SilverwareForkKnife",
                        ButtonBrush = Brushes.DimGray,
                        TaxPercent = r.TaxPercent
                    }).ToList()
                };
            }
            else
            {
                var rows = await _getData.ItemParentChildAsync(parentId);
                if (version != _loadVersion) return;

                _currentLevel = new MenuLevelCopy
                {
                    ParentId = parentId,
                    NodeId = parentId,
                    PathTitle = titleForPath,
                    Items = rows.Select(r => new MenuNodeVmCopy
                    {
                        Id = r.ChildId,
                        Title = r.ChildName,
                        Price = r.Price,
                        Quantity = 1,
                        GroupId = r.GroupId,
                        IsAutoAddItem = false,
                        ItemId = r.ItemId,
                        OfferId = r.OfferId,
                        TaxId = r.TaxId,
                        UnitId = r.UnitId,
                        ItemNumber = r.ItemNumber,
                        Weight = r.Weight,
                        Volume = r.Volume,
                        IconKind = "SilverwareForkKnife",
                        ButtonBrush = Brushes.DimGray,
                        TaxPercent = r.TaxPercent
                    }).ToList()
                };
            }

            // Refreshes the shown items and their ordered quantities once the new level is in
            // place.
            RenderCurrentLevel();
            SyncLeftQuantitiesWithOrder();
        }

        private async Task LoadExtraItemsAsync()
        {
            // Extra items are loaded once, in the constructor, and do not depend on the menu
            // level.
            var items = await _getData.VarelagerLightFilterAsync(
                "",
                groupId: -1,
                limit: 0,
                offset: 0);

            ExtraItems.Clear();
            foreach (var x in items)
            {
                ExtraItems.Add(new MenuNodeVmCopy
                {
                    Title = x.Name,
                    Price = x.Price,
                    Quantity = x.Quantity,
                    ItemId = x.Id,
                    UnitId = x.UnitId,
                    GroupId = -1,
                    IconKind = "PlusMinusVariant",
                    ButtonBrush = Brushes.DimGray
                });
            }
        }

        private void RenderCurrentLevel()
        {
            PathText.Text = BuildPathText();
            ApplyFilter();
        }

        /// <summary>
        /// Path shown above the menu, joined with "  &gt;  ". When no level has a title it reads
        /// "Root". Unlike BuildSubtitlePath, blank titles from the stack are not skipped here.
        /// </summary>
        private string BuildPathText()
        {
            var parts = _navStack.Reverse().Select(s => s.PathTitle).ToList();
            if (!string.IsNullOrWhiteSpace(_currentLevel?.PathTitle))
                parts.Add(_currentLevel.PathTitle);

            if (parts.Count == 0) return "Root";
            return string.Join("  >  ", parts);
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Trimmed so that surrounding spaces do not stop a match. An empty box shows every
            // item of the level.
            _searchText = SearchBox.Text?.Trim() ?? "";
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            FilteredMenuItems.Clear();

            if (_currentLevel?.Items == null) return;

            IEnumerable<MenuNodeVmCopy> items = _currentLevel.Items;

            // Case-insensitive substring match on the title. While a search is active, items
            // without a title are hidden.
            if (!string.IsNullOrWhiteSpace(_searchText))
                items = items.Where(i => !string.IsNullOrWhiteSpace(i.Title)
                                      && i.Title.IndexOf(_searchText, StringComparison.OrdinalIgnoreCase) >= 0);

            foreach (var item in items)
                FilteredMenuItems.Add(item);
        }

        private void RemoveOrderItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not OrderLineCopy line) return;
            OrderItems.Remove(line);
            UpdateSummary();
            SyncLeftQuantitiesWithOrder();
        }

        private void ClearOrder_Click(object sender, RoutedEventArgs e)
        {
            OrderItems.Clear();
            UpdateSummary();
            SyncLeftQuantitiesWithOrder();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Handlers get a copy of the lines, taken before the dialog closes.
            Confirmed?.Invoke(this, OrderItems.ToList());
            DialogHost.CloseDialogCommand.Execute(null, this);
        }

        private void IncreaseQty_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not OrderLineCopy line) return;
            line.Quantity += 1;
            UpdateSummary();
            SyncLeftQuantitiesWithOrder();
        }

        private void DecreaseQty_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not OrderLineCopy line) return;

            // A line at quantity 1 is left as it is, so dropping a line goes through the remove
            // button instead.
            if (line.Quantity == 1) return;

            line.Quantity -= 1;

            if (line.Quantity <= 0)
                OrderItems.Remove(line);

            UpdateSummary();
            SyncLeftQuantitiesWithOrder();
        }

        private void ToggleExtras_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not OrderLineCopy item) return;
            item.IsExpanded = !item.IsExpanded;
        }

        /// <summary>
        /// Cycles the extra on each target line: absent becomes added, added becomes marked not
        /// added, and not added is removed. For example, three taps on "Onion" give added, then
        /// marked as not added, then gone. All targets are handled the same way, and the button
        /// flashes green for 280 ms.
        /// </summary>
        private async void ExtraItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not MenuNodeVmCopy node) return;

            var targets = GetExtraTargets();
            if (targets.Count == 0) return;

            foreach (var item in targets)
            {
                var existing = item.Modifiers.FirstOrDefault(x => x.Name == node.Title);
                if (existing == null)
                {
                    item.Modifiers.Add(new OrderItemModifierCopy
                    {
                        Name = node.Title,
                        IsAdded = true,
                        Price = node.Price,
                        ItemId = node.ItemId,
                        GroupId = node.GroupId,
                        ItemNumber = node.ItemNumber,
                        TaxId = node.TaxId,
                        UnitId = node.UnitId,
                        TaxPercent = node.TaxPercent
                    });
                }
                else if (existing.IsAdded)
                {
                    existing.IsAdded = false;
                }
                else
                {
                    item.Modifiers.Remove(existing);
                }

                item.OnModifiersChanged();
            }

            UpdateSummary();
    
            var old = node.ButtonBrush;
            node.ButtonBrush = Brushes.SeaGreen;
            await Task.Delay(280);
            node.ButtonBrush = old;
        }

        /// <summary>
        /// Applies the same three-step cycle as ExtraItem_Click, but only to the selected line (or
        /// the last main line when none is selected). It expects a MenuNodeVm tag and copies only
        /// the name and price into a new modifier.
        /// </summary>
        private async void ExtraItem_Click_Old(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not MenuNodeVm node) return;

            var target = SelectedOrderItem;
            if (target == null)
                target = OrderItems.LastOrDefault(x => x.GroupId > -1);

            if (target == null) return;

            var existing = target.Modifiers.FirstOrDefault(x => x.Name == node.Title);

            if (existing == null)
            {
                target.Modifiers.Add(new OrderItemModifierCopy
                {
                    Name = node.Title,
                    IsAdded = true,
                    Price = node.Price
                });
            }
            else if (existing.IsAdded)
            {
                existing.IsAdded = false;
            }
            else
            {
                target.Modifiers.Remove(existing);
            }

            target.OnModifiersChanged();
            UpdateSummary();

            var old = node.ButtonBrush;
            node.ButtonBrush = Brushes.SeaGreen;
            await Task.Delay(180);
            node.ButtonBrush = old;
        }

        /// <summary>
        /// Chooses where extras go, in order of preference: every targeted line, else the selected
        /// line, else the last main line. An empty list means nothing to apply to.
        /// </summary>
        private List<OrderLineCopy> GetExtraTargets()
        {
            var targeted = OrderItems.Where(x => x.IsTargeted).ToList();

            if (targeted.Count > 0)
                return targeted;

            if (SelectedOrderItem != null)
                return new List<OrderLineCopy> { SelectedOrderItem };

            var fallback = OrderItems.LastOrDefault(x => x.GroupId > -1);

            return fallback != null
                ? new List<OrderLineCopy> { fallback }
                : new List<OrderLineCopy>();
        }

        private void ToggleModifierState_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not OrderItemModifierCopy modifier)
                return;

            // Flips between added and marked not added. The owning line is then told its modifiers
            // changed so that it can update itself.
            modifier.IsAdded = !modifier.IsAdded;
            FindLineByModifier(modifier)?.OnModifiersChanged();
        }

        private void RemoveModifier_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button btn || btn.Tag is not OrderItemModifierCopy modifier)
                return;

            var line = FindLineByModifier(modifier);
            if (line == null) return;

            line.Modifiers.Remove(modifier);
            line.OnModifiersChanged();
        }

        /// <summary>
        /// Returns the first line whose Modifiers contains this modifier, or null when no line
        /// does.
        /// </summary>
        private OrderLineCopy? FindLineByModifier(OrderItemModifierCopy modifier)
        {
            return OrderItems.FirstOrDefault(x => x.Modifiers.Contains(modifier));
        }

        private void UpdateSummary()
        {
            // For example, lines with quantities 2 and 1 and totals 10.00 and 4.50 give "3 item(s)
            // • Total: 14.50". The total uses each line's own Total, so modifiers count only if
            // the line includes them.
            var qty = OrderItems.Sum(x => x.Quantity);
            var total = OrderItems.Sum(x => x.Total);

            OrderSummaryText = $"{qty} item(s) • Total: {total:0.00}";
            OnPropertyChanged(nameof(CanSave));
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogHost.CloseDialogCommand.Execute(null, this);
        }

        private void SyncLeftQuantitiesWithOrder()
        {
            if (_currentLevel?.Items == null) return;

            // Only main items get a quantity. Each one takes the quantity of the first order line
            // with the same ItemId, so when an item is split into a plain line and a line with
            // extras, only the first line's quantity shows.
            foreach (var left in _currentLevel.Items.Where(x => x.GroupId > -1))
            {
                var orderLine = OrderItems.FirstOrDefault(x => x.ItemId == left.ItemId);
                left.DisplayQuantity = orderLine?.Quantity ?? 0;
            }

            // The filtered list is rebuilt so that the buttons pick up the new quantities.
            ApplyFilter();
        }

        private List<OrderLineCopy> GetTargetedOrderLines()
        {
            // Returns the lines marked as targeted, the same set that GetExtraTargets prefers.
            return OrderItems.Where(x => x.IsTargeted).ToList();
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// Snaps the active row open when it was dragged past -45 pixels and closed otherwise, then
        /// clears the active row.
        /// </summary>
        private void SwipeContent_PreviewMouseLeftButtonUpOld(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_activeSwipeBorder != null)
            {
                var transform = _activeSwipeBorder.RenderTransform as System.Windows.Media.TranslateTransform;

                if (transform != null)
                {
                    if (transform.X < -45)
                    {
                        OpenSwipe(_activeSwipeBorder);
                    }
                    else
                    {
                        CloseSwipe(_activeSwipeBorder);
                    }
                }
            }

            _activeSwipeBorder = null;
        }

        private void OpenSwipe(Border border)
        {
            if (border == null) return;

            if (_openedSwipeBorder != null && _openedSwipeBorder != border)
            {
                CloseSwipe(_openedSwipeBorder);
            }

            // A writable transform is needed because a frozen one would reject the new offset.
            var transform = EnsureWritableTransform(border);
            transform.X = SwipeOpenOffset;
            _openedSwipeBorder = border;
        }

        private void CloseSwipe(Border border)
        {
            if (border == null) return;

            var transform = EnsureWritableTransform(border);
            transform.X = 0;

            if (_openedSwipeBorder == border)
                _openedSwipeBorder = null;
        }

        /// <summary>
        /// Starts a drag on any press in the row, including presses on buttons inside it. It closes
        /// any other open row and captures the mouse.
        /// </summary>
        private void SwipeContent_PreviewMouseLeftButtonDown0(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Border border) return;

            _swipeStartPoint = e.GetPosition(this);
            _activeSwipeBorder = border;
            _isDragging = true;

            if (_openedSwipeBorder != null && _openedSwipeBorder != border)
            {
                CloseSwipe(_openedSwipeBorder);
            }

            EnsureWritableTransform(border);
            // Capturing keeps move and release events coming to this row even when the pointer
            // leaves it.
            border.CaptureMouse();
        }

        private void SwipeContent_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Border border) return;

            // Presses on buttons, text boxes, combo boxes or sliders are left to those controls,
            // so their clicks are not taken over by a swipe.
            var source = e.OriginalSource as DependencyObject;
            if (IsInsideInteractiveControl(source))
            {
                return;
            }

            _swipeStartPoint = e.GetPosition(this);
            _activeSwipeBorder = border;
            _isDragging = true;

            if (_openedSwipeBorder != null && _openedSwipeBorder != border)
            {
                CloseSwipe(_openedSwipeBorder);
            }

            EnsureWritableTransform(border);
            // Capturing keeps move and release events coming to this row even when the pointer
            // leaves it.
            border.CaptureMouse();
        }

        /// <summary>
        /// Walks up the visual tree from the pressed element and reports whether any ancestor is
        /// one of the listed control types.
        /// </summary>
        private bool IsInsideInteractiveControl(DependencyObject? source)
        {
            while (source != null)
            {
                if (source is System.Windows.Controls.Primitives.ButtonBase ||
                    source is System.Windows.Controls.TextBox ||
                    source is System.Windows.Controls.ComboBox ||
                    source is System.Windows.Controls.Slider)
                {
                    return true;
                }

                source = System.Windows.Media.VisualTreeHelper.GetParent(source);
            }

            return false;
        }

        private void SwipeContent_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDragging || _activeSwipeBorder == null || e.LeftButton != MouseButtonState.Pressed)
                return;

            var point = e.GetPosition(this);
            // The offset is measured from the press point, not added step by step, so the row
            // follows the pointer directly.
            var deltaX = point.X - _swipeStartPoint.X;

            // Rows only move left. A drag of 70 pixels left gives -70, a drag of 150 stops at
            // -110, and any drag to the right stays at 0.
            if (deltaX > 0) deltaX = 0;
            if (deltaX < SwipeOpenOffset) deltaX = SwipeOpenOffset;

            var transform = EnsureWritableTransform(_activeSwipeBorder);
            transform.X = deltaX;
        }

        private void SwipeContent_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_activeSwipeBorder != null)
            {
                var transform = EnsureWritableTransform(_activeSwipeBorder);

                // The row snaps to one of two states. An offset of -70 opens fully to -110, while
                // -40 returns to 0.
                if (transform.X <= SwipeThreshold)
                {
                    OpenSwipe(_activeSwipeBorder);
                }
                else
                {
                    CloseSwipe(_activeSwipeBorder);
                }

                // The capture taken on mouse down is released here so that other rows get mouse
                // input again.
                _activeSwipeBorder.ReleaseMouseCapture();
            }

            _isDragging = false;
            _activeSwipeBorder = null;
        }

        /// <summary>
        /// Returns a TranslateTransform on the border that can be changed. A frozen transform, such
        /// as one shared from a style, is replaced by a new one at the same X. Any other kind of
        /// transform is replaced by one at 0.
        /// </summary>
        private System.Windows.Media.TranslateTransform EnsureWritableTransform(Border border)
        {
            if (border.RenderTransform is System.Windows.Media.TranslateTransform existing && !existing.IsFrozen)
                return existing;

            double currentX = 0;

            if (border.RenderTransform is System.Windows.Media.TranslateTransform currentTransform)
                currentX = currentTransform.X;

            var transform = new System.Windows.Media.TranslateTransform(currentX, 0);
            border.RenderTransform = transform;
            return transform;
        }

        /// <summary>
        /// A press anywhere outside the open row closes it. A press inside it leaves it open so
        /// that its revealed buttons can be used.
        /// </summary>
        private void OrderItemsListBox_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (_openedSwipeBorder == null)
                return;

            var source = e.OriginalSource as DependencyObject;

            if (IsChildOf(source, _openedSwipeBorder))
                return;

            CloseSwipe(_openedSwipeBorder);
        }

        /// <summary>
        /// Walks up the visual parents of child and reports whether parent is among them, counting
        /// child itself.
        /// </summary>
        private bool IsChildOf(DependencyObject? child, DependencyObject parent)
        {
            while (child != null)
            {
                if (child == parent)
                    return true;

                child = System.Windows.Media.VisualTreeHelper.GetParent(child);
            }

            return false;
        }
    }
}
