/*
 * A WPF user control that lists categories, filters them by search text, and lets the user create,
 * rename, activate or deactivate, delete and set or clear the image of a category through the
 * GetData, AddData, UpdateData and DeleteData objects. The control is its own binding source.
 * Edits made in a row reach the database through ChildObjectValueChanged, which is attached only
 * to the currently selected category. After each change it reloads the list through GetCategories,
 * which waits out a typing delay and merges overlapping requests using the isChanging and
 * reloadPending flags. Changes that alter categories also remove the ItemCreateView control from
 * Messenger and from GlobalInfo.UserControlsCache.
 */
using Dapper;
using Microsoft.Web.WebView2.Wpf;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.View.Groups
{
    /// <summary>
    /// Interaction logic for CategoryView.xaml
    /// </summary>
    public partial class CategoryView : UserControl, INotifyPropertyChanged
    {
        private readonly GetData _getData;
        private readonly AddData _addData;
        private readonly UpdateData _updateData;
        private readonly DeleteData _deleteData;
        private GlobalFunctions gf;
        private Dictionary<string, string> messageName;
        private TrulyObservableCollection<CategoryModel> categories;
        private CategoryModel selectedCategory;
        private CategoryModel newItem;
        private string searchText;
        /// <summary>
        /// isChanging is true while a reload is waiting or running. reloadPending records a reload
        /// request that arrives during that time, so one more load runs afterwards.
        /// </summary>
        private bool isChanging;
        private bool reloadPending;
        private string sucsessedSatus;
        private string errorSatus;


        public CategoryView()
        {
            InitializeComponent();
            _getData = new GetData();
            _addData = new AddData();
            _updateData = new UpdateData();
            _deleteData = new DeleteData();
            gf = new GlobalFunctions();
            messageName = new Dictionary<string, string>();
            // XAML bindings resolve against this control's own properties, such as Categories,
            // NewItem and the status strings.
            DataContext = this;
            categories = new TrulyObservableCollection<CategoryModel>();
            // This must start non-null, because the SelectedCategory setter only assigns when both
            // the current and the new value are non-null.
            selectedCategory = new CategoryModel();
           
            // The async lambda is fire-and-forget, so messageName is filled in some time after the
            // constructor has returned.
            Thread thLanguage = new(() =>
            {
                Dispatcher.Invoke(new Action(async () =>
                {
                    messageName = await Helper.Language.GetUserLanguage(this, "Groups");
                }));
            });
            thLanguage.Start();

            // This is not awaited, so the constructor goes on while the first load is still
            // pending.
            GetCategories();
            NewItem = new CategoryModel(); 
            newItem.Image= gf.GetByteFromBitmapImage(gf.GetEmptyImage()); ;
        }

        public TrulyObservableCollection<CategoryModel> Categories
        {
            get => categories;
            set
            {
                if (categories != value)
                {
                    categories = value;
                    RaisePropertyChanged("Categories");
                }
            }
        }

        public CategoryModel SelectedCategory
        {
            get => selectedCategory; set
            {
                // A null value is ignored and the previous selection stays. Moving the handler
                // from the old item to the new one means only the selected row's edits are saved.
                if (selectedCategory != null && value != null)
                {
                    selectedCategory.PropertyChanged -= ChildObjectValueChanged;
                    selectedCategory = value;
                    selectedCategory.PropertyChanged += ChildObjectValueChanged;
                    RaisePropertyChanged("SelectedCategory");
                }
            }
        }

        public CategoryModel NewItem { get => newItem; set { newItem = value; RaisePropertyChanged("NewItem"); } }
        /// <summary>
        /// Every change of the search text asks for a reload. The delay in GetCategories collapses
        /// fast typing into one query.
        /// </summary>
        public string SearchText { get => searchText; set { searchText = value; RaisePropertyChanged("SearchText"); GetCategories(); } }
        public string SucsessedSatus { get => sucsessedSatus; set { sucsessedSatus = value; RaisePropertyChanged("SucsessedSatus"); } }
        public string ErrorSatus { get => errorSatus; set { errorSatus = value; RaisePropertyChanged("ErrorSatus"); } }

        #region -- Get Data --
        /// <summary>
        /// Returns once the delay has passed and the worker thread has started, not when the data
        /// has loaded, so awaiting callers do not wait for the list. For example, if "a", "b" and
        /// "c" are typed quickly, "a" starts the delay. "b" and "c" only set reloadPending, which
        /// is cleared after the delay, so a single load runs with the text "abc".
        /// </summary>
        private async Task GetCategories()
        {
            if (isChanging)
            {
                reloadPending = true;
                return;
            }

            isChanging = true;
            await Task.Delay(GlobalInfo.KeyUpWaitingTime);
            // Requests made during the delay are dropped here, because the load below reads the
            // current SearchText anyway.
            reloadPending = false;
            Thread th = new(() =>
            {
                // Invoke returns when the lambda reaches its first await. The rest of the lambda
                // runs on the UI thread.
                Dispatcher.Invoke(new Action(async () =>
                {
                    try
                    {
                        var data = await _getData.CategoriesAsync(SearchText);

                        Categories.Clear();
                        // Newest categories, those with the highest Id, are listed first.
                        Categories.AddRange(data.OrderByDescending(x => x.Id));
                        // The remove-image button is decided before placeholders are put in below,
                        // so rows that show the empty placeholder do not offer removal.
                        Categories.Update(x =>

                        x.RemoveImageVisibility = x.Image?.Length > 5 ? Visibility.Visible : Visibility.Collapsed);

                        Categories.Where(x=>x.Image == null || x.Image.Length<5).Update(x =>
                        x.Image = gf.GetByteFromBitmapImage(gf.GetEmptyImage()));

                        // A category can only be deleted when no items refer to it.
                        Categories.Update(x => x.CanDelete = x.ItemCount == 0);
                       

                        isChanging = false;
                        // Closes the progress dialog that the calling handlers opened before they
                        // asked for a reload.
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    }
                    catch (Exception ex)
                    {
                        isChanging = false;
                        GlobalInfo.WriteLog("GetCategories", "CategoryView", ex.Message);
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                        ErrorSatus = ex.Message;
                    }
                    // Checked after both success and failure, so a request that arrived during the
                    // load is still honoured.
                    if (reloadPending)
                    {
                        reloadPending = false;
                        await GetCategories();
                    }
                }));
            });
            th.Start();
        }
        #endregion

        #region --Crud--

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            SucsessedSatus = string.Empty;
            ErrorSatus = string.Empty;

            // A blank or whitespace name silently cancels the save.
            if (string.IsNullOrWhiteSpace(NewItem.Name)) { return; } 

            byte[] image = null;

            // Visible is only set when the user has picked a file through BtnBrowse_Click with id
            // -1. Otherwise the category is stored without an image.
            if (NewItem.RemoveImageVisibility == Visibility.Visible)
                image = gf.GetByteFromPathAndResize(NewItem.ImagePath, 96, 96);

            var maxId = await gf.GetId("Category", "Id");

            // A zero id from gf.GetId is treated as a failure and stops the save.
            if (maxId == 0)
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                return;
            }

            var saveResult = await _addData.CategoryAsync(maxId, NewItem.Name, image);

            if (saveResult == 0) { ErrorSatus = "_Error, category was not created"; return; }

            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            // Sets the field directly so the SearchText setter does not start a second reload. The
            // change is then raised by hand so the search box clears.
            searchText = string.Empty;
            RaisePropertyChanged("SearchText");
           await GetCategories();
            Messenger.UnregisterUserControl("ItemCreateView");
            GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
            // Resets the form to a fresh item with the placeholder image.
            NewItem = new CategoryModel();
            NewItem.Image = gf.GetByteFromBitmapImage(gf.GetEmptyImage());
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            SucsessedSatus = string.Empty;
            ErrorSatus = string.Empty;

            try
            {
                if (btn != null)
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    // CommandParameter carries the category id. A non-numeric value throws here
                    // and is logged and shown by the catch below.
                    var id = int.Parse(btn.CommandParameter.ToString());
                    await _deleteData.CategoryAsync(id);

                    await GetCategories();
                    Messenger.UnregisterUserControl("ItemCreateView");
                    GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnDelete_Click", "CategoryView", ex.Message);
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
               new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        private async void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            using System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Filter = GlobalInfo.DialogFilter,
                ValidateNames = true,
                Multiselect = false
            };

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (btn != null)
                {
                    var id = int.Parse(btn.CommandParameter.ToString());

                    // An id of -1 means the new-category form. The picked file only updates the
                    // preview, and it is read again and stored when the user saves.
                    if (id == -1)
                    {
                        NewItem.ImagePath = openFileDialog.FileName;
                        NewItem.Image = gf.GetByteFromBitmapImage(gf.GetBitmapImageFromPath(openFileDialog.FileName, 96, 96));
                        NewItem.RemoveImageVisibility = Visibility.Visible;
                    }
                    else
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                        var obj = Categories.FirstOrDefault(x => x.Id == id);

                        // For an existing category the resized 96×96 image is written at once,
                        // followed by a reload.
                        byte[] image = gf.GetByteFromPathAndResize(openFileDialog.FileName, 96, 96);
                        _ = await _updateData.CategoryAsync(id, image: image);
                        await GetCategories();
                    }
                }
            }
        }

        private async void BtnDeleteImage_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            if (btn != null)
            {
                var id = int.Parse(btn.CommandParameter.ToString());

                // A negative id clears the new-item preview without touching the database.
                // Otherwise the stored image of that category is removed.
                if (id < 0)
                {
                    NewItem.Image = gf.GetByteFromBitmapImage(gf.GetEmptyImage());
                    NewItem.ImagePath = string.Empty;
                    NewItem.RemoveImageVisibility = Visibility.Collapsed;
                }
                else
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    _ = await _updateData.CategoryAsync(id, removeImage: true);
                    await GetCategories();
                }
            }
        }

        /// <summary>
        /// Fires only for SelectedCategory, because the setter moves this subscription. Only Name
        /// and IsActive changes are saved, and each change causes an update and a reload. Other
        /// properties, such as Image set during reloads, are ignored.
        /// </summary>
        private async void ChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Name")
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                _ = await _updateData.CategoryAsync(SelectedCategory.Id, name: SelectedCategory.Name);
                await GetCategories();
                Messenger.UnregisterUserControl("ItemCreateView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
            }
            else if (args.PropertyName == "IsActive")
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                _ = await _updateData.CategoryAsync(SelectedCategory.Id, isActive: SelectedCategory.IsActive);
                await GetCategories();
                Messenger.UnregisterUserControl("ItemCreateView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
            }
        }
        #endregion

        #region -- INotifyPropertyChanged Implementation --
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies XAML bindings. The name must match the property name exactly, or the bound
        /// control will not refresh.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
