/*
 * Shapes the reply to a cancel request: the amount, a state string, an aggregate of authorized,
 * cancelled, captured and refunded amounts, and two reference strings. The constructor creates the
 * nested amount and aggregate, so their sub-objects can be read without null checks.
 */
namespace Pos_dk.Models.Mobilepay.Response 
{
    /// <summary>
    /// Represents the response model for canceling a Mobile Pay transaction.
    /// </summary>
    public class MP_CancelResponseModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MP_CancelResponseModel"/> class.
        /// </summary>
        public MP_CancelResponseModel()
        {
            // amount starts with a null currency and value 0 until filled.
            amount = new MP_AmountModel();
            // The aggregate's own constructor creates its four amount slots, so
            // aggregate.cancelledAmount.value is readable at once.
            aggregate = new MP_AggregateModel();
        }

        /// <summary>
        /// Gets or sets the amount of the cancellation.
        /// </summary>
        public MP_AmountModel amount { get; set; }

        /// <summary>
        /// Gets or sets the state of the Mobile Pay transaction.
        /// </summary>
        public string state { get; set; }

        /// <summary>
        /// Gets or sets the aggregated information about the transaction.
        /// </summary>
        public MP_AggregateModel aggregate { get; set; }

        /// <summary>
        /// Gets or sets the payment service provider reference.
        /// </summary>
        public string pspReference { get; set; }

        /// <summary>
        /// Gets or sets the Mobile Pay transaction reference.
        /// </summary>
        public string reference { get; set; }
    }
}
