/*
 * Holds four amount objects for one payment, each pairing a currency string with an integer value,
 * and serves as the aggregate part of the payment and cancel-response models; the constructor
 * fills every slot, so a new instance never has a null amount.
 */
namespace Pos_dk.Models.Mobilepay 
{
    /// <summary>
    /// Model for Mobile Pay aggregate, which tracks the  authorized, cancelled, captured, and refunded amount of a payment.
    /// </summary>
    public class MP_AggregateModel
    {
        /// <summary>
        /// Constructor to initialize the aggregate model with default values.
        /// </summary>
        public MP_AggregateModel()
        {
            // Each slot gets its own MP_AmountModel instance, so setting authorizedAmount.value
            // leaves the other three at their defaults of null currency and 0.
            authorizedAmount = new MP_AmountModel();
            cancelledAmount = new MP_AmountModel();
            capturedAmount = new MP_AmountModel();
            refundedAmount = new MP_AmountModel();
        }
        /// <summary>
        /// Gets or sets the authorized amount for the Mobile Pay transaction.
        /// </summary>
        public MP_AmountModel authorizedAmount { get; set; }
        /// <summary>
        /// Gets or sets the cancelled amount for the Mobile Pay transaction.
        /// </summary>
        public MP_AmountModel cancelledAmount { get; set; }
        /// <summary>
        /// Gets or sets the captured amount for the Mobile Pay transaction.
        /// </summary>
        public MP_AmountModel capturedAmount { get; set; }
        /// <summary>
        /// Gets or sets the refunded amount for the Mobile Pay transaction.
        /// </summary>
        public MP_AmountModel refundedAmount { get; set; }
    }
}
