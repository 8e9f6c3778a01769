/*
 * Request body for cancelling a payment, carrying a single modification amount.
 */
namespace Pos_dk.Models.Mobilepay.Request 
{
    /// <summary>
    /// Represents the model for canceling a Mobile Pay transaction.
    /// </summary>
    public class MP_CancelModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MP_CancelModel"/> class.
        /// </summary>
        public MP_CancelModel()
        {
            // Created here so callers can set modificationAmount.currency and value directly on a
            // new instance.
            modificationAmount = new MP_AmountModel();
        }

        /// <summary>
        /// Gets or sets the modification amount.
        /// </summary>
        public MP_AmountModel modificationAmount { get; set; }
    }
}
