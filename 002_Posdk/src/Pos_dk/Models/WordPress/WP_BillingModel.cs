
namespace Pos_dk.Models.WordPress
{
    /// <summary>
    /// The billing address of a web shop order.
    /// </summary>
    public class WP_BillingModel
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string address_1 { get; set; }
        public string address_2 { get; set; }
        public string city { get; set; }
        public string postcode { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
    }
}
