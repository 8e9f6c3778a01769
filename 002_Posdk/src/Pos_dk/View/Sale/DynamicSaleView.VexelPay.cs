/*
 * Drives the payment-terminal dialog held in vexelPayDialogBox and the email dialog. One method
 * opens the payment dialog in its start state, another shows its cancel button when the company
 * setting allows it, and three handlers close it and clear its status. A nested model holds the
 * state of a failed DALVARIO transaction.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Controls.Primitives;
using MaterialDesignThemes.Wpf;
using System.Windows.Threading;
using Pos_dk.Helper;
using Pos_dk.Models;
using static System.Net.Mime.MediaTypeNames;
using Path = System.IO.Path;
using System.Timers;
using System.ServiceModel;
using Caliburn.Micro;
using System.ComponentModel;
using System.Windows.Interop;
using Dapper;
using System.Net.Http;
using System.Web;
using QRCoder;
using System.Printing;
using DocumentFormat.OpenXml.InkML;
using DocumentFormat.OpenXml.Drawing;
using ZXing;
using Pos_dk.Models.User;
using Pos_dk.Models.Restaurant;
using Pos_dk.View.HelperView.Restaurant;
using Pos_dk.View.Terminals;
using Microsoft.Web.WebView2.Core;
using DocumentFormat.OpenXml.Office2010.Excel;
using Microsoft.Web.WebView2.Wpf;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Interaction logic for DynamicSaleView.xaml
    /// </summary>
    public partial class DynamicSaleView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Opens the dialog with status text, progress bar and cancel button shown and the card
        /// animation hidden, and resets IsBtnClicked. A positive DankortProperty makes it a SALE;
        /// zero or a negative amount makes it a REFUND.
        /// </summary>
        private void StartVexelPayTransaction()
        {
            vexelPayDialogBox.Status = "Start transaction...";
            vexelPayDialogBox.StackPanelCancelAndProgressBarVisibility = System.Windows.Visibility.Visible;
            vexelPayDialogBox.CardAnimationContainer.Visibility = System.Windows.Visibility.Collapsed;
            vexelPayDialogBox.CancelButtonVisibility = System.Windows.Visibility.Visible;
            vexelPayDialogBox.DialogHost.IsOpen = true;
            vexelPayDialogBox.IsBtnClicked = false;
            vexelPayDialogBox.TransactionType = DankortProperty > 0 ? "SALE" : "REFUND";
        }
        /// <summary>
        /// Only ever shows the cancel button; when EnableCancelButtonInDALVARIOPayement is off, the
        /// visibility is left as it is.
        /// </summary>
        private void HandelCancelButtonsStatus()
        {
            if(GlobalInfo.CompanyInfo.EnableCancelButtonInDALVARIOPayement)
            {
                vexelPayDialogBox.CancelButtonVisibility = System.Windows.Visibility.Visible;
            }
        }

        #region Simulation button handling
        /// <summary>
        /// Each of these three handlers closes the dialog and clears its status, whatever the
        /// outcome.
        /// </summary>
        private void CardPaymentReceipt_Click()
        {
            vexelPayDialogBox.DialogHost.IsOpen = false;
            vexelPayDialogBox.Status = "";
        }
        private void CardPaymentContinueButton_Click()
        {
            vexelPayDialogBox.DialogHost.IsOpen = false;
            vexelPayDialogBox.Status = "";
        }

        private void CardPaymentCancel_Click()
        {
            vexelPayDialogBox.DialogHost.IsOpen = false;
            vexelPayDialogBox.Status = "";
        }

        private void SendingEmailDialogBoxOpenDialog()
        {
            sendingEmailDialogBox.DialogHost.IsOpen = true;
        }

        /// <summary>
        /// Holds lastUti, the lines and a completion flag. The constructor starts ItemsList empty
        /// rather than null, and DeleteEveryThing puts in a new instance with IsCompleted set to
        /// true.
        /// </summary>
        private class DALVARIOFailedTransActionModel
        {
            public DALVARIOFailedTransActionModel()
            {
                ItemsList = new ObservableCollection<SaleLineModel>();
            }
            public string lastUti { get; set; }
            public ObservableCollection<SaleLineModel> ItemsList { get; set; }
            public bool IsCompleted { get; set; }

        }
        #endregion
    }
}
