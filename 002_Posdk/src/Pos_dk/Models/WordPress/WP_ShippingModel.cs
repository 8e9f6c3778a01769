namespace Pos_dk.Models.WordPress
{
    /// <summary>
    /// The shipping address of a web shop order.
    /// </summary>
    public class WP_ShippingModel
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string address_1 { get; set; }
        public string address_2 { get; set; }
        public string city { get; set; }
        public string postcode { get; set; }
    }
}
