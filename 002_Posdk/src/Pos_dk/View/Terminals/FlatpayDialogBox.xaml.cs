/*
 * Shows a card payment in progress and lets the cashier cancel it. The handler sends a cancel
 * request with terminal printing disabled and then closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Pos_dk.FlatPayApi;
using Pos_dk.Models.FlatPay;

namespace Pos_dk.View.Terminals
{
    /// <summary>
    /// Interaction logic for FlatpayDialogBox.xaml
    /// </summary>
    public partial class FlatpayDialogBox : UserControl
    {
        public FlatpayDialogBox()
        {
            InitializeComponent();
        }

        private async void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            var _flatPayConnectApiClient = new FlatPayConnectApiClient();
            var model = new FlatPayConnectXZCancelTransactionRequest
            {
                disableTerminalPrints = true,
                objectType = "cancel"
            };

            // The dialog closes only after the request completes. An exception from it leaves the
            // async void handler before the close, so the dialog stays open.
            await _flatPayConnectApiClient.XZCancelTransactionAsync(model);
            DialogHost.IsOpen = false;
        }
    }
}
