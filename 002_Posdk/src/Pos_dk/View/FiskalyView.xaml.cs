/*
 * Settings screen that walks through the fiscal signing setup by calling Fiskaly.FiskalyAPI. The
 * constructor loads the stored settings and enables or disables each control from which values are
 * already present in Helper.GlobalInfo.FiskalySetting. Controls are locked once Tss_Id, ClientId
 * or API_KEY/API_SECRET holds a value. Every button handler awaits one FiskalyAPI call and writes
 * the returned string into the Status text block. No handler recomputes the enabled states, so
 * they reflect the settings as they were when the view was constructed.
 */
using System;
using System.Windows.Controls;

namespace Pos_dk.View
{
    /// <summary>
    /// Interaction logic for FiskalyView.xaml
    /// </summary>
    public partial class FiskalyView : UserControl
    {
        Helper.GlobalFunctions globalFunctions;
        public FiskalyView()
        {
            InitializeComponent();
            globalFunctions = new Helper.GlobalFunctions();
            // Called before any of the reads of Helper.GlobalInfo.FiskalySetting below, which all
            // depend on its current contents.
            globalFunctions.GetFiskalySetting();
            // While Tss_Id is blank, the create, personalise and initialise TSS buttons are
            // enabled. Once Tss_Id has a value, all of them are disabled. The customer name box
            // follows ClientId, like the create client button.
            tbCustomerName.IsEnabled = String.IsNullOrWhiteSpace(Helper.GlobalInfo.FiskalySetting.ClientId);
            // Authentication needs both key and secret; if either is blank or whitespace the
            // button stays disabled.
            btn_Authentication.IsEnabled = !String.IsNullOrWhiteSpace(Helper.GlobalInfo.FiskalySetting.API_KEY) && !String.IsNullOrWhiteSpace(Helper.GlobalInfo.FiskalySetting.API_SECRET);
            btn_CreateTss.IsEnabled = String.IsNullOrWhiteSpace(Helper.GlobalInfo.FiskalySetting.Tss_Id);
            btn_PersonaliseTss.IsEnabled = String.IsNullOrWhiteSpace(Helper.GlobalInfo.FiskalySetting.Tss_Id);
            btn_InitializeTSS.IsEnabled = String.IsNullOrWhiteSpace(Helper.GlobalInfo.FiskalySetting.Tss_Id);
            // Changing the admin PIN is allowed only once AdminPuk holds a value.
            btn_ChangeAdminPin.IsEnabled = !String.IsNullOrWhiteSpace(Helper.GlobalInfo.FiskalySetting.AdminPuk);
            btn_CreateClient.IsEnabled = String.IsNullOrWhiteSpace(Helper.GlobalInfo.FiskalySetting.ClientId);

            // Saving is offered while key or secret is blank; stored values are shown read-only.
            // With just one of them set, the box for the missing one stays editable and can be
            // saved.
            btn_ApiInfoSave.IsEnabled = String.IsNullOrWhiteSpace(Helper.GlobalInfo.FiskalySetting.API_KEY) || String.IsNullOrWhiteSpace(Helper.GlobalInfo.FiskalySetting.API_SECRET);
            tbApiKey.Text = Helper.GlobalInfo.FiskalySetting.API_KEY;
            tbApiSecret.Text = Helper.GlobalInfo.FiskalySetting.API_SECRET;
            tbApiSecret.IsEnabled = String.IsNullOrWhiteSpace(Helper.GlobalInfo.FiskalySetting.API_SECRET);
            tbApiKey.IsEnabled = String.IsNullOrWhiteSpace(Helper.GlobalInfo.FiskalySetting.API_KEY);
            tbApiSecret.IsEnabled = String.IsNullOrWhiteSpace(Helper.GlobalInfo.FiskalySetting.API_SECRET);
        }
        private async void Authentication_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Clearing first keeps the previous result from showing while the call is awaited.
            // Every handler below uses the same clear-then-await pattern, and only
            // RetrieveExport_Click catches exceptions.
            Status.Text = string.Empty;
            Status.Text = await Fiskaly.FiskalyAPI.Authenticate();
        }

        private async void CreateTSS_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Status.Text = string.Empty;
            Status.Text = await Fiskaly.FiskalyAPI.CreateTss();
        }

        private async void PersonaliseTSS_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Status.Text = string.Empty;
            Status.Text = await Fiskaly.FiskalyAPI.PersonaliseTss();
        }

        private async void AuthenticateAdmin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Status.Text = string.Empty;
            Status.Text = await Fiskaly.FiskalyAPI.AuthenticateAdmin();
        }

        private async void ChangingAdminPin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Status.Text = string.Empty;
            Status.Text = await Fiskaly.FiskalyAPI.ChangeAdminPin();
        }

        private async void InitializeTSS_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Status.Text = string.Empty;
            Status.Text = await Fiskaly.FiskalyAPI.InitializeTss();
        }

        private async void CreateClient_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Status.Text = string.Empty;
            // The customer name is passed exactly as typed, with no trimming or empty check here.
            Status.Text = await Fiskaly.FiskalyAPI.CreateClient(tbCustomerName.Text);
        }
        private async void LogOutAdmin_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Status.Text = string.Empty;
            Status.Text = await Fiskaly.FiskalyAPI.LogoutAdmin();
        }

        private void Exit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Helper.Switcher.Switch("Pos_dk.View.LoginView");
        }

        private void RetrieveExport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The dialog is closed on both the success path and the exception path inside the
            // dispatched lambda.
            this.dialogBoxSaveProgressBar.DialogHost.IsOpen = true;
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                // The new thread only marshals the lambda back onto the UI dispatcher, so the
                // status updates and the awaited export run on the UI thread. Invoke returns to
                // the worker thread when the lambda reaches its first await, and the thread then
                // ends.
                this.Dispatcher.Invoke(new Action(async () =>
                {
                    try
                    {
                        Status.Text = "Please wait...";
                        Status.Text = await Fiskaly.FiskalyAPI.RetrieveExport();
                        this.dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    }
                    catch (Exception exp)
                    {
                        // Failures are logged and their message is shown in Status instead of
                        // propagating.
                        Helper.GlobalInfo.WriteLog("RetrieveExport_Click", "FiskalyView", exp.Message);
                        Status.Text = exp.Message;
                        this.dialogBoxSaveProgressBar.DialogHost.IsOpen = false;
                    }
                }));
            });
            thread.Start();
        }

        private async void btn_ApiInfoSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Status.Text = string.Empty;
            // Key and secret are sent exactly as typed.
            Status.Text = await Fiskaly.FiskalyAPI.UpdateApiKeyAndSecret(tbApiKey.Text, tbApiSecret.Text);

        }
    }
}
