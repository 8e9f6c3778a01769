/*
 * Shows, in a WebBrowser, the first file in the company's purchase folder whose base name matches
 * the given name, whatever its extension; if nothing matches, the window stays blank. A navigation
 * that has no URI or ends in .xlsx closes the window.
 */
using Pos_dk.Helper;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Pos_dk.View
{
    /// <summary>
    /// Interaction logic for DocumentBrowser.xaml
    /// </summary>
    public partial class DocumentBrowser : Window
    {
        public DocumentBrowser(string fileName)
        {
            InitializeComponent();
            try
            {
                // The pattern matches any extension, and when several files match only the first
                // one returned is shown.
                var filePath = Directory.GetFiles(GlobalInfo.CompanyInfo.PurchaseFolder, $"{fileName}.*");

                // The handler is attached before Navigate so that the first navigation is checked
                // too.
                pdfWebViewer.Navigated += pdfWebViewer_Navigated;

                //Hvis fil finds så vis den
                if (filePath.Length > 0)
                {
                    pdfWebViewer.Navigate(filePath[0]);
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("DocumentBrowser", "DocumentBrowser", ex.Message);
                MessageBox.Show(ex.Message);
            }
        }

        private void pdfWebViewer_Navigated(object sender, NavigationEventArgs e)
        {
            // Check if the navigation is being triggered by a file download or some other behavior
            if (e.Uri == null || e.Uri.ToString().EndsWith(".xlsx")) // Handle specific cases like Excel files
            {
                Console.WriteLine("Navigation was canceled.");
                this.Close(); // Close the window
            }
        }
    }
}
