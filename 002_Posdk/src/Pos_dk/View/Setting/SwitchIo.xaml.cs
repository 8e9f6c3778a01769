/*
 * Edits the payment terminal settings, which point either at a local terminal reached over http at
 * a host, a port and a fixed API path, or at a cloud service with its own URL and password. The
 * stored model comes from GetData.VexelPayAsync when the control is built. Save writes a new model
 * through UpdateData and then calls BackGroundFunctions.GetVexelPayInfo. IpAddress, Port and
 * LocalBaseUrl are kept in step through their backing fields. The status and report handlers
 * choose the cloud or local path from GlobalInfo.VexelPayInfo.IsTerminalCloudBased rather than
 * from the checkbox, so an unsaved checkbox change does not alter which path they take.
 */
using MaterialDesignThemes.Wpf;
using Pos_dk.Repository;
using Pos_dk.Services.Print;
using Pos_dk.Services.DALVARIO.SwitchIo;
using System;
using System.ComponentModel;
using System.Diagnostics.Eventing.Reader;
using System.Net.Http;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

using Pos_dk.Helper;

namespace Pos_dk.View.Setting
{
    /// <summary>
    /// Interaction logic for SwitchIo.xaml
    /// </summary>
    public partial class SwitchIo : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// This path is appended after host and port whenever UpdateBaseUrl rebuilds the local URL,
        /// replacing any other path the URL had.
        /// </summary>
        const string ApiPath = "/api/switchio/pay/v8/";
        private GetData _getData;
        private UpdateData _updateData;
        private PrintServices _printServices;

        public SwitchIo()
        {
            InitializeComponent();
            _getData = new GetData();
            _updateData = new UpdateData();
            _printServices = new PrintServices();

            LoadData();

            this.DataContext = this;
        }


        #region Main Properties

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler? PropertyChanged;

        private int port;
        public int Port
        {
            get { return port; }
            // A port change rebuilds LocalBaseUrl from the current address and the new port.
            set
            {
                if (port != value)
                {
                    port = value;

                    UpdateBaseUrl();

                    OnPropertyChanged(nameof(Port));
                }
            }
        }

        private string ipAddress;
        public string IpAddress
        {
            get { return ipAddress; }
            // An address change rebuilds LocalBaseUrl from the new address and the current port.
            set
            {
                if (ipAddress != value)
                {
                    ipAddress = value;

                    UpdateBaseUrl();

                    OnPropertyChanged(nameof(IpAddress));
                }
            }
        }

        private string terminalId;
        public string TerminalId
        {
            get { return terminalId; }
            set
            {
                if (terminalId != value)
                {
                    terminalId = value;

                    OnPropertyChanged(nameof(TerminalId));
                }
            }
        }

        private string localBaseUrl;
        public string LocalBaseUrl
        {
            get { return localBaseUrl; }
            set
            {
                // ParseBaseUrl writes the ipAddress and port fields instead of the properties, so
                // UpdateBaseUrl does not run and overwrite the URL just set; a URL set here keeps
                // its own path. IpAddress and Port are announced afterwards so their bound fields
                // show the parsed values.
                if (localBaseUrl != value)
                {
                    localBaseUrl = value;
                    ParseBaseUrl(value);

                    OnPropertyChanged(nameof(LocalBaseUrl));
                    OnPropertyChanged(nameof(IpAddress));
                    OnPropertyChanged(nameof(Port));
                }
            }
        }
        private string cloudBaseUrl;
        public string CloudBaseUrl
        {
            get { return cloudBaseUrl; }
            set
            {
                if (cloudBaseUrl != value)
                {
                    cloudBaseUrl = value;
                    OnPropertyChanged(nameof(CloudBaseUrl));
                }
            }
        }

        private string secret;
        public string Secret
        {
            get { return secret; }
            set
            {
                if (secret != value)
                {
                    secret = value;
                    OnPropertyChanged(nameof(Secret));
                }
            }
        }

        private string username;
        public string Username
        {
            get { return username; }
            set
            {
                if (username != value)
                {
                    username = value;
                    OnPropertyChanged(nameof(Username));
                }
            }
        }
        private string network;
        public string Network
        {
            get { return network; }
            set
            {
                if (network != value)
                {
                    network = value;
                    OnPropertyChanged(nameof(Network));
                }
            }
        }

