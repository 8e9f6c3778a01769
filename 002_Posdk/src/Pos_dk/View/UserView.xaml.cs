/*
 * A WPF screen for listing, searching, creating, editing and deactivating users, with itself as
 * its own binding source. The constructor starts a load that fills the language list, gives the
 * form model a default language and loads users. NewUser is the form model: its property changes
 * re-run the save-button check, and Save either adds it or sends its changed fields, then resets
 * the form and reloads. GetUsers is shared by search, save and delete; the isChanging flag stops
 * overlapping reloads, and a reload repeats when the search text changed while it ran.
 */
#region USING

using MaterialDesignThemes.Wpf;
using Pos_dk.Enums;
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

#endregion END USING

namespace Pos_dk.View
{
    /// <summary>
    /// Interaction logic for UserView.xaml
    /// </summary>
    public partial class UserView : UserControl, INotifyPropertyChanged
    {
        private AddData _addData;
        private GetData _getData;
        private UpdateData _updateData;
        private GlobalFunctions gf;
        private Dictionary<string, string> messageName;
        private List<LanguageModel> languages;
        private UserModel newUser;
        private bool saveButtonEnabled;
        private TrulyObservableCollection<UserModel> users;
        /// <summary>
        /// Set while GetUsers runs, so calls that arrive meanwhile return at once instead of
        /// loading in parallel.
        /// </summary>
        private bool isChanging;
        private string searchText;
        private string sucsessedSatus;
        private string errorSatus;

        public UserView()
        {
            InitializeComponent();

            _addData = new AddData();
            _getData = new GetData();
            _updateData = new UpdateData();
            gf = new GlobalFunctions();
            messageName = new Dictionary<string, string>();
            users = new TrulyObservableCollection<UserModel>();
            languages = new List<LanguageModel>();
            // The field must be non-null first, because the NewUser setter ignores assignments
            // while the field is null; the next assignment goes through the setter and attaches
            // NewUserChildObjectValueChanged.
            newUser = new UserModel();
            NewUser = new UserModel();
            // Returns before any data arrives, so DataContext is set first and the later property
            // notifications update the bindings.
            GetDataAsync();
            gf.ApplyUserRightsToTabs(userTabControl, SupportedMenus.Employee);
            DataContext = this;
        }

        public List<LanguageModel> Languages
        {
            get { return languages; }
            set
            {
                languages = value;
                OnPropertyChanged("Languages");
            }
        }

        public UserModel NewUser
        {
            get { return newUser; }
            set
            {
                // Null values are ignored, and so is a reassignment of the same instance. The old
                // model is unsubscribed so that only the current form model triggers
                // CanSaveNewUser.
                if (newUser != null && value != null)
                {
                    if (newUser != value)
                    {
                        newUser.PropertyChanged -= NewUserChildObjectValueChanged;
                        newUser = value;
                        newUser.PropertyChanged += NewUserChildObjectValueChanged;
                        OnPropertyChanged("NewUser");
                    }
                }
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

        public TrulyObservableCollection<UserModel> Users
        {
            get { return users; }
            set
            {
                users = value;
                OnPropertyChanged("Users");
            }
        }

        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value;
                OnPropertyChanged("SearchText");
                // Not awaited; GetUsers catches its own errors, and its delay plus the isChanging
                // flag collapse fast typing into few loads.
                GetUsers();
            }
        }

        public string SucsessedSatus
        {
            get { return sucsessedSatus; }
            set
            {
                sucsessedSatus = value;
                OnPropertyChanged("SucsessedSatus");
            }
        }

        public string ErrorSatus
        {
            get { return errorSatus; }
            set
            {
                errorSatus = value;
                OnPropertyChanged("ErrorSatus");
            }
        }
        public double DataGridFontSize
        {
            // Uses the configured size only when it is present and above 6, otherwise 12; for
            // example 5 gives 12 and 14 gives 14. The setter ignores its value and only raises the
            // notification.
            get { return (double)(GlobalInfo.CompanyInfo?.Computer?.DataGridSize != null && GlobalInfo.CompanyInfo?.Computer?.DataGridSize > 6 ? GlobalInfo.CompanyInfo?.Computer?.DataGridSize : 12); }
            set { OnPropertyChanged("DataGridFontSize"); }
        }

        private void GetDataAsync()
        {
            // The thread only calls Dispatcher.Invoke, so all the loading steps run on the UI
            // thread, where the controls and bound properties may be touched.
            var worker = new Thread(() =>
            {
                Dispatcher.Invoke(async () =>
                {
                    try
                    {
                    //USER TABS
                    if (!GlobalInfo.UserRights.FirstOrDefault(x => x.MenuName == "Employee").Tab1) { TabItemUsers.IsEnabled = false; }
                    if (!GlobalInfo.UserRights.FirstOrDefault(x => x.MenuName == "Employee").Tab2) { TabItemUserRights.IsEnabled = false; }
                    if (!GlobalInfo.UserRights.FirstOrDefault(x => x.MenuName == "Employee").Tab3) { TabItemUserFunction.IsEnabled = false; }

                    messageName = await Helper.Language.GetUserLanguage(this, "PersonaleOprettelse", "");
                    // Languages must be loaded before the default is chosen, because
                    // GetCountryDefaultLanguage searches that list; the form model then shares the
                    // same list instance.
                    await GetLanguages();
                    NewUser.SelectedLanguage = GetCountryDefaultLanguage();
                    NewUser.Languages = Languages;
                    await GetUsers();
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("GetDataAsync", "UserView", ex.Message);
                        ErrorSatus = ex.Message;
                    }
                });
            });
            worker.Start();
        }

