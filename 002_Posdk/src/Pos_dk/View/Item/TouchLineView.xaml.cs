/*
 * Lists the touch lines for one touch header, or for all of them, and lets the user rename, show
 * or hide, reassign, reorder, recolor, change images of and delete them, writing each change
 * through the GetData/UpdateData/DeleteData/AddData helpers. On the first Loaded event,
 * LoadDataAsync loads language strings and the header list. After that, header and search changes
 * call GetTouchItems, which debounces and coalesces overlapping reloads through isChanging and
 * reloadPending. Each write action then reloads the list, unregisters "SaleView" from Messenger
 * and removes SaleView entries from GlobalInfo.UserControlsCache. Unsaved edits are tracked per
 * item through IsChanged and written only by BtnSave_Click.
 */
using Microsoft.Web.WebView2.Wpf;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using Pos_dk.Repository;
using Pos_dk.Models;
using Pos_dk.Helper;
using System.Windows.Media;
using System.ComponentModel.DataAnnotations;
using System.Windows.Media.Animation;

namespace Pos_dk.View.Item
{
    /// <summary>
    /// Interaction logic for TouchLineView.xaml
    /// </summary>
    public partial class TouchLineView : UserControl, INotifyPropertyChanged
    {
        readonly GetData _getData;
        readonly DeleteData _deleteData;
        readonly UpdateData _updateData;
        readonly AddData _addData;
        /// <summary>
        /// Set in the constructor once this instance has registered UpdateTouchLineList with
        /// Messenger for string messages.
        /// </summary>
        private bool _isRegistered;
        /// <summary>
        /// Together with _isLoading, lets LoadDataAsync finish at most once per instance; if it
        /// throws, _dataLoaded stays false and the next Loaded event tries again.
        /// </summary>
        private bool _dataLoaded = false;
        private bool _isLoading = false;
        private readonly GlobalFunctions gf;
        /// <summary>
        /// Filled by LoadDataAsync with the user's language strings for "VareOpretning".
        /// </summary>
        Dictionary<string, string> messageName;
        /// <summary>
        /// isChanging is true from the start of a GetTouchItems load until its fetch ends;
        /// reloadPending records calls that arrive in that window so that one extra reload follows.
        /// </summary>
        private bool isChanging;
        private bool reloadPending;

        private TrulyObservableCollection<ItemTouchModel> items;
        public TrulyObservableCollection<ItemTouchModel> Items
        {
            get => items;
            set
            {
                items = value;
                OnPropertyChanged("Items");
            }
        }

