/*
 * Shows a Verifone terminal payment in progress. Cancelling sends an abort for this register's ECR
 * id through Messenger and then closes the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DocumentFormat.OpenXml.Office2016.Drawing.ChartDrawing;
using Pos_dk.Helper;
using Verifone.Vim.Api.Parameters;

namespace Pos_dk.View.Terminals
{
    /// <summary>
    /// Interaction logic for VerifoneDialogBox.xaml
    /// </summary>
    public partial class VerifoneDialogBox : UserControl
    {
        public VerifoneDialogBox()
        {
            InitializeComponent();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An ArgumentException from building or sending the abort is shown in an error
                // message box and the dialog still closes. Other exception types propagate before
                // the close.
                Messenger.Send(new AbortParameters.Builder().EcrId(GlobalInfo.EcrId).Build(), null);
            }
            catch(ArgumentException ae)
            {
                new MessageBoxCustom(ae.Message, MessageType.Error, MessageButtons.Ok).ShowDialog();
            }
            DialogHost.IsOpen = false;
           
            
        }
    }
}
