/*
 * A WPF control that lists producers and lets the user add one with an optional image, rename one,
 * switch it active or inactive, change or remove its image, and delete it. It is its own
 * DataContext. The constructor starts a thread that hands work back to the dispatcher to load the
 * language strings and then the list. Edits go to the repository objects and are followed by a
 * full reload through GetProducents, which waits briefly and merges reload requests that overlap,
 * using isChanging and reloadPending. Edits to the selected row are saved through its
 * PropertyChanged event, and after changes that affect items the cached item-creation view is
 * dropped.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Pos_dk.View.Groups
{
    public partial class ProducerView : UserControl, INotifyPropertyChanged
    {
        private GetData _getData;
        private AddData _addData;
        private DeleteData _deleteData;
        private UpdateData _updateData;
        private GlobalFunctions gf;

        /// <summary>
        /// Replaced by the result of the language lookup for the "Groups" section in GetDataAsync.
        /// </summary>
        private Dictionary<string, string> messageName;

        /// <summary>
        /// Cleared and refilled on every reload rather than replaced, so the bound list keeps the
        /// same instance.
        /// </summary>
        private TrulyObservableCollection<ProducerModel> producents;
        private ProducerModel selectedProducent;
        private ProducerModel newItem;
        private string searchText;

        /// <summary>
        /// isChanging is true while a reload runs; reloadPending records that another reload was
        /// asked for meanwhile, so exactly one more runs afterwards.
        /// </summary>
        private bool isChanging;
        private bool reloadPending;

        public ProducerView()
        {
            InitializeComponent();
            _getData = new GetData();
            _addData = new AddData();
            _deleteData = new DeleteData();
            _updateData = new UpdateData();
            gf = new GlobalFunctions();
            newItem = new ProducerModel();
            // The new-item form starts with placeholder image bytes so its preview is never empty
            // before a file is chosen.
            NewItem.Image = gf.GetByteFromBitmapImage(gf.GetEmptyImage());

            messageName = new Dictionary<string, string>();

            producents = new TrulyObservableCollection<ProducerModel>();
            // A non-null start value is required because the SelectedProducent setter ignores
            // every assignment while the current value is null.
            selectedProducent = new ProducerModel();
            // The worker thread's Dispatcher.Invoke has to wait for the UI thread, so the load
            // runs on the UI thread after the constructor has returned.
            GetDataAsync();
            this.DataContext = this;
        }

        public TrulyObservableCollection<ProducerModel> Producents
        {
            get { return producents; }
            set
            {
                if (producents != value)
                {
                    producents = value;
                    RaisePropertyChanged("Producents");
                }
            }
        }

        public ProducerModel SelectedProducent
        {
            get { return selectedProducent; }
            set
            {
                // Null values are ignored. The change handler moves from the old object to the new
                // one, so only the currently selected producer's edits trigger saves.
                if (selectedProducent != value && selectedProducent != null && value != null)
                {
                    selectedProducent.PropertyChanged -= new PropertyChangedEventHandler(ChildObjectValueChanged);
                    selectedProducent = value;
                    selectedProducent.PropertyChanged += new PropertyChangedEventHandler(ChildObjectValueChanged);
                    RaisePropertyChanged("SelectedProducent");
                }
            }
        }

        public ProducerModel NewItem
        {
            get { return newItem; }
            set
            {
                if (newItem != value)
                {
                    newItem = value;
                    RaisePropertyChanged("NewItem");
                }
            }
        }

        public string SearchText
        {
            get { return searchText; }
            set
            {
                // Every assignment reloads, even with an unchanged value. The task is not awaited,
                // and errors are handled inside GetProducents itself.
                searchText = value;
                RaisePropertyChanged("SearchText");
                GetProducents();
            }
        }

        private void GetDataAsync()
        {
            // The async lambda returns to the thread at its first await, so the thread ends
            // quickly while loading goes on in dispatcher continuations.
            Thread t = new Thread(() =>
            {
                Dispatcher.Invoke(async () =>
                {
                    messageName = await Helper.Language.GetUserLanguage(this, "Groups");
                    await GetProducents();
                });
            });
            t.Start();
        }

        private async Task GetProducents()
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
                Producents.Clear();

                // Clearing comes before the query, so the list is empty while the query runs.
                var list = await _getData.ProducersAsync(SearchText);
                Producents.AddRange(list);
                // Visibility is computed before placeholders are filled in below; otherwise the
                // remove button would be judged against placeholder bytes instead of the stored
                // image.
                Producents.Update(x => x.RemoveImageVisibility = (x.Image != null && x.Image.Length > 5) ? Visibility.Visible : Visibility.Collapsed);
                Producents.Where(x => x.Image == null || x.Image.Length < 5).Update(x => x.Image = gf.GetByteFromBitmapImage(gf.GetEmptyImage()));
                // A producer is marked deletable only when ItemCount is zero.
                Producents.Update(x => x.CanDelete = (x.ItemCount == 0));
                isChanging = false;
                // Closes the progress dialog that the save, update and delete handlers open before
                // their calls.
                this.dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetProducents", "ProducerView", ex.Message);
                this.dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                ErrorSatus.Text = ex.Message;
            }
            finally
            {
                isChanging = false;
            }
            // Runs after finally has cleared isChanging, so the recursive call is not itself
            // turned into a pending request.
            if (reloadPending)
            {
                reloadPending = false;
                await GetProducents();
            }
        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;
            // An empty name does nothing and shows no message.
            if (string.IsNullOrEmpty(NewItem.Name)) return;
            try
            {
                this.dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

                byte[] image = null;

                // A visible remove button on the new item means a file was chosen in
                // BtnBrowse_Click. The file is read again from ImagePath at 96×96 rather than
                // using the 500-pixel preview bytes.
                if (NewItem.RemoveImageVisibility == Visibility.Visible)
                {
                    image = gf.GetByteFromPathAndResize(NewItem.ImagePath, 96, 96);
                }

                // An id of 0 from GetId counts as failure, and the method closes the dialog
                // without a message.
                int id = await gf.GetId("Producent", "Id");
                if (id == 0)
                {
                    this.dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    return;
                }
                int res = await _addData.ProducerAsync(id, NewItem.Name, image);
                // The form is reset whether or not the insert succeeded.
                NewItem = new ProducerModel();
                NewItem.Image = gf.GetByteFromBitmapImage(gf.GetEmptyImage());
                NewItem.RemoveImageVisibility = Visibility.Collapsed;

                if (res == 0)
                {
                    this.dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    ErrorSatus.Text = "_Error";
                }
                else
                {
                    // Sets the field directly so the SearchText setter does not start a second,
                    // unawaited reload alongside the awaited one below.
                    searchText = string.Empty;
                    RaisePropertyChanged("SearchText");
                    await GetProducents();
                    // Producers changed, so the item-creation view is unregistered and dropped
                    // from the control cache.
                    Messenger.UnregisterUserControl("ItemCreateView");
                    GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnSave_Click", "ProducerView", ex.Message);
                this.dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                ErrorSatus.Text = ex.Message;
            }
        }

        private async void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            ErrorSatus.Text = string.Empty;
            SucsessedSatus.Text = string.Empty;
            // CommandParameter holds the producer id; -1 means the new-item form.
            Button btn = (Button)sender;

            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Filter = GlobalInfo.DialogFilter;
            dialog.ValidateNames = true;
            dialog.Multiselect = false;

            // The using block disposes the WinForms dialog after use.
            using (System.Windows.Forms.OpenFileDialog openFileDialog = dialog)
            {
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (btn != null)
                    {
                        int id = int.Parse(btn.CommandParameter.ToString());
                        if (id == -1)
                        {
                            // For the new item only a preview is stored (500, 100L) along with the
                            // path, and nothing is saved until BtnSave_Click.
                            BitmapImage image = gf.GetBitmapImageResizeAndCompressImage(openFileDialog.FileName, 500, 100L);
                            NewItem.Image = gf.GetByteFromBitmapImage(image);
                            NewItem.ImagePath = openFileDialog.FileName;
                            NewItem.RemoveImageVisibility = Visibility.Visible;
                        }
                        else
                        {
                            // For an existing producer the image is saved at once at 96×96, with
                            // only the image argument supplied.
                            this.dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                            byte[] image = gf.GetByteFromPathAndResize(openFileDialog.FileName, 96, 96);
                            await _updateData.ProducerAsync(id, null, null, null, image);
                            await GetProducents();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles property changes on the selected producer only. Name and IsActive are each sent
        /// alone, then the list is reloaded and the item-creation view is dropped.
        /// </summary>
        private async void ChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Name")
            {
                this.dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                await _updateData.ProducerAsync(SelectedProducent.Id, SelectedProducent.Name, null, null, null);
                await GetProducents();
                Messenger.UnregisterUserControl("ItemCreateView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
            }
            else if (args.PropertyName == "IsActive")
            {
                this.dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                await _updateData.ProducerAsync(SelectedProducent.Id, null, SelectedProducent.IsActive, null, null);
                await GetProducents();
                Messenger.UnregisterUserControl("ItemCreateView");
                GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void RaisePropertyChanged(string propertyName)
        {
            // take a copy to prevent thread issues
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void TopGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+L opens the language editor for this view's "Groups"/"ProducerView" strings.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.L)
                {
                    var view = new LanguageView("Groups", "ProducerView");
                    view.Show();
                }
            }
        }

        private async void BtnDeleteImage_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;

            if (btn != null)
            {
                int id = int.Parse(btn.CommandParameter.ToString());

                // -1 resets only the unsaved new-item preview to the placeholder, without a
                // repository call.
                if (id == -1)
                {
                    NewItem.Image = gf.GetByteFromBitmapImage(gf.GetEmptyImage());
                    NewItem.ImagePath = string.Empty;
                    NewItem.RemoveImageVisibility = Visibility.Collapsed;
                }
                else
                {
                    this.dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    // For an existing producer, true is passed in the fourth argument slot, the
                    // one used only when an image is removed.
                    await _updateData.ProducerAsync(id, null, null, true, null);
                    await GetProducents();
                }
            }
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            SucsessedSatus.Text = string.Empty;
            ErrorSatus.Text = string.Empty;
            try
            {
                Button btn = (Button)sender;

                if (btn != null)
                {
                    this.dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    int id = int.Parse(btn.CommandParameter.ToString());

                    // Deletes by the id in CommandParameter, then reloads and drops the cached
                    // item-creation view as the other changes do.
                    await _deleteData.ProducerAsync(id);
                    await GetProducents();
                    Messenger.UnregisterUserControl("ItemCreateView");
                    GlobalInfo.UserControlsCache.RemoveAll(x => x.Uri.EndsWith("ItemCreateView"));
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnDelete_Click", "ProducerView", ex.Message);
                this.dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                ErrorSatus.Text = ex.Message;
            }
        }
    }
}
