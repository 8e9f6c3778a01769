namespace Pos_dk.Models.Mobilepay 
{
    /// <summary>
    /// Represents the header information for a Mobile Pay sale.
    /// </summary>
    public class MobilePaySaleHeaderModel
    {
        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the header.
        /// </summary>
        public int HeaderId { get; set; }

        /// <summary>
        /// Gets or sets the reference.
        /// </summary>
        public string Reference { get; set; }

        /// <summary>
        /// Gets or sets the idempotency key.
        /// </summary>
        public string IdempotencyKey { get; set; }
    }
}
