/*
 * Login screen that prepares the local environment, loads shop and licence data, checks versions
 * and signs a user in. The constructor sets up the database instance, optional bundled database
 * files, the first connection string, the service objects and the hidden working folders. On
 * Loaded, InitializeData fills GlobalInfo and the license state while a timed progress bar runs,
 * then CheckForUpdates compares the assembly version with the database and cloud versions. Enter
 * or the login button runs LoginFunction, which rebuilds the connection string, repeats the
 * version check, authenticates through CheckUser, opens the first page the user's rights allow and
 * records a log-in event. The store list filled by GetComputerData and the cached
 * LocalDbName/LocalDbServer steer CreateConnectionString, and the installer helpers map registry
 * upgrade codes to product codes.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using Pos_dk.Dankort;
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Models.SAFT;
using Pos_dk.Repository;
using Pos_dk.Services.EvmeBex;
using Pos_dk.Services.DALVARIO;
using Pos_dk.Services.Update;
using Pos_dk.View.Sale;
using Pos_dk.View.Setting.DalvarioAdmin;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Xml;

namespace Pos_dk.View
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl
    {
        /// <summary>
        /// Last database name written into the connection string. CreateConnectionString rewrites
        /// the config only when this or LocalDbServer differs from the newly chosen value; both
        /// start null, so the first call always writes.
        /// </summary>
        public string LocalDbName { get; set; }
        /// <summary>
        /// Last server written into the connection string; paired with LocalDbName for the change
        /// check in CreateConnectionString.
        /// </summary>
        public string LocalDbServer { get; set; }

        /// <summary>
        /// Remote stores for this computer, replaced by each GetComputerData call. A non-empty list
        /// makes CreateConnectionString rebuild the connection on every login, and the store picked
        /// in comboBoxStores can replace the server with its VpnIP.
        /// </summary>
        private List<AspNetDALVARIOClientModel> dalvarioClients = new List<AspNetDALVARIOClientModel>();
        private readonly GlobalFunctions _globalFunctions;
        /// <summary>
        /// Localised texts read by key, such as "m9" and "m10". The dictionary starts empty and
        /// InitializeData replaces it. The indexer throws KeyNotFoundException for an absent key.
        /// </summary>
        private Dictionary<string, string> messageName;
        /// <summary>
        /// Created in InitializeData and reused by CheckForUpdates to reload company info after a
        /// database upgrade.
        /// </summary>
        private BackGroundFunctions backGroundFunctions;
        private readonly GetData _getData;
        private readonly AddData _addData;
        private readonly UpdateData _updateData;
        private readonly EvmeBexApi _evmeBexApi;
        private readonly DALVARIOApi _dalvaRioApi;
        /// <summary>
        /// Guards the two Messenger registrations made in the constructor.
        /// </summary>
        private bool _isRegistered;
        /// <summary>
        /// Result of ValidationLicense in InitializeData; EnableLogin shows the subscribe button
        /// when no licence type matched and this is zero.
        /// </summary>
        private int applicationId;
        /// <summary>
        /// Static, so it outlives any one LoginView. The first qualifying InitializeData creates
        /// and initialises the terminal core; later ones only re-register its message handlers.
        /// </summary>
        private static bool _isVerifoneP400Initialized = false;//(We need to initialize it only once)
        /// <summary>
        /// Terminal core shared by all LoginView instances and created at most once while the flag
        /// above is false.
        /// </summary>
        public static DankortP400Core _dankortP400Core;

        public LoginView()
        {
            _globalFunctions = new GlobalFunctions();
            messageName = new Dictionary<string, string>();

            try
            {
                // Database instance and software setup run first, before the optional file copy
                // and the connection string that point at that database.
                _globalFunctions.CreateDBInstansAndInstallSoftware();

                // Bundled database files are copied only while the "offer" setting is "1". A
                // successful upgrade in CheckForUpdates rewrites it to "2", which stops further
                // copies. An exception here ends in the catch below.
                if (ConfigurationManager.AppSettings["offer"].ToString() == "1")
                {
                    CopyDataBaseFilesFromInstallationFolderToAppDataFolder();
                }
                // Empty user name and password take the first branch of CreateConnectionString, so
                // a default connection string built from dal.txt exists before any data object is
                // made.
                CreateConnectionString(String.Empty, String.Empty);

                _getData = new GetData();
                _addData = new AddData();
                _addData = new AddData();
                _updateData = new UpdateData();
                _evmeBexApi = new EvmeBexApi();
                _dalvaRioApi = new DALVARIOApi();
            }
            catch (Exception ex)
            {
                // Any setup failure is logged, a new copy of the executable is started and this
                // one shuts down. The return skips folders, messaging and InitializeComponent for
                // this instance.
                GlobalInfo.WriteLog("LoginView", "LoginView", ex.Message);
                Process.Start(Application.ResourceAssembly.Location);
                Application.Current.Shutdown();
                return;
            }


            // A missing root folder is created hidden together with its pdf and certificate
            // subfolders. The checks below still create each other subfolder separately, so a
            // partly deleted tree is repaired on the next start.
            if (!Directory.Exists(GlobalInfo.EvmeBexFolder))
            {
                var dir = Directory.CreateDirectory(GlobalInfo.EvmeBexFolder);
                dir.Attributes = FileAttributes.Directory | FileAttributes.Hidden; // Hide EvmeBexFolder folder.
                Directory.CreateDirectory(GlobalInfo.EvmeBexPdfPath);
                Directory.CreateDirectory(GlobalInfo.EvmeBexCertificatePath);
            }

            if (!Directory.Exists(GlobalInfo.EvmeBexPdfPath))
            {
                Directory.CreateDirectory(GlobalInfo.EvmeBexPdfPath);
            }
            if (!Directory.Exists(GlobalInfo.EvmeBexPurchasePath))
            {
                Directory.CreateDirectory(GlobalInfo.EvmeBexPurchasePath);
            }
            if (!Directory.Exists(GlobalInfo.EvmeBexCertificatePath))
            {
                Directory.CreateDirectory(GlobalInfo.EvmeBexCertificatePath);
            }

            if (!Directory.Exists(GlobalInfo.EvmeBexUpdatesPath))
            {
                Directory.CreateDirectory(GlobalInfo.EvmeBexUpdatesPath);
            }
            if (!Directory.Exists(GlobalInfo.EvmeBexBackupPath))
            {
                Directory.CreateDirectory(GlobalInfo.EvmeBexBackupPath);
            }
            if (!Directory.Exists(GlobalInfo.EvmeBexLogsPath))
            {
                Directory.CreateDirectory(GlobalInfo.EvmeBexLogsPath);
            }
            // Creates an empty log file when none exists, before any later step writes to it.
            if (!File.Exists(GlobalInfo.EvmeBexLogFilePath))
            {
                File.WriteAllText(GlobalInfo.EvmeBexLogFilePath, String.Empty);
            }

            // Starts every login screen with a fresh rights list; CheckUser fills the rights for
            // the user who signs in.
            GlobalInfo.UsersRights = new UserListClass();
            if (!_isRegistered)
            {
                // Both handlers receive every string message and filter by content: Refresh reacts
                // only to "EnableLogin", SetLoginFocus only to "LoginFocus".
                Messenger.Register<string>(this, Refresh);
                Messenger.Register<String>(this, SetLoginFocus);
                _isRegistered = true;
            }
            // Named controls such as TextboxPass exist only after this call, so it must precede
            // the first use of any of them.
            InitializeComponent();
            TextboxPass.Foreground = System.Windows.Media.Brushes.Gray;

            // Data loading waits for Loaded, so the visual tree and the progress dialog exist when
            // the work starts.
            Loaded += LoginView_Loaded;
        }

        /// <summary>
        /// Progress that follows time, not real work. Each second it adds 3 while below 70, then 1
        /// while below 95, and afterwards holds. Trace from 0: 23 ticks reach 69, the 24th gives
        /// 72, and 23 more reach 95 at tick 47. It stops only when the token is cancelled.
        /// </summary>
        private async Task RunSmartFakeProgress(CancellationToken token)
        {
            int progress = 0;

            while (!token.IsCancellationRequested)
            {
                if (progress < 70)
                    progress += 3;
                else if (progress < 90)
                    progress += 1;
                else if (progress < 95)
                    progress += 1;

                // Update comes before the delay, so the first visible value is 3 and the token is
                // checked after each pause.
                dialogBoxSaveProgressBar.UpdateProgress(progress);
                await Task.Delay(1000).ContinueWith((t) => { });
            }
        }
        /// <summary>
        /// Clears the store name, resets and opens the progress dialog, then starts the fake
        /// progress without awaiting it so it runs alongside the real work. InitializeData and
        /// CheckForUpdates run in order. The boolean from CheckForUpdates is ignored here, so the
        /// login screen stays up even when the external updater has been launched.
        /// </summary>
        private async void LoginView_Loaded(object sender, RoutedEventArgs e)
        {
            var cts = new CancellationTokenSource();

            try
            {
                GlobalInfo.StoreName = string.Empty;
                dialogBoxSaveProgressBar.Reset();
                ProgressDialogHost.IsOpen = true;
                // Short pause so the dialog can render before the loading work begins.
                await Task.Delay(200);
                RunSmartFakeProgress(cts.Token);

                await InitializeData();
                await CheckForUpdates();
                // Cancel comes before Complete: after its next delay the progress loop sees the
                // cancelled token and exits without writing another value over the completed bar.
                cts.Cancel();
                dialogBoxSaveProgressBar.Complete();

            }
            finally
            {
                // Runs even when loading throws, so the dialog never stays open over the login
                // form.
                ProgressDialogHost.IsOpen = false;

                // Post focus logic after all UI layout is complete
                await Dispatcher.BeginInvoke(new Action(() =>
                {
                    TextboxUsername.Focus();
                    System.Windows.Input.Keyboard.Focus(TextboxUsername);
                    TextboxUsername.CaretIndex = TextboxUsername.Text?.Length ?? 0;
                }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }
        /// <summary>
        /// Variant of CheckForUpdates without the cloud check. Equal versions return true. A newer
        /// database version starts the external updater in auto mode and returns false. An older
        /// one runs the Query and StoredProcedure scripts, sets "offer" to "2", stores the local
        /// version and reloads company info.
        /// </summary>
        private async Task<bool> CheckForUpdates__()
        {
            var currentVersion = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            string stringInstalledDALVARIOVersion = currentVersion.ToString();
            textBlockUpdate.Text = "  Update >>  " + stringInstalledDALVARIOVersion + "  ";

            // On a machine with this name the check is skipped and login continues.
            if (Environment.MachineName.ToLower() == "devmachine") return true;
            // Empty stored version becomes "0.0.0", so a fresh database always compares as older
            // and takes the upgrade path.
            if (string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.DALVARIOVersion)) GlobalInfo.CompanyInfo.DALVARIOVersion = "0.0.0";
            Version dbDALVARIOVersion = new Version(GlobalInfo.CompanyInfo.DALVARIOVersion);
            if (dbDALVARIOVersion == currentVersion)
            {
                return true; // no update
            }
            else if (dbDALVARIOVersion > currentVersion)
            {
                // database version is greater → call updater in Update Only mode
                Process.Start(new ProcessStartInfo
                {
                    FileName = @"C:\evmebexpos\DALVARIO.ExternalUpdater.exe",
                    Arguments = $"--mode auto --app \"C:\\evmebexpos\\Pos_dk.exe\"",
                    UseShellExecute = true
                });
                return false;

            }
            else if (dbDALVARIOVersion < currentVersion)
            {
                ProgressDialogHost.IsOpen = true;
                if (Environment.MachineName.ToLower() != "devmachine")
                {
                    await Task.Run(() =>
                    {
                        UpdateDatabase.RunSqlSecriptFile("DB\\Query.sql");
                        UpdateDatabase.RunSqlSecriptFile("DB\\StoredProcedure.sql");
                        Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                        config.AppSettings.Settings.Remove("offer");
                        config.AppSettings.Settings.Add("offer", "2");
                        config.Save(ConfigurationSaveMode.Modified);
                        ConfigurationManager.RefreshSection("appSettings");
                    });
                    await _updateData.CompanyInformationDALVARIOVersioAsync(stringInstalledDALVARIOVersion);
                    await backGroundFunctions.GetCompanyInfo();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Variant that reads the installed version from the registry through
        /// GetInstalledDALVARIOVersion instead of the assembly. No registry entry means false. A
        /// newer database calls DALVARIOUpdateService.Update. An older one also runs Language.sql
        /// between Query.sql and StoredProcedure.sql.
        /// </summary>
        private async Task<bool> CheckForUpdatesOld()
        {
            if (Environment.MachineName.ToLower() == "devmachine") return true; // for fast debuging

            string stringInstalledDALVARIOVersion = GetInstalledDALVARIOVersion("DALVARIO Pos");

            if (!string.IsNullOrWhiteSpace(stringInstalledDALVARIOVersion))
            {
                if (string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.DALVARIOVersion)) GlobalInfo.CompanyInfo.DALVARIOVersion = "0.0.0";
                var dbDALVARIOVersion = new Version(GlobalInfo.CompanyInfo.DALVARIOVersion);
                var installedDALVARIOVersion = new Version(stringInstalledDALVARIOVersion);
                if (dbDALVARIOVersion == installedDALVARIOVersion)
                {
                    return true; // no update
                }
                else if (dbDALVARIOVersion > installedDALVARIOVersion)
                {
                    // Database version is greater than installed version: Update
                    ProgressDialogHost.IsOpen = true;
                    // Returns false after the update call, so a caller such as LoginFunction stops
                    // before authenticating.
                    await DALVARIOUpdateService.Update(true);
                    return false;
                }
                else if (dbDALVARIOVersion < installedDALVARIOVersion)
                {
                    // Database version less than installed version: Upgrade
                    ProgressDialogHost.IsOpen = true;
                    if (Environment.MachineName.ToLower() != "devmachine") // for fast debuging
                    {
                        await Task.Run(() =>
                        {
                            UpdateDatabase.RunSqlSecriptFile("DB\\Query.sql");
                            UpdateDatabase.RunSqlSecriptFile("DB\\Language.sql");
                            UpdateDatabase.RunSqlSecriptFile("DB\\StoredProcedure.sql");
                            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                            config.AppSettings.Settings.Remove("offer");
                            config.AppSettings.Settings.Add("offer", "2");
                            config.Save(ConfigurationSaveMode.Modified);
                            ConfigurationManager.RefreshSection("appSettings");
                        });
                        await _updateData.CompanyInformationDALVARIOVersioAsync(stringInstalledDALVARIOVersion);
                        await backGroundFunctions.GetCompanyInfo();
                        return true;
                    }
                }
            }
            return false;
        }

        private async Task<bool> CheckForUpdates()
        {
            // 🔹 1. Get local app version
            var localVersion = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            // The same string goes into the update link text, into GlobalInfo wrapped in
            // parentheses, and into the database after an upgrade. Storing this exact form makes
            // the next comparison equal.
            string stringInstalledDALVARIOVersion = localVersion.ToString();
            textBlockUpdate.Text = "  Update >>  " + stringInstalledDALVARIOVersion + "  ";
            GlobalInfo.DALVARIOVersion = "(" + stringInstalledDALVARIOVersion + ")";
            // 🔹 2. Fast local dev mode
            if (Environment.MachineName.ToLower() == "devmachine")
                return true;

            // 🔹 3. Get version from DB
            if (string.IsNullOrWhiteSpace(GlobalInfo.CompanyInfo.DALVARIOVersion))
                GlobalInfo.CompanyInfo.DALVARIOVersion = "0.0.0";

            // Version throws on a stored string that is not a valid version; callers catch it, and
            // in the Loaded handler the finally still closes the dialog.
            var dbDALVARIOVersion = new Version(GlobalInfo.CompanyInfo.DALVARIOVersion);

            // 🔹 4. Version logic
            var cloudVersion = GetCloudVersion();

            // Equal versions pass only when the cloud is unknown or not newer. A newer cloud
            // version falls through to the updater branch.
            if (dbDALVARIOVersion == localVersion)
            {
                if (cloudVersion == null || cloudVersion <= localVersion)
                    return true; // no update needed
            }

            // A newer database or cloud version launches the external updater in auto mode and
            // returns false; LoginFunction then closes the dialog and stops.
            if (dbDALVARIOVersion > localVersion || (cloudVersion != null && cloudVersion > localVersion))
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = @"C:\evmebexpos\DALVARIO.ExternalUpdater.exe",
                    Arguments = "--mode auto --app \"C:\\evmebexpos\\Pos_dk.exe\"",
                    UseShellExecute = true
                });
                return false;
            }

            if (dbDALVARIOVersion < localVersion)
            {
                // The dialog opened here is closed by LoginFunction after this returns, or by the
                // finally in the Loaded handler.
                ProgressDialogHost.IsOpen = true;

                if (Environment.MachineName.ToLower() != "devmachine")
                {
                    // Scripts run on a worker thread so the UI stays responsive. Order matters:
                    // Query630.sql runs only for databases older than 2.0.630, then Query.sql,
                    // then StoredProcedure.sql.
                    await Task.Run(() =>
                    {
                        if (dbDALVARIOVersion < System.Version.Parse("2.0.630"))
                        {
                            UpdateDatabase.RunSqlSecriptFile("DB\\Query630.sql");
                        }
                        UpdateDatabase.RunSqlSecriptFile("DB\\Query.sql");
                        UpdateDatabase.RunSqlSecriptFile("DB\\StoredProcedure.sql");

                        // Remove then Add replaces "offer" with "2" in the exe config, and
                        // RefreshSection makes ConfigurationManager reread it; the constructor
                        // then stops copying database files on later starts.
                        Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                        config.AppSettings.Settings.Remove("offer");
                        config.AppSettings.Settings.Add("offer", "2");
                        config.Save(ConfigurationSaveMode.Modified);
                        ConfigurationManager.RefreshSection("appSettings");
                    });

                    // The new version is written back and company info reloaded, so
                    // GlobalInfo.CompanyInfo.DALVARIOVersion now equals the local version.
                    await _updateData.CompanyInformationDALVARIOVersioAsync(stringInstalledDALVARIOVersion);
                    await backGroundFunctions.GetCompanyInfo();
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Downloads the update manifest and reads the text of the root element's "version" child.
        /// Any failure is logged and gives null, so callers treat the cloud version as unknown:
        /// network errors, bad XML, a missing node or an unparsable version.
        /// </summary>
        private Version GetCloudVersion()
        {
            try
            {
                using (WebClient web = new WebClient())
                {
                    // avoid caching
                    string url = "https://updates.example/pos_dk/setup/update.xml?cache=" + DateTime.Now.Ticks;
                    // The ticks query value makes each request URL different, so caches along the
                    // way return a fresh copy.
                    string xml = web.DownloadString(url);

                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xml);
                    return new Version(doc.DocumentElement.SelectSingleNode("version").InnerText);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("GetCloudVersion", "LoginView", ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Messenger handler; only the "LoginFocus" message moves focus to the user name box.
        /// </summary>
        private void SetLoginFocus(string obj)
        {
            if (obj == "LoginFocus")
            {
                TextboxUsername.Focus();
            }
        }
        /// <summary>
        /// Messenger handler; only "EnableLogin" re-runs the licence check and grid selection.
        /// </summary>
        private void Refresh(string obj)
        {
            if (obj == "EnableLogin")
            {
                EnableLogin();
            }
        }
        /// <summary>
        /// Reads the stored licence record for this hardware and returns its type and remaining
        /// days. It returns None when the hardware differs, the decrypted key has fewer than five
        /// fields, the expiry is past, the type is unknown or anything throws. Example: expiry 30
        /// days after the server date gives Trial with 30 days, or Rent with 25 days and an
        /// ExpireDate five days earlier.
        /// </summary>
        private async Task<LicenseModel> KeyIsExistAndValid()
        {
            var result = new LicenseModel();

            try
            {
                var dalModel = new DalModel();

                dalModel.Date = GlobalInfo.Hardware.PcFolderDate;
                dalModel.SerialNumber = GlobalInfo.Hardware.PcSerialNumber;
                dalModel.MotherboardId = GlobalInfo.Hardware.PcMotherboardId;
                dalModel.ApplicationIdName = GlobalInfo.EvmeBexPosName;
                var dalResult = await _getData.DalAsync(dalModel);

                GlobalInfo.ComputerDal = dalResult;
                // These globals are set before validation, so they keep the record's values even
                // when the licence is rejected.
                GlobalInfo.EvmeBexPosLicense = GlobalInfo.EvmeBexPosName + dalResult.ApplicationId;
                GlobalInfo.AppTitle = GlobalInfo.AppName + dalResult.ApplicationId;
                GlobalInfo.AppId = dalResult.ApplicationId;


                // Motherboard id, serial number and the transformed folder date must all equal the
                // stored record; the date is compared as text. A folder date that long.Parse
                // rejects throws and ends in the catch, giving None.
                if ((GlobalInfo.Hardware.PcMotherboardId != dalResult.MotherboardId)
                    || (GlobalInfo.Hardware.PcSerialNumber != dalResult.SerialNumber) || ((long.Parse(GlobalInfo.Hardware.PcFolderDate) * 1704).ToString() != dalResult.Date))

                {
                    return new LicenseModel { Type = Enums.SupportedActivationTypes.None, RemaindDays = 0 };
                }

                // version 1: It has prefix is 'Trial' 
                // version 3: It has prefix is 'Rent'
                string licenseExpireDateText = String.Empty;
                // Decrypted key is split on '|' and the fifth field is the expiry text. A null
                // result or fewer than five fields returns the stored activation type with zero
                // days, skipping the date check.
                var decString = StringCipher.Decrypt(dalResult.ApplicationKey)?.Split('|');
                if (decString != null && decString.Length > 4)
                {
                    licenseExpireDateText = decString[4];
                }
                else
                {
                    return new LicenseModel
                    {
                        Type = (Enums.SupportedActivationTypes)dalResult.ActivationTypeId,
                        RemaindDays = 0
                    };
                }

                var licenseExpireDate = TryParse.GetPCDateFormat(licenseExpireDateText, "dd-MM-yyyy");
                var serverDate = await _globalFunctions.GetPcDate();

                // >= makes the licence valid through the whole expiry day itself.
                var isValidLicense = licenseExpireDate >= serverDate;

                // Subscribe button will be visible, if license is trial
                if (dalResult.ActivationTypeId == (int)Enums.SupportedActivationTypes.Trial)
                {
                    btnBuySubscribe.Visibility = Visibility.Visible;
                }

                if (!isValidLicense)
                {
                    return new LicenseModel { Type = Enums.SupportedActivationTypes.None, RemaindDays = 0 };
                }
                else
                {
                    switch (dalResult.ActivationTypeId)
                    {
                        case (int)Enums.SupportedActivationTypes.Trial:
                            {
                                return new LicenseModel { Type = Enums.SupportedActivationTypes.Trial, RemaindDays = (licenseExpireDate - serverDate).Days, ExpireDate = licenseExpireDate };
                            }
                        case (int)Enums.SupportedActivationTypes.Rent:
                            {
                                // Rent licences are treated as ending five days before the stored
                                // expiry. With an expiry 10 days away, RemaindDays is 5 and
                                // ExpireDate is the adjusted date.
                                return new LicenseModel { Type = Enums.SupportedActivationTypes.Rent, RemaindDays = (licenseExpireDate.AddDays(-5) - serverDate).Days, ExpireDate = licenseExpireDate.AddDays(-5) };
                            }
                        default:
                            return new LicenseModel { Type = Enums.SupportedActivationTypes.None, RemaindDays = 0 };
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("KeyIsExistAndValid", "LoginView", ex.Message);
                return new LicenseModel { Type = Enums.SupportedActivationTypes.None, RemaindDays = 0 };
            }
        }
        /// <summary>
        /// Dispatcher.Invoke receives an async lambda, so it returns as soon as the licence check
        /// first awaits. Callers go on while the grids are chosen later on the UI thread.
        /// </summary>
        private void EnableLogin()
        {
            Application.Current.Dispatcher.Invoke(async () =>
            {
                var license = await KeyIsExistAndValid();
                // Rent hides subscription and registration, then shows the login grid only with
                // days left; otherwise the deactivated panel is shown.
                if (license.Type == Enums.SupportedActivationTypes.Rent)
                {
                    btnBuySubscribe.Visibility = Visibility.Collapsed;
                    gridRegistration.Visibility = Visibility.Collapsed;
                    if (license.RemaindDays > 0)
                    {
                        gridLogin.Visibility = Visibility.Visible;
                        tbExpireValue.Text = license.RemaindDays.ToString();
                        tbExpireValue.ToolTip = license.ExpireDate?.ToShortDateString();
                    }
                    else
                    {
                        deactivatedLicense.Visibility = Visibility.Visible;
                    }
                }
                else if (license.Type == Enums.SupportedActivationTypes.Trial)
                {
                    gridLogin.Visibility = Visibility.Visible;
                    btnBuySubscribe.Visibility = Visibility.Visible;
                    tbExpireValue.Text = license.RemaindDays.ToString();
                    tbExpireValue.ToolTip = license.ExpireDate?.ToShortDateString();
                    if (license.RemaindDays < 1)
                    {
                        tbExpireValue.Foreground = Brushes.Red;
                    }
                }
                else if (applicationId == 0)
                {
                    btnBuySubscribe.Visibility = Visibility.Visible;
                }
                else
                {
                    deactivatedLicense.Visibility = Visibility.Visible;
                }
            });
        }
        /// <summary>
        /// Despite the name it only protects: it opens the config of the given executable and
        /// encrypts connectionStrings with the DPAPI provider when not already protected, then
        /// saves. Any exception, such as a missing config file, is swallowed.
        /// </summary>
        private static void ToggleConfigEncryption(string exeConfigName)
        {
            // Takes the executable file name without the
            // .config extension.
            try
            {
                // Open the configuration file and retrieve 
                // the connectionStrings section.
                Configuration config = ConfigurationManager.
                    OpenExeConfiguration(exeConfigName);

                ConnectionStringsSection section =
                    config.GetSection("connectionStrings")
                    as ConnectionStringsSection;

                if (!section.SectionInformation.IsProtected)
                {
                    // Encrypt the section.
                    section.SectionInformation.ProtectSection(
                        "DataProtectionConfigurationProvider");
                }
                config.Save();

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Resolves the real user name and signs in. Example input x"SERVER"DB"bob splits into four
        /// parts, so the user is bob in local mode, and CreateConnectionString used SERVER and DB.
        /// A name ending in "test" with password "test" becomes "test", ahead of local mode. On
        /// success the user's globals and rights are loaded; otherwise message m9 is shown.
        /// </summary>
        private async Task<bool> CheckUser()
        {
            var username = TextboxUsername.Text;

            // Check if user open multi GGEvmeBex in local mode
            var isLocalMode = false;
            if (username.Contains('"'))
            {
                var conStr = TextboxUsername.Text.Split('"');
                if (conStr.Length > 3)
                {
                    username = conStr[3];
                    isLocalMode = true;
                }
            }

            // Check if user in test mode
            if (username.EndsWith("test") && TextboxPass.Password == "test")
            {
                username = "test";
            }
            else if (!isLocalMode)
            {
                username = TextboxUsername.Text;
            }

            var loginUser = await _getData.UserLoginAsync(username, TextboxPass.Password);

            // Id above zero means the login was accepted; a null result fails through the lifted
            // comparison.
            if (loginUser?.Id > 0)
            {
                // set global variables
                GlobalInfo.Username = loginUser.UserName;
                GlobalInfo.Fuldnavn = loginUser.Name;
                GlobalInfo.UserId = loginUser.Id;

                var userRights = await _getData.UserRightsAsync(loginUser.Id);
                // Menu rights come from CreateUserRights; GetFirstAllowedPageAndTab later reads
                // them by menu name.
                GlobalInfo.UserRights = _globalFunctions.CreateUserRights(loginUser.Id, userRights);
                GlobalInfo.UserFunctionRights = await _getData.UserFunctionRightsAsync(GlobalInfo.UserId);
                GlobalInfo.Userlanguage = loginUser.Language;

                return true;
            }

            new MessageBoxCustom(messageName["m9"], MessageType.Warning, MessageButtons.Ok).ShowDialog();

            return false;
        }
        /// <summary>
        /// Finds this computer's record or creates one. For an existing record with global server
        /// access and a client id, the remote store names are added to the combo box, skipping
        /// names already there, and the box is shown. Creation failure shows m10 and returns false.
        /// Only an existing record marked TSS loads fiskal settings and authenticates.
        /// </summary>
        private async Task<bool> GetComputerData()
        {
            var pc = await _getData.ComputerByNameAsync();
            if (pc.Id > 0)
            {
                GlobalInfo.ComputerId = pc.Id;

                if (pc.IsGlobalServersAccessEnabled && pc.AspNetDALVARIOClientId > 0)
                {
                    // Replaces the list on each call; CreateConnectionString reads it when
                    // building the connection.
                    dalvarioClients = await _dalvaRioApi.GetCouldServersAsync(pc.AspNetDALVARIOClientId);
                    foreach (var store in dalvarioClients)
                    {
                        if (!comboBoxStores.Items.Contains(store.Name))
                        {
                            comboBoxStores.Items.Add(store.Name);
                        }
                    }
                    comboBoxStores.Visibility = Visibility.Visible;
                }
            }
            else
            {
                var newPc = await _addData.ComputerAsync();
                if (newPc?.Id > 0)
                {
                    GlobalInfo.ComputerId = newPc.Id;
                }
                else
                {
                    new MessageBoxCustom(messageName["m10"], MessageType.Warning, MessageButtons.Ok).ShowDialog();
                    return false;
                }
            }

            // Uses the looked-up record, not the newly created one, so a computer added on this
            // run skips the TSS setup.
            if (pc?.Id > 0)
            {
                if (pc?.IsTss ?? false)
                {
                    GlobalInfo.IsTssComputer = true;
                    var globalFunctions = new GlobalFunctions();
                    await globalFunctions.GetFiskalySetting();

                    await Fiskaly.FiskalyAPI.Authenticate();
                }
            }

            return true;
        }
        /// <summary>
        /// Enter in the user name box logs in at once when the name alone is accepted with an empty
        /// password; otherwise focus moves on, usually to the password box.
        /// </summary>
        private async void TextboxUsername_KeyDown(object sender, KeyEventArgs e)
        {
            if (!(sender is Control control)) return;
            if (e.Key == Key.Return)
            {
                if (await CheckUserNameWithOutPassWord())
                {
                    await LoginFunction();
                }
                else
                {
                    control.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }
        /// <summary>
        /// True when UserLoginAsync accepts the typed name with an empty password.
        /// </summary>
        private async Task<bool> CheckUserNameWithOutPassWord()
        {
            string username = TextboxUsername.Text;
            var loginUser = await _getData.UserLoginAsync(username, String.Empty);
            return (loginUser?.Id > 0);
        }
        /// <summary>
        /// Certain password values open another view directly. Otherwise the connection string is
        /// rebuilt, the "ItServer" password swaps in admin credentials, the version check runs
        /// again, and CheckUser signs in. Then the first allowed page opens, the store is
        /// remembered and an employee log-in event is stored. Errors are logged and shown.
        /// </summary>
        private async Task LoginFunction()
        {
            try
            {
                if (TextboxPass.Password == "fiskdb") { Switcher.Switch("Pos_dk.View.ExecuteSql"); return; }
                if (TextboxPass.Password == "fiskaly") { Switcher.Switch("Pos_dk.View.FiskalyView"); return; }
                if (TextboxPass.Password.ToLower() == "u2badmin") { Switcher.Switch("Pos_dk.View.Setting.DalvarioAdmin.AdminView"); return; }

                // False only when dal.txt cannot be read; the login then stops silently after the
                // error box already shown.
                if (CreateConnectionString(TextboxUsername.Text, TextboxPass.Password))
                {
                    // Login as IT Server
                    if (TextboxPass.Password == "ItServer")
                    {
                        // Typed values are replaced by the admin account from the database, so
                        // CheckUser signs in as that account.
                        var itServer = await _getData.UserLoginAdminAsync();
                        TextboxUsername.Text = itServer.UserName ?? "";
                        TextboxPass.Password = itServer.PasswordValue ?? "";
                    }

                    // Runs against the freshly built connection; false means the updater was
                    // started or the version check failed, so the dialog closes and login stops.
                    if (!await CheckForUpdates())
                    {
                        ProgressDialogHost.IsOpen = false;
                        return;
                    }
                    ProgressDialogHost.IsOpen = false;

                    if (await CheckUser())
                    {
                        // A quoted name points at another server or database, so all shop data is
                        // reloaded for it before leaving the screen.
                        if (TextboxUsername.Text.Contains('"'))
                        {
                            await InitializeData();
                        }
                        // Boxes are cleared so the next return to this screen starts empty.
                        TextboxUsername.Text = "";
                        TextboxPass.Password = "";

                        var location = await GetFirstAllowedPageAndTab();
                        // Both values null means no menu granted any tab; the user stays on the
                        // login screen.
                        if (location.page == null || location.tab == null)
                        {
                            MessageBox.Show("You do not have access to any page.");
                            return;
                        }
                        // 🔹 Switch page
                        Switcher.Switch(location.page);
                        // The sale view is taken from the control cache after switching and told
                        // to start a session for the new user.
                        if (location.page.EndsWith("DynamicSaleView"))
                        {
                            if (GlobalInfo.UserControlsCache.FirstOrDefault(x => x.Uri.EndsWith("DynamicSaleView"))?.UserControl is DynamicSaleView dyview)
                            {
                                await dyview.StartNewUserAsync();
                            }
                        }

                        // Store name is recorded only when the store selector is shown.
                        if (comboBoxStores.Visibility == Visibility.Visible)
                        {
                            GlobalInfo.StoreName = comboBoxStores?.SelectedItem?.ToString();
                        }

                        // SAF-T employee log-in event saved through a new AddData after the
                        // context singleton is fetched.
                        EventModel e = new EventModel();
                        e.EventTypeID = (int)Enums.SupportedSAFTEventTypes.Employee_log_In;
                        IxbenixDataContextSingleton.Instance.GetContext();
                        var addData = new AddData();
                        await addData.EventAsync(e);
                    }
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("LoginFunction", "LoginView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }
        private async void TextboxPass_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                await LoginFunction();
            }
        }
        private async void BtLogin_Click(object sender, RoutedEventArgs e)
        {
            await LoginFunction();
        }
        /// <summary>
        /// Copies the bundled Pos_dk database and log file from the relative DB folder to
        /// LocalAppData\EvmeBexPos. Each file is copied only when absent, so existing data is never
        /// overwritten. A failure is logged and shown, and startup continues.
        /// </summary>
        private void CopyDataBaseFilesFromInstallationFolderToAppDataFolder()
        {
            try
            {
                string folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvmeBexPos");
                if (!Directory.Exists(folderPath))
                {
                    Directory.CreateDirectory(folderPath);
                }

                var mdfFileName = "Pos_dk.mdf";
                string sourceMdfPath = Path.Combine("DB\\", mdfFileName);
                string destMdfPath = Path.Combine(folderPath + "\\", mdfFileName);
                if (!File.Exists(destMdfPath))
                {
                    File.Copy(sourceMdfPath, destMdfPath);
                }

                var mdfLogFileName = "Pos_dk_log.ldf";
                string sourceLogMdfPath = Path.Combine("DB\\", mdfLogFileName);
                string destLogMdfPath = Path.Combine(folderPath + "\\", mdfLogFileName);
                if (!File.Exists(destLogMdfPath))
                {
                    File.Copy(sourceLogMdfPath, destLogMdfPath);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("CopyDataBaseFilesFromInstallationFolderToAppDataFolder", "LoginView", ex.Message);
                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
        }

        /// <summary>
        /// Rebuilds the connection only at startup with empty input, for a quoted user name, or
        /// when remote stores exist; otherwise it returns true and the current connection stays.
        /// Later sources override earlier ones: default name, test or quoted name, dal.txt, quoted
        /// server, selected store. Returns false only when dal.txt cannot be read.
        /// </summary>
        private bool CreateConnectionString(string username, string password)
        {
            if ((username == "" && password == "") ||
                (username.Contains('"') || dalvarioClients.Count() > 0))
            {
                string[] userNameSpritted = username.Split('"');

                // Open App.Config of executable
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                ConnectionStringsSection section = (ConnectionStringsSection)config.GetSection("connectionStrings");

                // Update Database name in app.config file
                string databaseName;
                // Test credentials select the test database; a quoted name with a non-empty third
                // part uses that part; otherwise the default name applies.
                if (username.EndsWith("test") && password == "test")
                {
                    databaseName = "Pos_dktest";
                }
                else if (username.Contains('"') && userNameSpritted.Length > 2 && !string.IsNullOrEmpty(userNameSpritted[2]))
                {
                    databaseName = userNameSpritted[2];
                }
                else
                {
                    databaseName = "Pos_dk";
                }

                // Update Server Name in app.config file
                try
                {
                    // First line of dal.txt is server or server|database. The server always comes
                    // from here, and a second field replaces the database chosen above, including
                    // the test one.
                    using (StreamReader sr = new StreamReader(@"C:\Windows\System32\dal.txt"))
                    {
                        var firstline = sr.ReadLine().Split('|');
                        GlobalInfo.Server = firstline[0]?.Trim();
                        if (firstline.Length > 1)
                        {
                            databaseName = firstline[1]?.Trim();
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("CreateConnectionString", "LoginView", ex.Message);
                    new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
                    return false;
                }

                // Split of a quoted name has at least two parts, so index 1 exists; a non-empty
                // second part overrides the server from dal.txt.
                if (username.Contains('"') && !string.IsNullOrEmpty(userNameSpritted[1])) GlobalInfo.Server = userNameSpritted[1];

                if (dalvarioClients.Count() > 0)
                {
                    var selectedStore = dalvarioClients.FirstOrDefault(x => x.Name == comboBoxStores.SelectedItem?.ToString());
                    // Picked store's VPN address is used only when it is not this computer's own
                    // client, so choosing the local store keeps the dal.txt server.
                    if (!string.IsNullOrWhiteSpace(selectedStore?.VpnIP) && GlobalInfo.CompanyInfo.Computer.AspNetDALVARIOClientId != selectedStore.Id)
                        GlobalInfo.Server = selectedStore.VpnIP;
                }

                // Config is rewritten only when database or server changed since the last build,
                // which avoids saving and re-encrypting on every login.
                if (LocalDbName != databaseName || LocalDbServer != GlobalInfo.Server)
                {
                    LocalDbName = databaseName;
                    LocalDbServer = GlobalInfo.Server;
                    // Server containing "local", in any case, uses LocalDB with the database file
                    // attached from LocalAppData by name: Pos_dk gives Pos_dk.mdf, the file
                    // CopyDataBaseFilesFromInstallationFolderToAppDataFolder places. Otherwise the
                    // server's SQLEXPRESS instance and catalog are used.
                    if (GlobalInfo.Server.ToLower().Contains("local"))
                    {
                        string localDbFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) ?? "", "EvmeBexPos");
                        GlobalInfo.ConnectionString = "Data Source=(LocalDB)\\MSSQLLocalDB;AttachDbFilename=" + localDbFolder + "\\" + databaseName + ".mdf; Integrated Security=true;MultipleActiveResultSets=True;";
                    }
                    else
                    {
                        GlobalInfo.ConnectionString =
                            "Data Source=" + GlobalInfo.Server + "\\SQLEXPRESS;Initial Catalog=" + databaseName + ";User ID=sa;Password=YOUR_DB_PASSWORD; MultipleActiveResultSets=True";
                    }
                    // Saved into the ConnectionString1 entry, reloaded, then the section is
                    // encrypted in both named configs.
                    section.ConnectionStrings["ConnectionString1"].ConnectionString = GlobalInfo.ConnectionString;
                    config.Save();
                    ConfigurationManager.RefreshSection("connectionStrings");
                    ToggleConfigEncryption("Pos_dk.vshost.exe");
                    ToggleConfigEncryption("Pos_dk.exe");

                    // Tells the main window which border to show, test or real database, only when
                    // the connection actually changed.
                    if (username.EndsWith("test") && password == "test")
                    {
                        Messenger.Send<string>("ChangeBorder-TestDB");
                    }
                    else
                    {
                        Messenger.Send<string>("ChangeBorder-RealDB");
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Loads everything the screen needs in a fixed order. Language texts come first so message
        /// boxes below can find their keys. Hardware data precedes the licence check, and company
        /// info precedes the terminal check and phone number. The background lists and the cash-up
        /// state follow, and EnableLogin runs last. An error about the config protection provider
        /// sends "Login-CloseApp"; other errors are only logged.
        /// </summary>
        private async Task InitializeData()
        {
            try
            {
                messageName = await Helper.Language.GetUserLanguage(this, "Login", _globalFunctions.GetWindowsLanguage());

                GlobalInfo.Hardware = _globalFunctions.GetHardwareData();

                await GetComputerData();
                applicationId = await _evmeBexApi.ValidationLicense();
                backGroundFunctions = new BackGroundFunctions();

                await backGroundFunctions.GetCompanyInfo();
                // Support number chosen by country: Sweden gets one number, every other country
                // the other.
                GlobalInfo.DALVARIOPhoneNo = GlobalInfo.CompanyInfo.CountryId == (int)Enums.SupportedCountries.Sweden ? "+46 000 00 00 00" : "+45 00 00 00 00";

                // we are initialising it here for now , because putting it anywhere else was causing a problem where it would try to open port 'com1' forever .

                if (GlobalInfo.CompanyInfo.TerminalId == 1)
                {
                    try
                    {
                        if (_isVerifoneP400Initialized == false)
                        {
                            _dankortP400Core = new DankortP400Core();
                            _dankortP400Core.InitialiseVim();
                            _isVerifoneP400Initialized = true;
                        }
                        else
                        {
                            _dankortP400Core.RegisterMessengerHandlers();
                        }

                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.WriteLog("InitializeData", "LoginView", ex.Message);
                    }
                }

                await backGroundFunctions.GetFunctionsList();
                await backGroundFunctions.GetLanguageInfo();
                await backGroundFunctions.GetPayments();
                await backGroundFunctions.GetEventTypes();
                await backGroundFunctions.GetMobilePayInfo();
                await backGroundFunctions.GetVexelPayInfo();
                await backGroundFunctions.RunWordPressApis();
                await backGroundFunctions.GetPosPlusBaseInfo();
                await backGroundFunctions.RunAccountentService();

                // Icon name follows the cash-up status: open status gives the open-lock icon.
                GlobalInfo.SaleStartEndIcon = (await _getData.KasseAfstemningStatusAsync()).Status == true ? "LockOpenVariantOutline" : "LockOutline";

                // Set just before EnableLogin, after all background loads succeeded; an exception
                // above leaves it unchanged.
                GlobalInfo.IsGetAllInfoDone = true;

                EnableLogin();
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("InitializeData", "LoginView", ex.Message);
                if (ex.Message.Contains("configProtectionProvider"))
                {
                    Messenger.Send<string>("Login-CloseApp");
                }
            }
        }
        /// <summary>
        /// Opens the link with the shell's default handler and marks the event handled.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
        /// <summary>
        /// Ctrl+L opens the language editor for this view's texts; F2 moves focus to the command
        /// box.
        /// </summary>
        private void MainGrid_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.L)
                {
                    var languageWin = new LanguageView("Login", "LoginView");
                    languageWin.Show();
                }
            }
            if (e.Key == Key.F2)
            {
                TextboxCommand.Focus();
            }
        }
        /// <summary>
        /// Swaps the login grid for the registration grid.
        /// </summary>
        private void BtnBuySubscribe_Click(object sender, RoutedEventArgs e)
        {
            gridRegistration.Visibility = Visibility.Visible;
            btnBuySubscribe.Visibility = Visibility.Collapsed;
            gridLogin.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Enter in the command box acts on its value: two values open other views, and "ItServer"
        /// reveals the login grid and focuses the user name.
        /// </summary>
        private async void TextboxCommand_KeyDown(object sender, KeyEventArgs e)
        {



            if (e.Key == Key.Return)
            {
                if (TextboxCommand.Password == "fiskdb")
                {
                    Switcher.Switch("Pos_dk.View.ExecuteSql");
                }
                else if (TextboxCommand.Password == "fiskaly")
                {
                    Switcher.Switch("Pos_dk.View.FiskalyView");
                }
                else if (TextboxCommand.Password == "ItServer")
                {
                    gridLogin.Visibility = Visibility.Visible;
                    TextboxUsername.Focus();
                }
            }
        }

        /// <summary>
        /// Returns early with an error box when the given file is absent. Otherwise it writes a
        /// helper command script to the temp folder without a byte-order mark, which cmd.exe would
        /// read as part of the first line. It then runs msiexec with fixed paths to reinstall all
        /// features quietly with a verbose log, waits for it and ends the process with code 0.
        /// </summary>
        public static void InstallFromLocalMsiAndExit(string msiPath)
        {
            if (!File.Exists(msiPath))
            {
                System.Windows.MessageBox.Show("MSI file not found:\n" + msiPath,
                    "Update", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            string logPath = Path.Combine(GlobalInfo.EvmeBexFolder, "DALVARIO_Pos_Upgrade.log");

            // Helper .cmd script that runs msiexec reinstall
            string script = $@"
            @echo off
            setlocal
            echo Updating... please wait.
            msiexec /i ""{msiPath}"" REINSTALL=ALL REINSTALLMODE=vomus /qb! /norestart /L*v ""{logPath}""
            echo Done.
            ";
            // Save the script WITHOUT BOM
            string cmdPath = Path.Combine(Path.GetTempPath(), "run_update_" + Guid.NewGuid().ToString("N") + ".cmd");
            File.WriteAllText(cmdPath, script, new UTF8Encoding(false)); // false = no BOM



            var psi = new ProcessStartInfo
            {
                FileName = "msiexec.exe",
                // quotes added around the path
                Arguments = $@"/i ""C:\evmebexpos\PosSetup.msi"" REINSTALL=ALL REINSTALLMODE=vomus /qn /L*v ""C:\evmebexpos\update_from_app.log""",
                UseShellExecute = false,
                CreateNoWindow = true,
                Verb = "runas"
            };
            using (var p = Process.Start(psi))
            {
                p.WaitForExit(); // or p.WaitForExit(timeout)
                var code = p.ExitCode; // inspect code if needed (0 = success)
            }

            // Exit the application after the installer has finished
            Environment.Exit(0);
        }


        /// <summary>
        /// Looks up the installed product code from the upgrade code, uninstalls it quietly, waits
        /// five seconds, installs the MSI at the fixed path and shuts the app down so its files are
        /// not locked. Each msiexec call is awaited to exit in StartMsiexec; a start failure stops
        /// the sequence with a message.
        /// </summary>
        private async void UpdateFunction()
        {
            try
            {
                // Point to the new MSI (downloaded or local)
                string newMsiPath = @"C:\evmebexpos\PosSetup.msi";
                if (!File.Exists(newMsiPath))
                {
                    System.Windows.MessageBox.Show($"MSI not found: {newMsiPath}", "Update", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // 1) Uninstall old (current installed) product
                //    Use the upgrade code to find the exact ProductCode of the version to remove.
                //    (This avoids hardcoding product GUIDs.)
                string oldProductCode = FindProductCodeByUpgradeCode(Guid.Parse("1013BA96-4828-4583-BD61-167574145100"));
                if (!StartMsiexec($"/x {oldProductCode} /qn"))
                {
                    System.Windows.MessageBox.Show("Failed to start uninstall process.", "Update", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                await Task.Delay(TimeSpan.FromSeconds(5));
                // 2) Install new MSI
                if (!StartMsiexec($"/i \"{newMsiPath}\" /qn"))
                {
                    System.Windows.MessageBox.Show("Failed to start install process.", "Update", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Close the app so files aren't locked
                System.Windows.MessageBox.Show("Update started. The installer will finish in the background.", "Update", MessageBoxButton.OK, MessageBoxImage.Information);
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show($"Update failed: {ex.Message}", "Update", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Shell execute with the runas verb asks for elevation. Declining the prompt throws, which
        /// is caught and returns false; otherwise it waits for msiexec to exit and returns true.
        /// </summary>
        private bool StartMsiexec(string arguments)
        {
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = "msiexec.exe",
                    Arguments = arguments,
                    UseShellExecute = true, // ShellExecute required for Verb=runas
                    Verb = "runas" // prompts UAC if needed
                };
                var p = Process.Start(psi);
                p.WaitForExit(); // or p.WaitForExit(timeout)
                return p != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Registry stores upgrade codes as packed subkey names whose value names are packed
        /// product codes. The matching subkey is found case-insensitively and its first value name
        /// is unpacked. Null comes back when the key is absent, nothing matches, or the subkey has
        /// no values.
        /// </summary>
        public static string FindProductCodeByUpgradeCode(Guid upgradeCode)
        {
            // This reads the Installer registry to map UpgradeCode -> ProductCode.
            // Path: HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes
            string upgradeKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes";
            string packed = PackGuid(upgradeCode);
            using (var upgradesKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(upgradeKeyPath))
            {
                if (upgradesKey == null) return null;

                foreach (var subKey in upgradesKey.GetSubKeyNames())
                {
                    if (string.Equals(subKey, packed, StringComparison.OrdinalIgnoreCase))
                    {
                        using (var sub = upgradesKey.OpenSubKey(subKey))
                        {
                            if (sub == null) break;
                            // Values are packed ProductCodes
                            var values = sub.GetValueNames();
                            if (values.Length == 0) break;
                            // Take the first; expand to multiple if you store multiple versions
                            return UnpackGuid(values[0]);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Reorders the 32 uppercase hex digits: the first eight in reversed two-digit pairs, then
        /// each next four-digit group the same way, keeping the last sixteen. Example:
        /// 0123456789ABCDEF0011223344556677 gives 67452301AB89EFCD0011223344556677.
        /// </summary>
        private static string PackGuid(Guid guid)
        {
            string s = guid.ToString("N").ToUpper(); // 32 hex chars
            return s.Substring(6, 2) + s.Substring(4, 2) + s.Substring(2, 2) + s.Substring(0, 2)
                 + s.Substring(10, 2) + s.Substring(8, 2) + s.Substring(14, 2) + s.Substring(12, 2)
                 + s.Substring(16, 4) + s.Substring(20, 12);
        }

        /// <summary>
        /// Same pair reordering, which undoes PackGuid: 67452301AB89EFCD0011223344556677 returns
        /// {01234567-89AB-CDEF-0011-223344556677}. Input must hold exactly 32 hex digits, or
        /// Substring or ParseExact throws.
        /// </summary>
        private static string UnpackGuid(string packed)
        {
            // Reverse of PackGuid, then wrap with braces like ProductCode string format
            string s = packed.Substring(6, 2) + packed.Substring(4, 2) + packed.Substring(2, 2) + packed.Substring(0, 2)
                     + packed.Substring(10, 2) + packed.Substring(8, 2) + packed.Substring(14, 2) + packed.Substring(12, 2)
                     + packed.Substring(16, 4) + packed.Substring(20, 12);
            var guid = Guid.ParseExact(s, "N");
            return guid.ToString("B").ToUpper(); // e.g. {XXXXXXXX-XXXX-...}
        }

        /// <summary>
        /// Clicking the version text starts the external updater in manual mode.
        /// </summary>
        private async void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = @"C:\evmebexpos\DALVARIO.ExternalUpdater.exe",
                Arguments = $"--mode manual --app \"C:\\evmebexpos\\Pos_dk.exe\"",
                UseShellExecute = true
            });



        }

        /// <summary>
        /// Searches the 64-bit and then the 32-bit uninstall keys for an exact DisplayName match
        /// and returns its DisplayVersion; null if that value is not a string. No match or any
        /// registry error gives an empty string.
        /// </summary>
        private string GetInstalledDALVARIOVersion(string productName)
        {
            try
            {
                // Check both 64-bit and 32-bit uninstall registry paths
                var registryViews = new[] { Microsoft.Win32.RegistryView.Registry64, Microsoft.Win32.RegistryView.Registry32 };

                foreach (var view in registryViews)
                {
                    using (var hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, view))
                    {
                        using (var uninstallKey = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
                        {
                            if (uninstallKey == null) continue;

                            foreach (string subKeyName in uninstallKey.GetSubKeyNames())
                            {
                                using (var subKey = uninstallKey.OpenSubKey(subKeyName))
                                {
                                    var displayName = subKey?.GetValue("DisplayName") as string;
                                    if (displayName == productName)
                                    {
                                        return subKey.GetValue("DisplayVersion") as string;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return "";
        }
        /// <summary>
        /// Walks the menus in list order and returns the first view and tab the user's rights
        /// allow, or two nulls. StartSale is skipped while the cash-up is open, so the next allowed
        /// menu wins. Example: open sale and only Sale Tab2 granted gives DynamicSaleView with
        /// Tab2.
        /// </summary>
        private async Task<(string page, string tab)> GetFirstAllowedPageAndTab()
        {
            var openStatus = await _getData.KasseAfstemningStatusAsync();

            var menuAccessList = new List<MenuAccessModel>
            {
                new MenuAccessModel { Menu = Enums.SupportedMenus.StartSale, ViewName = "Pos_dk.View.Sale.SaleStartView",  Tabs = new List<string>{"Tab1","Tab2","Tab3","Tab4","Tab5"},IsSaleOpen = openStatus.Status },
                new MenuAccessModel { Menu = Enums.SupportedMenus.Sale,          ViewName = "Pos_dk.View.Sale.DynamicSaleView",   Tabs = new List<string>{"Tab1","Tab2","Tab3","Tab4","Tab5"} },
                new MenuAccessModel { Menu = Enums.SupportedMenus.EndSale,       ViewName = "Pos_dk.View.Sale.SaleEndView",       Tabs = new List<string>{"Tab1","Tab2","Tab3","Tab4","Tab5"} },
                new MenuAccessModel { Menu = Enums.SupportedMenus.DailyReport,   ViewName = "Pos_dk.View.Sale.DailyReport",       Tabs = new List<string>{"Tab1","Tab2","Tab3","Tab4","Tab5"} },
                new MenuAccessModel { Menu = Enums.SupportedMenus.Group,         ViewName = "Pos_dk.View.Groups.GroupView",       Tabs = new List<string>{"Tab1","Tab2","Tab3","Tab4","Tab5"} },
                new MenuAccessModel { Menu = Enums.SupportedMenus.Item,          ViewName = "Pos_dk.View.Item.ItemCreateView",    Tabs = new List<string>{"Tab1","Tab2","Tab3","Tab4","Tab5"} },
                new MenuAccessModel { Menu = Enums.SupportedMenus.Offer,         ViewName = "Pos_dk.View.Item.OfferView",         Tabs = new List<string>{"Tab1","Tab2","Tab3","Tab4","Tab5"} },
                new MenuAccessModel { Menu = Enums.SupportedMenus.GiftCard,      ViewName = "Pos_dk.View.GiftCardView",           Tabs = new List<string>{"Tab1","Tab2","Tab3","Tab4","Tab5"} },
                new MenuAccessModel { Menu = Enums.SupportedMenus.Reporting,     ViewName = "Pos_dk.View.Report.ReportingView",   Tabs = new List<string>{"Tab1","Tab2","Tab3","Tab4","Tab5"} },
                new MenuAccessModel { Menu = Enums.SupportedMenus.Customer,      ViewName = "Pos_dk.View.CustomerView",           Tabs = new List<string>{"Tab1","Tab2","Tab3","Tab4","Tab5"} },
                new MenuAccessModel { Menu = Enums.SupportedMenus.Employee,      ViewName = "Pos_dk.View.UserView",               Tabs = new List<string>{"Tab1","Tab2","Tab3","Tab4","Tab5"} },
                new MenuAccessModel { Menu = Enums.SupportedMenus.PaymentRegistration, ViewName = "Pos_dk.View.PurchaseView",    Tabs = new List<string>{"Tab1","Tab2","Tab3","Tab4","Tab5"} },
                new MenuAccessModel { Menu = Enums.SupportedMenus.Setting,       ViewName = "Pos_dk.View.SettingView",            Tabs = new List<string>{"Tab1","Tab2","Tab3","Tab4","Tab5"} }
            };

            foreach (var menu in menuAccessList)
            {
                // Only the StartSale entry sets IsSaleOpen; the others keep false and are never
                // skipped here.
                if (menu.IsSaleOpen) continue;

                var userRight = GlobalInfo.UserRights
                    .FirstOrDefault(x => x.MenuName == menu.Menu.ToString());

                // Menus without a rights row, matched by enum name, are passed over.
                if (userRight == null) continue;

                foreach (var tab in menu.Tabs)
                {
                    // Tab names map to the matching boolean on the rights row; any other name
                    // counts as no access.
                    bool hasAccess = tab switch
                    {
                        "Tab1" => userRight.Tab1,
                        "Tab2" => userRight.Tab2,
                        "Tab3" => userRight.Tab3,
                        "Tab4" => userRight.Tab4,
                        "Tab5" => userRight.Tab5,
                        _ => false
                    };

                    if (hasAccess)
                    {
                        return (menu.ViewName, tab);
                    }
                }
            }

            return (null, null);
        }
        /// <summary>
        /// One menu entry for the page search: its menu enum, view path, tab names and, for
        /// StartSale only, the cash-up status.
        /// </summary>
        public class MenuAccessModel
        {
            public Enums.SupportedMenus Menu { get; set; }
            public string ViewName { get; set; }
            public List<string> Tabs { get; set; } = new List<string>();
            public bool IsSaleOpen { get; set; }
        }
    }
}
