/*
 * Code-behind for a WPF user control that manages containers and their items, creating its own
 * ContainerManagerViewModel as DataContext and a GetData instance for direct lookups. Keyboard and
 * mouse handlers drive an item search. Enter in the search box runs an id search and adds a found
 * item to the container. Enter or a double-click in the result list takes the text before the
 * first '|' of the selected row as the id and searches again. Row buttons pass a container id
 * through CommandParameter to select, delete or show the items using a container, and a new item
 * is edited in an overlay whose outcome arrives through a TaskCompletionSource that
 * CloseEditOverlay completes.
 */
using Pos_dk.Models.Restaurant;
using Pos_dk.Repository;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Pos_dk.View.Item
{
    public partial class ContainerManagerView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Repository helper, used only by BtnContainerInfo_Click to fetch the items that use a
        /// given container.
        /// </summary>
        private GetData _getData;

        private System.Collections.ObjectModel.ObservableCollection<ContainerItemDto> _containerInfoItems = new System.Collections.ObjectModel.ObservableCollection<ContainerItemDto>();


        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument; when no handler is attached nothing is raised.
        /// </summary>
        void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
        {
            if (PropertyChanged is not null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool canDelete;

        public bool CanDelete
        {
            get { return canDelete; }
            set { canDelete = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// SucsessedSatus and ErrorSatus are status texts on the control itself rather than on the
        /// view model; each container button handler clears ErrorSatus before it starts.
        /// </summary>
        private string? sucsessedSatus;

        public string? SucsessedSatus
        {
            get { return sucsessedSatus; }
            set { sucsessedSatus = value; RaisePropertyChanged(); }
        }

        private string? errorSatus;

        public string? ErrorSatus
        {
            get { return errorSatus; }
            set { errorSatus = value; RaisePropertyChanged(); }
        }

        /// <summary>
        /// Result of the open edit overlay: set while an overlay is shown and completed by
        /// CloseEditOverlay with true for save or false for close.
        /// </summary>
        private System.Threading.Tasks.TaskCompletionSource<bool>? _editOverlayTcs;
        private ItemEditView? _itemEditViewOverlay;
        public ContainerManagerView()
        {
            InitializeComponent();
            // Every handler casts DataContext to this view model, so assigning a DataContext of
            // another type makes those handlers throw InvalidCastException.
            this.DataContext = new ContainerManagerViewModel();
            _getData = new GetData();
        }

        #region Keyboard events
        /// <summary>
        /// Down moves focus into the result list and selects its first row, but only when there are
        /// results and the key did not come from a list item, so Down inside the list still moves
        /// between rows.
        /// </summary>
        private void tbInput_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                if (((ContainerManagerViewModel)this.DataContext).SearchItems.Count > 0)
                {
                    var _orginalSource = e.OriginalSource;
                    if (_orginalSource is not ListBoxItem)
                    {
                        ResultListbox.Focus();

                        ResultListbox.SelectedIndex = 0;
                    }
                }
            }
        }

        private async void tbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                var vm = (ContainerManagerViewModel)this.DataContext;

                // The search is awaited first so SelectedAvailableItem reflects this lookup; a
                // null selection or an Id of 0 or less adds nothing.
                await vm.SearchItemById();
                
                if (vm.SelectedAvailableItem?.Id > 0)
                {
                    vm.AddItemToContainerCommand.Execute(null);
                }
            }
        }

        private void btnCloseSearchListPopUp_Click(object sender, RoutedEventArgs e)
        {
            ((ContainerManagerViewModel)this.DataContext).ListVisibility = Visibility.Collapsed;
            // Focus goes back to the search box so typing can continue after the list closes.
            tbSearch.Focus();
        }
        #endregion

        #region Mouse events
        private void ResultListbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click whose original source is a TextBlock, meaning a click on row
            // text, picks the row; clicks on other parts of the list are ignored.
            if (e.OriginalSource is TextBlock)
            {
                if (!string.IsNullOrWhiteSpace(((ContainerManagerViewModel)this.DataContext).SelectedItem))
                {
                    GetSelectedRow();
                }
            }
        }

        private void ResultListbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter picks a row only when it comes from a ListBoxItem and SelectedItem is not
                // blank; Escape hides the list without picking anything.
                if (e.OriginalSource is ListBoxItem)
                {
                    if (!string.IsNullOrWhiteSpace(((ContainerManagerViewModel)this.DataContext).SelectedItem))
                    {
                        GetSelectedRow();
                    }
                }
            }
            else if (e.Key == Key.Escape)
            {
                ((ContainerManagerViewModel)this.DataContext).ListVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Takes the id from the selected row text, for example "1042 | Cola" splits to "1042 " and
        /// trims to "1042", stores it in SearchItemId, hides the list, runs the id search and
        /// returns focus to the search box. Any exception is written to the log and not rethrown.
        /// </summary>
        private void GetSelectedRow()
        {
            try
            {
                char delimiter = '|';
                string[] substrings = ((ContainerManagerViewModel)this.DataContext).SelectedItem.Split(delimiter);

                ((ContainerManagerViewModel)this.DataContext).SearchItemId = substrings[0]?.Trim();
                ((ContainerManagerViewModel)this.DataContext).ListVisibility = Visibility.Collapsed;
                ((ContainerManagerViewModel)this.DataContext).SearchItemByIdCommand.Execute(null);
                tbSearch.Focus();
            }
            catch (Exception ex)
            {
                Pos_dk.Helper.GlobalInfo.WriteLog("GetSelectedRow", "OfferView", ex.Message);
            }
        }

        private async void CreateNewItem_Click(object sender, RoutedEventArgs e)
        {
            // An empty barcode and item id 0 open the editor for a new item; whether it was saved
            // is not used here.
            await ShowEditItemOverlayAsync("", 0);
        }

        /// <summary>
        /// Builds a new ItemEditView, wires its save and close events to CloseEditOverlay, and
        /// awaits the task until one of them fires, returning true only for save.
        /// </summary>
        private async Task<bool> ShowEditItemOverlayAsync(string barcode, int itemId)
        {
            _editOverlayTcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            _itemEditViewOverlay = new ItemEditView(barcode, itemId, false);
            _itemEditViewOverlay.SaveClicked += (_, _) => CloseEditOverlay(saved: true);
            _itemEditViewOverlay.CloseClicked += (_, _) => CloseEditOverlay(saved: false);
            // Clearing first keeps only one editor in the host if an overlay is opened again.
            OverlayHost.Children.Clear();
            OverlayHost.Children.Add(_itemEditViewOverlay);
            OverlayHost.Visibility = Visibility.Visible;
            return await _editOverlayTcs.Task;
        }

        /// <summary>
        /// Hides the host before completing the task so the awaiting code resumes with the overlay
        /// gone; TrySetResult and the null reset make a second close event do nothing.
        /// </summary>
        private void CloseEditOverlay(bool saved)
        {
            OverlayHost.Children.Clear();
            OverlayHost.Visibility = Visibility.Collapsed;
            _itemEditViewOverlay = null;
            _editOverlayTcs?.TrySetResult(saved);
            _editOverlayTcs = null;
        }
        #endregion

        private void BtnEditContainer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ErrorSatus = string.Empty;
                Button? btn = (Button)sender;
                if (btn != null)
                {
                    // A CommandParameter that is null or not an integer throws here, which is
                    // logged and shown through ErrorSatus. The selected container becomes null
                    // when no container has that id.
                    int id = int.Parse(btn.CommandParameter.ToString());
                    ((ContainerManagerViewModel)this.DataContext).SelectedContainer = ((ContainerManagerViewModel)this.DataContext).Containers.FirstOrDefault(x => x.Id == id);

                }
                userExpander.IsExpanded = true;
            }
            catch (Exception ex)
            {
                Pos_dk.Helper.GlobalInfo.WriteLog("BtnEditContainer_Click", nameof(ContainerManagerView), ex.Message);
                ErrorSatus = ex.Message; // Update ErrorSatus if an exception occurs
            }
        }

        private async void BtnDeleteContainer_Click(object sender, RoutedEventArgs e)
        {
            ErrorSatus = string.Empty;
            Button? btn = (Button)sender;
            if (btn != null)
            {
                int id = int.Parse(btn.CommandParameter.ToString());
                // Deletion is left entirely to the view model; this handler only turns the
                // button's CommandParameter into an id.
                await ((ContainerManagerViewModel)this.DataContext).DeleteContainer(id);
            }
        }

        /// <summary>
        /// Keeps a single default per container: when one row is checked, every other item in the
        /// selected container has IsDefault cleared. The checked item keeps the value its binding
        /// set.
        /// </summary>
        private void DefaultCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var checkbox = sender as CheckBox;
            if (checkbox != null)
            {
                var item = checkbox.DataContext as ContainerItemDto;
                if (item != null)
                {
                    var vm = this.DataContext as ContainerManagerViewModel;
                    if (vm?.SelectedContainer == null) return;

                    foreach (var i in vm.SelectedContainer.Items)
                    {
                        if (i != item)
                            i.IsDefault = false;
                    }
                }
            }

        }

        private async void BtnContainerInfo_Click(object sender, RoutedEventArgs e)
        {
            ErrorSatus = string.Empty;
            Button? btn = (Button)sender;
            if (btn != null)
            {

                int id = int.Parse(btn.CommandParameter.ToString());

                // Items using the container are fetched directly through GetData, not through the
                // view model.
                var data = await _getData.ItemsUnigThisContainerAsync(id);
                var vm = ((ContainerManagerViewModel)this.DataContext);

                // A new collection replaces the previous popup content instead of being merged
                // with it.
                vm.ContainerInfoItems = new System.Collections.ObjectModel.ObservableCollection<ContainerItemDto>(data);
                // The name comes from AllContainers and falls back to an empty string when no
                // container has that id.
                vm.ContainerInfoName = vm.AllContainers.FirstOrDefault(x => x.Id == id)?.Name ?? string.Empty;
                vm.IsContainerInfoPopupOpen = true;
            }
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            ((ContainerManagerViewModel)this.DataContext).IsContainerInfoPopupOpen = false;
        }

        private void CopyText_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBlock tb && !string.IsNullOrWhiteSpace(tb.Text))
                TryCopyToClipboard(tb.Text);
        }

        /// <summary>
        /// Clipboard.SetText throws COMException while another process holds the clipboard, so this
        /// retries up to 10 times with a 10 ms pause each time. That blocks the UI thread for about
        /// 100 ms at most and returns false if every attempt fails.
        /// </summary>
        private static bool TryCopyToClipboard(string text)
        {
            const int maxAttempts = 10;
            for (int i = 0; i < maxAttempts; i++)
            {
                try
                {
                    Clipboard.SetText(text);
                    return true;
                }
                catch (COMException)
                {
                    System.Threading.Thread.Sleep(10);
                }
            }
            return false;
        }
    }
}
