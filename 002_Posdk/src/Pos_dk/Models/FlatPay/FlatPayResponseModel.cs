/*
 * Two shapes for a card transaction result that cover mostly the same fields but differ in naming
 * and types. FlatPayConnectTransactionResponseModel uses PascalCase names, long amounts, a byte[]
 * cryptogram, error fields and receipt line lists. TransactionResponseModel uses camelCase names,
 * int amounts, a string cryptogram and adds status fields. Code that copies one into the other
 * must convert these types explicitly, because neither class holds any mapping logic.
 */
using System.Collections.Generic;

namespace Pos_dk.Models.FlatPay
{

    public class FlatPayConnectTransactionResponseModel
    {
        /// <summary>
        /// The amounts are long here. Copying them into TransactionResponseModel's int fields needs
        /// an explicit cast, which in an unchecked context wraps any value above 2,147,483,647.
        /// </summary>
        public long AmountCashback { get; set; }
        public long AmountDiscount { get; set; }
        public long AmountGratuity { get; set; }
        public long AmountTrans { get; set; }
        public string AuthorisationCode { get; set; }
        public string CardExpiryDate { get; set; }
        public string CardPan { get; set; }
        public string CardPanSequenceNumber { get; set; }
        public string CardScheme { get; set; }
        public string CardStartDate { get; set; }
        public string CardType { get; set; }
        public string CardTypeExtra { get; set; }
        /// <summary>
        /// The receipt lines are a list of strings with no default, so they stay null until
        /// assigned. MerchantReceipt behaves the same way.
        /// </summary>
        public List<string> CardholderReceipt { get; set; }
        public bool CvmPinVerified { get; set; }
        public bool CvmSigRequired { get; set; }
        public string EmvAid { get; set; }
        public string EmvCardholderName { get; set; }
        /// <summary>
        /// Raw bytes here, while TransactionResponseModel.emvCryptogram is a string, so moving the
        /// value between them needs an explicit encoding choice.
        /// </summary>
        public byte[] EmvCryptogram { get; set; }
        public string EmvCryptogramType { get; set; }
        public string EmvTsi { get; set; }
        public string EmvTvr { get; set; }
        /// <summary>
        /// Error, ErrorCode and ErrorText sit alongside TransApproved and TransCancelled, and
        /// nothing in this class ties the error fields to those flags.
        /// </summary>
        public string Error { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorText { get; set; }
        public string FingerPrint { get; set; }
        public string MerchantId { get; set; }
        public List<string> MerchantReceipt { get; set; }
        public string MerchantReference { get; set; }
        public string MerchantTokenId { get; set; }
        public string PaymentId { get; set; }
        /// <summary>
        /// The receipt number is an int here, while FlatPaySaleHeaderModel stores it as a long, so
        /// copying it there widens without a cast.
        /// </summary>
        public int ReceiptNumber { get; set; }
        public string ResponseCode { get; set; }
        public string RetrievalReferenceNumber { get; set; }
        public string ShortPaymentId { get; set; }
        public string SoftwareVersion { get; set; }
        public string Stan { get; set; }
        public string TerminalId { get; set; }
        public bool TransApproved { get; set; }
        public bool TransCancelled { get; set; }
        public string TransCurrencyCode { get; set; }
        public bool TransDetails { get; set; }
        public bool TransResponse { get; set; }
        public string TransType { get; set; }
        public string Uti { get; set; }
    }

    public class TransactionResponseModel
    {
        public string transType { get; set; }
        public bool transApproved { get; set; }
        public bool transCancelled { get; set; }
        public string uti { get; set; }
        /// <summary>
        /// The three amounts are int, so they hold at most 2,147,483,647 each.
        /// </summary>
        public int amountTrans { get; set; }
        public int amountGratuity { get; set; }
        public int amountCashback { get; set; }
        public bool cvmSigRequired { get; set; }
        public bool cvmPinVerified { get; set; }
        public string transCurrencyCode { get; set; }
        public string terminalId { get; set; }
        public string merchantId { get; set; }
        public string softwareVersion { get; set; }
        public int receiptNumber { get; set; }
        public string retrievalReferenceNumber { get; set; }
        public string paymentId { get; set; }
        public string shortPaymentId { get; set; }
        public string responseCode { get; set; }
        public string stan { get; set; }
        public string authorisationCode { get; set; }
        public string merchantTokenId { get; set; }
        public string cardPan { get; set; }
        public string cardExpiryDate { get; set; }
        public string cardStartDate { get; set; }
        public string cardScheme { get; set; }
        public string cardPanSequenceNumber { get; set; }
        public string cardType { get; set; }
        public string emvAid { get; set; }
        public string emvTsi { get; set; }
        public string emvTvr { get; set; }
        public string emvCardholderName { get; set; }
        public string emvCryptogram { get; set; }
        public string emvCryptogramType { get; set; }
        /// <summary>
        /// Statuses is a single string and StatusList is a list of StatusModel. Nothing here keeps
        /// the two in step, so code that fills one must also fill the other if both are read.
        /// </summary>
        public string Statuses { get; set; }
        public List<StatusModel> StatusList { get; set; }
    }
}
