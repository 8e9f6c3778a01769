/*
 * Lists product groups and lets the user create, rename, edit, delete and restyle them, saving
 * each change through the repository objects and then reloading the list. The constructor starts a
 * thread that hands work back to the dispatcher to apply user rights, load language strings and
 * run the first GetData. GetData waits before loading and uses the isChanging and reloadPending
 * flags so that searches and edits arriving together do not run overlapping loads. Edits on the
 * selected row arrive through ChildObjectValueChanged, which writes that one field. After saves,
 * deletes and several field edits, the cached ItemCreateView or SaleView is unregistered and
 * dropped, so it is rebuilt with the current groups when next opened.
 */
using Pos_dk.Enums;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using Pos_dk.View.HelperView;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Pos_dk.View.Groups
{
    /// <summary>
    /// Interaction logic for GroupView.xaml
    /// </summary>
    public partial class GroupView : UserControl, INotifyPropertyChanged
    {
        #region Properties
        readonly AddData _addData;
        readonly GetData _getData;
        readonly UpdateData _updateData;
        readonly DeleteData _deleteData;
        readonly GlobalFunctions gf;
        /// <summary>
        /// Replaced as a whole by the language lookup in GetDataAsync.
        /// </summary>
        Dictionary<string, string> messageName;

        TrulyObservableCollection<GroupModel> groups;
        /// <summary>
        /// The getter falls back to a fresh empty collection only while the backing field is null.
        /// The constructor fills that field, so normally the shared instance is returned. The
        /// setter notifies only when the reference changes.
        /// </summary>
        public TrulyObservableCollection<GroupModel> Groups { get { return groups ?? new TrulyObservableCollection<GroupModel>(); } set { if (groups != value) { groups = value; RaisePropertyChanged(nameof(Groups)); } } }

        GroupModel selectedGroup;
        /// <summary>
        /// Acts only when both the current and the new value are non-null. Assigning null is
        /// ignored and the old selection is kept. The constructor seeds a placeholder so the first
        /// real selection passes this check. The change handler moves to the new group, so only the
        /// selected row's edits are saved.
        /// </summary>
        public GroupModel SelectedGroup { get { return selectedGroup; } set { if (selectedGroup != null && value != null) { selectedGroup.PropertyChanged -= ChildObjectValueChanged; selectedGroup = value; selectedGroup.PropertyChanged += ChildObjectValueChanged; RaisePropertyChanged(nameof(SelectedGroup)); } } }

        private string searchText;
        /// <summary>
        /// Every assignment reloads, even the same text, and the reload is not awaited. GetData's
        /// delay and flags merge fast typing into few loads.
        /// </summary>
        public string SearchText { get { return searchText; } set { searchText = value; RaisePropertyChanged(nameof(SearchText)); GetData(); } }

        GroupModel newItem;
        public GroupModel NewItem { get { return newItem; } set { newItem = value; RaisePropertyChanged(nameof(NewItem)); } }

        /// <summary>
        /// isChanging is true while a load runs. reloadPending records a request made during the
        /// fetch, so one more load follows instead of overlapping.
        /// </summary>
        bool isChanging = false;
        bool reloadPending = false;
        /// <summary>
        /// The colour button last clicked. ColorPickerControl_ColorSelected reads its Tag and
        /// CommandParameter to decide what to save.
        /// </summary>
        Button currentButton;

        #endregion Properties

        #region Constructor
        public GroupView()
        {
            InitializeComponent();

            _addData = new AddData();
            _getData = new GetData();
            _updateData = new UpdateData();
            _deleteData = new DeleteData();
            gf = new GlobalFunctions();

            // Backing fields are set directly, so no change events fire before DataContext is
            // assigned. The new-item form starts with the empty placeholder image.
            newItem = new GroupModel();
            NewItem.Image = gf.GetByteFromBitmapImage(gf.GetEmptyImage());
            selectedGroup = new GroupModel();
            messageName = new Dictionary<string, string>();
            groups = new TrulyObservableCollection<GroupModel>();

            GetDataAsync();

            DataContext = this;
        }
        #endregion Constructor

        #region Methods
        void GetDataAsync()
        {
            // The thread only posts work to the dispatcher, so rights, language and loading all
            // run on the UI thread, which owns groupTabControl. Because the async lambda is cast
            // to Action, Invoke returns at its first await and the thread ends while loading goes
            // on.
            Thread thread = new Thread(() =>
            {
                this.Dispatcher.Invoke((Action)(async () =>
                {
                    gf.ApplyUserRightsToTabs(groupTabControl, SupportedMenus.Group);

                    messageName = await Helper.Language.GetUserLanguage(this, "Groups", "");
                    await GetData();
                }));
            });
            thread.Start();
        }
        private async Task GetData()
        {
            if (isChanging)
            {
                reloadPending = true;
                return;
            }
            isChanging = true;

            await Task.Delay(GlobalInfo.KeyUpWaitingTime);
            reloadPending = false;
            try
            {
                // The list is cleared before the fetch, so it shows empty until the new data
                // arrives.
                Groups.Clear();
                List<GroupModel> groups = await _getData.GroupsAsync(SearchText);
                // The group named "Offer" is never listed. Newest ids come first.
                Groups.AddRange(groups.Where(x => x.Name != "Offer").OrderByDescending(x => x.Id));
                // Visibility is computed before placeholders are filled in, so a group whose real
                // image is missing or tiny keeps its remove button hidden even after it gets the
                // placeholder.
                Groups.Update(x => x.RemoveImageVisibility = x.Image?.Length > 5 ? Visibility.Visible : Visibility.Collapsed);
                Groups.Where(x => x.Image == null || x.Image?.Length < 5).Update(x => x.Image = gf.GetByteFromBitmapImage(gf.GetEmptyImage()));

                // A group can be deleted only when it has no items.
                Groups.Update(x => x.CanDelete = x.ItemCount == 0);

                // isChanging is reset in both paths, so a failed load does not block later ones.
                isChanging = false;
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetData", "GroupView", ex.Message);
                isChanging = false;
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                ErrorSatus.Text = ex.Message;
            }
            // The follow-up load reads the SearchText current at that moment.
            if (reloadPending)
            {
                reloadPending = false;
                await GetData();
            }
        }

        /// <summary>
        /// A blank name returns before the progress dialog opens. The image is re-read from
        /// ImagePath and sized with 500. With no path, the group is saved without an image.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(NewItem.Name)) return;
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

                byte[] image = null;
                if (!string.IsNullOrWhiteSpace(NewItem.ImagePath)) image = gf.GetByteImageResizeAndCompressImage(NewItem.ImagePath, 500);

                // An id of 0 means no new id was obtained, and the save stops there.
                int id = await gf.GetId("VareGruppe", "Id");
                if (id == 0)
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    return;
                }
                await _addData.VareGruppeAsync(id, NewItem.Name, NewItem.Name, false, false, image);

                // The backing field is set so the SearchText setter does not start a second
                // reload. The event is raised by hand so the search box clears.
                searchText = string.Empty;
                RaisePropertyChanged(nameof(SearchText));
                await GetData();

                Messenger.UnregisterUserControl("ItemCreateView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));

                // Resets the form to an empty group with the placeholder image and the remove
                // button hidden.
                NewItem = new GroupModel();
                NewItem.Image = gf.GetByteFromBitmapImage(gf.GetEmptyImage());
                NewItem.RemoveImageVisibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnSave_Click", "GroupView", ex.Message);
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                ErrorSatus.Text = ex.Message;
            }
        }
        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = (Button)sender;
                if (button != null)
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    // CommandParameter carries the group id. A value that is not numeric throws
                    // and is reported in ErrorSatus.
                    int id = int.Parse(button.CommandParameter.ToString());
                    await _deleteData.VareGruppeAsync(id);
                    await GetData();

                    Messenger.UnregisterUserControl("ItemCreateView");
                    GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnDelete_Click", "GroupView", ex.Message);
                ErrorSatus.Text = ex.Message;
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
        }
        private async void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            using (System.Windows.Forms.OpenFileDialog opf = new System.Windows.Forms.OpenFileDialog { Filter = GlobalInfo.DialogFilter, ValidateNames = true, Multiselect = false })
            {
                if (opf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (button != null)
                    {
                        int id = int.Parse(button.CommandParameter.ToString());
                        // -1 marks the new-item form. The picture is only previewed, and its path
                        // is kept for BtnSave_Click to resize again on save. Any other id updates
                        // that group's image at once and reloads.
                        if (id == -1)
                        {
                            BitmapImage bitmapImg = gf.GetBitmapImageResizeAndCompressImage(opf.FileName, 500);
                            NewItem.Image = gf.GetByteFromBitmapImage(bitmapImg);
                            NewItem.ImagePath = opf.FileName;
                            NewItem.RemoveImageVisibility = Visibility.Visible;
                        }
                        else
                        {
                            byte[] itemPicture = gf.GetByteImageResizeAndCompressImage(opf.FileName, 500);
                            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                            await _updateData.GroupAsync(id, null, null, null, null, null, image: itemPicture);
                            await GetData();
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
                int id = int.Parse(button.CommandParameter.ToString());
                // Same -1 convention: the form image reverts to the placeholder, while an existing
                // group is saved with removeImage set.
                if (id == -1)
                {
                    NewItem.Image = gf.GetByteFromBitmapImage(gf.GetEmptyImage());
                    NewItem.ImagePath = string.Empty;
                    NewItem.RemoveImageVisibility = Visibility.Collapsed;
                }
                else
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    await _updateData.GroupAsync(id, null, null, null, null, removeImage: true);
                    await GetData();
                }
            }
        }
        /// <summary>
        /// Each listed property sends only its own field for the selected group. ShowSubMenu also
        /// resends IsActive. A GroupMiniAge change reloads but leaves the ItemCreateView cache in
        /// place. Other property names are ignored.
        /// </summary>
        private async void ChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Name")
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                await _updateData.GroupAsync(SelectedGroup.Id, name: SelectedGroup.Name);
                await GetData();
                Messenger.UnregisterUserControl("ItemCreateView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
            }
            else if (args.PropertyName == "Description")
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                await _updateData.GroupAsync(SelectedGroup.Id, description: SelectedGroup.Description);
                await GetData();
                Messenger.UnregisterUserControl("ItemCreateView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
            }
            else if (args.PropertyName == "IsActive")
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                await _updateData.GroupAsync(SelectedGroup.Id, isActive: SelectedGroup.IsActive);
                await GetData();
                Messenger.UnregisterUserControl("ItemCreateView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
            }
            else if (args.PropertyName == "ShowSubMenu")
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                await _updateData.GroupAsync(SelectedGroup.Id, isActive: SelectedGroup.IsActive, showSubMenu: SelectedGroup.ShowSubMenu);
                await GetData();
                Messenger.UnregisterUserControl("ItemCreateView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
            }
            else if (args.PropertyName == "GroupMiniAge")
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                await _updateData.GroupAsync(SelectedGroup.Id, groupMiniAge: SelectedGroup.GroupMiniAge);
                await GetData();               
            }
        }
        #endregion Methods

        #region UI Events
        public event PropertyChangedEventHandler PropertyChanged;
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private void TopGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+L, with either Ctrl key, opens the language editor for the "Groups" strings of
            // this view.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.L)
                {
                    LanguageView languageView = new LanguageView("Groups", "GroupView");
                    languageView.Show();
                }
            }
        }
        /// <summary>
        /// A left click on a cell of this kind deletes the group whose id is in the cell's Tag at
        /// once, then reloads and drops the cached ItemCreateView.
        /// </summary>
        private async void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                DataGridCell dataGridCell = sender as DataGridCell;
                if (dataGridCell != null)
                {
                    int id = int.Parse(dataGridCell.Tag.ToString());
                    await _deleteData.VareGruppeAsync(id);
                    await GetData();

                    Messenger.UnregisterUserControl("ItemCreateView");
                    GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("DataGridCell_PreviewMouseLeftButtonDown", "GroupView", ex.Message);
            }
        }

        /// <summary>
        /// Shows the picker popup preset to the clicked button's background. A brush's string form,
        /// such as "#FFFF0000", parses back to a Color. A null background gives Transparent.
        /// </summary>
        private void ColorButton_Click(object sender, RoutedEventArgs e)
        {
            currentButton = sender as Button;
            gridCheckPrice.Visibility = Visibility.Visible;
            if (!string.IsNullOrEmpty(currentButton.Background?.ToString()))
            {
                object value = ColorConverter.ConvertFromString(currentButton.Background.ToString());
                ColorPickerControl.ColorPicker.Color = (Color)value;
            }
            else
            {
                ColorPickerControl.ColorPicker.Color = Colors.Transparent;
            }
        }
        private async void ColorPickerControl_ColorSelected(object sender, RoutedEventArgs e)
        {
            gridCheckPrice.Visibility = Visibility.Hidden;
            string colorType = ColorPickerControl.ColorPicker.Color.ToString();
            // Colors.Transparent prints as "#00FFFFFF". It is stored as an empty string, meaning
            // no colour, and shown as a transparent background.
            if (colorType == "#00FFFFFF")
            {
                currentButton.Background = Brushes.Transparent;
                colorType = "";
            }
            else
            {
                currentButton.Background = (Brush)new BrushConverter().ConvertFromString(colorType);
            }
            int id = TryParse.ReturnIntFromText(currentButton.CommandParameter.ToString());
            // Only buttons tagged "groupMiniAgeColor" save the colour. The SaleView cache is
            // dropped whatever the tag.
            if (currentButton.Tag.ToString() == "groupMiniAgeColor")
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                await _updateData.GroupAsync(id, groupMiniAgeColor: colorType);
                await GetData();
            }

            Messenger.UnregisterUserControl("SaleView");
            GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("SaleView"));
        }
        /// <summary>
        /// Hides the picker without saving the colour.
        /// </summary>
        private void btngCloseCheckPricePopUp_Click(object sender, RoutedEventArgs e)
        {
            gridCheckPrice.Visibility = Visibility.Hidden;
        }
        #endregion UI Events
    }
}
