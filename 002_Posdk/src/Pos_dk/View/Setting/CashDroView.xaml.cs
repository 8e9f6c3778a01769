/*
 * Loads, edits and saves the cash machine connection settings: a base URL, a user name and a
 * password held in the password box. BaseUrl and IpAddress are kept in step through their backing
 * fields, so editing one rewrites or re-reads the other without the setters calling each other
 * again. Stored settings are loaded once when the control is built. Saving writes them through
 * UpdateData and then calls BackGroundFunctions.GetCashDroInfo. The status check saves first and
 * then asks the machine for its DKK piece list.
 */
using Caliburn.Micro;
using MaterialDesignThemes.Wpf;
using Pos_dk.Helper;
using Pos_dk.Models.CashDro;
using Pos_dk.Repository;
using Pos_dk.Services.CashDro;
using Pos_dk.Services.Print;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.View.Setting
{
    /// <summary>
    /// Interaction logic for CashDroView.xaml
    /// </summary>
    public partial class CashDroView : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        private GetData _getData;
        private UpdateData _updateData;
        private PrintServices _printServices;
        public CashDroView()
        {
            InitializeComponent();
            _getData = new GetData();
            _updateData = new UpdateData();
            _printServices = new PrintServices();

            LoadData();

            // Bindings resolve against this control; because LoadData is not awaited, values it
            // sets later reach the view through PropertyChanged.
            this.DataContext = this;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler? PropertyChanged;

        #region Main Properties

        private string userName;
        public string UserName
        {
            get { return userName; }
            set
            {
                if (userName != value)
                {
                    userName = value;

                    UpdateBaseUrl();

                    OnPropertyChanged(nameof(UserName));
                }
            }
        }

        private string ipAddress;
        public string IpAddress
        {
            get { return ipAddress; }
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

        private string terminalCPId;
        public string TerminalCPId
        {
            get { return terminalCPId; }
            set
            {
                if (terminalCPId != value)
                {
                    terminalCPId = value;

                    OnPropertyChanged(nameof(TerminalCPId));
                }
            }
        }

        private string baseUrl;
        public string BaseUrl
        {
            get { return baseUrl; }
            set
            {
                if (baseUrl != value)
                {
                    baseUrl = value;
                    // ParseBaseUrl writes the ipAddress field rather than the IpAddress property,
                    // so UpdateBaseUrl does not run and the URL just set is kept as given; the
                    // extra notifications refresh the fields it fed.
                    ParseBaseUrl(value);

                    OnPropertyChanged(nameof(BaseUrl));
                    OnPropertyChanged(nameof(IpAddress));
                    OnPropertyChanged(nameof(UserName));
                }
            }
        }
        #endregion

        #region Loading Data

        private async void LoadData()
        {
            Pos_dk.Models.CashDro.CashDroModel? cashDroInfo = await _getData.ComputerCashMachineAsync();

            // Only a record with Id above zero is applied; a null result leaves the fields empty.
            // BaseUrl is set before UserName because the UserName setter runs UpdateBaseUrl, which
            // keeps the URL only when its host matches the IpAddress just parsed from it.
            if (cashDroInfo?.Id > 0)
            {
                BaseUrl = cashDroInfo.BaseUrl;
                tbPassword.Password = cashDroInfo.Password;
                UserName = cashDroInfo.Username;
            }
        }
        #endregion

        #region Button Events

        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            try
            {
                await SaveData();
            }
            catch (Exception ex)
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                MessageBoxCustom messageBoxCustom = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);
                messageBoxCustom.ShowDialog();
            }

            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }

        private async Task SaveData()
        {
            // PasswordBox.Password is not bindable in WPF, so the password is read straight from
            // tbPassword.
            CashDroModel newData = new CashDroModel()
            {
                BaseUrl = BaseUrl,
                Password = tbPassword.Password,
                Username = UserName,
            };

            await _updateData.ComputerCashMachineInfoAsync(newData);

            Pos_dk.Helper.BackGroundFunctions bgFunctions = new Pos_dk.Helper.BackGroundFunctions();

            await bgFunctions.GetCashDroInfo();
        }

        private async void BtnCheckStatus_Click(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            });

            try
            {
                // Saving first stores the values on screen before the CashDroClientService is
                // created and queried; a save failure skips the query and shows the error.
                await SaveData();

                using CashDroClientService cds = new CashDroClientService();
                List<CashDroPieceItemModel>? count = await cds.GetPiecesCurrencyAsync("DKK");

                // A null list gives 0. Example: pieces worth 500 and 250.50 give a total of 750.50
                // kr.
                decimal total = count?.Sum(x => x.TotalValue) ?? 0;

                // Null or an empty list shows the offline message even though no exception was
                // thrown.
                if (count != null && count.Count > 0)
                {
                    MessageBoxCustom messageBoxCustomm = new MessageBoxCustom($"_CashDro machine is connected.\r\nTotal cash in machine: {total} kr.", MessageType.Success, MessageButtons.Ok);

                    messageBoxCustomm.ShowDialog();
                }
                else
                {
                    MessageBoxCustom messageBoxCustomm = new MessageBoxCustom("_CashDro is offline", MessageType.Error, MessageButtons.Ok);
                    messageBoxCustomm.ShowDialog();
                }


            }
            catch (Exception ex)
            {
                dialogBoxSaveProgressBar.DialogHost.IsOpen = false;

                MessageBoxCustom messageBoxCustom = new MessageBoxCustom(ex.Message, MessageType.Error, MessageButtons.Ok);

                messageBoxCustom.ShowDialog();
            }
            dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
        }
        #endregion

        #region Extra
        private void UpdateBaseUrl()
        {
            if (Uri.TryCreate(baseUrl, UriKind.Absolute, out Uri? current) && current.Host == IpAddress) return;

            baseUrl = $"https://{IpAddress}/";
            OnPropertyChanged(nameof(BaseUrl));
        }

        private void ParseBaseUrl(string url)
        {
            // Blank or non-absolute text leaves ipAddress unchanged; only the host is taken, so
            // any port or path stays only in baseUrl.
            if (string.IsNullOrWhiteSpace(url)) return;

            if (Uri.TryCreate(url, UriKind.Absolute, out Uri? uri))
            {
                ipAddress = uri.Host;
            }
        }


        #endregion
    }

}
