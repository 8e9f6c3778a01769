namespace Pos_dk.Models.Mobilepay.Response 
{
    /// <summary>
    /// Represents the Mobile Pay payment response model.
    /// </summary>
    public class MP_PaymentResponseModel
    {
        /// <summary>
        /// Gets or sets the Mobile Pay redirect URL.
        /// </summary>
        public string redirectUrl { get; set; }

        /// <summary>
        /// Gets or sets the Mobile Pay transaction reference.
        /// </summary>
        public string reference { get; set; }
    }

}
