/*
 * Plain data holders built from auto-properties with no change notification. One is a bookkeeping
 * entry whose payment and tax breakdowns are kept as key/value lists and exposed as freshly built
 * dictionaries; the other is a single record for company details and shop-wide settings. Only a
 * few members carry logic or defaults: the two list-to-dictionary views, IsCountryDk, the constructor that
 * creates the lists, and the initial values of OnlineOrderTimeOut and Computer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pos_dk.Models
{
    /// <summary>
    /// Holds one entry's totals as decimals. The class does no arithmetic, so any relation between
    /// Cash, NonCash, Amount and Dif is kept by whoever fills it.
    /// </summary>
    public class BugforingModel
    {
        /// <summary>
        /// Creating both lists here lets the dictionary properties be read on a new instance, where
        /// they return empty dictionaries.
        /// </summary>
        public BugforingModel()
        {
            PaymentKeyValueList = new List<KeyValuePair<string, string>>();
            TaxKeyValueList = new List<KeyValuePair<string, string>>();
        }
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public string TaxName { get; set; }
        public string Description { get; set; }
        public decimal TaxValue { get; set; }
        public decimal Cash { get; set; }
        public decimal Amount { get; set; }
        public decimal Dif { get; set; }
        public decimal NonCash { get; set; }
        /// <summary>
        /// Assigning null here makes the next read of PaymentKeyValueDictionary throw
        /// ArgumentNullException.
        /// </summary>
        public List<KeyValuePair<string, string>> PaymentKeyValueList { get; set; }
        /// <summary>
        /// Builds a new dictionary from the list on every read, so edits to the returned dictionary
        /// never reach the list. Keys must be unique and non-null: a list holding ("A","10") and
        /// ("B","5") gives two entries, but adding a second "A" makes the read throw
        /// ArgumentException.
        /// </summary>
        public Dictionary<string, string> PaymentKeyValueDictionary
        {
            get
            {
                return PaymentKeyValueList.ToDictionary(kv => kv.Key, kv => kv.Value);
            }
        }
        public List<KeyValuePair<string, string>> TaxKeyValueList { get; set; }
        /// <summary>
        /// Follows the same rules as PaymentKeyValueDictionary: a fresh copy on each read,
        /// ArgumentException on a duplicate key, and ArgumentNullException on a null key or a null
        /// list.
        /// </summary>
        public Dictionary<string, string> TaxKeyValueDictionary
        {
            get
            {
                return TaxKeyValueList.ToDictionary(kv => kv.Key, kv => kv.Value);
            }
        }
    }

    /// <summary>
    /// Holds company details and all shop settings in one record. Every member but IsCountryDk is an auto-property
    /// with no checks, so empty, null or out-of-range values are stored exactly as given.
    /// </summary>
    public class CompanyModel
    {
        public int Id { get; set; }
        public string Navn { get; set; }
        public string Adresse { get; set; }
        public string CombinationAdresse { get; set; }
        public string City { get; set; }
        public string Postnr { get; set; }
        public string PhoneNumber { get; set; }
        public string PhoneNumber2 { get; set; }
        public string Email { get; set; }

	    public string Hjemmeside { get; set; }
        public string CVR { get; set; }
        public string Pnr { get; set; }
        public string Ean { get; set; }
        public string Banknavn { get; set; }
        public string Regnr { get; set; }
        public string Kontonr { get; set; }

        public string Velkommen { get; set; }
        public string ReceiptFoder { get; set; }
        // Denne værdi indeholder teksten på en label som bruges til at definere printeren som er printeren som er størr end 80mm i bredde.
        public string PrinterNameA4 { get; set; }
        // Denne værdi indeholder teksten på en label som bruges til at definere printeren som er printeren som er 80mm i bredde.
        public string PrinterNameSmall { get; set; }
        // Denne værdi indeholder true el.lign som bruges til at definere om kassen skal åbnes automatisk hvis kontant betaling.
        public bool AutoOpenCashDrowerForCash { get; set; }
        // Denne værdi indeholder true el.lign som bruges til at definere om kassen skal åbnes automatisk hvis dankort betaling.
        public bool AutoOpenCashDrowerForDankort { get; set; }
        public string SerialPortOfWeifgt { get; set; }
        public string SerialPortOfLED { get; set; }
        public string SerialPortOfBlueTooth { get; set; }
        public string WeightName { get; set; }
        /// <summary>
        /// Raw bytes with no format check; null until set.
        /// </summary>
        public byte[] Image { get; set; }
        public string WeightUnit { get; set; }
        // Skal recipt være 80mm i bredde eller printer størr?
        public string ReceiptSize { get; set; }
        public bool DefaultPrinter { get; set; }
        public bool Tax { get; set; }
        public bool ShowCustomerDisplay { get; set; }
        public string VarenrStegkodeModelnr { get; set; }

        public bool Type { get; set; }
        public bool Omsatning { get; set; }

        public bool IsMobilePayIntegrated { get; set; }

        // for dan
        public string DanType { get; set; }
        public string DanCurrency { get; set; }
        public string DanPassword { get; set; }
        public string DanAuthCode { get; set; }
        public string DanToken { get; set; }
        public string DanGratuity { get; set; }
        public bool DanFee { get; set; }
        public string DanRefnr { get; set; }
        public string DanParam1 { get; set; }
        public bool DanKeyEntry { get; set; }
        public string DanAdministration { get; set; }
        public decimal DanFeeAmount { get; set; }

        // for no particular country
        public  bool KasseAfstemningMedKredit { get; set; }
        public bool KasseAfstemningMedBetalGlaeld { get; set; }
        public int CountryId { get; set; }
        public bool IsCountryDk => CountryId == (int)Enums.SupportedCountries.Denmark;
        public string EmailPassword { get; set; }
        public bool AutoPrintPos { get; set; }
        public int EmailPort { get; set; }
        public string SmtpClient { get; set; }
        public string EmailBody { get; set; }


        public int TerminalId { get; set; }
        public bool IsRounding { get; set; }
        public string BackUpFolder { get; set; }
        public string Number { get; set; }
        public string Building { get; set; }
        public string AdditionalAddressDetails { get; set; }
        public string Region { get; set; }
        public string CertificatePassword { get; set; }
        public string CertificateFileName { get; set; }

        public bool IsSAFT { get; set; }
        public decimal DefaultTaxProcent { get; set; }
        public string CashDrawerComPort { get; set; }
        public bool IsGotTrialVersion { get; set; }
        public string CountryCurrency { get; set; }
        public string YomaniReceiptPath { get; set; }
        public int TouchButtonSize { get; set; }
        /// <summary>
        /// A plain int with no range check; it is 0 on a new instance until assigned.
        /// </summary>
        public int DecimalPlace { get; set; }

        //Flat Pay details
        public string FlatPayPortalUserName { get; set; }
        public string FlatPayPortalPassword { get; set; }
        public bool VisKredit { get; set; }

        public string AccountantEmail { get; set; }
        public string EvmeBexPosId { get; set; }
        public string LabelPrinter { get; set; }
        public string LanguageCode { get; set; }
        public string PurchaseFolder { get; set; }
        public int BackupTimerInMinutes { get; set; }
        public string CompanyEmail { get; set; }
        public bool IsCreateItemOnSaleViewActive { get; set; }
        public bool IsPrintZReportFromTermial { get; set; }

        public AccountingIntegrationModel AccountingIntegration { get; set; }
        public int AccountantSentEmaiOptionsId { get; set; }
        public bool EnableCancelButtonInDALVARIOPayement { get; set; }
        /// <summary>
        /// New instances start at 30 rather than 0, but any value, including 0 or a negative
        /// number, can still be assigned.
        /// </summary>
        public int OnlineOrderTimeOut { get; set; } = 30;
        public bool IsAnyKitchenDisplayActive { get; set; }

        /// <summary>
        /// Nullable, so an unset deadline stays null and can be told apart from DateTime.MinValue;
        /// NumberOfRefundDates is a separate int that starts at 0.
        /// </summary>
        public DateTime? RefundDeadline { get; set; }
        public int NumberOfRefundDates { get; set; }

        /// <summary>
        /// Created with each instance so it is never null on a new record, whereas
        /// AccountingIntegration has no initializer and stays null until assigned.
        /// </summary>
        public ComputerModel Computer { get; set; } = new ComputerModel();

        public bool  IsShowRelatedItemsInPopupWindow { get; set; }
        public bool IsShowRelatedItemsTree { get; set; }
        public bool DoNotPrintItemsWithZeroPrice { get; set; }
        public bool IsUpdateTableColorInBackground { get; set; }
        public int KitchenPrintTextSize { get; set; }
        public bool IsShowUnderlineInKitchen { get; set; }
        public string DALVARIOVersion { get; set; }
        public string DefaultLabel { get; set; }
    }
}
