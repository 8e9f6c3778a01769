/*
 * Defines the JSON shapes exchanged with the card terminal: a history entry, a report with a list
 * of totals, pairing and configuration settings, a full transaction response, request and result
 * bodies, and status and display entries. Properties marked JsonProperty map to the names given,
 * mostly camelCase, while DisplayData and Statuses keep PascalCase keys; members without the
 * attribute bind by their own name. The full response stores its statuses as one JSON string that
 * GetStatusesList parses on each call, whereas VexelPayTransactionResultModel holds the list
 * directly. The report model has no access modifier, so it is internal, and its reportTotals list
 * is read through Helper.StringifiedArrayConverter.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pos_dk.Models.VexelPay 
{
    /// <summary>
    /// Represents the transaction history model for Vexel Pay.
    /// </summary>
    public class VexelPayHistoryModel
    {
        /// <summary>
        /// Gets or sets the card PAN.
        /// </summary>
        [JsonProperty("cardPan")]
        public string CardPan { get; set; }

        /// <summary>
        /// Gets or sets the receipt number.
        /// </summary>
        [JsonProperty("receiptNumber")]
        public long ReceiptNumber { get; set; }

        /// <summary>
        /// Gets or sets the retrieval reference number.
        /// </summary>
        [JsonProperty("retrievalReferenceNumber")]
        public string RetrievalReferenceNumber { get; set; }
        
        /// <summary>
        /// Gets or sets the total amount of the transaction.
        /// </summary>
        [JsonProperty("totalAmountTrans")]
        public int TotalAmountTrans { get; set; }
        
        /// <summary>
        /// Gets or sets the approval status of the transaction.
        /// </summary>
        [JsonProperty("transApproved")]
        public string TransApproved { get; set; }
        
        /// <summary>
        /// Gets or sets the date and time of the transaction.
        /// </summary>
        [JsonProperty("transDateTime")]
        public DateTime TransDateTime { get; set; }
        
        /// <summary>
        /// Gets or sets the type of the transaction.
        /// </summary>
        [JsonProperty("transType")]
        public string TransType { get; set; }

        /// <summary>
        /// Gets or sets the message associated with the transaction.
        /// </summary>
        public string Message { get; set; }
        
        /// <summary>
        /// Gets or sets the status code of the transaction.
        /// </summary>
        public int StatusCode { get; set; }
    }


    /// <summary>
    /// Represents the Vexel Pay Z Report model.
    /// </summary>
    class VexelPayZXReportModel
    {
        /// <summary>
        /// Gets or sets the cashback amount.
        /// </summary>
        public decimal cashbackAmount { get; set; }

        /// <summary>
        /// Gets or sets the cashback count.
        /// </summary>
        public int cashbackCount { get; set; }

        /// <summary>
        /// Gets or sets the completion amount.
        /// </summary>
        public decimal completionAmount { get; set; }

        /// <summary>
        /// Gets or sets the completion count.
        /// </summary>
        public int completionCount { get; set; }

        /// <summary>
        /// Gets or sets the gratuity amount.
        /// </summary>
        public decimal gratuityAmount { get; set; }

        /// <summary>
        /// Gets or sets the gratuity count.
        /// </summary>
        public int gratuityCount { get; set; }

        /// <summary>
        /// Gets or sets the pennies amount.
        /// </summary>
        public decimal penniesAmount { get; set; }

        /// <summary>
        /// Gets or sets the pennies count.
        /// </summary>
        public int penniesCount { get; set; }

        /// <summary>
        /// Gets or sets the refund amount.
        /// </summary>
        public decimal refundAmount { get; set; }

        /// <summary>
        /// Gets or sets the refund count.
        /// </summary>
        public int refundCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the report response is valid.
        /// </summary>
        public bool reportResponse { get; set; }

        /// <summary>
        /// Gets or sets the list of report totals.
        /// </summary>
        [JsonConverter(typeof(Helper.StringifiedArrayConverter<VexelPayReportTotalModel>))]
        public List<VexelPayReportTotalModel> reportTotals { get; set; }

        /// <summary>
        /// Gets or sets the report type.
        /// </summary>
        public string reportType { get; set; }

        /// <summary>
        /// Gets or sets the sale amount.
        /// </summary>
        public decimal saleAmount { get; set; }

        /// <summary>
        /// Gets or sets the sale count.
        /// </summary>
        public int saleCount { get; set; }
    }

    /// <summary>
    /// Represents the report totals model for Vexel Pay.
    /// </summary>
    public class VexelPayReportTotalModel
    {
        /// <summary>
        /// Gets or sets the report total value.
        /// </summary>
        public string a { get; set; }

        /// <summary>
        /// Gets or sets the report total count.
        /// </summary>
        public int b { get; set; }

        /// <summary>
        /// Gets or sets the report total amount.
        /// </summary>
        public decimal c { get; set; }
    }

    /// <summary>
    /// Represents the pair model for Vexel Pay.
    /// </summary>
    public class VexelPayPairModel
    {
        /// <summary>
        /// Gets or sets the device serial number.
        /// </summary>
        public string serialNumber { get; set; }

        /// <summary>
        /// Gets or sets the authorization token.
        /// </summary>
        public string authToken { get; set; }
    }

    /// <summary>
    /// Represents the model for configuring Vexel Pay.
    /// </summary>
    public class VexelPayModel
    {
        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the base URL.
        /// </summary>
        public string BaseUrl { get; set; }
        
        /// <summary>
        /// Gets or sets the cloud base URL.
        /// </summary>
        public string CloudBaseUrl { get; set; }
        
        /// <summary>
        /// Gets or sets the terminal ID.
        /// </summary>
        public string Tid { get; set; }
        
        /// <summary>
        /// Gets or sets the pairing code.
        /// </summary>
        public string PairingCode { get; set; }
        
        /// <summary>
        /// Gets or sets the IP address.
        /// </summary>
        public string IpAddress { get; set; }
        
        /// <summary>
        /// Gets or sets the authorization token.
        /// </summary>
        public string AuthToken { get; set; }
        
        /// <summary>
        /// Gets or sets the computer ID.
        /// </summary>
        public int ComputerId { get; set; }
        
        /// <summary>
        /// Gets or sets the MAC address.
        /// </summary>
        public string Mac { get; set; }
        
        /// <summary>
        /// Gets or sets the terminal CP ID.
        /// </summary>
        public string TerminalCPId { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether the terminal is cloud-based.
        /// </summary>
        public bool IsTerminalCloudBased { get; set; }
        
        /// <summary>
        /// Gets or sets the secret.
        /// </summary>
        public string Secret { get; set; }
        
        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        public string Username { get; set; }
        
        /// <summary>
        /// Gets or sets the network.
        /// </summary>
        public string Network { get; set; }
        
        /// <summary>
        /// Gets or sets the cloud password.
        /// </summary>
        public string CloudPassword { get; set; }
    }

    /// <summary>
    /// Represents the response model for an Vexel Pay transaction.
    /// </summary>
    public class DALVARIOResponseModel
    {
        /// <summary>
        /// Gets or sets the amount of cashback.
        /// </summary>
        [JsonProperty("amountCashback")]
        public int AmountCashback { get; set; }

        /// <summary>
        /// Gets or sets the amount of discount.
        /// </summary>
        [JsonProperty("amountDiscount")]
        public int AmountDiscount { get; set; }

        /// <summary>
        /// Gets or sets the amount of gratuity.
        /// </summary>
        [JsonProperty("amountGratuity")]
        public int AmountGratuity { get; set; }

        /// <summary>
        /// Gets or sets the total amount of the transaction.
        /// </summary>
        [JsonProperty("amountTrans")]
        public int AmountTrans { get; set; }

        /// <summary>
        /// Gets or sets the authorization code.
        /// </summary>
        [JsonProperty("authorisationCode")]
        public string AuthorisationCode { get; set; }

        /// <summary>
        /// Gets or sets the card expiry date.
        /// </summary>
        [JsonProperty("cardExpiryDate")]
        public string CardExpiryDate { get; set; }

        /// <summary>
        /// Gets or sets the card PAN.
        /// </summary>
        [JsonProperty("cardPan")]
        public string CardPan { get; set; }

        /// <summary>
        /// Gets or sets the card PAN sequence number.
        /// </summary>
        [JsonProperty("cardPanSequenceNumber")]
        public string CardPanSequenceNumber { get; set; }

        /// <summary>
        /// Gets or sets the card scheme.
        /// </summary>
        [JsonProperty("cardScheme")]
        public string CardScheme { get; set; }

        /// <summary>
        /// Gets or sets the card start date.
        /// </summary>
        [JsonProperty("cardStartDate")]
        public string CardStartDate { get; set; }

        /// <summary>
        /// Gets or sets the card type.
        /// </summary>
        [JsonProperty("cardType")]
        public string CardType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the CVM PIN was verified.
        /// </summary>
        [JsonProperty("cvmPinVerified")]
        public bool CvmPinVerified { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the CVM signature is required.
        /// </summary>
        [JsonProperty("cvmSigRequired")]
        public bool CvmSigRequired { get; set; }

        /// <summary>
        /// Gets or sets the EMV AID.
        /// </summary>
        [JsonProperty("emvAid")]
        public string EmvAid { get; set; }

        /// <summary>
        /// Gets or sets the EMV cryptogram type.
        /// </summary>
        [JsonProperty("emvCryptogramType")]
        public string EmvCryptogramType { get; set; }

        /// <summary>
        /// Gets or sets the EMV TSI.
        /// </summary>
        [JsonProperty("emvTsi")]
        public string EmvTsi { get; set; }

        /// <summary>
        /// Gets or sets the EMV TVR.
        /// </summary>
        [JsonProperty("emvTvr")]
        public string EmvTvr { get; set; }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets the error text.
        /// </summary>
        [JsonProperty("errorText")]
        public string ErrorText { get; set; }

        /// <summary>
        /// Gets or sets the merchant ID.
        /// </summary>
        [JsonProperty("merchantId")]
        public string MerchantId { get; set; }

        /// <summary>
        /// Gets or sets the merchant reference.
        /// </summary>
        [JsonProperty("merchantReference")]
        public string MerchantReference { get; set; }

        /// <summary>
        /// Gets or sets the payment ID.
        /// </summary>
        [JsonProperty("paymentId")]
        public string PaymentId { get; set; }

        /// <summary>
        /// Gets or sets the pennies amount.
        /// </summary>
        [JsonProperty("penniesAmount")]
        public int PenniesAmount { get; set; }

        /// <summary>
        /// Gets or sets the receipt number.
        /// </summary>
        [JsonProperty("receiptNumber")]
        public int ReceiptNumber { get; set; }

        /// <summary>
        /// Gets or sets the response code.
        /// </summary>
        [JsonProperty("responseCode")]
        public string ResponseCode { get; set; }

        /// <summary>
        /// Gets or sets the retrieval reference number.
        /// </summary>
        [JsonProperty("retrievalReferenceNumber")]
        public string RetrievalReferenceNumber { get; set; }

        /// <summary>
        /// Gets or sets the software version.
        /// </summary>
        [JsonProperty("softwareVersion")]
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the STAN (Systems Trace Audit Number).
        /// </summary>
        [JsonProperty("stan")]
        public string Stan { get; set; }

        /// <summary>
        /// Gets or sets the terminal ID.
        /// </summary>
        [JsonProperty("terminalId")]
        public string TerminalId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the transaction was approved.
        /// </summary>
        [JsonProperty("transApproved")]
        public bool TransApproved { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the transaction was cancelled.
        /// </summary>
        [JsonProperty("transCancelled")]
        public bool TransCancelled { get; set; }

        /// <summary>
        /// Gets or sets the transaction currency code.
        /// </summary>
        [JsonProperty("transCurrencyCode")]
        public string TransCurrencyCode { get; set; }

        /// <summary>
        /// Gets or sets the date and time of the transaction.
        /// </summary>
        [JsonProperty("transDateTime")]
        public string TransDateTime { get; set; }

        /// <summary>
        /// Gets or sets the date and time of the transaction in epoch format.
        /// </summary>
        [JsonProperty("transDateTimeEpoch")]
        public long TransDateTimeEpoch { get; set; }

        /// <summary>
        /// Gets or sets the type of the transaction.
        /// </summary>
        [JsonProperty("transType")]
        public string TransType { get; set; }

        /// <summary>
        /// Gets or sets the EMV cryptogram.
        /// </summary>
        [JsonProperty("emvCryptogram")]
        public string EmvCryptogram { get; set; }

        /// <summary>
        /// Gets or sets the UTI.
        /// </summary>
        [JsonProperty("uti")]
        public string Uti { get; set; }

        /// <summary>
        /// Gets or sets the display data.
        /// </summary>
        [JsonProperty("DisplayData")]
        public List<DisplayData> DisplayData { get; set; }

        /// <summary>
        /// Gets or sets the cardholder receipt.
        /// </summary>
        [JsonProperty("cardholderReceipt")]
        public List<string> CardholderReceipt { get; set; }

        /// <summary>
        /// Gets or sets the merchant receipt.
        /// </summary>
        [JsonProperty("merchantReceipt")]
        public List<string> MerchantReceipt { get; set; }

        /// <summary>
        /// Gets or sets the statuses.
        /// </summary>
        [JsonProperty("Statuses")]
        public string Statuses { get; set; }

        /// <summary>
        /// Retrieves the list of statuses from the response.
        /// </summary>
        /// <returns>List of <see cref="VexelPayStatusModel"/> objects representing the statuses.</returns>
        public List<VexelPayStatusModel> GetStatusesList()
        {
            // IsNullOrWhiteSpace treats null, empty and blank text alike, so a response with no
            // Statuses key, or one sent as an empty or whitespace string, yields an empty list
            // instead of being handed to the parser. Callers can therefore iterate the result for
            // these cases without a null check. Nothing is cached: every call parses Statuses
            // again and returns a new list, so changes to a returned list never flow back into the
            // Statuses string, and a later assignment to Statuses is picked up by the next call.
            if (!string.IsNullOrWhiteSpace(Statuses))
            {
                // The text must be a JSON array of objects; each object's statusDescription and
                // statusValue keys fill the matching properties, matched without regard to case.
                // Example: Statuses =
                // [{"statusDescription":"x","statusValue":3},{"statusDescription":"y","statusValue":7}]
                // gives a two-element list whose statusValue entries are 3 and 7, in array order.
                // Keys not on the model are ignored, and a missing statusValue stays 0. Text that
                // is not a valid array, such as a lone object, throws a Newtonsoft JsonException
                // out of this method, and the literal null yields null rather than a list.
                return JsonConvert.DeserializeObject<List<VexelPayStatusModel>>(Statuses);
            }
            else
            {
                // A fresh list on every call, so callers may add to or clear it without affecting
                // later calls; an empty result means either no Statuses text or an empty JSON
                // array, and the two cannot be told apart from the return value.
                return new List<VexelPayStatusModel>();
            }
        }
    }

    /// <summary>
    /// Represents the display data model for Vexel Pay transactions.
    /// </summary>
    public class DisplayData
    {
        /// <summary>
        /// Gets or sets the value of the display data.
        /// </summary>
        [JsonProperty("value")]
        public int Value { get; set; }

        /// <summary>
        /// Gets or sets the description of the display data.
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// Represents the status model for Vexel Pay transactions.
    /// </summary>
    public class VexelPayStatusModel
    {
        /// <summary>
        /// Gets or sets the description of the status.
        /// </summary>
        public string statusDescription { get; set; }

        /// <summary>
        /// Gets or sets the value of the status.
        /// </summary>
        public int statusValue { get; set; }
    }

    /// <summary>
    /// Represents the transaction request model for Vexel Pay.
    /// </summary>
    public class VexelPayTransactionRequestModel
    {
        /// <summary>
        /// Gets or sets the type of the transaction.
        /// </summary>
        public string transType { get; set; }

        /// <summary>
        /// Gets or sets the amount of the transaction.
        /// </summary>
        public int amountTrans { get; set; }

        /// <summary>
        /// Gets or sets the reference for the transaction.
        /// </summary>
        public string reference { get; set; }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        public string language { get; set; }
    }

    /// <summary>
    /// Represents the transaction response model for Vexel Pay.
    /// </summary>
    public class VexelPayTransactionResponsModel
    {
        /// <summary>
        /// Gets or sets the cashback amount.
        /// </summary>
        public int amountCashback { get; set; }

        /// <summary>
        /// Gets or sets the gratuity amount.
        /// </summary>
        public int amountGratuity { get; set; }

        /// <summary>
        /// Gets or sets the transaction amount.
        /// </summary>
        public int amountTrans { get; set; }

        /// <summary>
        /// Gets or sets the transaction type.
        /// </summary>
        public string transType { get; set; }

        /// <summary>
        /// Gets or sets the identifier for the transaction.
        /// </summary>
        public string uti { get; set; }
    }

    /// <summary>
    /// Represents the transaction result model for Vexel Pay.
    /// </summary>
    public class VexelPayTransactionResultModel
    {
        /// <summary>
        /// Gets or sets the amount of cashback.
        /// </summary>
        public int amountCashback { get; set; }

        /// <summary>
        /// Gets or sets the amount of discount.
        /// </summary>
        public int amountDiscount { get; set; }

        /// <summary>
        /// Gets or sets the amount of gratuity.
        /// </summary>
        public int amountGratuity { get; set; }

        /// <summary>
        /// Gets or sets the transaction amount.
        /// </summary>
        public int amountTrans { get; set; }

        /// <summary>
        /// Gets or sets the card PAN.
        /// </summary>
        public string cardPan { get; set; }

        /// <summary>
        /// Gets or sets the card PAN sequence number.
        /// </summary>
        public string cardPanSequenceNumber { get; set; }

        /// <summary>
        /// Gets or sets the card scheme.
        /// </summary>
        public string cardScheme { get; set; }

        /// <summary>
        /// Gets or sets the card type.
        /// </summary>
        public string cardType { get; set; }

        /// <summary>
        /// Gets or sets the cardholder receipt.
        /// </summary>
        public List<string> cardholderReceipt { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the CVM PIN is verified.
        /// </summary>
        public bool cvmPinVerified { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the CVM signature is required.
        /// </summary>
        public bool cvmSigRequired { get; set; }

        /// <summary>
        /// Gets or sets the error code.
        /// </summary>
        public string errorCode { get; set; }

        /// <summary>
        /// Gets or sets the error text.
        /// </summary>
        public string errorText { get; set; }

        /// <summary>
        /// Gets or sets the merchant receipt.
        /// </summary>
        public List<string> merchantReceipt { get; set; }

        /// <summary>
        /// Gets or sets the merchant reference.
        /// </summary>
        public string merchantReference { get; set; }

        /// <summary>
        /// Gets or sets the pennies amount.
        /// </summary>
        public int penniesAmount { get; set; }

        /// <summary>
        /// Gets or sets the receipt number.
        /// </summary>
        public int receiptNumber { get; set; }

        /// <summary>
        /// Gets or sets the software version.
        /// </summary>
        public string softwareVersion { get; set; }

        /// <summary>
        /// Gets or sets the STAN (Systems Trace Audit Number).
        /// </summary>
        public string stan { get; set; }

        /// <summary>
        /// Gets or sets the terminal ID.
        /// </summary>
        public string terminalId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the transaction is approved.
        /// </summary>
        public bool transApproved { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the transaction is cancelled.
        /// </summary>
        public bool transCancelled { get; set; }

        /// <summary>
        /// Gets or sets the transaction currency code.
        /// </summary>
        public string transCurrencyCode { get; set; }

        /// <summary>
        /// Gets or sets the transaction date and time in epoch format.
        /// </summary>
        public int transDateTimeEpoch { get; set; }

        /// <summary>
        /// Gets or sets the transaction type.
        /// </summary>
        public string transType { get; set; }

        /// <summary>
        /// Gets or sets the identifier for the transaction.
        /// </summary>
        public string uti { get; set; }

        /// <summary>
        /// Gets or sets the statuses.
        /// </summary>
        public List<VexelPayStatusModel> Statuses { get; set; }
    }
}
