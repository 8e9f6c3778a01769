/*
 * Manages menu containers (named option groups with min/max and multi-select rules), the items
 * inside each one, and links between menu items and containers. SeedDemoData reloads AllContainers
 * and Containers through GetData and is rerun after every save, delete and debounced search
 * change. Selecting a container loads its items. Saves write the container through AddData or
 * UpdateData and then rewrite its item rows in list order. Typed item text either fills a
 * suggestion list or is resolved as a numeric id. Item-container links are kept only in an
 * in-memory list.
 */
using Pos_dk.Helper;
using Pos_dk.Repository;
using Pos_dk.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace Pos_dk.Models.Restaurant
{
    public class ContainerManagerViewModel : ObservableObject
    {
        /// <summary>
        /// Debounce token for SearchText; each new keystroke cancels the previous token, so only
        /// the last pending delay reloads the list.
        /// </summary>
        private CancellationTokenSource _cts;

        public ContainerManagerViewModel()
        {
            _getData = new GetData();
            _addData = new AddData();
            _updateData = new UpdateData();
            _deleteData = new DeleteData();
            searchItems = new ObservableCollection<string>();
            SelectedContainer = new ContainerDto();
            SeedDemoData().ConfigureAwait(false); 
            // The view wraps the AllContainers instance. SeedDemoData clears and refills that same
            // collection rather than replacing it, so the view stays attached.
            ContainersView = CollectionViewSource.GetDefaultView(AllContainers);
            NewContainerCommand = new RelayCommand(_ => NewContainer());

            SaveContainerCommand = new RelayCommand(_ => SaveContainer(), _ => SelectedContainer != null);

            AddItemToContainerCommand = new RelayCommand(async _ => await AddItemToContainer(), _ => SelectedContainer != null);

            RemoveItemFromContainerCommand = new RelayCommand(async x => await RemoveItemFromContainer(x));

            LoadItemContainersCommand = new RelayCommand(_ => LoadItemContainers(), _ => SelectedMenuItem != null);

            AddContainerToItemCommand = new RelayCommand(_ => AddContainerToItem(), _ => SelectedMenuItem != null && SelectedLinkContainer != null);

            RemoveContainerFromItemCommand = new RelayCommand(_ => RemoveContainerFromItem(), _ => SelectedItemContainerLink != null);

            SearchItemByIdCommand = new RelayCommand(async _ => await SearchItemById());

            MoveItemLeftCommand = new RelayCommand(x => MoveItem(x, -1));

            MoveItemRightCommand = new RelayCommand(x => MoveItem(x, 1));
        }

        public ObservableCollection<ContainerDto> Containers { get; set; } = new ObservableCollection<ContainerDto>();

        public ObservableCollection<ItemDto> AllItems { get; set; } = new ObservableCollection<ItemDto>();

        public ObservableCollection<ContainerDto> AllContainers { get; set; } = new ObservableCollection<ContainerDto>();

        /// <summary>
        /// Assigning a different non-null container starts loading its items. Setting null, or
        /// setting the same instance again, loads nothing.
        /// </summary>
        public ContainerDto SelectedContainer
        {
            get => _selectedContainer;
            set
            {
                if (SetProperty(ref _selectedContainer, value))
                {
                    if (value != null)
                    {
                        LoadSelectedContainerItems();
                    }
                }
            }
        }

        private ContainerDto _selectedContainer;
        private ContainerItemDto _selectedContainerItem;
        private ItemDto _selectedAvailableItem;
        private bool _newContainerItemIsDefault;
        private ItemDto _selectedMenuItem;
        private ContainerDto _selectedLinkContainer;
        private ItemContainerLinkDto _selectedItemContainerLink;
        private ObservableCollection<string> searchItems;
        private readonly GetData _getData; 
        private readonly AddData _addData;
        private readonly UpdateData _updateData;
        private readonly DeleteData _deleteData;

        public ObservableCollection<ItemContainerLinkDto> ItemContainerLinks { get; set; } = new ObservableCollection<ItemContainerLinkDto>();

        /// <summary>
        /// Queue value given to the next link made by AddContainerToItem; it starts at 1.
        /// </summary>
        private int _newItemContainerQueue = 1;

        private Visibility listVisibility = Visibility.Collapsed;
        private string selectedItem = string.Empty;
        /// <summary>
        /// In-memory store behind the item-container link screen. AddContainerToItem and
        /// RemoveContainerFromItem edit only this list and never call the data classes.
        /// </summary>
        private readonly ObservableCollection<ItemContainerLinkDto> _demoLinks = new ObservableCollection<ItemContainerLinkDto>();

        private string _searchText;
        public ICollectionView ContainersView { get; set; }
        public string SearchText
        {
            get => _searchText;
            set
            {
                // Debounce: typing "a" then "ab" within 250 ms cancels the first delay, so only
                // "ab" reaches SeedDemoData, which passes SearchText to the container query. The
                // reload is marshalled to the UI thread because the continuation runs off it and
                // the reload changes bound collections.
                if (SetProperty(ref _searchText, value))
                {
                    _cts?.Cancel();
                    _cts = new CancellationTokenSource();
                    Task.Delay(250, _cts.Token)
                        .ContinueWith(t =>
                        {
                            if (t.IsCanceled) return;
                            Application.Current.Dispatcher.Invoke(async () =>
                            {
                                await SeedDemoData();
                            });
                        });
                }
            }
        }
        public string ItemNo { get; set; }
        private string _searchItemId;
        private string _itemSearchStatus;
        private bool _isContainerInfoPopupOpen;
        private string _containerInfoName;
        private ObservableCollection<ContainerItemDto> _containerInfoItems = new ObservableCollection<ContainerItemDto>();

        public string SearchItemId
        {
            get => _searchItemId;
            set
            {
                // Only text that is empty or starts with a non-digit runs the name suggestion
                // search. For example, "Bur" fills SearchItems, while "12" is left for
                // SearchItemById to resolve as an id. A null value matches neither case.
                if (SetProperty(ref _searchItemId, value))
                {
                    switch (value)
                    {
                        case string _ when value.Length > 0 && !char.IsDigit(value[0]):
                        case "":
                            ItemSearch();
                            break;

                    }
                    // Blank or whitespace input always hides and empties the suggestion list, even
                    // after ItemSearch has run.
                    if (string.IsNullOrWhiteSpace(value))
                    {
                        SearchItems.Clear();
                        ListVisibility = Visibility.Collapsed;
                    }
                }
            }
        }

        public ObservableCollection<string> SearchItems
        {
            get => searchItems;
            set
            {
                if (SetProperty(ref searchItems, value))
                {
                    ListVisibility = (searchItems?.Count > 0) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        public string SelectedItem
        {
            get { return selectedItem; }
            set { SetProperty(ref selectedItem, value); }
        }

        public Visibility ListVisibility
        {
            get { return listVisibility; }
            set { SetProperty(ref listVisibility, value); }
        }

        /// <summary>
        /// Async void because it is fired from a property setter. A blank query skips the fetch and
        /// just empties the list.
        /// </summary>
        private async void ItemSearch()
        {           
            ItemNo = "";
            string query = SearchItemId;
            List<string> SearchResults = new List<string>();
            if (!string.IsNullOrWhiteSpace(query))
            {
                SearchResults = await _getData.ItemsSearchAsync(query);
                // Drops a stale response: if the user typed more while the query ran, those
                // results no longer match SearchItemId and a newer search will fill the list.
                if (query != SearchItemId) return;
            }
            SearchItems.Clear();
            foreach (string code in SearchResults)
            {
                SearchItems.Add(code);
            }

            ListVisibility = SearchItems.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public ContainerItemDto SelectedContainerItem
        {
            get => _selectedContainerItem;
            set => SetProperty(ref _selectedContainerItem, value);
        }

        public ItemDto SelectedAvailableItem
        {
            get => _selectedAvailableItem;
            set
            {
                if (SetProperty(ref _selectedAvailableItem, value))
                {
                    // FoundItemDisplayText is computed from this property, so bindings must be
                    // told it changed too, for example to show "12 - Burger".
                    OnPropertyChanged(nameof(FoundItemDisplayText));
                }
            }
        }

        public string ItemSearchStatus
        {
            get => _itemSearchStatus;
            set
            {
                SetProperty(ref _itemSearchStatus, value);
            }
        }
        public string FoundItemDisplayText
        {
            get
            {
                if (SelectedAvailableItem != null)
                {
                    return $"{SelectedAvailableItem.Id} - {SelectedAvailableItem.Name}";
                }
                return "No item selected";
            }
        }

        public ObservableCollection<ContainerItemDto> ContainerInfoItems
        {
            get => _containerInfoItems;
            set
            {
                SetProperty(ref _containerInfoItems, value);
            }
        }

        public bool IsContainerInfoPopupOpen
        {
            get => _isContainerInfoPopupOpen;
            set
            {
                SetProperty(ref _isContainerInfoPopupOpen, value);
            }
        }

        public string ContainerInfoName
        {
            get => _containerInfoName;
            set
            {
                SetProperty(ref _containerInfoName, value);
            }
        }
        public bool NewContainerItemIsDefault
        {
            get => _newContainerItemIsDefault;
            set => SetProperty(ref _newContainerItemIsDefault, value);
        }

        public ItemDto SelectedMenuItem
        {
            get => _selectedMenuItem;
            set => SetProperty(ref _selectedMenuItem, value);
        }

        public ContainerDto SelectedLinkContainer
        {
            get => _selectedLinkContainer;
            set => SetProperty(ref _selectedLinkContainer, value);
        }

        public ItemContainerLinkDto SelectedItemContainerLink
        {
            get => _selectedItemContainerLink;
            set => SetProperty(ref _selectedItemContainerLink, value);
        }

        public int NewItemContainerQueue
        {
            get => _newItemContainerQueue;
            set => SetProperty(ref _newItemContainerQueue, value);
        }

        public ICommand NewContainerCommand { get; }
        public ICommand SaveContainerCommand { get; }
        public ICommand AddItemToContainerCommand { get; }
        public ICommand RemoveItemFromContainerCommand { get; }
        public ICommand LoadItemContainersCommand { get; }
        public ICommand AddContainerToItemCommand { get; }
        public ICommand RemoveContainerFromItemCommand { get; }
        public ICommand SearchItemByIdCommand { get; }
        public ICommand MoveItemLeftCommand { get; }
        public ICommand MoveItemRightCommand { get; }

        private async Task<bool> FilterContainers(object obj)
        {
            if (obj is not ContainerDto container)
                return false;

            // No search text? Show all
            if (string.IsNullOrWhiteSpace(SearchText))
                return true;

            string search = SearchText.ToLower();
            await SeedDemoData();
            return (container.Name?.ToLower().Contains(search) == true
                    || container.MinValue.ToString().Contains(search)
                    || container.MaxValue.ToString().Contains(search));
        }
        /// <summary>
        /// Reloads the items only for a container that already has a positive Id. A new, unsaved
        /// container keeps the items added to it in memory.
        /// </summary>
        private async Task LoadSelectedContainerItems()
        {
            var container = SelectedContainer;
            if (container?.Id > 0)
            {
                container.Items.Clear();
                var items = await _getData.ContainerItemsAsync(container.Id);
                container.Items.AddRange(items);
            }
        }

        public async Task SearchItemById()
        {
            // Cleared first so that a blank, non-numeric or unknown id leaves no item selected.
            // Only the not-found case sets a status message.
            SelectedAvailableItem = null;

            if (string.IsNullOrWhiteSpace(SearchItemId))
                return;

            if (!int.TryParse(SearchItemId.Trim(), out int itemId))
                return;

            // The trimmed text is parsed and converted back, so " 007 " is looked up as "7".
            var item = await _getData.ItemByIdentityAsync(itemId.ToString());

            if (item?.Id > 0)
            {
                SelectedAvailableItem = new ItemDto
                {
                    Id = item.Id,
                    Name = item.DescriptionOrModelNo,
                    Price = TryParse.Return2DecimalFromText(item.Price)
                };
                ItemSearchStatus = "";
            }
            else
            {
                ItemSearchStatus = "Item not found";
            }
        }

        /// <summary>
        /// Assigning a blank container goes through the SelectedContainer setter. That setter loads
        /// no items for it, so the item list starts empty.
        /// </summary>
        private void NewContainer()
        {
            SelectedContainer = new ContainerDto
            {
                Name = "",
                IsMandatory = false,
                MinValue = 0,
                MaxValue = 1,
                IsMultiSelect = false
            };
        }

        /// <summary>
        /// A blank name stops the save. With Id 0 the container is inserted and takes the returned
        /// id before its items are written, which makes SaveContainerItemsOrder store them under
        /// that id.
        /// </summary>
        private async Task SaveContainer()
        {
            if (SelectedContainer == null || string.IsNullOrWhiteSpace(SelectedContainer.Name))
                return;

            if (SelectedContainer.Id == 0)
            {
                int ResultId = await _addData.ContainerAsync(SelectedContainer);
                SelectedContainer.Id = ResultId;
                AllContainers.Add(SelectedContainer);
                ContainersView.MoveCurrentTo(SelectedContainer);
                OnPropertyChanged(nameof(SelectedContainer));
            }
            else
            {
                await _updateData.ContainerAsync(SelectedContainer);
            }
            // Items are rewritten after the container itself so that they have a valid container
            // id. SeedDemoData then reloads the list, which replaces the instance just added to
            // AllContainers.
            await SaveContainerItemsOrder();
            await SeedDemoData();
            SelectedContainer = new ContainerDto();

        }

        private async Task SaveContainerOld()
        {
            if (SelectedContainer == null) return;

            if (SelectedContainer.Id == 0)
            {
                await _addData.ContainerAsync(SelectedContainer);
                Messenger.Send("RefreshContainers");
            }
            else
            {
                await _updateData.ContainerAsync(SelectedContainer);
            }
            await SeedDemoData();
            SelectedContainer = null;
        }

        public async Task DeleteContainer(int id)
        {
            // Ids below 1 and ids not present in AllContainers are ignored. Nothing is deleted
            // unless the user answers Yes.
            if (id < 1) return;
            var toDelete = AllContainers.FirstOrDefault(x => x.Id == id);
            if (toDelete != null)
            {

                if ((new MessageBoxCustom($"Are you sure you want to delete {toDelete.Name} ?", View.MessageType.Confirmation, View.MessageButtons.YesNo).ShowDialog()).Value)
                {
                    await _deleteData.ContainerAsync(id);
                    await SeedDemoData();
                    SelectedContainer = null;
                }
            }
        }
        /// <summary>
        /// If no item has been picked yet, the typed SearchItemId is first resolved as an id, so an
        /// id can be typed and added in one action.
        /// </summary>
        private async Task AddItemToContainer()
        {
            if (SelectedAvailableItem == null)
            {
                await SearchItemById();
            }
            if (SelectedContainer == null || SelectedAvailableItem == null) return;
            // Each item may appear in a container only once, matched by ItemId.
            if (SelectedContainer.Items.Any(x => x.ItemId == SelectedAvailableItem.Id)) return;

            var newitem = new ContainerItemDto
            {
                ContainerId = SelectedContainer.Id,
                ItemId = SelectedAvailableItem.Id,
                ItemName = SelectedAvailableItem.Name,
                IsDefault = NewContainerItemIsDefault
            };
            // The input fields are reset before the write, so the form is clear whatever the
            // outcome of the save.
            SearchItemId = string.Empty;
            SelectedAvailableItem = null;
            NewContainerItemIsDefault = false;
            // An unsaved container keeps the item in its list; SaveContainer stores it under the new id.
            if (newitem.ContainerId == 0)
            {
                SelectedContainer.Items.Add(newitem);
                return;
            }
            // For a saved container the row is written straight away and the list is reloaded from
            // the store.
            await _addData.ContainerItemAsync(newitem);
            await LoadSelectedContainerItems();
        }

        private async Task RemoveItemFromContainer(object x)
        {
            if (x is ContainerItemDto item && SelectedContainer != null)
            {
                var rs = (new MessageBoxCustom($"Are you sure you want to remove {item.ItemName} from the container {SelectedContainer.Name} ?", View.MessageType.Confirmation, View.MessageButtons.YesNo).ShowDialog()).Value;
                if (rs)
                {
                    // The row is identified by item id plus container id. The list is then rebuilt
                    // from the store instead of removing the single entry locally.
                    await _deleteData.ContainerItemAsync(item.ItemId, SelectedContainer.Id);
                    SelectedContainer.Items.Clear();
                    var items = await _getData.ContainerItemsAsync(SelectedContainer.Id);
                    SelectedContainer.Items.AddRange(items);
                }
            }
        }

        /// <summary>
        /// Shows the selected menu item's links from the in-memory store, sorted by Queue. The
        /// displayed list is emptied first even when no item is selected.
        /// </summary>
        private void LoadItemContainers()
        {
            ItemContainerLinks.Clear();
            if (SelectedMenuItem == null) return;

            foreach (var x in _demoLinks
                         .Where(x => x.ItemId == SelectedMenuItem.Id)
                         .OrderBy(x => x.Queue)
                         .ToList())
            {
                ItemContainerLinks.Add(x);
            }
        }

        private void AddContainerToItem()
        {
            if (SelectedMenuItem == null || SelectedLinkContainer == null) return;

            // The duplicate check uses the displayed links, which LoadItemContainers limits to the
            // selected menu item.
            if (ItemContainerLinks.Any(x =>
                x.ItemId == SelectedMenuItem.Id &&
                x.ContainerId == SelectedLinkContainer.Id))
                return;

            var link = new ItemContainerLinkDto
            {
                Id = _demoLinks.Any() ? _demoLinks.Max(x => x.Id) + 1 : 1,
                ItemId = SelectedMenuItem.Id,
                ItemName = SelectedMenuItem.Name,
                ContainerId = SelectedLinkContainer.Id,
                ContainerName = SelectedLinkContainer.Name,
                Queue = NewItemContainerQueue
            };

            _demoLinks.Add(link);
            ItemContainerLinks.Add(link);
        }

        private void RemoveContainerFromItem()
        {
            if (SelectedItemContainerLink == null) return;

            // The link is removed from both the store and the displayed list so that the two stay
            // in step.
            _demoLinks.Remove(SelectedItemContainerLink);
            ItemContainerLinks.Remove(SelectedItemContainerLink);
        }
        /// <summary>
        /// direction is -1 for left and +1 for right. A move past either end is ignored, for
        /// example moving the first of three items left gives index -1, so nothing changes.
        /// </summary>
        private void MoveItem(object x, int direction)
        {
            if (x is not ContainerItemDto item || SelectedContainer == null)
                return;
            var collection = SelectedContainer.Items;
            int index = collection.IndexOf(item);
            int newIndex = index + direction;
            if (newIndex < 0 || newIndex >= collection.Count)
                return;
            collection.Move(index, newIndex);
        }


        /// <summary>
        /// Deletes every item row of the selected container and then re-adds them in the
        /// collection's current order, so the order set by MoveItem is written in that sequence.
        /// The copy taken first keeps the loops independent of the collection. The final reload
        /// replaces the list with the stored rows, since the re-added rows carry no ItemName.
        /// </summary>
        private async Task SaveContainerItemsOrder()
        {
            if (SelectedContainer == null)
                return;

            var orderedItems = SelectedContainer.Items.ToList();
            foreach (var item in orderedItems)
            {
                await _deleteData.ContainerItemAsync(item.ItemId, SelectedContainer.Id);
            }
            foreach (var item in orderedItems)
            {
                var newitem = new ContainerItemDto
                {
                    ContainerId = SelectedContainer.Id,
                    ItemId = item.ItemId,
                    IsDefault = item.IsDefault
                };
                await _addData.ContainerItemAsync(newitem);
            }

            await LoadSelectedContainerItems();
        }

        /// <summary>
        /// Loads the containers that match SearchText into both AllContainers and Containers, which
        /// share the same instances. A null result leaves both empty. The item-link list is
        /// refreshed afterwards.
        /// </summary>
        private async Task SeedDemoData()
        {
            var results = await _getData.ContainerAsync(SearchText);
            AllContainers.Clear();
            Containers.Clear();
            if (results == null)
                return;
            foreach (var container in results)
            {
                AllContainers.Add(container);
                Containers.Add(container);
            }

            LoadItemContainers();
        }
    }
}
