/*
 * Runs a one-shot update of the point-of-sale program under a fixed folder. Command-line flags are
 * read in the constructor, and the update starts once the window has loaded. StartUpdateAsync
 * follows a fixed sequence: an optional confirmation, a lock file, downloading a zip into the
 * Updates folder, closing the running program, a timestamped backup, extraction over the program
 * folder, and a relaunch. If extraction throws, the backup is copied back and the program
 * restarted before the error reaches the window. SetProgress sends every status change to the UI
 * thread through the dispatcher.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace DALVARIO.ExternalUpdater
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Backup and Updates sit inside this folder, so the backup walk has to skip them to avoid
        /// copying earlier backups or the downloaded package.
        /// </summary>
        private const string AppFolder = @"C:\evmebexpos";
        private const string UpdatesFolder = @"C:\evmebexpos\Updates";
        private const string BackupFolder = @"C:\evmebexpos\Backup";
        private string _appPath;
        private string _mode;
        /// <summary>
        /// Holds a round-trip ("O") timestamp and exists only while an update is running; the
        /// finally block in StartUpdateAsync removes it.
        /// </summary>
        private const string UpdateLockFile = @"C:\evmebexpos\update.lock";
        private const string VersionXmlUrl = "https://pos-updates.example/pos_dk/setup/update.xml";
        private const string ZipUrl = "https://pos-updates.example/pos_dk/setup/PosUpdate.zip";
        
        /// <summary>
        /// Baseline for the speed and remaining-time estimate; it is reset at the start of each
        /// download.
        /// </summary>
        private DateTime _downloadStarted;

        public MainWindow()
        {
            InitializeComponent();

            // Element 0 is the executable path, and GetArg scans the rest in pairs such as "--mode
            // manual --app C:\path\pos.exe".
            var args = Environment.GetCommandLineArgs();
            _mode = GetArg(args, "--mode");
            _appPath = GetArg(args, "--app");

            Loaded += MainWindow_Loaded;
        }
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await StartUpdateAsync();
        }

        private async Task StartUpdateAsync()
        {
            try
            {

                Directory.CreateDirectory(UpdatesFolder);
                Directory.CreateDirectory(BackupFolder);

                // Without the app path neither ClosePos nor the relaunch can work, so the run
                // stops here and leaves the window open with its close button.
                if (string.IsNullOrWhiteSpace(_appPath))
                {
                    SetProgress("Application path missing.", 0);
                    CloseButton.Visibility = Visibility.Visible;
                    return;
                }

                // Only "manual" asks the user; any other value, including a missing flag, goes
                // straight to the update. Declining shuts down before the lock file is written.
                if (_mode == "manual")
                {
                    var window = new UpdateAvailableWindow(_mode);
                    window.ShowDialog();

                    if (!window.ShouldUpdate)
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                }
                File.WriteAllText(UpdateLockFile, DateTime.Now.ToString("O"));
                SetProgress("Downloading update...", 10);
                // Downloading before ClosePos keeps the program running while the package arrives,
                // and a failed download ends the run without touching the installed files.
                string zipPath = await DownloadZipAsync(ZipUrl);

                SetProgress("Closing application...", 35);
                ClosePos();

                SetProgress("Creating backup...", 50);
                // The backup is taken after the program closes and before extraction, and its path
                // is what RestoreBackup needs if extraction fails.
                string backupPath = BackupCurrentFiles();
                // Runs after the new backup exists, so that backup counts among the three that are
                // kept.
                CleanOldBackups();

                SetProgress("Installing update...", 75);

                try
                {
                    ExtractUpdate(zipPath);
                }
                catch
                {
                    SetProgress("Update failed. Restoring previous version...", 80);
                    RestoreBackup(backupPath);
                    Process.Start(_appPath);
                    // Rethrowing passes the failure to the outer catch, which shows the message
                    // and the close button.
                    throw;
                }

                SetProgress("Starting application...", 95);
                Process.Start(_appPath);

                SetProgress("Update completed.", 100);
                await Task.Delay(1000);

                Close();
            }                       
            catch (Exception ex)
            {
                SetProgress("Update failed: " + ex.Message, 0);
                CloseButton.Visibility = Visibility.Visible;
            }
                finally
                {
                    // Runs on every exit from the try, including the manual decline, and ignores
                    // deletion errors so cleanup cannot replace the reported result.
                    try
                    {
                        if (System.IO.File.Exists(UpdateLockFile))
                            System.IO.File.Delete(UpdateLockFile);
                    }
                    catch { }
                }
            
        }

        private async Task<string> DownloadZipAsync(string url)
        {
            string zipPath = Path.Combine(UpdatesFolder, "PosUpdate.zip");

            if (File.Exists(zipPath))
                File.Delete(zipPath);

            _downloadStarted = DateTime.Now;

            // The tick count makes each URL unique, and together with NoCacheNoStore it stops a
            // cache from returning an older package.
            string downloadUrl = url + "?cache=" + DateTime.Now.Ticks;

            using (WebClient client = new WebClient())
            {
                client.CachePolicy = new System.Net.Cache.RequestCachePolicy(
                    System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

                client.DownloadProgressChanged += (s, e) =>
                {
                    double seconds = (DateTime.Now - _downloadStarted).TotalSeconds;

                    // When the server reports no size or no time has passed yet, no rate can be
                    // computed, so only the percentage is shown.
                    if (seconds <= 0 || e.TotalBytesToReceive <= 0)
                    {
                        SetProgress("Downloading update...", e.ProgressPercentage);
                        return;
                    }

                    // This is the average rate since the start, not the current rate. Example: 20
                    // MB received in 10 s gives 2 MB/s; with 50 MB total, the 30 MB left take 15
                    // s, shown as "00:15".
                    double bytesPerSecond = e.BytesReceived / seconds;

                    double remainingSeconds =
                        (e.TotalBytesToReceive - e.BytesReceived) / bytesPerSecond;

                    TimeSpan remaining =
                        TimeSpan.FromSeconds(remainingSeconds);

                    double speedMB = bytesPerSecond / 1024 / 1024;
                    double receivedMB = e.BytesReceived / 1024.0 / 1024.0;
                    double totalMB = e.TotalBytesToReceive / 1024.0 / 1024.0;

                    StatusText.Text =
                        $"Downloading update...\n" +
                        $"{receivedMB:F1} MB of {totalMB:F1} MB\n" +
                        $"Speed: {speedMB:F1} MB/s   Remaining: {remaining:mm\\:ss}";

                    UpdateProgress.Value = e.ProgressPercentage;
                    PercentText.Text = e.ProgressPercentage + "%";
                };

                await client.DownloadFileTaskAsync(
                    new Uri(downloadUrl),
                    zipPath);
            }

            SetProgress("Download completed.", 100);

            return zipPath;
        }

        private void ClosePos()
        {
            // Matches by executable name without extension, so every running instance with that
            // name is closed, whatever its path.
            foreach (var process in Process.GetProcessesByName(
                Path.GetFileNameWithoutExtension(_appPath)))
            {
                try
                {
                    // Asks each window to close and waits up to five seconds, then kills the
                    // process and waits without a limit. Errors for one process are swallowed so
                    // the remaining processes are still handled.
                    process.CloseMainWindow();

                    if (!process.WaitForExit(5000))
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                }
                catch
                {
                }
            }
        }

        private string BackupCurrentFiles()
        {
            // Creates one folder per run, named by local time to the second in the form
            // Backup\yyyyMMdd_HHmmss.
            string backupFolder = Path.Combine(
                BackupFolder,
                DateTime.Now.ToString("yyyyMMdd_HHmmss"));

            Directory.CreateDirectory(backupFolder);

            foreach (string file in Directory.GetFiles(
                AppFolder,
                "*",
                SearchOption.AllDirectories))
            {
                string name = Path.GetFileName(file);

                if (file.StartsWith(BackupFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) ||
                    file.StartsWith(UpdatesFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (name.Equals(
                    "PosUpdate.zip",
                    StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                // Keeps the path relative to AppFolder: C:\evmebexpos\bin\a.dll becomes bin\a.dll
                // under the new backup folder.
                string dest = Path.Combine(backupFolder,
                    file.Substring(AppFolder.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(dest));

                File.Copy(
                    file,
                    dest,
                    true);
            }
            return backupFolder;
        }

        private void RestoreBackup(string backupPath)
        {
            if (string.IsNullOrWhiteSpace(backupPath) ||
                !Directory.Exists(backupPath))
            {
                return;
            }

            // Copies each backed-up file back to the same relative path under AppFolder,
            // overwriting what extraction may have written; an empty or missing backupPath does
            // nothing.
            foreach (var file in Directory.GetFiles(backupPath, "*", SearchOption.AllDirectories))
            {
                string fileName = file.Substring(backupPath.Length).TrimStart(Path.DirectorySeparatorChar);
                string target = Path.Combine(AppFolder, fileName);
                Directory.CreateDirectory(Path.GetDirectoryName(target));

                File.Copy(file, target, true);
            }
        }

        private void CleanOldBackups()
        {
            if (!Directory.Exists(BackupFolder))
                return;

            // Sorts newest first by creation time, so Skip(3) keeps the three most recent and
            // deletes the rest. A folder that cannot be deleted is left in place.
            var folders = Directory.GetDirectories(BackupFolder)
                .OrderByDescending(d => Directory.GetCreationTime(d))
                .Skip(3);

            foreach (string folder in folders)
            {
                try
                {
                    Directory.Delete(folder, true);
                }
                catch
                {
                }
            }
        }

        private void ExtractUpdate(string zipPath)
        {
            // The trailing separator stops a sibling such as C:\evmebexposX from passing the
            // prefix test below.
            string baseFolder = Path.GetFullPath(AppFolder);
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFolder += Path.DirectorySeparatorChar;

            using (var archive = ZipFile.OpenRead(zipPath))
            {
                foreach (var entry in archive.Entries)
                {
                    // GetFullPath resolves ".." segments, so an entry like "..\x.dll" lands
                    // outside baseFolder and aborts the whole extraction, which StartUpdateAsync
                    // answers with a restore.
                    string target = Path.GetFullPath(Path.Combine(
                        AppFolder,
                        entry.FullName));

                    if (!target.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidDataException(
                            "Update package contains an entry outside the application folder: " + entry.FullName);
                    }

                    // An empty Name marks a directory entry whose full name ends in a slash; it
                    // only creates the folder.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(target);
                        continue;
                    }

                    Directory.CreateDirectory(
                        Path.GetDirectoryName(target));

                    // Overwrites existing files, and files already extracted stay in place if a
                    // later entry throws.
                    entry.ExtractToFile(target, true);
                }
            }
        }

        private string GetArg(string[] args, string name)
        {
            // Stops one short of the end so a flag with no following value returns null; the first
            // case-insensitive match wins.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i].Equals(name, StringComparison.OrdinalIgnoreCase))
                    return args[i + 1];
            }

            return null;
        }

        private void SetProgress(string status, int percent)
        {
            // Invoke blocks until the UI thread has applied the change, so this method can be
            // called from any thread.
            Dispatcher.Invoke(() =>
            {
                StatusText.Text = status;
                UpdateProgress.Value = percent;
                PercentText.Text = percent + "%";
            });
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
