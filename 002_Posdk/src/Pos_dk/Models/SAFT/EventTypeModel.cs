using System;

namespace Pos_dk.Models.SAFT
{
    /// <summary>
    /// Represents the type of an event.
    /// </summary>
    public class EventTypeModel
    {
        /// <summary>
        /// Gets or sets the unique identifier of the event type.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the predefined basic ID of the event type.
        /// </summary>
        public int PredefinedBasicID { get; set; }

        /// <summary>
        /// Gets or sets the English description of the event type.
        /// </summary>
        public string EnglishDescription { get; set; }

        /// <summary>
        /// Gets or sets the Danish description of the event type.
        /// </summary>
        public string DanishDescription { get; set; }

        /// <summary>
        /// Gets or sets the basic type of the event type.
        /// </summary>
        public int BasicType { get; set; }
    }

    /// <summary>
    /// Represents a light version of an event for cash transaction lines.
    /// </summary>
    public class EventCashtransactionLineLightModel
    {
        /// <summary>
        /// Gets or sets the event cash transaction ID.
        /// </summary>
        public int EventCashtransactionId { get; set; }

        /// <summary>
        /// Gets or sets the line ID.
        /// </summary>
        public int LineID { get; set; }

        /// <summary>
        /// Gets or sets the line type.
        /// </summary>
        public string LineType { get; set; }

        /// <summary>
        /// Gets or sets the amount type.
        /// </summary>
        public char AmntTp { get; set; }
    }

