/*
 * Lists, searches and edits touch headers in a WPF grid, writing each change to the database at
 * once through the repository classes. Reads go through GetTouchHeaders, a debounced reload that
 * refills the bound TouchHeaders collection on the UI dispatcher and works out each row's image,
 * remove-image and delete flags. The button, drag-drop, row-edit and color handlers each write one
 * change, and all but the color handler then call GetTouchHeaders. Every handler that writes to
 * the database also evicts cached SaleView controls, and some also evict ItemCreateView. All
 * reloads share the isChanging and reloadPending fields, and the currentButton field carries the
 * clicked color button from ColorButton_Click to ColorPickerControl_ColorSelected.
 */
using MaterialDesignThemes.Wpf;
using Dapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;

namespace Pos_dk.View.Groups {
    /// <summary>
    /// Interaction logic for TouchHeaderView.xaml
    /// </summary>
    public partial class TouchHeaderView : UserControl, INotifyPropertyChanged {
        #region FIELDS
        private AddData _addData = null;
        private GetData _getData = null;
        private UpdateData _updateData = null;
        private DeleteData _deleteData = null;
        private readonly GlobalFunctions gf;
        /// <summary>
        /// Filled by GetDataAsync with the user's language texts for "Groups", replacing this empty
        /// dictionary.
        /// </summary>
        private Dictionary<string, string> messageName = new Dictionary<string, string>();
        #endregion FIELDS


        #region PROPERTIES
        private TouchHeaderModel newItem;
        private string searchText;
        private TouchHeaderModel selectedTouchHeader;
        private TrulyObservableCollection<TouchHeaderModel> touchHeaders;
        /// <summary>
        /// isChanging is true while a reload is waiting out its delay or refilling the list.
        /// reloadPending records that another reload was asked for in the meantime, so
        /// GetTouchHeaders runs once more when the current pass ends.
        /// </summary>
        private Boolean isChanging = false;
        private bool reloadPending;
        private string sucsessedSatus;
        private string errorSatus;

        #endregion PROPERTIES
        public TouchHeaderView() {
            InitializeComponent();
            _addData = new AddData();
            _getData = new GetData();
            _updateData = new UpdateData();
            _deleteData = new DeleteData();
            gf = new GlobalFunctions();
            TouchHeaders = new TrulyObservableCollection<TouchHeaderModel>();
            touchHeaders = new TrulyObservableCollection<TouchHeaderModel>();
            // The placeholder image lets the new-item row show a picture before the user picks a
            // file.
            NewItem = new TouchHeaderModel();
            NewItem.Image = gf.GetByteFromBitmapImage(gf.GetEmptyImage());
            selectedTouchHeader = new TouchHeaderModel();
            // Starts loading the language texts and the first list. The work is queued onto the
            // dispatcher from another thread, so the constructor goes on and sets DataContext
            // without waiting.
            GetDataAsync();
            DataContext = this;
        }


        public string SearchText {
            get {
                return searchText;
            }
            // Every change, keystrokes included, asks for a reload. GetTouchHeaders debounces
            // these, so a burst of typing ends in few searches.
            set {
                searchText = value;
                RaisePropertyChanged(nameof(SearchText));
                _ = GetTouchHeaders();
            }
        }
        public TouchHeaderModel NewItem {
            get {
                return newItem;
            }
            set {
                newItem = value;
                RaisePropertyChanged(nameof(NewItem));
            }
        }
        public TouchHeaderModel SelectedTouchHeader {
            get {
                return selectedTouchHeader;
            }
            // A null value is ignored. Otherwise the change handler moves from the old row to the
            // new one, so only edits in the selected row reach ChildObjectValueChanged.
            set {
                if (selectedTouchHeader != null && value != null) {
                    selectedTouchHeader.PropertyChanged -= ChildObjectValueChanged;

                    selectedTouchHeader = value;
                    selectedTouchHeader.PropertyChanged += ChildObjectValueChanged;
                    RaisePropertyChanged("SelectedItem");
                }
            }
        }
        public TrulyObservableCollection<TouchHeaderModel> TouchHeaders {
            get {
                return touchHeaders;
            }
            set {
                touchHeaders = value;
                RaisePropertyChanged(nameof(TouchHeaders));
            }
        }

        public string SucsessedSatus {
            get {
                return sucsessedSatus;
            }
            set {
                sucsessedSatus = value;
                RaisePropertyChanged(nameof(SucsessedSatus));
            }
        }
        public string ErrorSatus {
            get {
                return errorSatus;
            }
            set {
                errorSatus = value;
                RaisePropertyChanged(nameof(ErrorSatus));
            }
        }