        private async Task GetLanguages()
        {
            List<string> localLanguages = await _getData.LanguagesAsync();
            // Ids follow the order the data layer returns: the first name gets 0, the next 1, and
            // so on.
            int index = 0;
            // The existing list is cleared and refilled rather than replaced, so every model
            // already holding this instance sees the new items. No change notification is raised.
            Languages.Clear();
            foreach (string item in localLanguages)
            {
                Languages.Add(new LanguageModel { Id = index, Name = item });
                index++;
            }
        }

        private async Task GetUsers()
        {
            if (isChanging)
                return;

            isChanging = true;
            // Waits before reading SearchText, so the query is the text as it stands after the
            // pause.
            await Task.Delay(GlobalInfo.KeyUpWaitingTime);
            var query = SearchText;

            try
            {
                Users.Clear();
                var users = await _getData.UsersAsync(query);
                Users.AddRange(users);
                // Each loaded user shares the language list. Its selection is matched by the
                // stored language name and is null when no name matches.
                Users.Update(x => x.Languages = Languages);
                Users.Update(x => x.SelectedLanguage = Languages.FirstOrDefault(l => l.Name == x.Language));
                // Deletion is offered only for other users with Id above 2; for example Id 2 gives
                // false, and Id 5 gives false while user 5 is logged in.
                Users.Update(x => x.CanDelete = GlobalInfo.UserId != x.Id && x.Id > 2);

            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetUsers", "UserView", ex.Message);
                ErrorSatus = ex.Message;
            }
            finally
            {
                // Closes the progress dialog even on failure, including one opened by Save or the
                // delete handler, since both call this method.
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                isChanging = false;
            }
            // If the text changed during the load, loads again with the newer text, so the grid
            // ends up matching the latest search.
            if (query != SearchText) await GetUsers();
        }

