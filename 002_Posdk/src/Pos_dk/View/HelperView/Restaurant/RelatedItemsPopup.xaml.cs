/*
 * Runs a drill-down menu picker: each level's child items come from GetData.ItemParentChildAsync,
 * and clicked leaf items are collected into OrderItems. The level on screen is held in
 * _currentLevel and earlier levels sit on _navStack; NavigateOrAddAsync either opens a new level
 * or hands a leaf to AddToOrder. Changes to OrderItems and to each line's properties drive
 * UpdateSummary and the CanSave notification. Setting RootId to a positive value loads the first
 * level, titled with RootName, so RootName must be set before RootId. Confirm raises Confirmed
 * with a copy of the order list and closes the enclosing DialogHost.
 */
using MaterialDesignThemes.Wpf;
using Pos_dk.Models;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Pos_dk.View.HelperView.Restaurant
{
    public partial class RelatedItemsPopup : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The change callback loads a level only for positive ids. The lambda is async, so the
        /// RootId setter returns before the level has finished loading.
        /// </summary>
        public static readonly DependencyProperty RootIdProperty =
            DependencyProperty.Register(
                nameof(RootId),
                typeof(int),
                typeof(RelatedItemsPopup),
                new PropertyMetadata(0, async (d, e) =>
                {
                    if (d is RelatedItemsPopup popup &&
                        e.NewValue is int id)
                    {
                        if (id > 0)
                        {
                            // RootName is read only at the moment RootId changes, and its ??
                            // fallback covers an explicit null.
                            var title = popup.RootName ?? "Root";
                            // With an empty parent path, LoadLevelAsync still appends id, so every
                            // root item starts with the path [id]; for example, RootId 5 gives
                            // each item [5].
                            await popup.LoadLevelAsync(id, false, title, new List<int>());
                        }
                    }
                }));

        public int RootId
        {
            get => (int)GetValue(RootIdProperty);
            set => SetValue(RootIdProperty, value);
        }


        /// <summary>
        /// Has no change callback, so changing RootName after the first load does not retitle the
        /// shown path.
        /// </summary>
        public static readonly DependencyProperty RootNameProperty =
            DependencyProperty.Register(
                nameof(RootName),
                typeof(string),
                typeof(RelatedItemsPopup),
                new PropertyMetadata("Root"));


        public string RootName
        {
            get => (string)GetValue(RootNameProperty);
            set => SetValue(RootNameProperty, value);
        }



        /// <summary>
        /// Handlers receive a new list built with ToList, so later edits to OrderItems do not
        /// change its membership, although the OrderLine objects in it are shared.
        /// </summary>
        public event EventHandler<IReadOnlyList<OrderLine>> Confirmed;

        /// <summary>
        /// Cleared and refilled by ApplyFilter from _currentLevel.Items every time the level, the
        /// search text or the quantities change.
        /// </summary>
        public ObservableCollection<MenuNodeVm> FilteredMenuItems { get; } = new(); // bound to UI

        private ObservableCollection<MenuNodeVm> _extraItems = new ObservableCollection<MenuNodeVm>();
        public ObservableCollection<MenuNodeVm> ExtraItems
        {
            get => _extraItems;
            set
            {
                _extraItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Lines with GroupId &gt; -1 count as main lines for CanSave, merging and extras
        /// targeting; AddToOrder always creates lines with GroupId 1.
        /// </summary>
        public ObservableCollection<OrderLine> OrderItems { get; } = new();

        private OrderLine _selectedOrderItem;
        public OrderLine SelectedOrderItem
        {
            get => _selectedOrderItem;
            set
            {
                // The same-reference check stops a repeat notification when the binding sets the
                // line that is already selected.
                if (ReferenceEquals(_selectedOrderItem, value))
                    return;
                _selectedOrderItem = value;
                OnPropertyChanged();
            }
        }


        private string _orderSummaryText = "0 item(s)";

        public string OrderSummaryText
        {
            get => _orderSummaryText;
            set
            {
                _orderSummaryText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed, so it is re-announced by hand in UpdateSummary and in the CollectionChanged
        /// handler.
        /// </summary>
        public bool CanSave => OrderItems.Any(x => x.GroupId > -1);


        // ---------------- Navigation State ----------------
        MenuLevel _currentLevel;
        /// <summary>
        /// Holds the levels above the current one, with the direct parent on top; BackButton stays
        /// enabled only while this stack is non-empty.
        /// </summary>
        private readonly Stack<MenuLevel> _navStack = new();

        // ---------------- Search ----------------
        private string _searchText = "";
        /// <summary>
        /// Only source of menu rows; it is queried once per level load and once per pass of the
        /// NavigateOrAddAsync loop.
        /// </summary>
        private readonly GetData _getData = new();


        // ---------------- Constructor ----------------
        public RelatedItemsPopup()
        {
            InitializeComponent();
            // Bindings in the XAML resolve against this control's own properties.
            DataContext = this;

            // Subscribe to collection changed events
            OrderItems.CollectionChanged += OrderItems_CollectionChanged;

            // Initial update
            UpdateSummary();
        }

        /// <summary>
        /// Keeps the per-line PropertyChanged subscriptions in step with the collection, then
        /// refreshes the summary and CanSave.
        /// </summary>
        private void OrderItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Subscribe to property changes of new items
            if (e.NewItems != null)
            {
                foreach (OrderLine item in e.NewItems)
                {
                    item.PropertyChanged += OrderLine_PropertyChanged;
                }
            }

            // Unsubscribe from removed items
            if (e.OldItems != null)
            {
                foreach (OrderLine item in e.OldItems)
                {
                    item.PropertyChanged -= OrderLine_PropertyChanged;
                }
            }

            UpdateSummary();
            OnPropertyChanged(nameof(CanSave));
        }

        private void OrderLine_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes that can alter the counts or the total refresh the summary; changes
            // such as IsExpanded or IsTargeted do not.
            if (e.PropertyName == nameof(OrderLine.Quantity) ||
                e.PropertyName == nameof(OrderLine.Total) ||
                e.PropertyName == nameof(OrderLine.Modifiers) ||
                e.PropertyName == nameof(OrderLine.HasSelectedExtras))
            {
                UpdateSummary();
            }
        }

        /// <summary>
        /// Joins the stacked titles from oldest to newest, then the current title, skipping blank
        /// ones; for example, stack Root, Drinks and current Soda give "Root - Drinks - Soda".
        /// Stack.Reverse is needed because a stack enumerates top first.
        /// </summary>
        private string BuildSubtitlePath(string leafTitle)
        {
            var parts = _navStack.Reverse().Select(x => x.PathTitle).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            if (!string.IsNullOrWhiteSpace(_currentLevel?.PathTitle))
                parts.Add(_currentLevel.PathTitle);
            return string.Join(" - ", parts);
        }

        private async void MenuButton_Click(object sender, RoutedEventArgs e)
        {
            // Menu buttons carry their MenuNodeVm in Tag; any other sender is ignored.
            if (sender is not Button btn || btn.Tag is not MenuNodeVm node) return;

            try
            {
                // Auto-drill + skip single-child groups until leaf.
                await NavigateOrAddAsync(node);
                // Set on both paths because a level may already have been pushed before a failure.
                BackButton.IsEnabled = _navStack.Count > 0;
            }
            catch (Exception ex)
            {
                BackButton.IsEnabled = _navStack.Count > 0;
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Each pass fetches the children of currentNode. With none, the node is a leaf and is
        /// added. With one, the child replaces currentNode and the loop repeats. With several, the
        /// current level is pushed and the children load as a new level. For example, clicking
        /// Coffee (10, path [5]) whose only child Espresso (11) has no children adds Espresso with
        /// path [5,10,11].
        /// </summary>
        private async Task NavigateOrAddAsync(MenuNodeVm clickedNode)
        {
            var currentNode = clickedNode;
            // Start from whatever path the clicked node carries (root-first to parent-last)
            var currentPath = new List<int>(clickedNode.ParentIdsPath ?? new List<int>());

            // Ensure clicked node id is appended if we continue into it later
            if (!currentPath.Contains(clickedNode.Id))
                currentPath.Add(clickedNode.Id);

            while (true)
            {
                var children = await _getData.ItemParentChildAsync(currentNode.Id);

                // Null and empty results are both treated as a leaf.
                if (children == null || children.Count == 0)
                {
                    // Leaf -> add directly
                    currentNode.ParentIdsPath = new List<int>(currentPath);
                    AddToOrder(currentNode, false, false);

                    // flash feedback
                    var old = clickedNode.ButtonBrush;
                    // The flash goes on the clicked button because nodes built while skipping
                    // single children are never displayed.
                    clickedNode.ButtonBrush = Brushes.SeaGreen;
                    await Task.Delay(180);
                    clickedNode.ButtonBrush = old;
                    return;
                }

                if (children.Count == 1)
                {
                    // Only one child -> skip this group and go deeper
                    var only = children[0];
                    // Mirrors the row mapping in LoadLevelAsync, so both places must change
                    // together if MenuNodeVm gains fields.
                    currentNode = new MenuNodeVm
                    {
                        Id = only.ChildId,
                        Title = only.ChildName,
                        Price = only.Price,
                        Quantity = only.Quantity,
                        GroupId = 1,
                        IsAutoAddItem = only.IsAutoAddItem,
                        IconKind = "SilverwareForkKnife",
                        ButtonBrush = Brushes.DimGray,
                        UnitId = only.UnitId,
                        ParentIdsPath = new List<int>(currentPath) // carry ancestors
                    };

                    // The guard keeps ids in the path unique when a node is revisited.
                    if (!currentPath.Contains(currentNode.Id))
                        currentPath.Add(currentNode.Id);

                    continue; // try deeper
                }

                // Multiple children -> navigate level; push current level
                if (_currentLevel != null) _navStack.Push(_currentLevel);

                // Pass the path we built (for cases where container is intermediate)
                await LoadLevelAsync(currentNode.Id, pushToStack: false,
                                     titleForPath: currentNode.Title,
                                     parentPath: currentPath);
                return;
            }
        }

        /// <summary>
        /// In extra mode, sets a modifier by name on the last main line; otherwise it merges the
        /// node into an existing line or adds a new one. NavigateOrAddAsync uses only the non-extra
        /// mode.
        /// </summary>
        private void AddToOrder(MenuNodeVm node, bool isExtra, bool isRemoveExtra)
        {
            if (isExtra)
            {
                // With no main line there is nothing to attach the extra to, so the call does
                // nothing.
                var orderLine = OrderItems.LastOrDefault(x => x.GroupId > -1);   // last main line
                if (orderLine == null) return;

                // Modifiers are matched by name, so a repeat call changes IsAdded on the existing
                // entry instead of adding a duplicate.
                var existing = orderLine.Modifiers.FirstOrDefault(x => x.Name == node.Title);
                if (existing == null)
                    orderLine.Modifiers.Add(new OrderItemModifier { Name = node.Title, IsAdded = !isRemoveExtra });
                else
                    existing.IsAdded = !isRemoveExtra;

                orderLine.OnModifiersChanged();
                UpdateSummary();
                return;
            }

            // Breadcrumb of the level open when the item is added; a merged line keeps the
            // subtitle from its first addition.
            var subtitle = BuildSubtitlePath(node.Title);                 // breadcrumb for display

            var parentIdsPathNew = new List<int>(node.ParentIdsPath ?? new List<int>());
            if (!parentIdsPathNew.Contains(node.Id))
                parentIdsPathNew.Add(node.Id); // make sure the current node is included

            // A repeat click on the same item raises its quantity; the ParentIds and Subtitle of
            // the first addition stay unchanged.
            var exists = OrderItems.FirstOrDefault(x => x.Id == node.Id && x.GroupId > -1);

            if (exists != null)
            {
                exists.Quantity += 1;
            }
            else
            {
                var orderLine = new OrderLine
                {
                    Id = node.Id,
                    Title = node.Title,
                    GroupId = 1,
                    ParentIds = parentIdsPathNew,
                    Subtitle = subtitle,
                    Quantity = 1,
                    Price = node.Price
                };
                OrderItems.Add(orderLine);
            }

            UpdateSummary();
            // Updates the quantity badges shown on the left menu items.
            SyncLeftQuantitiesWithOrder();
        }

        // ---------------- Navigation ----------------
        private async void BackButton_Click(object sender, RoutedEventArgs e)
        {
            if (_navStack.Count == 0) return;

            // Pop previous level
            _currentLevel = _navStack.Pop();

            RenderCurrentLevel();
            BackButton.IsEnabled = _navStack.Count > 0;

            // The method does no asynchronous work; this line only satisfies the async signature.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Replaces _currentLevel with the fetched rows; callers push the previous level themselves
        /// before calling. With parentPath [5] and parentId 10, each item gets its own copy of
        /// [5,10], so changing one item's path later leaves its siblings unchanged.
        /// </summary>
        private async Task LoadLevelAsync(int parentId, bool pushToStack, string titleForPath, List<int> parentPath = null)
        {
            var rows = await _getData.ItemParentChildAsync(parentId);

            // parentPath = root..ancestors..(and maybe 'parentId' if it's a visible container)
            var basePath = parentPath != null ? new List<int>(parentPath) : new List<int>();
            // A parentId of 0 or below is never added to the path.
            if (parentId > 0 && !basePath.Contains(parentId))
                basePath.Add(parentId);

            _currentLevel = new MenuLevel
            {
                ParentId = parentId,
                NodeId = parentId,
                PathTitle = titleForPath,
                Items = rows.Select(r => new MenuNodeVm
                {
                    Id = r.ChildId,
                    Title = r.ChildName,
                    Price = r.Price,
                    Quantity = r.Quantity,
                    GroupId = 1,
                    IsAutoAddItem = r.IsAutoAddItem,
                    IconKind = "SilverwareForkKnife",
                    ButtonBrush = Brushes.DimGray,
                    UnitId = r.UnitId,
                    ParentIdsPath = new List<int>(basePath)
                }).ToList()
            };

            // SyncLeftQuantitiesWithOrder calls ApplyFilter again after setting the quantities.
            RenderCurrentLevel();
            SyncLeftQuantitiesWithOrder();
        }


        private void RenderCurrentLevel()
        {
            // Uses "  >  " separators and keeps blank stacked titles, unlike the subtitle
            // breadcrumb; with no titles at all it shows "Root".
            PathText.Text = BuildPathText();
            ApplyFilter();
        }

        private string BuildPathText()
        {
            var parts = _navStack.Reverse().Select(s => s.PathTitle).ToList();
            if (!string.IsNullOrWhiteSpace(_currentLevel?.PathTitle))
                parts.Add(_currentLevel.PathTitle);

            if (parts.Count == 0) return "Root";
            return string.Join("  >  ", parts);
        }

        // ---------------- Search ----------------
        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // _searchText is not reset on navigation, so the filter carries over to each level
            // that is opened.
            _searchText = SearchBox.Text?.Trim() ?? "";
            ApplyFilter();
        }

        private void ApplyFilter()
        {
            FilteredMenuItems.Clear();

            // With no level loaded, the visible list stays empty.
            if (_currentLevel?.Items == null) return;

            IEnumerable<MenuNodeVm> query = _currentLevel.Items;

            if (!string.IsNullOrWhiteSpace(_searchText))
            {
                // Case-insensitive substring match; items with blank titles are hidden while a
                // search is active.
                query = query.Where(i =>
                    !string.IsNullOrWhiteSpace(i.Title) &&
                    i.Title.IndexOf(_searchText, StringComparison.OrdinalIgnoreCase) >= 0
                );
            }

            foreach (var item in query)
                FilteredMenuItems.Add(item);
        }


        // ---------------- Order List actions ----------------
        private void RemoveOrderItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button b || b.Tag is not OrderLine it) return;
            OrderItems.Remove(it);
            UpdateSummary();
            SyncLeftQuantitiesWithOrder();
        }

        private void ClearOrder_Click(object sender, RoutedEventArgs e)
        {
            OrderItems.Clear();
            UpdateSummary();
            SyncLeftQuantitiesWithOrder();
        }


        // ---------------- Confirm ----------------
        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // Sends a snapshot of every line, main or not.
            Confirmed?.Invoke(this, OrderItems.ToList());
            // Closes the DialogHost that contains this control, with no result parameter.
            DialogHost.CloseDialogCommand.Execute(null, this);
        }

        private void IncreaseQty_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button b || b.Tag is not OrderLine line) return;
            line.Quantity += 1;
            UpdateSummary();
            SyncLeftQuantitiesWithOrder();
        }

        private void DecreaseQty_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button b || b.Tag is not OrderLine line) return;
            // A line that reaches zero is removed, and its modifiers go with it.
            line.Quantity -= 1;
            if (line.Quantity <= 0)
                OrderItems.Remove(line);
            UpdateSummary();
            SyncLeftQuantitiesWithOrder();
        }


        private void ToggleExtras_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button b || b.Tag is not OrderLine line) return;
            line.IsExpanded = !line.IsExpanded;
        }

        /// <summary>
        /// For each target line the extra moves through a cycle: absent becomes added, added
        /// becomes not-added, and not-added is removed. Clicking Cheese three times gives +Cheese,
        /// then -Cheese, then no entry. Each target moves independently, so lines in different
        /// states end up in different states.
        /// </summary>
        private async void ExtraItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button b || b.Tag is not MenuNodeVm node) return;

            var targets = GetExtraTargets();
            if (targets.Count == 0)
                return;

            foreach (var line in targets)
            {
                var existing = line.Modifiers.FirstOrDefault(x => x.Name == node.Title);
                if (existing == null)
                {
                    line.Modifiers.Add(new OrderItemModifier { Name = node.Title, IsAdded = true });
                }
                else if (existing.IsAdded)
                {
                    existing.IsAdded = false;
                }
                else
                {
                    line.Modifiers.Remove(existing);
                }

                line.OnModifiersChanged();
            }

            var old = node.ButtonBrush;
            node.ButtonBrush = Brushes.SeaGreen;
            await Task.Delay(180);
            node.ButtonBrush = old;
        }

        /// <summary>
        /// Chooses targeted lines first, then the selected line, then the last main line, and
        /// otherwise returns an empty list.
        /// </summary>
        private List<OrderLine> GetExtraTargets()
        {
            var targeted = OrderItems.Where(x => x.IsTargeted).ToList();
            if (targeted.Count > 0)
                return targeted;

            if (SelectedOrderItem != null)
                return new List<OrderLine> { SelectedOrderItem };

            var fallback = OrderItems.LastOrDefault(x => x.GroupId > -1);
            return fallback == null ? new List<OrderLine>() : new List<OrderLine> { fallback };
        }

        private void ToggleModifierState_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button b || b.Tag is not OrderItemModifier it) return;
            // Flips the modifier, then lets the line that owns it refresh.
            it.IsAdded = !it.IsAdded;
            var parentLine = FindLineByModifier(it);
            parentLine?.OnModifiersChanged();
        }

        private void RemoveModifier_Click(object sender, RoutedEventArgs e)
        {
            if (sender is not Button b || b.Tag is not OrderItemModifier it) return;
            var parentLine = FindLineByModifier(it);
            if (parentLine == null) return;

            parentLine.Modifiers.Remove(it); // use remove(), not clear()
            parentLine.OnModifiersChanged();
        }

        /// <summary>
        /// Returns the first line whose Modifiers contains this modifier, or null when none does.
        /// </summary>
        private OrderLine FindLineByModifier(OrderItemModifier modifier)
            => OrderItems.FirstOrDefault(x => x.Modifiers.Contains(modifier));

        private void UpdateSummary()
        {
            // Example: lines with quantities 2 and 1 and totals 8.00 and 4.50 give "3 item(s) •
            // Total: 12.50".
            var qty = OrderItems.Sum(x => x.Quantity);
            var total = OrderItems.Sum(x => x.Total);
            OrderSummaryText = $"{qty} item(s) • Total: {total:0.00}";

            // keep Confirm button reactive
            OnPropertyChanged(nameof(CanSave));
        }


        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Closes without raising Confirmed, so the caller receives no lines.
            DialogHost.CloseDialogCommand.Execute(null, this);  // no parameter
        }

        /// <summary>
        /// For each main item at the current level, shows the quantity of the order line with the
        /// same Id, or 1 when it is not in the order. Espresso at quantity 3 shows 3, and after it
        /// is removed it shows 1 again. Items on stacked levels are not touched.
        /// </summary>
        private void SyncLeftQuantitiesWithOrder()
        {
            if (_currentLevel?.Items == null) return;

            foreach (var m in _currentLevel.Items.Where(x => x.GroupId > -1))
            {
                var inOrder = OrderItems.FirstOrDefault(x => x.Id == m.Id);
                m.DisplayQuantity = inOrder?.Quantity ?? 1;
            }

            ApplyFilter(); // rebind updated items to the ItemsControl
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when a setter calls this with no
        /// argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string n = null)
        {
            // raise PropertyChanged
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
        }
    }
}
