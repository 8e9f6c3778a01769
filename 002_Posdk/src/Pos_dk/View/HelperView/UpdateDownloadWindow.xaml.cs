/*
 * Downloads an application update and shows its progress in a dialog. On load the window calls
 * CheckForUpdateAsync. That method fetches an XML manifest and compares its version with the
 * running assembly's file version. If the online version is newer, or a fresh download of the
 * current version was requested, it saves the update zip under the Updates folder. Progress
 * reports are marshalled to the UI thread for the bar, percent and status text. The window then
 * closes with DialogResult true and DownloadedZipPath set on success, otherwise false. Exceptions
 * are logged and returned as a failed result, not thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

using System.ServiceModel.PeerResolvers;
using Pos_dk.Helper;


namespace Pos_dk.View.HelperView
{
    public partial class UpdateDownloadWindow : Window
    {
        public string DownloadedZipPath { get; private set; }

        private readonly bool _downloadCurrentVersion;

        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public UpdateDownloadWindow(UpdateInfo updateInfo, bool downloadCurrentVersion)
        {
            InitializeComponent();
            // When true, the zip is fetched even if the online version is equal to or older than
            // the local one.
            _downloadCurrentVersion = downloadCurrentVersion;
            // The check starts in Loaded, so the controls it updates exist and the window is
            // visible while it runs.
            Loaded += UpdateDownloadWindow_Loaded;
        }

        private async void UpdateDownloadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var result = await CheckForUpdateAsync(_downloadCurrentVersion, (percent, status) =>
            {
                // Dispatcher.Invoke runs the control updates on the UI thread, whichever thread
                // raises the progress callback.
                Dispatcher.Invoke(() =>
                {
                    DownloadProgress.Value = percent;
                    PercentText.Text = percent + "%";
                    StatusText.Text = status;
                });
            });

            if (result.Downloaded)
            {
                // A caller that gets true from ShowDialog reads the zip location from
                // DownloadedZipPath.
                DownloadedZipPath = result.ZipPath;
                DialogResult = true;
                Close();
            }
            else
            {
                DialogResult = false;
                Close();
            }
             
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            _cts.Cancel();
        }


        private static string updateUrl = "https://updates.example/pos_dk/setup/update.xml";

        public static async Task<UpdateDownloadResult> CheckForUpdateAsync(bool downloadCurrentVersion, Action<int, string> progressCallback = null)
        {


            try
            {
                Directory.CreateDirectory(Path.Combine(GlobalInfo.EvmeBexFolder, "Updates"));
                using (WebClient webClient = new WebClient())
                {
                    webClient.CachePolicy = new System.Net.Cache.RequestCachePolicy(
                    System.Net.Cache.RequestCacheLevel.NoCacheNoStore);

                    // The tick count makes every manifest URL unique, which together with
                    // NoCacheNoStore keeps caches from returning an old manifest.
                    string updateXmlURL = updateUrl + "?cache=" + DateTime.Now.Ticks.ToString();


                    progressCallback?.Invoke(0, "Checking for update...");

                    string xmlContent = await webClient.DownloadStringTaskAsync(updateXmlURL);


                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xmlContent);

                    // The manifest root must have a child version element. If that node is
                    // missing, the null access is caught below and reported as a failed result.
                    string serverVersion = doc.DocumentElement.SelectSingleNode("version").InnerText;
                    string zipURL = "https://updates.example/pos_dk/setup/Pos_dk_update.zip" + "?cache=" + DateTime.Now.Ticks.ToString();

                    string downloadFilePath = Path.Combine(GlobalInfo.EvmeBexFolder, "Updates", "Pos_dk_update.zip");

                    Version localVersion = new Version(
                    FileVersionInfo.GetVersionInfo(
                    System.Reflection.Assembly.GetExecutingAssembly().Location).FileVersion);

                    Version onlineVersion = new Version(serverVersion);

                    bool shouldDownload = downloadCurrentVersion || onlineVersion > localVersion;

                    if (!shouldDownload)
                    {
                        return new UpdateDownloadResult
                        {
                            Downloaded = false,
                            ServerVersion = serverVersion,
                            Message = "You already have the latest version."
                        };

                    }

                    // Any zip left from an earlier run is removed before the new file is written
                    // to the same path.
                    if (File.Exists(downloadFilePath))
                        File.Delete(downloadFilePath);


                    // The handler is attached only after the manifest request, so percentages come
                    // from the zip download alone.
                    webClient.DownloadProgressChanged += (s, e) =>
                    {
                        progressCallback?.Invoke(
                            e.ProgressPercentage,
                            $"Downloading update... {e.ProgressPercentage}%");
                    };

                    progressCallback?.Invoke(0, "Starting download...");

                    await webClient.DownloadFileTaskAsync(new Uri(zipURL), downloadFilePath);

                    progressCallback?.Invoke(100, "Download completed.");

                    return new UpdateDownloadResult
                    {
                        Downloaded = true,
                        ZipPath = downloadFilePath,
                        ServerVersion = serverVersion,
                        Message = "Update downloaded successfully."
                    };
                }
            }
            catch (Exception ex)
            {
                // This covers network, XML, version-parsing and file errors alike. ServerVersion
                // and ZipPath stay null in the returned result.
                GlobalInfo.WriteLog("CheckForUpdateAsync", "AutoUpdate", ex.Message);

                return new UpdateDownloadResult
                {
                    Downloaded = false,
                    Message = ex.Message
                };
            }


        }
    }


    /// <summary>
    /// ZipPath is set only when Downloaded is true. ServerVersion is set whenever the manifest was
    /// read, and Message carries either the outcome text or the exception message.
    /// </summary>
    public class UpdateDownloadResult
    {
        public bool Downloaded { get; set; }
        public string ZipPath { get; set; }
        public string ServerVersion { get; set; }
        public string Message { get; set; }
    }
}