        #endregion

        #region Loading Data

        /// <summary>
        /// Runs from the constructor without being awaited. A stored BaseUrl is kept only when it
        /// contains "switchio"; any other value is replaced by a fixed URL ending in ApiPath. Both
        /// go through the LocalBaseUrl setter, so IpAddress and Port are filled from the URL.
        /// Passwords go straight into the password boxes because PasswordBox.Password cannot be
        /// bound.
        /// </summary>
        private async void LoadData()
        {
            Pos_dk.Models.VexelPay.VexelPayModel vexelPayInfo = await _getData.VexelPayAsync();

            cbIsTerminalCloudBased.IsChecked = vexelPayInfo.IsTerminalCloudBased;
            if (vexelPayInfo.BaseUrl.Contains("switchio"))
                LocalBaseUrl = vexelPayInfo.BaseUrl;
            else
                LocalBaseUrl = "http://0.0.0.0:00000/api/switchio/pay/v8/";

            CloudBaseUrl = vexelPayInfo.CloudBaseUrl;
            tbLocalPassword.Password = vexelPayInfo.AuthToken;
            tbCloudPassword.Password = vexelPayInfo.CloudPassword;

            TerminalId = vexelPayInfo.Tid;

            Secret = vexelPayInfo.Secret;
            Username = vexelPayInfo.Username;
            Network = vexelPayInfo.Network;
        }
        #endregion

