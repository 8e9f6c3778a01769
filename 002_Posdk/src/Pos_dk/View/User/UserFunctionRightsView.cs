/*
 * Edits which functions each user may use. Users are loaded once at construction. Picking a user
 * loads every function together with that user's rights into Rows, one row per function, and Save
 * writes each row back through UpdateData. A progress dialog is shown around both the load and the
 * save, and errors are logged and shown in a message box rather than rethrown.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.User;
using Pos_dk.Repository;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.View.User
{
    /// <summary>
    /// Interaction logic for UserFunctionRightsView.xaml
    /// </summary>
    public partial class UserFunctionRightsView : UserControl, INotifyPropertyChanged
    {
        private readonly GetData _getData;
        private readonly UpdateData _updateData;
        private UserModel selectedUser;
        public UserModel SelectedUser
        {
            get => selectedUser;
            // Changing the user refreshes IsUserSelected and starts reloading the rows. The
            // returned task is not awaited, so the setter returns before the load finishes.
            set
            {
                selectedUser=value;
                OnPropertyChanged(nameof(SelectedUser));
                OnPropertyChanged(nameof(IsUserSelected));
                GetUserFunctionRights();
            }
        }
        public bool IsUserSelected => SelectedUser != null && SelectedUser.Id > 0;
        private ObservableCollection<UserModel> users;
        public ObservableCollection<UserModel> Users
        {
            get => users;
            set
            {
                users=value;
                OnPropertyChanged(nameof(Users));
            }
        }
        private ObservableCollection<UserFunctionRowModel> rows;
        public ObservableCollection<UserFunctionRowModel> Rows
        {
            get => rows;
            set
            {
                rows=value;
                OnPropertyChanged(nameof(Rows));
            }
        }

        public UserFunctionRightsView()
        {
            InitializeComponent();
            _getData=new GetData();
            _updateData=new UpdateData();
            users=new ObservableCollection<UserModel>();
            rows=new ObservableCollection<UserFunctionRowModel>();
            // Assigning the field rather than the property avoids a rights load, and its
            // notifications, before any user is chosen.
            selectedUser=new UserModel();
            GetUsers();
            this.DataContext=this;
        }
        /// <summary>
        /// The thread only hands the work back to the dispatcher, so the fetch starts on the UI
        /// thread. After the await, Users is also filled on the UI thread, which an
        /// ObservableCollection bound to the view requires.
        /// </summary>
        private void GetUsers()
        {
            Thread thread = new Thread(() =>
            {
                this.Dispatcher.Invoke(async () =>
                {
                    try
                    {
                        var users = await _getData.UsersAsync(string.Empty);
                        // The user with Id 2 is left out of the list, and only Name and Id are
                        // copied into the new models.
                        foreach (var user in users.Where(x=>x.Id!=2))
                        {
                            this.Users.Add(new UserModel { Name=user.Name, Id=user.Id, });
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("GetUsers", "UserFunctionRightsView", ex.Message);
                        var dialog = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                        dialog.ShowDialog();
                    }
                });
            });
            thread.Start();
        }
        private async Task GetUserFunctionRights()
        {
            // Without a user there is nothing to show, so the grid is emptied and no progress
            // dialog is opened.
            if (SelectedUser == null || SelectedUser.Id == 0)
            {
                Rows.Clear();
                return;
            }
            dialogBoxSaveProgressBar.DialogHost.IsOpen=true;
            try
            {
                // 1) All functions, even those never granted
                var allFunctions = await _getData.UserFunctionAsync();

                // 2) Actual rights for this user
                var rights = await _getData.UserFunctionRightsAsync(SelectedUser.Id);

                // Rows is cleared only after both fetches succeed, so a failed load leaves the
                // previous user's rows in place.
                Rows.Clear();

                foreach (var function in allFunctions)
                {
                    // A function is enabled only when a matching right exists and is itself
                    // enabled. With functions 1, 2 and 3 and rights {1 on, 2 off}, the rows become
                    // 1 true, 2 false and 3 false.
                    bool isEnabled = rights.Any(x =>
                        x.UserFunctionId == function.Id && x.IsEnable);

                    Rows.Add(new UserFunctionRowModel
                    {
                        Id=function.Id,
                        Name=function.Name,
                        Comment=function.Comment,
                        IsEnable=isEnabled
                    });
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetUserFunctionRights", "UserFunctionRightsView", ex.Message);
                var dialog = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                dialog.ShowDialog();
            }
            finally
            {
                // Runs on both success and failure, so the progress dialog does not stay open
                // after the load.
                dialogBoxSaveProgressBar.DialogHost.IsOpen=false;
            }
        }
        private async Task SaveUserFunctionRights()
        {
            if (SelectedUser == null || SelectedUser.Id == 0) return;
            dialogBoxSaveProgressBar.DialogHost.IsOpen=true;
            try
            {
                // Every row is sent, including unchecked ones, one awaited call at a time. An
                // exception stops the loop, and the calls already made are not undone here.
                foreach (var row in Rows)
                {
                    await _updateData.UserFunctionRightsAsync(
                        SelectedUser.Id,          // userId
                        row.Id,                   // functionId
                        row.IsEnable              // enable / disable
                    );
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("SaveUserFunctionRights", "UserFunctionRightsView", ex.Message);
                var dialog = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                dialog.ShowDialog();
            }
            finally
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen=false;
            }
        }
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
           await SaveUserFunctionRights();
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    /// <summary>
    /// One row of the rights grid. Only IsEnable raises change notifications, and it is the value
    /// Save reads back. Id, Name and Comment are set once when the row is built.
    /// </summary>
    public class UserFunctionRowModel : INotifyPropertyChanged
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }

        private bool isEnable;
        public bool IsEnable
        {
            get => isEnable;
            set
            {
                isEnable=value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnable)));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