        #region METHODS
        /// <summary>
        /// Despite the name, this returns at once. A new thread hands an async action to the
        /// dispatcher, which loads the texts and then the list on the UI thread.
        /// </summary>
        private void GetDataAsync() {
            Thread thr = new Thread(new ThreadStart(()
                => this.Dispatcher.Invoke(new Action(async () => {
                    messageName = await Pos_dk.Helper.Language.GetUserLanguage(this, "Groups");
                    await GetTouchHeaders();
                }))));
            thr.Start();
        }

        /// <summary>
        /// The returned task completes once the worker thread has started, not when the list is
        /// refilled, so callers that await it do not wait for the new rows.
        /// </summary>
        private async Task GetTouchHeaders() {
            // A call made during a reload only sets the pending flag. The reload that is running
            // picks the flag up when it finishes.
            if(isChanging) {
                reloadPending = true;
                return;
            }
            isChanging = true;
            // Calls made during this wait set reloadPending, but the next line clears it again. A
            // burst of calls is therefore served by this single run, which reads SearchText only
            // after the wait.
            await Task.Delay(GlobalInfo.KeyUpWaitingTime);
            reloadPending = false;
            Thread thr = new Thread(new ThreadStart(()
            => this.Dispatcher.Invoke(new Action(async () => {
                try {
                    // Runs on the UI thread through Dispatcher.Invoke, because TouchHeaders is
                    // bound to the grid.
                    TouchHeaders.Clear();
                    List<TouchHeaderModel> _touchHeaders = await _getData.TouchHeaderSearchAsync(SearchText);
                    TouchHeaders.AddRange(_touchHeaders);

                    // The remove-image button is shown before placeholders are put in. That way
                    // the placeholder bytes set on the next line never count as a real picture. A
                    // row whose image is exactly 5 bytes long gets neither the button nor a
                    // placeholder.
                    TouchHeaders.Update(x => x.RemoveImageVisibility = x.Image?.Length > 5 ? Visibility.Visible : Visibility.Collapsed);
                    TouchHeaders.Where(x => x.Image == null || x.Image.Length < 5).Update(x => x.Image = gf.GetByteFromBitmapImage(gf.GetEmptyImage()));
                    // Only headers with no items can be deleted. For example, ItemCount 3 gives
                    // CanDelete false.
                    TouchHeaders.Update(x => x.CanDelete = x.ItemCount == 0);
                    isChanging = false;
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                }
                catch(Exception ex) {
                    GlobalInfo.WriteLog("GetTouchHeaders", this.GetType().Name, ex.Message);
                    ErrorSatus = ex.Message;
                    isChanging = false;
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                }
                // Set when GetTouchHeaders was called while this pass ran. It is cleared first so
                // the nested call starts a fresh pass and is not queued behind itself.
                if(reloadPending) {
                    reloadPending = false;
                    await GetTouchHeaders();
                }
            }))));
            thr.Start();
        }

        private async void BtnBrowse_Click(object sender, RoutedEventArgs e) {
            Button btn = (Button)sender;
            using(System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog { Filter = GlobalInfo.DialogFilter, ValidateNames = true, Multiselect = false }) {
                if(openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                    if(btn != null) {
                        // The parameter -1 marks the new-item row. Any other value is the Id of an
                        // existing header.
                        int id = int.Parse(btn.CommandParameter.ToString());
                        if(id == -1) {
                            // For a new item only a 96x96 preview and the file path are kept.
                            // BtnSave_Click reads the file again from ImagePath when saving.
                            NewItem.Image = gf.GetByteFromBitmapImage(gf.GetBitmapImageFromPath(openFileDialog.FileName, 96, 96));
                            NewItem.ImagePath = openFileDialog.FileName;
                            NewItem.RemoveImageVisibility = Visibility.Visible;
                        }
                        else {
                            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                            // For an existing header the resized image is written at once, and
                            // only the image argument is passed.
                            await _updateData.TouchHeaderAsync(id, image: gf.GetByteFromPathAndResize(openFileDialog.FileName, 96, 96));
                            await GetTouchHeaders();
                            // The sale screen shows touch headers, so its registered and cached
                            // instances are dropped after a change.
                            Messenger.UnregisterUserControl("SaleView");
                            GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
                        }
                    }
                }
            }
        }

