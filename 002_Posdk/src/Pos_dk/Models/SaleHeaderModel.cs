/*
 * Holds one sale header for binding in a WPF view: who sold to whom, the totals and how they were
 * paid, print and export state, fiscal and card terminal data, and the web shop payment state.
 * Every property is a private field plus a setter that stores the value and then calls
 * OnPropertyChanged, which raises PropertyChanged for any subscriber. No property is computed from
 * another, so totals, payment splits and paired flags stay consistent only if callers set each of
 * them. Money is held as double except CreditAmount, which is decimal.
 */
using System;
using System.Windows;

namespace Pos_dk.Models
{
    /// <summary>
    /// A Class For Sale Header
    /// </summary>
    public class SaleHeaderModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Numeric fields start at 0 and string fields at null, so a fresh header has zero totals
        /// and no customer text until a caller fills them.
        /// </summary>
        int id = 0;
        int printCount = 0;
        string name;
        /// <summary>
        /// A DateTime field defaults to DateTime.MinValue, so a header whose Date was never set
        /// shows that value rather than an empty date.
        /// </summary>
        DateTime date;
        /// <summary>
        /// Amounts are binary double values, so sums are not exact in decimal terms. For example,
        /// 0.1 + 0.2 gives 0.30000000000000004, not 0.3, so equality tests on totals need rounding
        /// or a tolerance.
        /// </summary>
        double amount = 0d;
        string customerAddress;
        string salerName;
        string customerCity;
        string customerCVR;
        string customerEmail;
        string customerPostalCode;
        string customerTlf;
        string kommentar;
        string kommentar2;
        /// <summary>
        /// Dankort and Kontant are stored apart from Amount, and nothing here checks that they add
        /// up. A sale of 100 paid with 60 by Dankort and 40 by Kontant balances only because the
        /// caller set all three to agree.
        /// </summary>
        double dankort = 0d;
        double kontant = 0d;
        double discount = 0d;
        /// <summary>
        /// Discount and DiscountPercent do not update each other. With Amount at 200, setting
        /// DiscountPercent to 10 leaves Discount at whatever it was, not 20.
        /// </summary>
        double discountPercent = 0d;
        double refund = 0d;
        /// <summary>
        /// NetAmount and VatAmount are plain stored values; nothing here derives one from the other
        /// or from Amount.
        /// </summary>
        double netAmount = 0d;
        double vatAmount = 0d;
        double weight = 0d;
        int creditId = 0;



