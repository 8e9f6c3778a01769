/*
 * Checks an XML manifest for a newer version and, if the user agrees, downloads and unpacks it and
 * hands over to the new executable. The zip is extracted under TempFolder in a subfolder named
 * after the new version. The extracted Pos_dk.exe is then started and this process exits. Nothing
 * is caught here, so a failed load, download or extraction reaches the caller.
 */
using System;
using System.Data.SqlClient;
using System.Net;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Windows;
using System.IO.Compression;
using System.Diagnostics;

namespace Pos_dk.Helper
{
    public static class UpdateChecker
    {
        private static string UpdateFileUrl = "https://updates.example/pos_dk/setup/Pos_dk.zip";

        private static string TempFolder = $@"{GlobalInfo.EvmeBexFolder}\Updates\Temp";


        public static void CheckForUpdate()
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.Load(UpdateFileUrl);
            // Version compares each part numerically, so 1.2.10 is newer than 1.2.9.
            // SelectSingleNode returns null for a missing node, and reading InnerText on it then
            // throws.
            Version newVersion = new Version(xmlDocument.SelectSingleNode("//version").InnerText);
            string url = xmlDocument.SelectSingleNode("//downloadLink").InnerText;

            if (newVersion > Assembly.GetExecutingAssembly().GetName().Version)
            {
                if (MessageBox.Show("An update is available. Do you want to install it now?", "Update Available", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    using (WebClient client = new WebClient())
                    {
                        var tempUpdatePath = Path.Combine(TempFolder, newVersion.ToString());
                        Directory.CreateDirectory(tempUpdatePath);
                        client.DownloadFile(url, Path.Combine(tempUpdatePath, "Pos_dk.zip"));
                        ZipFile.ExtractToDirectory(Path.Combine(tempUpdatePath, "Pos_dk.zip"), tempUpdatePath);
                    }
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = Path.Combine(TempFolder, newVersion.ToString(), "Pos_dk.exe"),
                    });
                    Environment.Exit(0);
                }
            }

        }
    }
}