        /// <summary>
        /// async void, so every failure must be caught here; a failure in Update reaches this catch
        /// after its own message box and skips the form reset.
        /// </summary>
        private async void Save()
        {
            try
            {
                var isValide = await Validate(NewUser);
                if (isValide)
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    // The password is copied from the PasswordBox by hand before saving.
                    NewUser.Password = tbPassword.Password;
                    // Id 0 marks a user not yet stored; any other Id means an edit of an existing
                    // row.
                    if (NewUser.Id == 0)
                    {
                        await _addData.LoginInfosync(NewUser);
                    }
                    else
                    {
                        await Update(NewUser);
                    }
                    NewUser = new UserModel();
                    NewUser.Languages = Languages;
                    NewUser.SelectedLanguage = GetCountryDefaultLanguage();
                    // Sets the backing field so the setter's reload is skipped; the notification
                    // and the awaited GetUsers below then run a single reload.
                    searchText = string.Empty;
                    tbPassword.Password = string.Empty;
                    OnPropertyChanged("SearchText");
                    await GetUsers();
                    SucsessedSatus = "Saved successfully";
                    // Tells other listeners that the user list changed.
                    Messenger.Send<string>("UpdateUserList", null);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Save", "UserView", ex.Message);
                ErrorSatus = ex.Message;
            }
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        private async Task<bool> Validate(UserModel userModel)
        {
            // Clears both status texts first, so a message from an earlier save does not stay on
            // screen.
            SucsessedSatus = string.Empty;
            ErrorSatus = string.Empty;

            if (string.IsNullOrWhiteSpace(userModel.Name))
            {
                ErrorSatus = "Name is missing";
                return false;
            }
            if (userModel.SelectedLanguage == null)
            {
                ErrorSatus = "Language is missing";
                return false;
            }

            var user = await _getData.UserAsync(userModel.Name, userModel.UserName);
            // A null result or a match with the same Id passes, so a user being edited does not
            // collide with itself; a match with another Id blocks the save.
            if (user?.Id > 0 && user?.Id != userModel.Id)
            {
                ErrorSatus = "the name or username already exists";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the same checks as Validate without messages, and only enables or disables the save
        /// button.
        /// </summary>
        private async void CanSaveNewUser()
        {
            if (NewUser.SelectedLanguage == null || string.IsNullOrWhiteSpace(NewUser.Name))
            {
                SaveButtonEnabled = false;
                return;
            }
            var user = await _getData.UserAsync(NewUser.Name, NewUser.UserName);
            if (user?.Id > 0 && user?.Id != NewUser.Id)
            {
                SaveButtonEnabled = false;
                return;
            }
            SaveButtonEnabled = true;
        }

        private void BtnCreateNewUser_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        private void mainGrid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Ctrl+L opens the text editor for this screen's language key.
            if (System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
            {
                if (e.Key == System.Windows.Input.Key.L)
                {
                    LanguageView language = new LanguageView("PersonaleOprettelse", "UserView");
                    language.Show();
                }
            }
        }

        private void NewUserChildObjectValueChanged(object sender, PropertyChangedEventArgs args)
        {
            var propertyName = args.PropertyName;
            if (propertyName == "Name" || propertyName == "UserName" || propertyName == "SelectedLanguage")
            {
                CanSaveNewUser();
            }
        }

        private async Task Update(UserModel user)
        {
            try
            {
                if (user == null || user.Id == 0)
                    return;

                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                // Compares the edited model with the loaded row of the same Id. If no row is
                // found, a blank model is used, so every field that differs from a blank one is
                // sent.
                var localUser = Users.FirstOrDefault(x => x.Id == user.Id) ?? new UserModel();

                if (localUser.Name != user.Name)
                {
                    // Each changed field goes out in its own call, with only that argument set and
                    // the rest null.
                    await _updateData.UserAsync(user.Id, name: user.Name, null, null, null, null, null);
                }
                if (localUser.UserName != user.UserName)
                {
                    await _updateData.UserAsync(user.Id, null, userName: user.UserName, null, null, null, null);
                }
                if (localUser.PasswordValue != user.PasswordValue)
                {
                    await _updateData.UserAsync(user.Id, null, null, password: user.PasswordValue, null, null, null);
                }
                // Validate has already rejected a null SelectedLanguage, so reading its Name here
                // relies on Validate running first, as Save does.
                if (localUser.SelectedLanguage?.Name != user.SelectedLanguage.Name)
                {
                    await _updateData.UserAsync(user.Id, null, null, null, language: user.SelectedLanguage.Name, null, null);
                }
                if (localUser.Email != user.Email)
                {
                    await _updateData.UserAsync(user.Id, null, null, null, null, email: user.Email, null);
                }
                if (localUser.PhoneNo != user.PhoneNo)
                {
                    await _updateData.UserAsync(user.Id, null, null, null, null, null, phoneNo: user.PhoneNo);
                }
                if (localUser.Note != user.Note)
                {
                    await _updateData.UserAsync(user.Id, null, null, null, null, null, null, note: user.Note);
                }
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("Update", "UserView", ex.Message);
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                // Rethrown so that Save skips resetting the form and the success message.
                throw;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private async void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ErrorSatus = string.Empty;
                if (sender is System.Windows.Controls.Button bt)
                {
                    // CommandParameter holds the row's user Id; a non-numeric value makes
                    // int.Parse throw, and the catch below handles that.
                    int id = int.Parse(bt.CommandParameter.ToString());
                    if (GlobalInfo.UserId == id)
                    {
                        ErrorSatus = "You cannot delete your self";
                        return;
                    }
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    // The user is marked inactive rather than removed, and the grid is then
                    // reloaded.
                    await _updateData.UserAsync(id, null, null, null, null, null, null, null, isActive: false);
                    await GetUsers();
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnDelete_Click", "UserView", ex.Message);
                ErrorSatus = ex.Message;
            }
            finally
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ErrorSatus = string.Empty;
                if (sender is System.Windows.Controls.Button bt)
                {
                    int id = int.Parse(bt.CommandParameter.ToString());
                    // A clone is edited so the grid row stays unchanged until it is saved, and
                    // Update can compare against it; a missing Id makes FirstOrDefault return
                    // null, and the call throws.
                    var selectedUser = Users.FirstOrDefault(x => x.Id == id).Clone();
                    NewUser = selectedUser;
                    tbPassword.Password = selectedUser.PasswordValue;
                }
                // The form expander opens even when the sender is not a button.
                userExpander.IsExpanded = true;
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnEdit_Click", "UserView", ex.Message);
                ErrorSatus = ex.Message;
            }
        }

        private void ClearNewUser_Click(object sender, RoutedEventArgs e)
        {
            NewUser = new UserModel();
            NewUser.Languages = Languages;
            NewUser.SelectedLanguage = GetCountryDefaultLanguage();
            // Sets the field directly, so no reload runs and no notification for SearchText is
            // raised.
            searchText = string.Empty;
            tbPassword.Password = string.Empty;
        }

        /// <summary>
        /// Maps the company country to a language name, falling back to English. The result is null
        /// when that name is not in Languages, and Validate then reports a missing language.
        /// </summary>
        private LanguageModel GetCountryDefaultLanguage()
        {
            switch (Pos_dk.Helper.GlobalInfo.CompanyInfo.CountryId)
            {
                case (int)SupportedCountries.Denmark:
                    return Languages.FirstOrDefault(x => x.Name == "Danish");
                case (int)SupportedCountries.Sweden:
                    return Languages.FirstOrDefault(x => x.Name == "Swedish");
                case (int)SupportedCountries.Germany:
                    return Languages.FirstOrDefault(x => x.Name == "German");
                default:
                    return Languages.FirstOrDefault(x => x.Name == "English");
            }
        }
    }
}