    /// <summary>
    /// Represents an event related to a cash transaction.
    /// </summary>
    public class EventCashtransactionModel
    {
        /// <summary>
        /// Gets or sets the computer identifier.
        /// </summary>
        public int ComputerId { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the event cash transaction.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the transaction number.
        /// </summary>
        public int Nr { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the transaction.
        /// </summary>
        public int TransID { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the transaction type.
        /// </summary>
        public int TransTypeId { get; set; }

        /// <summary>
        /// Gets or sets the name of the transaction type.
        /// </summary>
        public string TransTypeName { get; set; }

        /// <summary>
        /// Gets or sets the transaction amount (income).
        /// </summary>
        public decimal TransAmntIn { get; set; }

        /// <summary>
        /// Gets or sets the transaction amount (expense).
        /// </summary>
        public decimal TransAmntEx { get; set; }

        /// <summary>
        /// Gets or sets the amount type.
        /// </summary>
        public char AmntTp { get; set; }

        /// <summary>
        /// Gets or sets the employee identifier.
        /// </summary>
        public int EmpID { get; set; }

        /// <summary>
        /// Gets or sets the customer or supplier identifier.
        /// </summary>
        public int CustSupID { get; set; }

        /// <summary>
        /// Gets or sets the transaction date and time.
        /// </summary>
        public DateTime TransDateTime { get; set; }

        /// <summary>
        /// Gets or sets the signature of the transaction.
        /// </summary>
        public string Signature { get; set; }

        /// <summary>
        /// Gets or sets the version of the key.
        /// </summary>
        public string KeyVersion { get; set; }

        /// <summary>
        /// Gets or sets the certificate data.
        /// </summary>
        public string CertificateData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the transaction is voided.
        /// </summary>
        public bool VoidTransaction { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the transaction is for training purposes.
        /// </summary>
        public bool TrainingID { get; set; }

        /// <summary>
        /// Gets or sets the digital payment amount.
        /// </summary>
        public decimal DigitalPayment { get; set; }

        /// <summary>
        /// Gets or sets the cash amount.
        /// </summary>
        public decimal Cash { get; set; }

        /// <summary>
        /// Gets or sets the gift card amount.
        /// </summary>
        public decimal GiftCard { get; set; }

        /// <summary>
        /// Gets or sets the payment type.
        /// </summary>
        public string PaymentType { get; set; }

        /// <summary>
        /// Gets or sets the digital payment type identifier.
        /// </summary>
        public int DegitalPaymentTypeId { get; set; }

        /// <summary>
        /// Gets or sets the cash payment type identifier.
        /// </summary>
        public int CashPaymentTypeId { get; set; }

        /// <summary>
        /// Gets or sets the other payment type identifier.
        /// </summary>
        public int OtherPaymentTypeId { get; set; }

        /// <summary>
        /// Gets or sets the receipt data.
        /// </summary>
        public string ReceiptData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the signature is valid.
        /// </summary>
        public bool IsSignatureValid { get; set; }

        /// <summary>
        /// Gets or sets the payment reference identifier.
        /// </summary>
        public string PaymentRefID { get; set; }
    }

    /// <summary>
    /// Represents a line item in an event cash transaction.
    /// </summary>
    public class EventCashtransactionLineModel
    {
        /// <summary>
        /// Gets or sets the line identifier.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the line number.
        /// </summary>
        public int Nr { get; set; }

        /// <summary>
        /// Gets or sets the article group identifier.
        /// </summary>
        public int ArtGroupID { get; set; }

        /// <summary>
        /// Gets or sets the article identifier.
        /// </summary>
        public int ArtID { get; set; }

        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        public int Qnt { get; set; }

        /// <summary>
        /// Gets or sets the line amount (income).
        /// </summary>
        public decimal LineAmntIn { get; set; }

        /// <summary>
        /// Gets or sets the line amount (expense).
        /// </summary>
        public decimal LineAmntEx { get; set; }

        /// <summary>
        /// Gets or sets the event cash transaction identifier.
        /// </summary>
        public int EventCashtransactionId { get; set; }

        /// <summary>
        /// Gets or sets the line ID.
        /// </summary>
        public int LineID { get; set; }

        /// <summary>
        /// Gets or sets the line type.
        /// </summary>
        public string LineType { get; set; }

        /// <summary>
        /// Gets or sets the amount type.
        /// </summary>
        public char AmntTp { get; set; }
    }

    /// <summary>
    /// Represents a signature associated with an event cash transaction.
    /// </summary>
    public class SignatureModel
    {
        /// <summary>
        /// Gets or sets the signature.
        /// </summary>
        public string Signature { get; set; }

        /// <summary>
        /// Gets or sets the version of the key.
        /// </summary>
        public string KeyVersion { get; set; }

        /// <summary>
        /// Gets or sets the certificate data.
        /// </summary>
        public string CertificateData { get; set; }

        /// <summary>
        /// Gets or sets the receipt data without signature.
        /// </summary>
        public string ReceiptDataWithOutSignature { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the signature is valid.
        /// </summary>
        public bool IsSignatureValid { get; set; }
    }

    /// <summary>
    /// Represents a report of corrected lines.
    /// </summary>
    public class EventReportCorrLineModel
    {
        /// <summary>
        /// Gets or sets the number of corrected lines.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Gets or sets the type of corrected line.
        /// </summary>
        public string CorrLineType { get; set; }

        /// <summary>
        /// Gets or sets the amount of corrected line.
        /// </summary>
        public decimal CorrLineAmnt { get; set; }
    }

    /// <summary>
    /// Represents an event X report.
    /// </summary>
    public class EventXReportModel
    {
        /// <summary>
        /// Gets or sets the unique identifier of the event X report.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the cash register reconciliation table.
        /// </summary>
        public int KasseAfstemningTableId { get; set; }

        /// <summary>
        /// Gets or sets the date and time of the event X report.
        /// </summary>
        public DateTime Date { get; set; }
    }

    /// <summary>
    /// Represents a report model for credit memos.
    /// </summary>
    public class ReportCreditMemosModel
    {
        /// <summary>
        /// Gets or sets the number of credit memos.
        /// </summary>
        public int CreditMemosNum { get; set; }

        /// <summary>
        /// Gets or sets the total amount of credit memos.
        /// </summary>
        public decimal CreditMemosAmnt { get; set; }
    }

    /// <summary>
    /// Represents a report model for price inquiries.
    /// </summary>
    public class ReportPriceInquiryModel
    {
        /// <summary>
        /// Gets or sets the group of price inquiries.
        /// </summary>
        public int PriceInquiryGroup { get; set; }

        /// <summary>
        /// Gets or sets the number of price inquiries.
        /// </summary>
        public int PriceInquiryNum { get; set; }

        /// <summary>
        /// Gets or sets the total amount of price inquiries.
        /// </summary>
        public decimal PriceInquiryAmnt { get; set; }
    }

    /// <summary>
    /// Represents a report model for cash sales and VAT.
    /// </summary>
    public class ReportCashSaleVatModel
    {
        /// <summary>
        /// Gets or sets the VAT percentage.
        /// </summary>
        public decimal VatPerc { get; set; }

        /// <summary>
        /// Gets or sets the total amount of cash sales.
        /// </summary>
        public decimal CashSaleAmnt { get; set; }

        /// <summary>
        /// Gets or sets the total amount of VAT.
        /// </summary>
        public decimal VatAmnt { get; set; }
    }

    /// <summary>
    /// Represents a report model for payments.
    /// </summary>
    public class ReportPaymentModel
    {
        /// <summary>
        /// Gets or sets the employee ID.
        /// </summary>
        public int EmpID { get; set; }

        /// <summary>
        /// Gets or sets the payment type.
        /// </summary>
        public string PaymentType { get; set; }

        /// <summary>
        /// Gets or sets the number of payments.
        /// </summary>
        public int PaymentNum { get; set; }

        /// <summary>
        /// Gets or sets the total amount of payments.
        /// </summary>
        public decimal PaymentAmnt { get; set; }
    }

    /// <summary>
    /// Represents a report model for article groups.
    /// </summary>
    public class ReportArtGroupModel
    {
        /// <summary>
        /// Gets or sets the employee ID.
        /// </summary>
        public int EmpID { get; set; }

        /// <summary>
        /// Gets or sets the article group ID.
        /// </summary>
        public int ArtGroupID { get; set; }

        /// <summary>
        /// Gets or sets the number of articles in the group.
        /// </summary>
        public int ArtGroupNum { get; set; }

        /// <summary>
        /// Gets or sets the total amount of articles in the group.
        /// </summary>
        public decimal ArtGroupAmnt { get; set; }
    }

    /// <summary>
    /// Represents an event report model.
    /// </summary>
    public class EventReportModel
    {
        /// <summary>
        /// Gets or sets the opening change float amount.
        /// </summary>
        public decimal ReportOpeningChangeFloat { get; set; }

        /// <summary>
        /// Gets or sets the employee ID.
        /// </summary>
        public int EmpID { get; set; }

        /// <summary>
        /// Gets or sets the number of receipts.
        /// </summary>
        public int ReportReceiptNum { get; set; }

        /// <summary>
        /// Gets or sets the number of times the cash box was opened.
        /// </summary>
        public int ReportOpenCashBoxNum { get; set; }

        /// <summary>
        /// Gets or sets the number of receipt copies.
        /// </summary>
        public int ReportReceiptCopyNum { get; set; }

        /// <summary>
        /// Gets or sets the total amount of receipt copies.
        /// </summary>
        public decimal ReportReceiptCopyAmnt { get; set; }

        /// <summary>
        /// Gets or sets the number of receipt proformas.
        /// </summary>
        public int ReportReceiptProformaNum { get; set; }

        /// <summary>
        /// Gets or sets the total amount of receipt proformas.
        /// </summary>
        public decimal ReportReceiptProformaAmnt { get; set; }

        /// <summary>
        /// Gets or sets the number of returns.
        /// </summary>
        public int ReportReturnNum { get; set; }

        /// <summary>
        /// Gets or sets the total amount of returns.
        /// </summary>
        public decimal ReportReturnAmnt { get; set; }

        /// <summary>
        /// Gets or sets the number of discounts.
        /// </summary>
        public int ReportDiscountNum { get; set; }

        /// <summary>
        /// Gets or sets the total amount of discounts.
        /// </summary>
        public decimal ReportDiscountAmnt { get; set; }

        /// <summary>
        /// Gets or sets the number of void transactions.
        /// </summary>
        public int ReportVoidTransNum { get; set; }

        /// <summary>
        /// Gets or sets the total amount of void transactions.
        /// </summary>
        public decimal ReportVoidTransAmnt { get; set; }

        /// <summary>
        /// Gets or sets the number of receipt deliveries.
        /// </summary>
        public int ReportReceiptDeliveryNum { get; set; }

        /// <summary>
        /// Gets or sets the total amount of receipt deliveries.
        /// </summary>
        public decimal ReportReceiptDeliveryAmnt { get; set; }

        /// <summary>
        /// Gets or sets the number of training transactions.
        /// </summary>
        public int ReportTrainingNum { get; set; }

        /// <summary>
        /// Gets or sets the total amount of training transactions.
        /// </summary>
        public decimal ReportTrainingAmnt { get; set; }

        /// <summary>
        /// Gets or sets the grand total of sales.
        /// </summary>
        public decimal ReportGrandTotalSales { get; set; }

        /// <summary>
        /// Gets or sets the grand total of returns.
        /// </summary>
        public decimal ReportGrandTotalReturn { get; set; }

        /// <summary>
        /// Gets or sets the grand total of net sales.
        /// </summary>
        public decimal ReportGrandTotalSalesNet { get; set; }

        /// <summary>
        /// Gets or sets the total amount of cash sales.
        /// </summary>
        public decimal TotalCashSaleAmnt { get; set; }

        /// <summary>
        /// Gets or sets the report start date.
        /// </summary>
        public DateTime ReportStartDate { get; set; }

        /// <summary>
        /// Gets or sets the report closing date.
        /// </summary>
        public DateTime ReportCloseDate { get; set; }
    }

    /// <summary>
    /// Represents the amount of money in a cash register box.
    /// </summary>
    public class MoneyInBoxModel
    {
        /// <summary>
        /// The amount of money paid with Dankort.
        /// </summary>
        public decimal Dankort;

        /// <summary>
        /// The amount of money paid in cash.
        /// </summary>
        public decimal Kontant;

        /// <summary>
        /// The amount of money paid with credit.
        /// </summary>
        public decimal Kredit;

        /// <summary>
        /// The amount of money paid with Dankort for credit repayment.
        /// </summary>
        public decimal kreditbetalingdankort;

        /// <summary>
        /// The amount of money paid in cash for credit repayment.
        /// </summary>
        public decimal kreditbetalingkontant;

        /// <summary>
        /// The total amount of daily sales.
        /// </summary>
        public decimal TotalDagensSalg;

        /// <summary>
        /// The total amount of credit repayment.
        /// </summary>
        public decimal TotalKreditBetaling;

        /// <summary>
        /// Gets or sets the count of card invoices.
        /// </summary>
        public int CardInvoiceCount { get; set; }
    }

    /// <summary>
    /// Represents an event model.
    /// </summary>
    public class EventModel
    {
        /// <summary>
        /// Gets or sets the event ID.
        /// </summary>
        public int EventID { get; set; }

        /// <summary>
        /// Gets or sets the computer ID.
        /// </summary>
        public int ComputerID { get; set; }

        /// <summary>
        /// Gets or sets the event report ID.
        /// </summary>
        public int EventReportID { get; set; }

        /// <summary>
        /// Gets or sets the event type ID.
        /// </summary>
        public int EventTypeID { get; set; }

        /// <summary>
        /// Gets or sets the transaction ID.
        /// </summary>
        public int TransID { get; set; }

        /// <summary>
        /// Gets or sets the employee ID.
        /// </summary>
        public int EmpID { get; set; }

        /// <summary>
        /// Gets or sets the event date.
        /// </summary>
        public string EventDate { get; set; }

        /// <summary>
        /// Gets or sets the event time.
        /// </summary>
        public string EventTIME { get; set; }

        /// <summary>
        /// Gets or sets the event date and time.
        /// </summary>
        public DateTime EventDateTime { get; set; }

        /// <summary>
        /// Gets or sets the event text.
        /// </summary>
        public string EventText { get; set; }

        /// <summary>
        /// Gets or sets the event amount.
        /// </summary>
        public decimal EventAmount { get; set; }

        /// <summary>
        /// Gets or sets the Danish description of the event.
        /// </summary>
        public string DanishDescription { get; set; }
    }
}
