/*
 * Collects a shop's registration number, company name, email and phone number and submits them
 * through EvmeBexApi.AddSubscribtion, along with the message texts the constructor loads for the
 * user's Windows language. The input panel is locked while a submission runs. It is unlocked again
 * only when the submission reports failure.
 */
using Pos_dk.Helper;
using Pos_dk.Services.EvmeBex;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Pos_dk.Registration
{
    /// <summary>
    /// Interaction logic for BuySubscribe.xaml
    /// </summary>
    public partial class BuySubscribe : UserControl
    {
        private readonly GlobalFunctions _globalFunctions;
        private readonly EvmeBexApi _evmeBexApi;
        
        private Dictionary<string, string> messageName = new Dictionary<string, string>();
        
        public BuySubscribe()
        {
            InitializeComponent();

            _globalFunctions = new GlobalFunctions();
            _evmeBexApi = new EvmeBexApi();
            
            // The language texts load asynchronously on the UI thread. Until that finishes,
            // messageName is the empty dictionary, and a click made before then passes that empty
            // dictionary to AddSubscribtion.
            Thread languageThread = new Thread(() => {
                this.Dispatcher.Invoke(async () => {
                    messageName = await Helper.Language.GetUserLanguage(this, "BuySubscribe", _globalFunctions.GetWindowsLanguage());
                });
            });
            
            languageThread.Start();
        }
        
        private async void btnBuySubscribe_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(async () => 
            {
                spInput.IsEnabled = false;
                
                bool isAdded = await _evmeBexApi.AddSubscribtion(tbRegistrarionNo.Text, tbCombanyName.Text, tbEmail.Text, tbPhoneNo.Text, messageName);
                // On success spInput stays disabled, so the fields and button cannot be used
                // again.
                if (!isAdded)
                {
                    spInput.IsEnabled = true;
                }

            });
        }
        
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link's address with the system's default handler and marks the event
            // handled.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