        /// <summary>
        /// A Property
        /// </summary>
        public int Id
        {
            get { return id; }
            // Unlike Vare, these setters do not compare with the old value. Every assignment, even
            // of an equal value, raises PropertyChanged and refreshes bound views.
            set
            {
                id = value;
                OnPropertyChanged("Id");
            }
        }
        public int PrintCount
        {
            get { return printCount; }
            set
            {
                printCount = value;
                OnPropertyChanged("PrintCount");
            }
        }
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }
        public DateTime Date
        {
            get { return date; }
            set
            {
                date = value;
                OnPropertyChanged("Date");
            }
        }
        public double Amount
        {
            get { return amount; }
            set
            {
                amount = value;
                OnPropertyChanged("Amount");
            }
        }
        public string CustomerAddress
        {
            get { return customerAddress; }
            set
            {
                customerAddress = value;
                OnPropertyChanged("CustomerAddress");
            }
        }
        public string SalerName
        {
            get { return salerName; }
            set
            {
                salerName = value;
                OnPropertyChanged("SalerName");
            }
        }
        public string CustomerCity
        {
            get { return customerCity; }
            set
            {
                customerCity = value;
                OnPropertyChanged("CustomerCity");
            }
        }
        public string CustomerCVR
        {
            get { return customerCVR; }
            set
            {
                customerCVR = value;
                OnPropertyChanged("CustomerCVR");
            }
        }
        public string CustomerEmail
        {
            get { return customerEmail; }
            set
            {
                customerEmail = value;
                OnPropertyChanged("CustomerEmail");
            }
        }
        public string CustomerPostalCode
        {
            get { return customerPostalCode; }
            set
            {
                customerPostalCode = value;
                OnPropertyChanged("CustomerPostalCode");
            }
        }
        public string CustomerTlf
        {
            get { return customerTlf; }
            set
            {
                customerTlf = value;
                OnPropertyChanged("CustomerTlf");
            }
        }
        public string Kommentar
        {
            get { return kommentar; }
            set
            {
                kommentar = value;
                OnPropertyChanged("Kommentar");
            }
        }
        public string Kommentar2
        {
            get { return kommentar2; }
            set
            {
                kommentar2 = value;
                OnPropertyChanged("Kommentar2");
            }
        }
        public double Dankort
        {
            get { return dankort; }
            set
            {
                dankort = value;
                OnPropertyChanged("Dankort");
            }
        }
        public double Kontant
        {
            get { return kontant; }
            set
            {
                kontant = value;
                OnPropertyChanged("Kontant");
            }
        }
        public double Discount
        {
            get { return discount; }
            set
            {
                discount = value;
                OnPropertyChanged("Discount");
            }
        }
        public double DiscountPercent
        {
            get { return discountPercent; }
            set
            {
                discountPercent = value;
                OnPropertyChanged("DiscountPercent");
            }
        }

        public double Refund
        {
            get { return refund; }
            set
            {
                refund = value;
                OnPropertyChanged("Refund");
            }
        }

        public double NetAmount
        {
            get { return netAmount; }
            set
            {
                netAmount = value;
                OnPropertyChanged("NetAmount");
            }
        }

        public double VatAmount
        {
            get { return vatAmount; }
            set
            {
                vatAmount = value;
                OnPropertyChanged("VatAmount");
            }
        }

        public double Weight
        {
            get { return weight; }
            set
            {
                weight = value;
                OnPropertyChanged("Weight");
            }
        }

        public int CreditId
        {
            get { return creditId; }
            set
            {
                creditId = value;
                OnPropertyChanged("CreditId");
            }
        }

        /// <summary>
        /// KundeId and CustomerId are separate fields with separate events. Nothing keeps them
        /// equal, so code that reads one will not see a value set only on the other.
        /// </summary>
        private int kundeId = 0;
        public int KundeId
        {
            get { return kundeId; }
            set
            {
                kundeId = value;
                OnPropertyChanged("KundeId");
            }
        }

        /// <summary>
        /// This flag is only stored; it does not change Amount, NetAmount or VatAmount here.
        /// </summary>
        private bool showInkMoms = false;
        public bool ShowInkMoms
        {
            get { return showInkMoms; }
            set
            {
                showInkMoms = value;
                OnPropertyChanged("ShowInkMoms");
            }
        }

        private bool export = false;
        public bool Export
        {
            get { return export; }
            set
            {
                export = value;
                OnPropertyChanged("Export");
            }
        }

        private int customerId = 0;
        public int CustomerId
        {
            get { return customerId; }
            set
            {
                customerId = value;
                OnPropertyChanged("CustomerId");
            }
        }

        private int customerLineId = 0;
        public int CustomerLineId
        {
            get { return customerLineId; }
            set
            {
                customerLineId = value;
                OnPropertyChanged("CustomerLineId");
            }
        }

        private int paymentId = 0;
        public int PaymentId
        {
            get { return paymentId; }
            set
            {
                paymentId = value;
                OnPropertyChanged("PaymentId");
            }
        }

        /// <summary>
        /// LinesNotPrinted, PrintCount and IsPrinted are set independently. For example, setting
        /// IsPrinted to true does not increase PrintCount or clear LinesNotPrinted.
        /// </summary>
        private int linesNotPrinted = 0;
        public int LinesNotPrinted
        {
            get { return linesNotPrinted; }
            set
            {
                linesNotPrinted = value;
                OnPropertyChanged("LinesNotPrinted");
            }
        }

        private int salerId = 0;
        public int SalerId
        {
            get { return salerId; }
            set
            {
                salerId = value;
                OnPropertyChanged("SalerId");
            }
        }

        private string invoiceOrOrder;
        public string InvoiceOrOrder
        {
            get { return invoiceOrOrder; }
            set
            {
                invoiceOrOrder = value;
                OnPropertyChanged("InvoiceOrOrder");
            }
        }
        /// <summary>
        /// CreditAmount is decimal while the other amounts are double, so combining them needs an
        /// explicit cast between the two types.
        /// </summary>
        private decimal creditAmount = 0;

        public decimal CreditAmount
        {
            get { return creditAmount; }
            set { creditAmount = value;
                OnPropertyChanged("CreditAmount");
            }
        }


        /// <summary>
        /// CompanyInformationId holds only an id. No company data is loaded here, and it reads 0
        /// until set.
        /// </summary>
        int companyInformationId = 0;
        public int CompanyInformationId
        {
            get { return companyInformationId; }
            set
            {
                companyInformationId = value;
                OnPropertyChanged("CompanyInformationId");
            }
        }


        bool isPrinted = false;
        public bool IsPrinted
        {
            get { return isPrinted; }
            set
            {
                isPrinted = value;
                OnPropertyChanged("IsPrinted");
            }
        }

        int computerId = 0;
        public int ComputerId
        {
            get { return computerId; }
            set
            {
                computerId = value;
                OnPropertyChanged("ComputerId");
            }
        }


        bool isTss = false;
        public bool IsTss
        {
            get { return isTss; }
            set
            {
                isTss = value;
                OnPropertyChanged("IsTss");
            }
        }

        /// <summary>
        /// The QR text is stored as given; nothing here builds, validates or shortens it.
        /// </summary>
        string fiskalySaleHeaderQR;
        public string FiskalySaleHeaderQR
        {
            get { return fiskalySaleHeaderQR; }
            set
            {
                fiskalySaleHeaderQR = value; 
                OnPropertyChanged("FiskalySaleHeaderQR");
            }
        }

        /// <summary>
        /// This bool and the Visibility in IsOrderPayedInWP are separate fields. Setting this one
        /// does not change the other, so a view bound to the Visibility stays as it was unless a
        /// caller sets both.
        /// </summary>
        bool isOrderPayedInWPBoolean = false;
        public bool IsOrderPayedInWPBoolean
        {
            get { return isOrderPayedInWPBoolean; }
            set
            {
                isOrderPayedInWPBoolean = value;
                OnPropertyChanged("IsOrderPayedInWPBoolean");
            }
        }

        /// <summary>
        /// ReceiptNumber and Id are separate values, and nothing here assigns either, so both read
        /// 0 until a caller sets them.
        /// </summary>
        int receiptNumber = 0;
        public int ReceiptNumber
        {
            get { return receiptNumber; }
            set
            {
                receiptNumber = value;
                OnPropertyChanged("ReceiptNumber");
            }

        }

        string paymentInfo;
        public string PaymentInfo
        {
            get { return paymentInfo; }
            set
            {
                paymentInfo = value;
                OnPropertyChanged("PaymentInfo");
            }

        }

        private string cardScheme;
        public string CardScheme
        {
            get { return cardScheme; }
            set
            {
                cardScheme = value;
                OnPropertyChanged("CardScheme");
            }
        }

        /// <summary>
        /// Kept as a string, not a Guid, so no format is checked on assignment.
        /// </summary>
        private string paymentGuId;
        public string PaymentGuId
        {
            get { return paymentGuId; }
            set
            {
                paymentGuId = value;
                OnPropertyChanged("PaymentGuId");
            }
        }
        /// <summary>
        /// The terminal request is kept as plain text next to PaymentInfo and CardScheme; nothing
        /// here parses or links them.
        /// </summary>
        private string cardTerminalRequest;
        public string CardTerminalRequest
        {
            get { return cardTerminalRequest; }
            set
            {
                cardTerminalRequest = value;
                OnPropertyChanged("CardTerminalRequest");
            }
        }

        int immHeaderId = 0;
        public int ImmHeaderId
        {
            get { return immHeaderId; }
            set 
            { 
                immHeaderId = value;
                OnPropertyChanged("ImmHeaderId");
            }
        }

        string deliveryAddressName;
        public string DeliveryAddressName
        {
            get { return deliveryAddressName; }
            set
            {
                deliveryAddressName = value;
                OnPropertyChanged("DeliveryAddressName");
            }
        }

        /// <summary>
        /// Color is free text, and nothing here checks its format.
        /// </summary>
        string color;
        public string Color
        {
            get { return color; }
            set 
            { 
                color = value;
                OnPropertyChanged("Color");
            }
        }

        /// <summary>
        /// A Visibility field defaults to Visible, the enum's zero value. A new header therefore
        /// shows whatever is bound to this until a caller sets Hidden or Collapsed.
        /// </summary>
        Visibility isOrderPayedInWP;
        public Visibility IsOrderPayedInWP
        {
            get { return isOrderPayedInWP; }
            set 
            { 
                isOrderPayedInWP = value;
                OnPropertyChanged("IsOrderPayedInWP");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Protected so that a derived class can raise events for its own properties. When nothing
        /// has subscribed, the null check skips the call, so setting a property then just stores
        /// the value.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
