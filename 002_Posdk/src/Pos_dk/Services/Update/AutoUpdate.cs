/*
 * Builds release packages on the build machine and updates the installed point-of-sale application
 * on client machines. On the release side, it packs the build output or the installer into zip
 * archives, writes an XML manifest with a `<version>` element and sends the release files to an
 * FTP server. On the client side, `CheckForUpdate` and `CheckForUpdateForWindowsServiceUpdate`
 * fetch that manifest, compare its version with the running assembly's file version and download
 * an MSI. The downloaded MSI is then run through msiexec, either by an elevated temporary batch
 * script or through `MsiHelper`, which first uninstalls every product sharing an upgrade code. The
 * static `updateUrl` and `updateFileName` fields tie the download and install steps together, so
 * `CheckForUpdate` must have saved the MSI before `InstallMsi` can find it.
 */
using Newtonsoft.Json;
using Pos_dk.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace Pos_dk.Services.Update
{


    /// <summary>
    /// Static helpers for both sides of the update cycle, with no instance state beyond the static
    /// URL, file name and FTP credential fields.
    /// </summary>
    public static class AutoUpdate
    {
        /// <summary>
        /// Walks every file under `releaseFolder` recursively and filters it twice before adding
        /// it. The first filter drops symbol, XML, database and installer files, plus the target
        /// zip itself in case it lies inside the folder. The second drops anything inside an
        /// excluded top-level folder.
        /// </summary>
        public static void CreateReleaseZip(string releaseFolder, string zipFile)
        {
          

            string[] folderssToExclude = { "app.publish", "runtimes", "Updates", "Data", "Backup", "Logs", "pdf", "Pos_dk.exe.WebView2" }; // Specify folders to exclude


            // `ZipArchiveMode.Create` opens the file with `FileMode.CreateNew`, so an existing zip
            // would make `Open` throw; it is removed first.
            if (File.Exists(zipFile))
            {
                File.Delete(zipFile);
            }

            using (var zip = System.IO.Compression.ZipFile.Open(zipFile, System.IO.Compression.ZipArchiveMode.Create))
            {
                foreach (string file in Directory.GetFiles(releaseFolder, "*.*", SearchOption.AllDirectories))
                {
                    if (!Path.GetExtension(file).Equals(".pdb", StringComparison.OrdinalIgnoreCase) &&
                        !Path.GetExtension(file).Equals(".xml", StringComparison.OrdinalIgnoreCase) &&
                        !Path.GetExtension(file).Equals(".mdf", StringComparison.OrdinalIgnoreCase) &&
                        !Path.GetExtension(file).Equals(".ldf", StringComparison.OrdinalIgnoreCase) &&
                        !Path.GetExtension(file).Equals(".msi", StringComparison.OrdinalIgnoreCase) &&
                        !Path.GetFileName(file).Equals(Path.GetFileName(zipFile), StringComparison.OrdinalIgnoreCase))
                    {
                        // Strips the folder prefix plus one separator, so `releaseFolder` must be
                        // passed without a trailing backslash. For example, "C:\R" and
                        // "C:\R\bin\a.dll" give "bin\a.dll", but "C:\R\" would drop the "b".
                        string relativePath = file.Substring(releaseFolder.Length + 1);

                        // Only the first path segment is tested. "Logs\x.txt" is excluded, while
                        // "sub\Logs\x.txt" and a root file named "Logs" are kept.
                        if (!folderssToExclude.Any(folder => relativePath.StartsWith(folder + "\\", StringComparison.OrdinalIgnoreCase)))
                        {
                            // The entry name keeps the relative path with its backslashes, so the
                            // archive mirrors the release folder layout.
                            zip.CreateEntryFromFile(file, relativePath, System.IO.Compression.CompressionLevel.Optimal);
                        }


                    }
                }
            }

        }



        /// <summary>
        /// Manifest address read by both update checks; the cache query string is appended to it on
        /// each request.
        /// </summary>
        static string updateUrl = "https://updates.example/pos_dk/setup/update.xml";
        /// <summary>
        /// File name shared by `CheckForUpdate`, which saves the download under it, and
        /// `InstallMsi`, which looks for it; the two must agree.
        /// </summary>
        static string updateFileName = "PosSetup.msi";


        /// <summary>
        /// Returns the full path of the downloaded "PosSetup2.msi" in the Updates subfolder. It
        /// returns null when the manifest version is not newer and `downloadCurrentVersion` is
        /// false, or when any step throws (the exception is logged).
        /// </summary>
        public static string CheckForUpdateForWindowsServiceUpdate(bool downloadCurrentVersion)
        {
            
                try
                {
                    // Ensures the Updates folder exists before `DownloadFile` writes into it;
                    // `CreateDirectory` does nothing if the folder already exists.
                    Directory.CreateDirectory(Path.Combine(GlobalInfo.EvmeBexFolder, "Updates"));
                    using (WebClient client = new WebClient())
                    {
                        // Disables the local cache, and the ticks query string makes each URL
                        // unique, so a stale manifest is not returned by any cache on the way.
                        client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

                        string updateUrlWithTimestamp = updateUrl + "?cache=" + DateTime.Now.Ticks;
                        string response = client.DownloadString(updateUrlWithTimestamp);

                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.LoadXml(response);
                        // Expects a root element with a direct `<version>` child. If the node is
                        // missing, `InnerText` throws `NullReferenceException`, which the catch
                        // logs before the method returns null.
                        var versionNode = xmlDoc.DocumentElement.SelectSingleNode("version").InnerText;

                        System.Version currentVersion = new System.Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
                        System.Version updateVersion = new System.Version(versionNode);

                        if (downloadCurrentVersion || updateVersion > currentVersion)
                        {

                            string msiPath = Path.Combine(GlobalInfo.EvmeBexFolder, "Updates","PosSetup2.msi");
                            string downloadUrlWithTimestamp = "https://updates.example/pos_dk/setup/PosSetup2.msi?cache=" + DateTime.Now.Ticks;
                            // Removes an earlier download first, so a failed download leaves no
                            // old installer at this path.
                            if (File.Exists(msiPath))
                            {
                                File.Delete(msiPath);
                            }
                            client.DownloadFile(downloadUrlWithTimestamp, msiPath);

                            return msiPath;
                        }

                    }


                }
                catch (Exception ex)
                {
                    GlobalInfo.WriteLog("CheckForUpdate", "AutoUpdate", ex.Message);
                }

            return null;
        }
        /// <summary>
        /// Returns true only after "PosSetup.msi" has been downloaded into the application folder.
        /// It returns false when there is nothing newer or on any exception, which is logged.
        /// </summary>
        public static bool CheckForUpdate(bool downloadCurrentVersion)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                client.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

                string updateUrlWithTimestamp = updateUrl + "?cache=" + DateTime.Now.Ticks;
                string response = client.DownloadString(updateUrlWithTimestamp);

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(response);
                var versionNode = xmlDoc.DocumentElement.SelectSingleNode("version").InnerText;
                string fileName = updateFileName;
                // Formed by plain concatenation with no separator, exactly as in `InstallMsi`, so
                // both methods resolve the same path.
                string tempPath = GlobalInfo.EvmeBexFolder + fileName;
                System.Version currentVersion = new System.Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
                // Both versions are parsed before the branch, so a malformed manifest fails even
                // when a forced download is requested.
                System.Version updateVersion = new System.Version(versionNode);

                // A forced download skips the version comparison and fetches the installer even if
                // it matches the running version.
                if (downloadCurrentVersion)
                {
                    fileName = updateFileName;
                    tempPath = GlobalInfo.EvmeBexFolder + fileName;
                    string downloadUrlWithTimestamp22 = "https://updates.example/pos_dk/setup/PosSetup.msi?cache=" + DateTime.Now.Ticks;
                    client.DownloadFile(downloadUrlWithTimestamp22, tempPath);
                    return true;
                }
                else
                {
                    if (updateVersion > currentVersion)
                    {
                        fileName = updateFileName;
                        tempPath = GlobalInfo.EvmeBexFolder + fileName;
                        string downloadUrlWithTimestamp = "https://updates.example/pos_dk/setup/PosSetup.msi?cache=" + DateTime.Now.Ticks;
                        client.DownloadFile(downloadUrlWithTimestamp, tempPath);
                        return true;
                    }
                }


                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("CheckForUpdate", "AutoUpdate", ex.Message);
            }

            // Reached when the manifest version is not newer, or after an exception has been
            // logged.
            return false;
        }
        /// <summary>
        /// Hands the install to an elevated batch script and shuts the WPF application down so the
        /// installer can replace its files. If the UAC prompt is declined, `Process.Start` throws
        /// before `Shutdown`, so the application keeps running and the caller's catch reports it.
        /// </summary>
        private static void LaunchMsiAndExit(string msiPath)
        {
            var logPath = GlobalInfo.EvmeBexFolder + "DALVARIO_Pos_Upgrade.log";

            // The script runs msiexec with `/qb!` (basic UI without a cancel button), no reboot
            // and a verbose log. It reports a non-zero exit code and deletes itself through `%~f0`
            // whichever way it ends.
            var cmd = $@"
                        @echo off
                        setlocal
                        echo Updating... please wait.
                        msiexec /i ""{msiPath}"" /qb! /norestart /L*v ""{logPath}""
                        if %errorlevel% neq 0 (
                          echo msiexec returned %errorlevel%
                          goto :end
                        )
                        echo Update finished. Please start the application manually.
                        :end
                        del ""%~f0"" >nul 2>&1
                        ";

            // Write to a temp .cmd file (UTF-8 no BOM)
            var tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(),$"run_update_{Guid.NewGuid():N}.cmd");
            // No BOM is written, because cmd.exe would read the BOM bytes as part of the first
            // command.
            System.IO.File.WriteAllText(tempPath, cmd, new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: false));

            // The `runas` verb triggers elevation and only works with `UseShellExecute` set to
            // true.
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = tempPath,
                UseShellExecute = true,
                Verb = "runas"
            };

            // The script runs detached; this method does not wait for it to finish.
            System.Diagnostics.Process.Start(psi);

            // Closes the application right after the script starts; the script tells the user to
            // restart it manually.
            System.Windows.Application.Current.Shutdown();
        }
        /// <summary>
        /// Installs the MSI that `CheckForUpdate` saved. If that file is missing, it shows a
        /// message and returns without doing anything else.
        /// </summary>
        public static void InstallMsi()
        {

            string fileName = updateFileName;
            string tempPath = GlobalInfo.EvmeBexFolder + fileName;

            if (!System.IO.File.Exists(tempPath))
            {
                MessageBox.Show("no file");
                return;
            }

            try
            {
                LaunchMsiAndExit(tempPath);
            }
            catch (Exception ex)
            {
                // Reached mainly when elevation is refused or the script cannot be written; the
                // application stays open.
                GlobalInfo.WriteLog("InstallMsi", $"Could not start updater", ex.Message);
                MessageBox.Show("Could not start updater: " + ex.Message);
            }
        }


        /// <summary>
        /// Increments the version in the project's AssemblyInfo.cs and returns the new version
        /// string, or an empty string after showing an error dialog.
        /// </summary>
        public static string UpdateAssemblyFilerVersion()
        {
            string appBaseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Goes two levels up from the output folder. For example, "C:\src\Pos_dk\bin\Release\"
            // resolves to "C:\src\Pos_dk\", so this only works when run from a build output inside
            // the project tree.
            string projectDirectory = Path.GetFullPath(Path.Combine(appBaseDirectory, @"..\..\"));
            string assemblyInfoPath = Path.Combine(projectDirectory, "Properties", "AssemblyInfo.cs");

            try
            {
                // Increase assembly version
                return AssemblyVersionHelper.IncreaseAssemblyVersion(assemblyInfoPath);
            }
            catch (Exception ex)
            {
                new View.MessageBoxCustom(
                     "Error occurred while increasing the assembly version: " + ex.Message,
                     View.MessageType.Error,
                     View.MessageButtons.Ok).ShowDialog();

            }

            // An empty string is the failure signal; the error has already been shown to the user.
            return ""; 
        }
        /// <summary>
        /// Bundles the installer and setup.exe into a zip at a fixed release path. Inputs that do
        /// not exist are skipped silently, so the archive can end up with one entry or none.
        /// </summary>
        public static void CreateZip()
        {
            string zipFilePath = "C:\\evmebexpos\\Release\\Pos_dk.zip";

            // Delete the zip file if it already exists
            if (File.Exists(zipFilePath))
            {
                File.Delete(zipFilePath);
            }

            List<string> filesToAdd = new List<string>();
            filesToAdd.Add("C:\\evmebexpos\\Release\\PosSetup.msi");
            filesToAdd.Add("C:\\evmebexpos\\Release\\setup.exe"); 





            // Create the zip file
            try
            {
                // `Create` mode needs the file to be absent, which the deletion above guarantees.
                using (var zip = System.IO.Compression.ZipFile.Open(zipFilePath, System.IO.Compression.ZipArchiveMode.Create))
                {
                    foreach (var file in filesToAdd)
                    {
                        if (File.Exists(file))
                        {
                            string entryName = Path.GetFileName(file);
                            // Entries are stored flat under their file names only.
                            zip.CreateEntryFromFile(file, entryName);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error occurred while creating the zip file: " + ex.Message);

            }
        }

        /// <summary>
        /// Writes the manifest the client checks read: a root `&lt;update&gt;` element with a
        /// `&lt;version&gt;` child. The value must parse as a `System.Version`, or client checks
        /// fail and log.
        /// </summary>
        public static void CreateUpdateXmlFile(string version)
        {
            string filePath = "C:\\evmebexpos\\Release\\update.xml";

            // The XML declaration begins the string with no leading whitespace, so `LoadXml`
            // accepts it; the indentation on the following lines is harmless.
            string xmlContent = $@"<?xml version=""1.0"" encoding=""utf-8""?>
                                    <update>
                                      <version>{version}</version>
                                    </update>";

            File.WriteAllText(filePath, xmlContent);
        }



        /// <summary>
        /// Credentials attached to every request in `UploadFiles`.
        /// </summary>
        static string ftpUsername = "<FTP_USERNAME>";
        static string ftpPassword = "<FTP_PASSWORD>";
        /// <summary>
        /// Uploads the manifest, zip and MSI in that order, each to `ftpServerUrl` + "/" + file
        /// name. The first exception stops the loop, so later files are not sent, and errors go
        /// only to the console.
        /// </summary>
        public static void UploadFiles(string ftpServerUrl)
        {
            try
            {
                List<string> filesToUpload = new List<string>();
                filesToUpload.Add("C:\\evmebexpos\\Release\\update.xml");
                filesToUpload.Add("C:\\evmebexpos\\Release\\Pos_dk.zip");
                filesToUpload.Add("C:\\evmebexpos\\Release\\PosSetup.msi");



                foreach (var file in filesToUpload)
                {
                    string fileName = Path.GetFileName(file);
                    // `ftpServerUrl` must not end with "/", or the request path gets a double
                    // slash.
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpServerUrl + "/" + fileName);
                    request.Method = WebRequestMethods.Ftp.UploadFile;
                    request.Credentials = new NetworkCredential(ftpUsername, ftpPassword);

                    using (Stream fileStream = File.OpenRead(file))
                    using (Stream ftpStream = request.GetRequestStream())
                    {
                        // Copies through a 1 KB buffer until `Read` returns 0 at end of file.
                        byte[] buffer = new byte[1024];
                        int bytesRead;
                        while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            ftpStream.Write(buffer, 0, bytesRead);
                        }
                    }

                    // `GetResponse` is called after the request stream is disposed, which
                    // completes the transfer and returns the server's final status.
                    FtpWebResponse response = (FtpWebResponse)request.GetResponse();
                    Console.WriteLine("File '" + fileName + "' uploaded successfully. Response: " + response.StatusDescription);
                    response.Close();
                }

                
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error occurred while uploading files: " + ex.Message);
            }
        }
      
        /// <summary>
        /// Deletes a desktop shortcut, checking the user's desktop first and the all-users desktop
        /// only if it is not found there. If both exist, only the per-user one is removed.
        /// `shortcutName` must be the full file name, including its extension.
        /// </summary>
        private static void RemoveDesktopIcon(string shortcutName)
        {
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            string commonDesktopPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);

            string shortcutPath = Path.Combine(desktopPath, shortcutName);
            string commonShortcutPath = Path.Combine(commonDesktopPath, shortcutName);

            try
            {
                if (File.Exists(shortcutPath))
                {
                    File.Delete(shortcutPath);
                }
                else if (File.Exists(commonShortcutPath))
                {
                    File.Delete(commonShortcutPath);
                }
            }
            catch (Exception ex)
            {
                // Errors such as missing permission on the all-users desktop are logged and
                // printed, not rethrown.
                GlobalInfo.WriteLog("RemoveDesktopIcon", $"Error removing shortcut", ex.Message);

                Console.WriteLine("Error removing shortcut: " + ex.Message);
            }
        }
    }





    /// <summary>
    /// Runs the full client update: a download, then removal of every installed product with the
    /// given upgrade code, then installation of the new MSI. Each outcome is reported in a message
    /// box.
    /// </summary>
    internal static class DALVARIOUpdateService
    {
        public static async Task<bool> Update(bool downloadCurrentVersion)
        {
            // The blocking `WebClient` calls run on a worker thread. When called from the UI
            // thread, the code after the `await` resumes there, so the message boxes have an owner
            // context.
            var checkupdate = await Task.Run(() =>
            {
                return AutoUpdate.CheckForUpdate(downloadCurrentVersion);
            });

            // False means the version is not newer or the download failed; no message is shown in
            // that case.
            if (!checkupdate)
                return false;

            // The UpgradeCode of the installed product
            string UpgradeCode = "1013BA96-4828-4583-BD61-167574145100";

            // The MSI file to install (new version)
            string NewMsiPath = @"C:\evmebexpos\PosSetup.msi";

            // ================================
            // CHECK IF NEW MSI EXISTS
            // ================================
            if (!System.IO.File.Exists(NewMsiPath))
            {
                System.Windows.MessageBox.Show(
                    $"MSI file not found:\n{NewMsiPath}",
                    "Update",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
                return false;
            }

            try
            {
                // ================================
                // FIND OLD PRODUCTS
                // ================================
                var relatedProducts = MsiHelper.GetRelatedProducts(UpgradeCode);

                // An empty list is not an error: after the notice, execution falls through to the
                // install step.
                if (relatedProducts.Count == 0)
                {
                    // No existing version found — direct install
                    System.Windows.MessageBox.Show(
                        "No existing installed version found. Will install the new version as fresh.",
                        "Update",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Information);
                }
                else
                {
                    // ================================
                    // UNINSTALL OLD VERSIONS
                    // ================================
                    foreach (var productCode in relatedProducts)
                    {

                        // Every product uses the same log path, and `/l*v` overwrites, so only the
                        // last uninstall's log remains.
                        var uninstallLog = GlobalInfo.EvmeBexFolder + "\\Uninstall.log";
                        int uninstallExitCode = MsiHelper.RunMsiexecAndWait(
                            $"/x {productCode} /qb! /norestart /l*v \"{uninstallLog}\"");

                        // The first failed uninstall aborts the update. Products already removed
                        // stay removed, and the new version is not installed.
                        if (uninstallExitCode != 0)
                        {
                            System.Windows.MessageBox.Show(
                                $"Uninstall of {productCode} failed. msiexec exit code = {uninstallExitCode}",
                                "Update",
                                System.Windows.MessageBoxButton.OK,
                                System.Windows.MessageBoxImage.Error);
                            return false;
                        }
                    }
                }


                // ================================
                // INSTALL NEW VERSION
                // ================================
                var InstallLog = GlobalInfo.EvmeBexFolder + "\\Install.log";
                // Only exit code 0 counts as success, so any other code, including a
                // restart-required result, is reported as a failure.
                int installExitCode = MsiHelper.RunMsiexecAndWait(
                    $"/i \"{NewMsiPath}\" /qb! /norestart /l*v \"{InstallLog}\"");

                if (installExitCode != 0)
                {
                    System.Windows.MessageBox.Show(

                        $"Install failed. msiexec exit code = {installExitCode}",
                        
                        "Update",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Error);
                    return false;
                }

                // The message announces closing, but this method only returns true; it does not
                // close the application itself.
                System.Windows.MessageBox.Show(
                    "Update completed successfully. The application will now close.",
                    "Update",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Information);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                System.Windows.MessageBox.Show(
                    $"Failed to start msiexec (permission / UAC?): {ex.Message}",
                    "Update",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
                return false;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(
                    $"Update failed: {ex.Message}",
                    "Update",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error);
                return false;
            }

            return true;
        }

    }

    /// <summary>
    /// Thin wrapper over the Windows Installer API and msiexec.exe.
    /// </summary>
    public static class MsiHelper
    {
        // Win32 error codes
        const uint ERROR_SUCCESS = 0;
        /// <summary>
        /// Win32 code the API returns once the index passes the last related product.
        /// </summary>
        const uint ERROR_NO_MORE_ITEMS = 259;

        /// <summary>
        /// `CharSet.Auto` selects the Unicode entry point on current Windows, matching the `string`
        /// and `StringBuilder` marshaling.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        private static extern uint MsiEnumRelatedProducts(
            string lpUpgradeCode,
            int dwReserved,
            int iProductIndex,
            StringBuilder lpProductBuf);

        /// <summary>
        /// Returns all related ProductCodes for a given UpgradeCode.
        /// Uses string version to avoid Guid marshaling issues.
        /// </summary>
        public static List<string> GetRelatedProducts(string upgradeCodeString)
        {
            // Blank input is rejected here; a non-GUID string makes `Guid.Parse` throw
            // `FormatException`.
            if (string.IsNullOrWhiteSpace(upgradeCodeString))
                throw new ArgumentException("Upgrade code cannot be empty.", nameof(upgradeCodeString));

            // Normalize to braced uppercase GUID "{1013BA96-4828-4583-BD61-167574145100}"
            Guid guid = Guid.Parse(upgradeCodeString);
            // Format "B" yields a 38-character braced GUID, which is upper-cased here.
            string upgradeCodeBraced = guid.ToString("B").ToUpper();

            var results = new List<string>();

            for (int index = 0; ; index++)
            {
                // Capacity 39 holds a 38-character braced product code plus the terminating null.
                var sb = new StringBuilder(39);

                // Indexes are passed consecutively from 0, one call per product, which is how this
                // API enumerates.
                uint ret = MsiEnumRelatedProducts(upgradeCodeBraced, 0, index, sb);

                // Any non-success code ends the loop, so an error returns the products found so
                // far instead of throwing.
                if (ret == ERROR_NO_MORE_ITEMS || ret != ERROR_SUCCESS)
                    break;

                results.Add(sb.ToString());
            }

            return results;
        }

        /// <summary>
        /// Runs msiexec elevated and blocks the calling thread until it exits, then returns its
        /// exit code (0 means success).
        /// </summary>
        public static int RunMsiexecAndWait(string arguments)
        {
            var psi = new ProcessStartInfo
            {
                FileName = "msiexec.exe",
                Arguments = arguments,
                UseShellExecute = true,   // needed for UAC prompt
                Verb = "runas"    // triggers elevation
            };

            using (var proc = Process.Start(psi))
            {
                // `Process.Start` can return null when no new process was started; this is turned
                // into an exception so callers always get a real exit code.
                if (proc == null)
                    throw new InvalidOperationException("Failed to start msiexec.exe");

                proc.WaitForExit();
                return proc.ExitCode;
            }
        }



    }

    /// <summary>
    /// Writes the installer path and main executable path as a JSON request file in the Updates
    /// folder.
    /// </summary>
    public static class UpdateServiceRequest
    {
        public static void RequestInstall(string msiPath)
        {
            var updateFolder = Path.Combine(GlobalInfo.EvmeBexFolder, "Updates");
            Directory.CreateDirectory(updateFolder);

            var req = new InstallRequest
            {
                MsiPath = msiPath,
                MainExePath = Path.Combine(GlobalInfo.EvmeBexFolder, "Pos_dk.exe")
            };

            var reqPath = Path.Combine(updateFolder, "install-request.json");
            // Newtonsoft keeps property names as declared, producing indented `MsiPath` and
            // `MainExePath` keys.
            var json = JsonConvert.SerializeObject(req, Newtonsoft.Json.Formatting.Indented);
            // Overwrites any earlier request, so only the latest one is kept.
            File.WriteAllText(reqPath, json);

        }
    }

    /// <summary>
    /// Plain data object serialized by `RequestInstall`; both properties are full file paths.
    /// </summary>
    public class InstallRequest
    {
        public string MsiPath { get; set; }
        public string MainExePath { get; set; }
    }
}
