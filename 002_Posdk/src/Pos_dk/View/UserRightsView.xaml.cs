/*
 * Backs a user-rights screen: it builds the full menu grid once, fills a combo box with the
 * non-built-in users and, when a user is picked, writes that user's stored tab flags onto the grid
 * rows. Loading runs on short-lived threads that hand their work straight back to the UI thread
 * with Dispatcher.Invoke, so every collection and dialog change happens on the UI thread. The rows
 * in UserRights are created once and afterwards only have their flags rewritten, so the grid stays
 * bound to the same objects. Saving sends one update per grid row for the selected user, and a
 * string message can ask the view to reload its user list.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.View
{
    public partial class UserRightsView : UserControl, INotifyPropertyChanged
    {
        private readonly GetData _getData;
        private readonly UpdateData _updateData;

        private bool _isRegistered;
        private Dictionary<string, string> messageName;

        GlobalFunctions globalFunctions;

        private bool saveButtonEnabled;
        private UserModel selectedUser;
        private ObservableCollection<UserModel> users;
        /// <summary>
        /// One row per menu, created once by CreateStaticUserRightView and reused for every
        /// selected user.
        /// </summary>
        private TrulyObservableCollection<UserRightModel> userRights;

        public UserRightsView()
        {
            InitializeComponent();

            _getData = new GetData();
            _updateData = new UpdateData();
            messageName = new Dictionary<string, string>();
            users = new ObservableCollection<UserModel>();
            selectedUser = new UserModel();
            userRights = new TrulyObservableCollection<UserRightModel>();
            globalFunctions = new GlobalFunctions();

            // Subscribes this instance to string messages; UpdateUserList reacts only to the exact
            // text UpdateUserList and ignores all others.
            if (!this._isRegistered)
            {
                Messenger.Register<string>(this, UpdateUserList, null);
                this._isRegistered = true;
            }

            // The loading threads marshal back with Dispatcher.Invoke, which cannot run while this
            // constructor holds the UI thread, so DataContext is already set when the collections
            // start filling.
            GetDataAsync();
            DataContext = this;
        }

        private void UpdateUserList(string inpuy)
        {
            if (inpuy == "UpdateUserList")
            {
                GetUsers();
            }
        }

        public bool SaveButtonEnabled
        {
            get { return saveButtonEnabled; }
            set
            {
                saveButtonEnabled = value;
                OnPropertyChanged("SaveButtonEnabled");
            }
        }

        public UserModel SelectedUser
        {
            get { return selectedUser; }
            set
            {
                selectedUser = value;
                // Every selection change reloads the grid from storage, and any unsaved ticks for
                // the previous user are overwritten. The returned task is not awaited, so the
                // change notice is raised while the load may still be running.
                GetUserRights();
                OnPropertyChanged("SelectedUser");
            }
        }

        public ObservableCollection<UserModel> Users
        {
            get { return users; }
            set
            {
                users = value;
                OnPropertyChanged("Users");
            }
        }

        public TrulyObservableCollection<UserRightModel> UserRights
        {
            get { return userRights; }
            set
            {
                userRights = value;
                OnPropertyChanged("UserRights");
            }
        }

        /// <summary>
        /// Appends the rows from GlobalFunctions.CreateUserRights without clearing UserRights
        /// first, then closes the progress dialog; its only call is in GetDataAsync, so the rows
        /// are added once.
        /// </summary>
        private void CreateStaticUserRightView()
        {
            Thread thread = new Thread(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    try
                    {
                        var fullUserRight = globalFunctions.CreateUserRights(0, new List<UserRightModel>());
                        foreach (var rights in fullUserRight)
                        {
                            UserRights.Add(rights);
                        }                
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("CreateStaticUserRightView", "UserRightsView", ex.Message);
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                        new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                    }
                });
            });

            thread.Start();
        }

        private async Task GetUserRights()
        {
            // GetUsers assigns a fresh UserModel before reloading; this check keeps that
            // assignment from querying storage when its Id is 0.
            if (SelectedUser == null || SelectedUser.Id == 0)
                return;

            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

            try
            {
                var getUserRights = await _getData.UserRightsAsync(SelectedUser.Id);

                // All flags are cleared first so that menus with no stored record for this user
                // show as fully closed instead of keeping the previous user's ticks. Example: if
                // storage returns a single row for one menu with only Tab1 true, that row shows
                // Tab1 ticked and every other box in the grid is empty.
                UserRights.Update(x => x.Tab1 = false);
                UserRights.Update(x => x.Tab2 = false);
                UserRights.Update(x => x.Tab3 = false);
                UserRights.Update(x => x.Tab4 = false);
                UserRights.Update(x => x.Tab5 = false);

                foreach (var item in getUserRights)
                {
                    // Stored rows are matched to grid rows by MenuName; a stored row whose name
                    // has no grid row changes nothing, and no rows are added.
                    UserRights.Where(x => x.MenuName == item.MenuName).Update(x => x.Tab1 = item.Tab1);
                    UserRights.Where(x => x.MenuName == item.MenuName).Update(x => x.Tab2 = item.Tab2);
                    UserRights.Where(x => x.MenuName == item.MenuName).Update(x => x.Tab3 = item.Tab3);
                    UserRights.Where(x => x.MenuName == item.MenuName).Update(x => x.Tab4 = item.Tab4);
                    UserRights.Where(x => x.MenuName == item.MenuName).Update(x => x.Tab5 = item.Tab5);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetUserRights", "UserRightsView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            finally
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
        }

        private async Task SaveUserRights()
        {
            // Refuses Ids below 3, which covers the built-in accounts that GetUsers hides (Id 1
            // and 2) and a blank selection with Id 0.
            if (SelectedUser == null || SelectedUser.Id < 3)
                return;

            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;

            try
            {
                // Every grid row is sent, ticked or not, one awaited call at a time. If a call
                // throws, the rows already sent stay sent, the remaining rows are skipped, and the
                // error is logged and shown.
                foreach (var item in UserRights)
                {
                    // A new model is built so that each update carries the selected user's Id
                    // rather than whatever UserId the grid row holds.
                    var userAccessModel = new UserRightModel()
                    {
                        UserId = SelectedUser.Id,
                        MenuName = item.MenuName,
                        Tab1 = item.Tab1,
                        Tab2 = item.Tab2,
                        Tab3 = item.Tab3,
                        Tab4 = item.Tab4,
                        Tab5 = item.Tab5
                    };

                    await _updateData.UserRightAsync(userAccessModel);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SaveUserRights", "UserRightsView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            finally
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
        }

        /// <summary>
        /// Loads the localized texts first, then builds the menu rows and loads the users. Both
        /// later steps start their own threads only after the language lookup has finished.
        /// </summary>
        private void GetDataAsync()
        {
            Thread thread = new Thread(() =>
            {
                Dispatcher.Invoke(async () =>
                {
                    messageName = await Helper.Language.GetUserLanguage(this, "PersonaleOprettelse", "");

                    CreateStaticUserRightView();

                    GetUsers();
                });
            });

            thread.Start();
        }

        private void GetUsers()
        {
            Thread thread = new Thread(() =>
            {
                Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        // Resets the selection before clearing the list so the combo box does not
                        // keep pointing at a removed entry; the SelectedUser setter also reruns
                        // GetUserRights.
                        SelectedUser = new UserModel();
                        Users.Clear();
                        // Keeping only Id greater than 2 hides the built-in accounts from
                        // selection. Only Name and Id are copied into the new models.
                        var getUsers = (await _getData.UsersAsync(string.Empty)).Where(x => x.Id > 2);
                        foreach (var user in getUsers)
                        {
                            var newUser = new UserModel()
                            {
                                Name = user.Name,
                                Id = user.Id
                            };

                            Users.Add(newUser);
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("GetUsers", "UserRightsView", ex.Message);
                        new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                    }
                });
            });

            thread.Start();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Names passed here must match the bound names in the XAML (Users, SelectedUser,
        /// UserRights), or the view will not refresh.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// SaveUserRights catches and reports its own errors and closes the dialog in finally, so
        /// this handler does no error handling itself.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            await SaveUserRights();
        }
    }
}