        private ItemTouchModel selectedItem;
        public ItemTouchModel SelectedItem
        {
            get => selectedItem;
            // Null assignments, and any assignment while the current value is null, are ignored.
            // The constructor seeds a fresh ItemTouchModel so that the first real selection gets
            // through.
            set
            {
                // Moves the PropertyChanged subscription from the old selection to the new one, so
                // ChildObjectValueChanged only hears the currently selected item.
                if (selectedItem != null && value != null)
                {
                    selectedItem.PropertyChanged -= new PropertyChangedEventHandler(ChildObjectValueChanged);
                    selectedItem = value;
                    selectedItem.PropertyChanged += new PropertyChangedEventHandler(ChildObjectValueChanged);
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        private string searchText;
        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value ?? string.Empty;
                OnPropertyChanged("SearchText");
                // Reloads while the text is empty or starts with a non-digit: "cola" reloads on
                // every change, while "123" does not and waits for Enter or the search button.
                if (searchText.Length == 0 || (searchText?.Length > 0 && !Char.IsDigit(searchText[0])))
                {
                    GetTouchItems();
                }
            }
        }

        private Visibility columnQueueVisibility = Visibility.Collapsed;
        public Visibility ColumnQueueVisibility
        {
            get { return columnQueueVisibility; }
            set
            {
                columnQueueVisibility = value;
                OnPropertyChanged("ColumnQueueVisibility");
            }
        }

        /// <summary>
        /// A plain List, so the Clear/Add calls in GetTouchHeaders raise no change notice; only
        /// assigning the property does.
        /// </summary>
        private List<TouchHeaderModel> touchHeaders = new List<TouchHeaderModel>();
        public List<TouchHeaderModel> TouchHeaders
        {
            get { return touchHeaders; }
            set
            {
                touchHeaders = value;
                OnPropertyChanged("TouchHeaders");
            }
        }

        /// <summary>
        /// Stays false until GetTouchHeaders has filled the list, so the first header selection
        /// made there does not fetch items by itself.
        /// </summary>
        private bool isLoaded;
        private TouchHeaderModel selectedTouchHeader = new TouchHeaderModel();
        public TouchHeaderModel SelectedTouchHeader
        {
            get { return selectedTouchHeader; }
            set
            {
                if (value != null)
                {
                    selectedTouchHeader = value;
                    OnPropertyChanged("SelectedTouchHeader");
                    if (isLoaded)
                    {
                        GetTouchItems();
                    }
                    // The queue column appears only for a real header (Id > 0); the "All" entry
                    // has Id 0. BtnSave_Click uses this visibility to decide whether to save queue
                    // values.
                    ColumnQueueVisibility = value.Id > 0 ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        public TouchLineView()
        {
            InitializeComponent();
            _getData = new GetData();
            _deleteData = new DeleteData();
            _updateData = new UpdateData();
            _addData = new AddData();
            searchText = string.Empty;
            messageName = new Dictionary<string, string>();
            gf = new GlobalFunctions();
            items = new TrulyObservableCollection<ItemTouchModel>();
            touchHeaders = new List<TouchHeaderModel>();
            selectedTouchHeader = new TouchHeaderModel();
            selectedItem = new ItemTouchModel();
            if (!_isRegistered)
            {
                // Subscribes to string messages; UpdateTouchLineList reacts only to one specific
                // value.
                Messenger.Register<string>(this, UpdateTouchLineList);
                _isRegistered = true;
            }
            // The control is its own binding source, so the XAML binds directly to Items,
            // SearchText, TouchHeaders and the other properties.
            this.DataContext = this;
            // WPF can raise Loaded again when the control is re-added to the visual tree; the
            // flags keep a second load from running alongside the first or after a successful one.
            Loaded += async (_, _) =>
            {
                if (_dataLoaded || _isLoading) return;
                _isLoading = true;
                try
                {
                    await LoadDataAsync();
                    _dataLoaded = true;
                }
                finally
                {
                    _isLoading = false;
                }
            };
        }

        private async void UpdateTouchLineList(string inpuy)
        {
            // Other strings sent through Messenger are ignored here.
            if (inpuy == "UpdateTouchLineList")
            {
                await GetTouchItems();

            }
        }
        private async Task LoadDataAsync()
        {
            try
            {
                // Disables the control during loading; finally re-enables it even if the language
                // lookup throws, in which case the exception reaches the Loaded handler.
                this.IsEnabled = false;
                messageName = await Pos_dk.Helper.Language.GetUserLanguage(this, "VareOpretning", "");
                await GetTouchHeaders();
            }
            finally
            {
                this.IsEnabled = true;
            }
        }

        /// <summary>
        /// The returned task completes once the worker thread has started, before the search has
        /// finished, so awaiting callers continue while the list is still being refilled.
        /// </summary>
        private async Task GetTouchItems()
        {
            if (isChanging)
            {
                reloadPending = true;
                return;
            }
            isChanging = true;
            await Task.Delay(GlobalInfo.KeyUpWaitingTime);
            reloadPending = false;
            Items.Clear();
            // The thread immediately hands the work back to the UI dispatcher. The async lambda
            // therefore runs on the UI thread, which Items, TouchHeaders and the error dialog
            // require.
            Thread thread = new Thread(() =>
            {
                Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        // A missing header falls back to Id 0, the "All" entry.
                        var items = await _getData.TouchLineSearchAsync(SelectedTouchHeader?.Id ?? 0, SearchText);
                        // Keeps only lines whose header id is above 10, the same cut-off
                        // GetTouchHeaders applies to headers.
                        Items.AddRange(items.Where(x => x.TouchHeaderId > 10));
                        // Each row gets the header choices without the leading "All" entry, so a
                        // line cannot be assigned to Id 0.
                        Items.Update(x => x.TouchHeaders = TouchHeaders.Skip(1).ToList());
                        // Maps the line's header id to its entry in that list; null when the
                        // header was filtered out.
                        Items.Update(x => x.SelectedTouchHeader = TouchHeaders.FirstOrDefault(b => b.Id == x.TouchHeaderId));
                        // The remove-image button shows only for images longer than 5 bytes.
                        // Shorter or null images get the placeholder on the next line, and exactly
                        // 5 bytes matches neither rule.
                        Items.Update(x => x.RemoveImageVisibility = x.Image?.Length > 5 ? Visibility.Visible : Visibility.Collapsed);
                        Items.Where(x => x.Image == null || x.Image.Length < 5).Update(x => x.Image = gf.GetByteFromBitmapImage(gf.GetEmptyImage()));
                        isChanging = false;
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("GetTouchItems", "TouchLineView", ex.Message);
                        // Cleared on failure as well, otherwise every later GetTouchItems call
                        // would only set reloadPending and never load.
                        isChanging = false;
                        new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                    }
                    // Runs one more load if a reload was requested while this fetch was in
                    // progress.
                    if (reloadPending)
                    {
                        reloadPending = false;
                        await GetTouchItems();
                    }
                });
            });
            thread.Start();
        }

        private async Task GetTouchHeaders()
        {
            try
            {
                TouchHeaders.Clear();
                // The synthetic "All" entry comes first at Id 0. Items use Skip(1) to drop it, and
                // ColumnQueueVisibility and dragging treat Id 0 as "no specific header".
                TouchHeaders.Add(new TouchHeaderModel { Id = 0, Name = "All" });
                // Requested with an empty search string; only headers with Id above 10 are copied,
                // keeping just Id and Name.
                var touchHeaders = await _getData.TouchHeaderSearchAsync("");
                foreach (var item in touchHeaders.Where(x => x.Id > 10))
                {
                    TouchHeaders.Add(new TouchHeaderModel { Id = item.Id, Name = item.Name });
                }

                // Selects "All" while isLoaded is still false, so this assignment shows the
                // queue-column state without fetching items.
                SelectedTouchHeader = TouchHeaders.FirstOrDefault();
                isLoaded = true;

            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetTouchHeaders", "TouchLineView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private async void BtnBrowsDynamicImage_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            using (var openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = GlobalInfo.DialogFilter,
                ValidateNames = true,
                Multiselect = false
            })
            {
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (button != null)
                    {
                        try
                        {
                            // CommandParameter carries the line id. If no loaded item has that id,
                            // item is null and reading TouchHeaderId throws into the catch below.
                            var id = int.Parse(button.CommandParameter.ToString());
                            var item = Items.FirstOrDefault(x => x.Id == id);
                            // The chosen file is resized and compressed to bytes with the helper's
                            // 500 and 100L arguments before upload.
                            var image = gf.GetByteImageResizeAndCompressImage(openFileDialog.FileName, 500, 100L);
                            // Sends only the id, the line's current header id and the new image;
                            // the other arguments are null.
                            await _updateData.TouchLineAsync(id, null, null, null, item.TouchHeaderId, image);
                            await GetTouchItems();
                            Messenger.UnregisterUserControl("SaleView");
                            GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
                        }
                        catch (Exception ex)
                        {
                            GlobalInfo.WriteLog("BtnBrowsDynamicImage_Click", "TouchLineView", ex.Message);
                            new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                        }
                    }
                }
            }

        }

