/*
 * Shows the mobile payment redirect page in a WebView2 control. NavigateToQrPage creates the
 * browser core before loading a URL, and ResetPage blanks the view between payments.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DocumentFormat.OpenXml.Office2016.Drawing.ChartDrawing;
using Pos_dk.Helper;
using Pos_dk.Models.Mobilepay;
using Pos_dk.Services.MobilePay;

namespace Pos_dk.View.Terminals
{
    /// <summary>
    /// Interaction logic for MobilePayWebRedirectDialogBox.xaml
    /// </summary>
    public partial class MobilePayWebRedirectDialogBox : UserControl
    {
        public MobilePayWebRedirectDialogBox()
        {
            InitializeComponent();
        }

        public void ResetPage()
        {
            // Does nothing until NavigateToQrPage has created the core, because CoreWebView2 is
            // null before then.
            WebBrowserControl.CoreWebView2?.NavigateToString("<html><body></body></html>");
        }
        public async Task NavigateToQrPage(string url)
        {
            try
            {
                // The core must exist before CoreWebView2 is used. A failure here or in Navigate
                // is logged and swallowed, and the page keeps whatever it showed before.
                await WebBrowserControl.EnsureCoreWebView2Async(null);
                WebBrowserControl.CoreWebView2.Navigate(url);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("NavigateToQrPage", "MobilePayWebRedirectDialogBox", ex.Message);
            }
        }
    }
}
