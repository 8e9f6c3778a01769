/*
 * Models one payment request or payment record with nested amount, method, profile, metadata,
 * customer, industry data, QR format and receipt objects, plus flat strings for state, references,
 * URLs and flow settings. The constructor creates every nested object, so a new instance can be
 * filled by assigning into sub-objects. The string fields stay null and expiresAt stays at
 * DateTime.MinValue until set.
 */
using System;

namespace Pos_dk.Models.Mobilepay.Request
{
    /// <summary>
    /// Represents the model for a Mobile Pay payment.
    /// </summary>
    public class MP_PaymentModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MP_PaymentModel"/> class.
        /// </summary>
        public MP_PaymentModel()
        {
            // aggregate starts with all four of its amounts at value 0 and null currency.
            aggregate = new MP_AggregateModel();
            // amount.value is an int, so an amount with a fractional part cannot be held here;
            // currency starts null.
            amount = new MP_AmountModel();
            // paymentMethod starts with null type and null cardBin.
            paymentMethod = new MP_PaymentMethodModel();
            // profile starts with null sub and null scope.
            profile = new MP_ProfileModel();
            // metadata starts with all three keys null.
            metadata = new MP_MetadataModel();
            // customer starts with a null phoneNumber.
            customer = new MP_CustomerModel();
            // industryData builds its own airlineData, so the chain is non-null two levels deep.
            industryData = new MP_IndustryDataModel();
            // qrFormat starts with a null format and size 0.
            qrFormat = new MP_QrFormatModel();
            // receipt starts with an empty orderLines list and a non-null bottomLine.
            receipt = new MP_ReceiptModel();
        }

        /// <summary>
        /// Gets or sets the aggregate information.
        /// </summary>
        public MP_AggregateModel aggregate { get; set; }

        /// <summary>
        /// Gets or sets the payment amount.
        /// </summary>
        public MP_AmountModel amount { get; set; }

        /// <summary>
        /// Gets or sets the state of the payment.
        /// </summary>
        public string state { get; set; }

        /// <summary>
        /// Gets or sets the payment method.
        /// </summary>
        public MP_PaymentMethodModel paymentMethod { get; set; }

        /// <summary>
        /// Gets or sets the profile information.
        /// </summary>
        public MP_ProfileModel profile { get; set; }

        /// <summary>
        /// Gets or sets the payment service provider reference.
        /// </summary>
        public string pspReference { get; set; }

        /// <summary>
        /// Gets or sets the redirect URL after payment.
        /// </summary>
        public string redirectUrl { get; set; }

        /// <summary>
        /// Gets or sets the payment reference.
        /// </summary>
        public string reference { get; set; }

        /// <summary>
        /// Gets or sets the metadata associated with the payment.
        /// </summary>
        public MP_MetadataModel metadata { get; set; }

        /// <summary>
        /// Gets or sets the customer information.
        /// </summary>
        public MP_CustomerModel customer { get; set; }

        /// <summary>
        /// Gets or sets the customer interaction setting.
        /// </summary>
        public string customerInteraction { get; set; }

        /// <summary>
        /// Gets or sets the industry-specific data.
        /// </summary>
        public MP_IndustryDataModel industryData { get; set; }

        /// <summary>
        /// Gets or sets the return URL after payment.
        /// </summary>
        public string returnUrl { get; set; }

        /// <summary>
        /// Gets or sets the user flow setting.
        /// </summary>
        public string userFlow { get; set; }

        /// <summary>
        /// Gets or sets the expiration time of the payment request.
        /// </summary>
        public DateTime expiresAt { get; set; }

        /// <summary>
        /// Gets or sets the QR code format settings.
        /// </summary>
        public MP_QrFormatModel qrFormat { get; set; }

        /// <summary>
        /// Gets or sets the payment description.
        /// </summary>
        public string paymentDescription { get; set; }

        /// <summary>
        /// Gets or sets the receipt information.
        /// </summary>
        public MP_ReceiptModel receipt { get; set; }

        /// <summary>
        /// Gets or sets the URL to the receipt.
        /// </summary>
        public string receiptUrl { get; set; }

     }
}
