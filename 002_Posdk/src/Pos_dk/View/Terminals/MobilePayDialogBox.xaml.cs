/*
 * Shows a pending mobile payment and cancels it on request. The caller sets IdempotencyKey and
 * Reference before the cashier can press cancel. The handler sends a cancel for the displayed
 * amount and closes the dialog whatever the outcome.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Pos_dk.Helper;
using Pos_dk.Models.Mobilepay.Request;
using Pos_dk.Services.MobilePay;

namespace Pos_dk.View.Terminals
{
    /// <summary>
    /// Interaction logic for MobilePayDialogBox.xaml
    /// </summary>
    public partial class MobilePayDialogBox : UserControl
    {
        public MobilePayDialogBox()
        {
            InitializeComponent();
        }
        public string IdempotencyKey { get; set; }
        public string Reference { get; set; }
        private async void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
               var mobilePayApi = new MobilePayApi();

                // The amount text has its separators removed before parsing: "125,50" becomes
                // "12550" and "1.250,50" becomes "125050". Any exception from parsing or the
                // request is swallowed, so the dialog always closes.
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
            catch (Exception) { }

            DialogHost.IsOpen = false;
        }
    }
}
