/*
 * Lets the user change which payment method a sale header payment record uses, and saves it
 * through UpdateData. The view is its own binding source. SaleHeaderPayment, Paymets and
 * SelectedPaymet must be filled before Save is pressed, and the two status strings report the
 * outcome to the bound view.
 */
using Pos_dk.Helper;
using Pos_dk.Models;
using Pos_dk.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Pos_dk.View.User
{
    /// <summary>
    /// Interaction logic for EditSalePaymentView.xaml
    /// </summary>
    public partial class EditSalePaymentView : UserControl, INotifyPropertyChanged
    {
        private UpdateData _updateData;



        private SaleHeaderPaymentModel saleHeaderPayment;

        public SaleHeaderPaymentModel SaleHeaderPayment
        {
            get=> saleHeaderPayment;
            set
            {
                saleHeaderPayment=value;
                OnPropertyChanged(nameof(SaleHeaderPayment));
            }
        }
        /// <summary>
        /// Set to "Done" after a save that reports at least one affected row, and cleared at the
        /// start of every save.
        /// </summary>
        private string sucsessedSatus;

        public string SucsessedSatus
        {
            get=> sucsessedSatus;
            set
            {
                sucsessedSatus=value;
                OnPropertyChanged("SucsessedSatus");
            }
        }
        /// <summary>
        /// Set to "Error" when the update returns zero or less or throws, and cleared at the start
        /// of every save.
        /// </summary>
        private string errorSatus;

        public string ErrorSatus
        {
            get=> errorSatus;
            set
            {
                errorSatus=value;
                OnPropertyChanged("ErrorSatus");
            }
        }

        private List<PaymentModel> paymets;

        public List<PaymentModel> Paymets
        {
            get=> paymets;
            set
            {
                paymets=value;
                OnPropertyChanged(nameof(Paymets));
            }
        }

        private PaymentModel selectedPaymet;

        public PaymentModel SelectedPaymet
        {
            get=> selectedPaymet;
            set
            {
                selectedPaymet=value;
                OnPropertyChanged(nameof(SelectedPaymet));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public EditSalePaymentView()
        {
            InitializeComponent();

            _updateData=new UpdateData();


            DataContext=this;
        }

        /// <summary>
        /// Copies the chosen payment's Id onto the record, awaits the update and treats a positive
        /// result as success. It then replaces SaleHeaderPayment with an empty model so the dialog
        /// does not keep the saved values.
        /// </summary>
        private async void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SucsessedSatus="";
                ErrorSatus="";
                // A null SaleHeaderPayment or SelectedPaymet throws here, and the catch block
                // handles it like any failed update.
                SaleHeaderPayment.PaymentId=SelectedPaymet.Id;
                var result = await _updateData.SaleHeaderPaymentAsync(SaleHeaderPayment);
                if (result > 0)
                {
                    SucsessedSatus="Done";

                    SaleHeaderPayment=new SaleHeaderPaymentModel();
                }
                else
                {
                    ErrorSatus="Error";
                }
            }
            catch (Exception ex)
            {
                GlobalInfo.WriteLog("BtnSave_Click", "EditSalePaymentView", ex.Message);
                ErrorSatus="Error";
                // Returning here keeps the dialog open only when an exception occurred. A zero or
                // negative result still falls through and closes it.
                return;
            }
            DialogHost.IsOpen=false;
        }
        private void btngCloseCheckPricePopUp_Click(object sender, RoutedEventArgs e)
        {
            DialogHost.IsOpen=false;
        }

    }
}