        private async void BtnDeleteImage_Click(object sender, RoutedEventArgs e) {
            Button _btnDeleteImage = (Button)sender;
            if(_btnDeleteImage != null) {
                int _id = int.Parse(_btnDeleteImage.CommandParameter.ToString());
                // For the new-item row, only the local preview is reset and nothing is written. An
                // existing header has its image removed in the database.
                if(_id == -1) {
                    NewItem.Image = gf.GetByteFromBitmapImage(gf.GetEmptyImage());
                    NewItem.ImagePath = string.Empty;
                    NewItem.RemoveImageVisibility = Visibility.Collapsed;
                }
                else {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    await _updateData.TouchHeaderAsync(_id, removeImage: true);
                    await GetTouchHeaders();
                    Messenger.UnregisterUserControl("SaleView");
                    GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
                }
            }
        }

        /// <summary>
        /// Dragging a cell's TextBlock with the left button held starts a move. The drag data is
        /// the row's TouchHeaderModel, which dgTouchItmes_Drop reads back by type.
        /// </summary>
        private void TextBlock_MouseMove(object sender, MouseEventArgs e) {
            var tb = sender as TextBlock;
            if(tb != null && e.LeftButton == MouseButtonState.Pressed) {
                var row = FindDataRowViewFor(tb);
                if(row != null) {
                    DragDrop.DoDragDrop(DataGridTouchHeaders, row, DragDropEffects.Move);
                }
            }
        }

        private TouchHeaderModel FindDataRowViewFor(TextBlock textBlock) {
            // Gets the row through the TextBlock's BindingGroup owner. Returns null when that
            // owner is not a DataGridRow or the row's DataContext is not a TouchHeaderModel.
            var row = textBlock.BindingGroup.Owner as DataGridRow;
            if(row != null) {
                return row.DataContext as TouchHeaderModel;
            }
            return null;
        }