        private async void BtnDeleteImage_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            if (button != null)
            {
                try
                {
                    var id = int.Parse(button.CommandParameter.ToString());
                    var item = Items.FirstOrDefault(x => x.Id == id);
                    // Same update call as the image upload, but with true in the fourth position,
                    // where the other calls pass null, and no image bytes.
                    await _updateData.TouchLineAsync(id, null, null, true, item.TouchHeaderId);
                    await GetTouchItems();
                    Messenger.UnregisterUserControl("SaleView");
                    GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("BtnDeleteImage_Click", "TouchLineView", ex.Message);
                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                }
            }

        }

        private void btnEditItem_Click(object sender, RoutedEventArgs e)
        {
            // The button's CommandParameter is sent as the "item" entry of a dictionary message,
            // followed by a separate "TabItemVareRegulering" string message.
            var barcode = (sender as Button).CommandParameter.ToString();
            Messenger.Send(new Dictionary<string, string> { { "item", barcode } });
            Messenger.Send("TabItemVareRegulering");
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                (sender as Image).ContextMenu.IsOpen = true;
                e.Handled = true;
            }
        }

        private void TextBlock_MouseMove(object sender, MouseEventArgs e)
        {
            // Dragging needs a specific header (Id 1 or more), the same condition under which the
            // queue column is visible.
            if (SelectedTouchHeader.Id < 1)
            {
                return;
            }
            if (sender is TextBlock textBlock && e.LeftButton == MouseButtonState.Pressed)
            {
                ItemTouchModel dataRowView = FindDataRowViewFor(textBlock);
                if (dataRowView != null)
                {
                    DragDrop.DoDragDrop(dgTouchItmes, dataRowView, DragDropEffects.Move);
                }
            }
        }

        private ItemTouchModel FindDataRowViewFor(TextBlock textBlock)
        {
            // Finds the row through the TextBlock's binding group owner; returns null when that
            // owner is not a DataGridRow.
            if (textBlock.BindingGroup.Owner is DataGridRow dataGridRow)
            {
                return dataGridRow.DataContext as ItemTouchModel;
            }
            return null;
        }

        private async void dgTouchItmes_Drop(object sender, DragEventArgs e)
        {
            try
            {
                var dataRowView = e.Data.GetData(typeof(ItemTouchModel)) as ItemTouchModel;
                // The drop target is whatever TextBlock lies under the pointer. Its non-blank text
                // is turned into an int by ReturnIntFromText and sent as the dragged line's new
                // queue value.
                if (dataRowView != null && dgTouchItmes.InputHitTest(e.GetPosition(dgTouchItmes)) is TextBlock textBlock && !string.IsNullOrWhiteSpace(textBlock.Text))
                {
                    await _updateData.TouchLineQueueAsync(dataRowView.Id, textBlock.Text.ReturnIntFromText());
                    await GetTouchItems();
                    Messenger.UnregisterUserControl("SaleView");
                    GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("dgTouchItmes_Drop", "TouchLineView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private async void ChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {
            try
            {

                if (sender is ItemTouchModel item)
                {
                    // Only these four properties mark the item as changed; BtnSave_Click writes
                    // back only items with IsChanged set.
                    switch (args.PropertyName)
                    {
                        case nameof(ItemTouchModel.Name):
                        case nameof(ItemTouchModel.Show):
                        case nameof(ItemTouchModel.SelectedTouchHeader):
                        case nameof(ItemTouchModel.Queue):
                            item.IsChanged = true;
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("ChildObjectValueChanged", "TouchLineView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        private async void BtnDeleteTouch_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                if (button != null)
                {
                    var id = int.Parse(button.CommandParameter.ToString());
                    // Deletes on the server by the id in CommandParameter, then reloads rather
                    // than removing the row locally.
                    await _deleteData.TouchLineByIdAsync(id);
                    await GetTouchItems();
                    Messenger.UnregisterUserControl("SaleView");
                    GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnDeleteTouch_Click", "TouchLineView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }


        private async void textBoxSearchItem_KeyDown(object sender, KeyEventArgs e)
        {
            // The Enter key forces a reload, which is the way to search for text starting with a
            // digit.
            if (e.Key == Key.Return)
            {
                await GetTouchItems();
            }
        }

        /// <summary>
        /// Remembers which color button opened the picker; ColorPickerControl_ColorSelected applies
        /// and saves the chosen color to that button and line.
        /// </summary>
        private Button currentButton;
        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            currentButton = sender as Button;
            gridCheckPrice.Visibility = Visibility.Visible;
            if (!string.IsNullOrEmpty(currentButton.Background?.ToString()))
            {
                // A solid brush's ToString gives "#AARRGGBB" text, which ColorConverter parses
                // back into the picker's starting color.
                ColorPickerControl.ColorPicker.Color = (Color)ColorConverter.ConvertFromString(currentButton.Background.ToString());
            }
            else
            {
                ColorPickerControl.ColorPicker.Color = Colors.Transparent;
            }
        }

        private async void ColorPickerControl_ColorSelected(object sender, RoutedEventArgs e)
        {
            gridCheckPrice.Visibility = Visibility.Collapsed;
            var color = ColorPickerControl.ColorPicker.Color.ToString();
            // Colors.Transparent prints as "#00FFFFFF"; picking it clears the color and stores an
            // empty string.
            if (color == "#00FFFFFF")
            {
                currentButton.Background = Brushes.Transparent;
                color = "";
            }
            else
            {
                currentButton.Background = (Brush)new BrushConverter().ConvertFromString(color);
            }

            var id = currentButton.CommandParameter.ToString().ReturnIntFromText();
            // The button's Tag selects which color is saved. With any other tag, only the
            // on-screen brush changes and the SaleView cache is still cleared.
            if (currentButton.Tag.ToString() == "backgroundColor")
            {
                await _updateData.TouchLine_BackgroundColorAsync(id, color);
            }
            else if(currentButton.Tag.ToString() == "textColor")
            {
                await _updateData.TouchLineTextColorAsync(id, color);
            }
            Messenger.UnregisterUserControl("SaleView");
            GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
        }

        private void btngCloseCheckPricePopUp_Click(object sender, RoutedEventArgs e)
        {
            gridCheckPrice.Visibility = Visibility.Collapsed;
        }

        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            await GetTouchItems();
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            // With a specific header selected, changed items are saved in ascending queue order,
            // and each save also writes the queue value. Under "All" only name, show and header
            // are saved.
            if (ColumnQueueVisibility == Visibility.Visible)
            {
                foreach (var item in Items.Where(X => X.IsChanged == true).OrderBy(x => x.Queue))
                {
                    try
                    {
                        await _updateData.TouchLineAsync(item.Id, item.Name, item.Show, null, item.TouchHeaderId);
                        await _updateData.TouchLineQueueAsync(item.Id, item.Queue);
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("BtnSave_Click", "TouchLineView", ex.Message);
                        new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                    }
                }
            }
            else
            {
                foreach (var item in Items.Where(X => X.IsChanged == true))
                {
                    try
                    {
                        await _updateData.TouchLineAsync(item.Id, item.Name, item.Show, null, item.TouchHeaderId);
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("BtnSave_Click", "TouchLineView", ex.Message);
                        new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                    }
                }
            }

            Messenger.UnregisterUserControl("SaleView");
            GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
            // IsChanged flags are not reset here; the reload replaces the items. Because
            // GetTouchItems returns before its fetch finishes, the progress dialog may close
            // before the list is refilled.
            await GetTouchItems();
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }
    }
}
