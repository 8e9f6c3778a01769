/*
 * Edits and tests the connection settings for a payment terminal. BaseUrl, IpAddress and Port are
 * kept in sync: setting the IP or port rebuilds the URL from them plus ApiPath, and setting the
 * URL splits it back into host and port. LoadData fills these and TerminalCPId from the stored
 * VexelPay record, and Save writes them back and then re-reads the VexelPay info. The other
 * buttons use SwitchIoGsaApi to query the terminal status or print an X report, each showing the
 * progress dialog while waiting.
 */
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using Pos_dk.Helper;
using Pos_dk.Models.VexelPay;
using Pos_dk.Repository;
using Pos_dk.Services.Print;
using Pos_dk.Services.DALVARIO.SwitchIo;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using static Pos_dk.Services.DALVARIO.SwitchIo.SwitchIoGsaApi;

namespace Pos_dk.View.Setting
{
    /// <summary>
    /// Interaction logic for SignOutSettingView.xaml
    /// </summary>
    public partial class SignOutSettingView : UserControl, INotifyPropertyChanged
    {
        GetData _getData;
        UpdateData _updateData;
        PrintServices _printServices;

        #region Public Properyies

        private int port;

        public int Port
        {
            get { return port; }
            set { if (port != value) { port = value; UpdateBaseUrl(); OnPropertyChanged(nameof(Port)); } }
        }

        private string ipAddress;

        public string IpAddress
        {
            get { return ipAddress; }
            set { if (ipAddress != value) { ipAddress = value; UpdateBaseUrl(); OnPropertyChanged(nameof(IpAddress)); } }
        }

        private string terminalCPId;

        public string TerminalCPId
        {
            get { return terminalCPId; }
            set { if (terminalCPId != value) { terminalCPId = value; OnPropertyChanged(nameof(TerminalCPId)); } }
        }

        private string baseUrl;

        public string BaseUrl
        {
            get { return baseUrl; }
            // Parsing writes host and port straight to the backing fields, so UpdateBaseUrl does
            // not run and rewrite the URL; all three change notifications are raised here instead.
            set { if (baseUrl != value) { baseUrl = value; ParseBaseUrl(value); OnPropertyChanged(nameof(BaseUrl)); OnPropertyChanged(nameof(IpAddress)); OnPropertyChanged(nameof(Port)); } }
        }

        private const string ApiPath = "/api/switchio/pay/v8/";
        #endregion

        public SignOutSettingView()
        {
            InitializeComponent();
            _getData = new GetData();
            _updateData = new UpdateData();
            _printServices = new PrintServices();

            LoadData();
            this.DataContext = this;
        }


        private void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public new event PropertyChangedEventHandler? PropertyChanged;

        private async void LoadData()
        {
            VexelPayModel vp = await _getData.VexelPayAsync();

            // A stored URL containing this text is shown as it is; anything else is replaced by
            // the fixed default below, which ParseBaseUrl then splits into IpAddress and Port.
            if (vp.BaseUrl.Contains("switchio"))
            {
                BaseUrl = vp.BaseUrl;
            }
            else
            {

                BaseUrl = $"http://0.0.0.0:00000{ApiPath}";
            }

            TerminalCPId = vp.TerminalCPId;

        }

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {

            // The click handler already runs on the UI thread, so Invoke opens the dialog
            // synchronously before the awaits start.
            this.Dispatcher.Invoke(() => { dialogBoxSaveProgressBar.DialogHost.IsOpen = true; });

            try
            {
                VexelPayModel vp = new VexelPayModel()
                {
                    TerminalCPId = TerminalCPId,
                    BaseUrl = BaseUrl,
                };


                await _updateData.VexelPayAsync(vp);

                BackGroundFunctions backGroundFunctions = new BackGroundFunctions();

                // Re-reads the VexelPay settings once the save has finished.
                await backGroundFunctions.GetVexelPayInfo();

                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;

            }
            catch (Exception ex)
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;

                new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok)
                    .ShowDialog();
            }


            // Closing again here covers both the success path and the error path.
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        private async void BtnCheckStatus_Click(object sender, RoutedEventArgs e)
        {

            this.Dispatcher.Invoke(() => { dialogBoxSaveProgressBar.DialogHost.IsOpen = true; });
            SwitchIoGsaApi switchIoGsaApi = new SwitchIoGsaApi();
            var termMessage = await switchIoGsaApi.GetTerminalStatusAsync();

            // An IsOnline value of 0 is treated as offline; any other value counts as connected.
            if (termMessage.IsOnline == 0)
            {
                new MessageBoxCustom("_Terminal offline, " + termMessage.OnlineStatus, MessageType.Error,
                    MessageButtons.Ok)
                .ShowDialog();
            }
            else
            {
                new MessageBoxCustom("_The terminal " + termMessage.TerminalId + " is connected and ready for use. ",
                    MessageType.Success   , MessageButtons.Ok)
                .ShowDialog();
            }
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        private void UpdateBaseUrl()
        {

            baseUrl = $"http://{IpAddress}:{Port}{ApiPath}";

            OnPropertyChanged(nameof(BaseUrl));
        }

        /// <summary>
        /// Empty or non-absolute URLs leave IP and port untouched. A URL without an explicit port
        /// gets the scheme default from Uri, for example 80 for http.
        /// </summary>
        private void ParseBaseUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return;
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                ipAddress = uri.Host;
                port = uri.Port;
            }
        }

        private async void XReport_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(() => { dialogBoxSaveProgressBar.DialogHost.IsOpen = true; });

            SwitchIoGsaApi switchIoGsaApi = new SwitchIoGsaApi();

            // The report text returned by the terminal API goes to PrintString without any
            // changes.
            var xreportString = await switchIoGsaApi.GetXReportAsync(false);

            await _printServices.PrintString(xreportString);

            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;

        }


       
    }

}
