namespace Pos_dk.Models.Mobilepay 
{
    /// <summary>
    /// Represents a payment method for a Mobile Pay transaction.
    /// </summary>
    public class MP_PaymentMethodModel
    {
        /// <summary>
        /// Gets or sets the type of payment method.
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// Gets or sets the card BIN.
        /// </summary>
        public string cardBin { get; set; }
    }
}
