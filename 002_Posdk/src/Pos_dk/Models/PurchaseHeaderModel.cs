/*
 * Holds the editable header of a supplier purchase invoice, together with the account, payment and
 * supplier lists and the current selections a form binds to. Every setter stores the value and
 * raises PropertyChanged without an equality check. The numeric text fields Amount, CurrencyValue,
 * Weight and TaxValue turn null into an empty string and pass any other value, along with the
 * current text, through Helper.TryParse.AcceptDecimal. The constructor fills every list and
 * selection, so a newly built header has no null list or selection.
 */
using Pos_dk.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Pos_dk.Models
{
    public class PurchaseHeaderModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The ids are nullable, so a header with no id, or with no supplier, account or payment
        /// chosen, holds null rather than 0.
        /// </summary>
        private int? id;
        public int? Id
        {
            get { return id; }
            set { id = value; OnPropertyChanged("Id"); }
        }
        private int? supplierId;
        public int? SupplierId
        {
            get { return supplierId; }
            set { supplierId = value; OnPropertyChanged("SupplierId"); }
        }
        private int? accountId;
        public int? AccountId
        {
            get { return accountId; }
            set { accountId = value; OnPropertyChanged("AccountId"); }
        }
        private int? paymentId;
        public int? PaymentId
        {
            get { return paymentId; }
            set { paymentId = value; OnPropertyChanged("PaymentId"); }
        }
        /// <summary>
        /// Lists are replaced whole through the setter; adding to or removing from a list raises no
        /// notice, since List&lt;T&gt; does not report its own changes.
        /// </summary>
        private List<AccountModel> accounts;
        public List<AccountModel> Accounts
        {
            get { return accounts; }
            set { accounts = value; OnPropertyChanged("Accounts"); }
        }
        private List<PaymentModel> payments;
        public List<PaymentModel> Payments
        {
            get { return payments; }
            set { payments = value; OnPropertyChanged("Payments"); }
        }
        private List<SupplierModel> suppliers;
        public List<SupplierModel> Suppliers
        {
            get { return suppliers; }
            set { suppliers = value; OnPropertyChanged("Suppliers"); }
        }
        /// <summary>
        /// Selections start as new empty objects rather than null, so bindings to their members can
        /// read values straight away.
        /// </summary>
        private AccountModel selectedAccount = new AccountModel();
        public AccountModel SelectedAccount
        {
            get { return selectedAccount; }
            set { selectedAccount = value; OnPropertyChanged("SelectedAccount"); }
        }
        private PaymentModel selectedPayment = new PaymentModel();
        public PaymentModel SelectedPayment
        {
            get { return selectedPayment; }
            set { selectedPayment = value; OnPropertyChanged("SelectedPayment"); }
        }
        private SupplierModel selectedSupplier = new SupplierModel();
        public SupplierModel SelectedSupplier
        {
            get { return selectedSupplier; }
            set { selectedSupplier = value; OnPropertyChanged("SelectedSupplier"); }
        }
        private string externalInvoiceNo;
        public string ExternalInvoiceNo
        {
            get { return externalInvoiceNo; }
            set { externalInvoiceNo = value; OnPropertyChanged("ExternalInvoiceNo"); }
        }
        private string comment;
        public string Comment
        {
            get { return comment; }
            set { comment = value; OnPropertyChanged("Comment"); }
        }
        /// <summary>
        /// Both dates default to the local date and time at construction, including the time of
        /// day.
        /// </summary>
        private DateTime invoiceDate = DateTime.Now;
        public DateTime InvoiceDate
        {
            get { return invoiceDate; }
            set { invoiceDate = value; OnPropertyChanged("InvoiceDate"); }
        }
        private DateTime paymentDate = DateTime.Now;
        public DateTime PaymentDate
        {
            get { return paymentDate; }
            set { paymentDate = value; OnPropertyChanged("PaymentDate"); }
        }
        /// <summary>
        /// Amount starts as the text "0", while the other numeric text fields start as null.
        /// </summary>
        private string amount = "0";
        public string Amount
        {
            get { return amount; }
            set
            {
                // A null value becomes an empty string; otherwise the stored text is whatever
                // AcceptDecimal returns when given the current text and the proposed text.
                if (value == null)
                    amount = "";
                else amount = Helper.TryParse.AcceptDecimal(amount, value);
                OnPropertyChanged("Amount");
            }
        }

        private string currencyValue;
        public string CurrencyValue
        {
            get { return currencyValue; }
            set
            {
                // Same null-to-empty and AcceptDecimal rule as Amount, applied to CurrencyValue's
                // own current text.
                if (value == null)
                    currencyValue = "";
                else currencyValue = Helper.TryParse.AcceptDecimal(currencyValue, value);
                OnPropertyChanged("CurrencyValue");
            }
        }
        private string weight;
        public string Weight
        {
            get => weight; set
            {
                if (value == null)
                    weight = "";
                else weight = Helper.TryParse.AcceptDecimal(weight, value);
                OnPropertyChanged("Weight");
            }
        }
        private string taxValue;
        public string TaxValue
        {
            get { return taxValue; }
            set
            {
                if (value == null)
                    taxValue = "";
                else taxValue = Helper.TryParse.AcceptDecimal(taxValue, value);
                OnPropertyChanged("TaxValue");

            }
        }
        /// <summary>
        /// Tax inclusion defaults to true, while IsIncludeFile defaults to false.
        /// </summary>
        private bool isIncludeTax = true;
        public bool IsIncludeTax
        {
            get => isIncludeTax; set { isIncludeTax = value; OnPropertyChanged("IsIncludeTax"); }
        }
        /// <summary>
        /// IsIncludeFile, InvoiceName, InvoicePath and InvoiceText are stored as given, with no
        /// check that they agree with each other.
        /// </summary>
        private bool isIncludeFile;
        public bool IsIncludeFile
        {
            get { return isIncludeFile; }
            set { isIncludeFile = value; OnPropertyChanged("IsIncludeFile"); }
        }
        private string invoiceName;
        public string InvoiceName
        {
            get { return invoiceName; }
            set { invoiceName = value; OnPropertyChanged("InvoiceName"); }
        }
        private string invoicePath;
        public string InvoicePath
        {
            get { return invoicePath; }
            set { invoicePath = value; OnPropertyChanged("InvoicePath"); }
        }
        private string invoiceText;
        public string InvoiceText
        {
            get { return invoiceText; }
            set { invoiceText = value; OnPropertyChanged("InvoiceText"); }
        }

        /// <summary>
        /// Reassigns every list and selection, replacing the instances the field initialisers made.
        /// The raised notices reach no handler, because none can be attached before the constructor
        /// finishes.
        /// </summary>
        public PurchaseHeaderModel()
        {
            Payments = new List<PaymentModel>();
            Accounts = new List<AccountModel>();
            Suppliers = new List<SupplierModel>();
            
            SelectedAccount = new AccountModel();
            SelectedPayment = new PaymentModel();
            SelectedSupplier = new SupplierModel();

        }

        /// <summary>
        /// Raises PropertyChanged with the given name when at least one handler is attached.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