        #region Button Events

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            });
            try
            {
                // IsChecked is a nullable bool, so comparing it with true stores false for both
                // the unchecked and the indeterminate states.
                Pos_dk.Models.VexelPay.VexelPayModel newInfo = new Pos_dk.Models.VexelPay.VexelPayModel()
                {
                    AuthToken = tbLocalPassword.Password,
                    CloudPassword = tbCloudPassword.Password,
                    Tid = TerminalId,
                    BaseUrl = LocalBaseUrl,
                    CloudBaseUrl = CloudBaseUrl,
                    IsTerminalCloudBased = cbIsTerminalCloudBased.IsChecked == true,
                    Secret = Secret,
                    Username = Username,
                    Network = Network,
                };

                // The update is awaited before GetVexelPayInfo runs, so that call follows the
                // write. An exception from either call skips the rest of the try and is shown in
                // the error box.
                await _updateData.VexelPayAsync(newInfo);

                Pos_dk.Helper.BackGroundFunctions bgFunctions = new Pos_dk.Helper.BackGroundFunctions();

                await bgFunctions.GetVexelPayInfo();

                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
            catch (Exception ex)
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                MessageBoxCustom messageBoxCustom = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBoxCustom.ShowDialog();
            }
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;

        }

        private async void BtnCheckStatus_Click(object sender, RoutedEventArgs e)
        {
            // Checking terminal Status, Checking flag for cloud-based/local terminals
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                });

                // On the cloud path the call gets true as its first argument and no cancellation
                // token. The result is checked first for Success and then for IsOnline.
                if (GlobalInfo.VexelPayInfo.IsTerminalCloudBased == true)
                {
                    var result = await SwitchioSaleService.GetTerminalStatusAsync(true, default);

                    // There are three outcomes. A failed call shows ErrorMessage. A successful
                    // call reporting offline shows the Status text, which is empty when Status is
                    // null. Any other result shows the terminal id taken from Status.
                    if (result.Success)
                    {
                        if (result.IsOnline == false)
                        {

                        MessageBoxCustom messageBoxCustomm = new MessageBoxCustom("_Terminal offline, " + result.Status?.ToString(), MessageType.Error, MessageButtons.Ok);
                        messageBoxCustomm.ShowDialog();
                        }
                        else
                        {
                            MessageBoxCustom messageBoxCustomm = new MessageBoxCustom("_The terminal " +
                                result.Status.TerminalId
                                + " is connected and ready for use. ", MessageType.Success, MessageButtons.Ok);
                            messageBoxCustomm.ShowDialog();
                        }
                    }
                    else
                    {
                        
                        MessageBoxCustom messageBoxCustomm = new MessageBoxCustom("_Terminal offline, " + result.ErrorMessage, MessageType.Error, MessageButtons.Ok);
                        messageBoxCustomm.ShowDialog();
                    }

                }
                else
                {
                    SwitchIoGsaApi switchIoGsaApi = new SwitchIoGsaApi();
                    var result = await switchIoGsaApi.GetTerminalStatusAsync();

                    // The local API reports IsOnline as a number: 0 means offline, and any other
                    // value counts as connected.
                    if (result.IsOnline == 0)
                    {
                        MessageBoxCustom messageBoxCustomm = new MessageBoxCustom("_Terminal offline, " + result.OnlineStatus, MessageType.Error, MessageButtons.Ok);
                        messageBoxCustomm.ShowDialog();
                    }
                    else
                    {
                        MessageBoxCustom messageBoxCustomm = new MessageBoxCustom("_The terminal " + result.TerminalId + " is connected and ready for use. ", MessageType.Success, MessageButtons.Ok);
                        messageBoxCustomm.ShowDialog();
                    }
                }
                // ShowDialog is modal, so the progress dialog stays open behind the message box
                // and closes only after that box is dismissed.
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
            catch (Exception ex)
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                MessageBoxCustom messageBoxCustomm = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBoxCustomm.ShowDialog();
            }

            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        #endregion

        #region Extra

        private void UpdateBaseUrl()
        {
            localBaseUrl = $"http://{IpAddress}:{Port}{ApiPath}";
            OnPropertyChanged(nameof(LocalBaseUrl));
        }

        private void ParseBaseUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return;

            if (Uri.TryCreate(url, UriKind.Absolute, out Uri? uri))
            {
                ipAddress = uri.Host;
                port = uri.Port;
            }
        }


        #endregion

        #region X & Z Reports

        private async void XReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // X reports are fetched only from a local terminal, and the progress dialog opens
                // only on that path. The returned report text is passed unchanged to PrintString.
                // A cloud terminal gets a warning and nothing is printed.
                if (Pos_dk.Helper.GlobalInfo.VexelPayInfo.IsTerminalCloudBased == false)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
                    });
                    SwitchIoGsaApi switchIoGsaApi = new SwitchIoGsaApi();

                    string result = await switchIoGsaApi.GetXReportAsync(false);
                    await _printServices.PrintString(result);
                }
                else
                {
                    MessageBoxCustom messageBoxCustomm = new MessageBoxCustom("X Report not available in cloud terminals", MessageType.Warning, MessageButtons.Ok);
                    messageBoxCustomm.ShowDialog();
                }

                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
            catch (Exception ex)
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                MessageBoxCustom messageBoxCustomm = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBoxCustomm.ShowDialog();
            }
        }

        private async void ZReport_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            });
            try
            {

                // Cloud terminals use SwitchioSaleService and local ones use SwitchIoGsaApi. The
                // local call counts as done when it completes without throwing. On the success
                // paths the progress dialog closes before the modal Done box appears. On a cloud
                // failure it stays open behind the error box until that box is dismissed.
                if (Pos_dk.Helper.GlobalInfo.VexelPayInfo.IsTerminalCloudBased)
                {
                    SwitchioZReportOutcome result = await SwitchioSaleService.GetZReportAsync(default);

                    if (result.Success)
                    {
                        dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                        new MessageBoxCustom("Done", MessageType.Success, MessageButtons.Ok).ShowDialog();
                    }
                    else
                    {
                        var messageBoxCustom = new MessageBoxCustom(result.ErrorMessage, MessageType.Error, MessageButtons.Ok);
                        _ = messageBoxCustom.ShowDialog();
                    }

                }
                else
                {
                    SwitchIoGsaApi switchIoGsaApi = new SwitchIoGsaApi();

                    await switchIoGsaApi.GetZReportAsync(false);
                    dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    MessageBoxCustom messageBoxCustomm = new MessageBoxCustom("Done", MessageType.Success, MessageButtons.Ok);
                    messageBoxCustomm.ShowDialog();
                }
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
            }
            catch (Exception ex)
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                MessageBoxCustom messageBoxCustomm = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBoxCustomm.ShowDialog();
            }

        }
        #endregion
    }

}
