namespace Pos_dk.Models.Mobilepay 
{
    /// <summary>
    /// Model to represent amount details for Mobile Pay transactions.
    /// </summary>
    public class MP_AmountModel
    {
        /// <summary>
        /// Gets or sets the currency used in the transaction.
        /// </summary>
        public string currency { get; set; }

        /// <summary>
        /// Gets or sets the monetary value of the transaction.
        /// </summary>
        public int value { get; set; }
     }
}
