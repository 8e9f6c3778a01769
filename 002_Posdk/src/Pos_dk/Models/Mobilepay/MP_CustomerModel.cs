namespace Pos_dk.Models.Mobilepay 
{
    /// <summary>
    /// Represents the customer details associated with a Mobile Pay transaction.
    /// </summary>
    public class MP_CustomerModel
    {
        /// <summary>
        /// Gets or sets the phone number of the customer.
        /// </summary>
        public string phoneNumber { get; set; }
    }
}