        private async void dgTouchItmes_Drop(object sender, DragEventArgs e) {
            try {
                var _touchHeader = e.Data.GetData(typeof(TouchHeaderModel)) as TouchHeaderModel;
                // The drop target is the TextBlock under the cursor. The number read from its text
                // by ReturnIntFromText becomes the dragged header's new queue position, so
                // dropping onto text without a number has no clear meaning here.
                var target = DataGridTouchHeaders.InputHitTest(e.GetPosition(DataGridTouchHeaders)) as TextBlock;
                if(_touchHeader != null && target != null) {
                    if(!string.IsNullOrWhiteSpace(target.Text)) {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                        await _updateData.TouchHeaderQueueAsync(_touchHeader.Id, target.Text.ReturnIntFromText());
                        await GetTouchHeaders();
                        Messenger.UnregisterUserControl("SaleView");
                        GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
                    }
                }
            }
            catch(Exception ex) {
                GlobalInfo.WriteLog("dgTouchItmes_Drop", this.GetType().Name, ex.Message);
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Each of the three watched properties is saved on its own with a single named argument,
        /// then the list is reloaded. Edits to any other property are not saved here.
        /// </summary>
        async void ChildObjectValueChanged(object sender, PropertyChangedEventArgs args) {
            if(args.PropertyName == "Name") {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                await _updateData.TouchHeaderAsync(id: SelectedTouchHeader.Id, name: SelectedTouchHeader.Name);
                await GetTouchHeaders();
                Messenger.UnregisterUserControl("ItemCreateView");
                Messenger.UnregisterUserControl("SaleView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
            }
            else if(args.PropertyName == "Show") {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                await _updateData.TouchHeaderAsync(id: SelectedTouchHeader.Id, isVisible: SelectedTouchHeader.Show);
                await GetTouchHeaders();
                Messenger.UnregisterUserControl("ItemCreateView");
                Messenger.UnregisterUserControl("SaleView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
            }
            else if(args.PropertyName == "IsScaleView") {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                await _updateData.TouchHeaderAsync(id: SelectedTouchHeader.Id, isScaleView: SelectedTouchHeader.IsScaleView);
                await GetTouchHeaders();
                Messenger.UnregisterUserControl("ItemCreateView");
                Messenger.UnregisterUserControl("SaleView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
            }
        }

        void RaisePropertyChanged(string propertyName) {
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private async void BtnSave_Click(object sender, RoutedEventArgs e) {
            // Nothing happens while the name is null or blank.
            if(!string.IsNullOrWhiteSpace(NewItem?.Name)) {
                try {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    byte[] _image = null;
                    // The remove-image button is visible only after a file was picked, so only
                    // then is the image read from ImagePath and resized.
                    if(NewItem.RemoveImageVisibility == Visibility.Visible) {
                        _image = gf.GetByteFromPathAndResize(NewItem.ImagePath, 96, 96);
                    }
                    int getId = await gf.GetId("TouchHeader", "Id");
                    // GetId is asked again while it returns 1 to 10, so new headers never get
                    // those Ids. For example, 7 leads to another call, and 12 is used.
                    while(getId > 0 && getId < 11) {
                        getId = await gf.GetId("TouchHeader", "Id");
                    }
                    // A result of 0 ends the save without writing, and only closes the progress
                    // dialog.
                    if(getId == 0) {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                        return;
                    }

                    await _addData.TouchHeaderAsync(getId, NewItem.Name, _image);
                    await GetTouchHeaders();

                    Messenger.UnregisterUserControl("ItemCreateView");
                    Messenger.UnregisterUserControl("SaleView");
                    GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
                    GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));

                    // Clearing SearchText also runs the setter's reload, which the isChanging
                    // guard merges with or queues after the reload just started.
                    SearchText = string.Empty;
                    NewItem = new TouchHeaderModel();
                    NewItem.Image = gf.GetByteFromBitmapImage(gf.GetEmptyImage());
                    NewItem.RemoveImageVisibility = Visibility.Collapsed;
                }
                catch(Exception ex) {
                    GlobalInfo.WriteLog("BtnSave_Click", this.GetType().Name, ex.Message);
                    ErrorSatus = ex.Message;
                }
            }
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e) {
            try {
                
                Button btn = (Button)sender;
                if(btn != null) {

                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

                    // The button's CommandParameter holds the Id of the header to delete.
                    int _deleteTouchHeaderId = int.Parse(btn.CommandParameter.ToString());
                    await _deleteData.TouchHeaderAsync(_deleteTouchHeaderId);
                    await GetTouchHeaders();

                    Messenger.UnregisterUserControl("ItemCreateView");
                    Messenger.UnregisterUserControl("SaleView");
                    GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
                    GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
                }
            }
            catch(Exception ex) {
                GlobalInfo.WriteLog("BtnDelete_Click", this.GetType().Name, ex.Message);
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        #endregion METHODS

        #region ColorPicker 
        /// <summary>
        /// Set by ColorButton_Click and read by ColorPickerControl_ColorSelected, so a color button
        /// has to be clicked before a color is picked.
        /// </summary>
        private System.Windows.Controls.Button currentButton;
        private void ColorButton_Click(object sender, RoutedEventArgs e) {
            currentButton = sender as System.Windows.Controls.Button;
            gridCheckPrice.Visibility = Visibility.Visible;


            // The button's current brush is parsed back from its text form to start the picker on
            // that color. With no background the picker starts on Transparent.
            if(!string.IsNullOrEmpty(currentButton.Background?.ToString())) {
                ColorPickerControl.ColorPicker.Color = (System.Windows.Media.Color)(System.Windows.Media.ColorConverter.ConvertFromString(currentButton.Background.ToString()));
            }
            else {
                ColorPickerControl.ColorPicker.Color = System.Windows.Media.Colors.Transparent;
            }
        }

        private async void ColorPickerControl_ColorSelected(object sender, RoutedEventArgs e) {
            gridCheckPrice.Visibility = Visibility.Hidden;

            var hex = ColorPickerControl.ColorPicker.Color.ToString();
            int id = currentButton.CommandParameter.ToString().ReturnIntFromText();

            // WPF writes Colors.Transparent as #00FFFFFF. Transparent is saved as an empty string
            // and not as that hex value.
            if(hex == "#00FFFFFF") {
                currentButton.Background = System.Windows.Media.Brushes.Transparent;
                hex = "";
            }
            else {
                System.Windows.Media.BrushConverter converter = new BrushConverter();
                currentButton.Background = (System.Windows.Media.Brush)converter.ConvertFromString(hex);
            }
            // The button's Tag decides which column is written. Any other tag changes only the
            // button's look, although the sale screen is still evicted.
            if(currentButton.Tag.ToString() == "backgroundColor") {
                await _updateData.TouchHeaderAsync(id, backgroundColor: hex);


            }
            else if(currentButton.Tag.ToString() == "textColor") {
                await _updateData.TouchHeaderAsync(id, textColor: hex);
            }
            Messenger.UnregisterUserControl("SaleView");
            GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
        }
        /// <summary>
        /// Hides the picker panel without saving a color.
        /// </summary>
        private void btngCloseCheckPricePopUp_Click(object sender, RoutedEventArgs e) {
            gridCheckPrice.Visibility = Visibility.Hidden;
        }
        #endregion
    }
}
