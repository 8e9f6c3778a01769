/*
 * Displays a mobile payment QR page in a window, centred on a second screen when one exists. With
 * more than one screen the cancel button is hidden and positioning waits for SourceInitialized,
 * when the window handle exists and its DPI scale can be read. With one screen the window is
 * centred normally and keeps the button. The caller sets IdempotencyKey and Reference and then
 * calls NavigateToQrPage. Cancelling sends a cancel for the displayed amount and closes the
 * window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Interop;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Office2016.Drawing.ChartDrawing;
using Pos_dk.Helper;
using Pos_dk.Models.Mobilepay;
using Pos_dk.Models.Mobilepay.Request;
using Pos_dk.Services.MobilePay;
using MessageBox = System.Windows.MessageBox;

namespace Pos_dk.View.Terminals
{
    /// <summary>
    /// Interaction logic for MobilePayQRView.xaml
    /// </summary>
    public partial class MobilePayQRView : Window, INotifyPropertyChanged
    {
        private Visibility showCanceButton;
        public MobilePayQRView()
        {
            InitializeComponent();
            // Backing field assigned directly; the binding reads it after DataContext is set at
            // the end of the constructor.
            showCanceButton = Visibility.Visible;
            if (System.Windows.Forms.Screen.AllScreens.Length > 1)
            {
                ShowCanceButton = Visibility.Collapsed;
                // The position cannot be computed here, because GetDpiScalingFactor needs the
                // window handle, which exists only from SourceInitialized on.
                this.SourceInitialized += MainWindow_SourceInitialized;
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            this.DataContext = this;
        }
        private void MainWindow_SourceInitialized(object? sender, EventArgs e)
        {
            CenterWindowOnSecondScreen();
        }

        private void CenterWindowOnSecondScreen()
        {
            var screens = System.Windows.Forms.Screen.AllScreens;

            if (screens.Length > 1)
            {
                // The second entry of the screen list is used; its working area excludes the
                // taskbar.
                var secondScreen = screens[1];
                var workingArea = secondScreen.WorkingArea;

                var dpiScalingFactor = GetDpiScalingFactor();

                // The working area is in device pixels, while Width, Left and Top are in
                // device-independent units. The window size is therefore scaled to pixels,
                // centred, and the result scaled back. Example: area left 1920, width 1920, window
                // 800 wide at scale 1.5 gives (1920 + (1920 − 1200) / 2) / 1.5 = 1520.
                var left = (workingArea.Left + (workingArea.Width - this.Width * dpiScalingFactor) / 2) / dpiScalingFactor;
                var top = (workingArea.Top + (workingArea.Height - this.Height * dpiScalingFactor) / 2) / dpiScalingFactor;

                // Manual startup location keeps WPF from overriding the Left and Top set here.
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.Left = left;
                this.Top = top;
            }
        }

        private double GetDpiScalingFactor()
        {
            var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            // M11 is the horizontal device scale of this window's source, for example 1.5 at 150
            // %. It is used for both axes, and without a source the factor is 1.
            return source?.CompositionTarget.TransformToDevice.M11 ?? 1;
        }

        public Visibility ShowCanceButton
        {
            get => showCanceButton;
            set
            {
                showCanceButton = value;
                OnPropertyChanged("ShowCanceButton");
            }
        }

        public string IdempotencyKey { get; set; }
        public string Reference { get; set; }
        public void NavigateToQrPage(string url)
        {
            try
            {
                // A malformed url throws in the Uri constructor; the error is logged and shown to
                // the cashier in a message box.
                WebBrowserControl.Navigate(new Uri(url));
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("NavigateToQrPage", "MobilePayQRView", ex.Message);
                MessageBox.Show(ex.Message);
            }
        }
        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public string Currency => $" {GlobalInfo.CompanyInfo.CountryCurrency}";

        private async void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var mobilePayApi = new MobilePayApi();

                // Same separator-stripping amount conversion as the dialog version. Failures here
                // are logged rather than swallowed silently, and the window closes in every case.
                var mpCanclePayment = new MP_CancelModel
                {
                    modificationAmount = new Models.Mobilepay.MP_AmountModel
                    {
                        value = TryParse.ReturnIntFromText(amount.Text.Replace(",", "").Replace(".", "")),
                        currency = GlobalInfo.CompanyInfo.CountryCurrency
                    }
                };

                await mobilePayApi.PostCancelPaymentAsync(IdempotencyKey, Reference, mpCanclePayment);
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnCancel_Click", "MobilePayQRView", ex.Message);
            }

            this.Close();
        }
    }
}
