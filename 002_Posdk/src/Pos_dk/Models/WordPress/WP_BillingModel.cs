namespace Pos_dk.Models.WordPress
{
    /// <summary>
    /// The billing address of a web shop order: the fields of a shipping address, with email and phone.
    /// </summary>
    public class WP_BillingModel : WP_ShippingModel
    {
        public string email { get; set; }
        public string phone { get; set; }
    }
}
