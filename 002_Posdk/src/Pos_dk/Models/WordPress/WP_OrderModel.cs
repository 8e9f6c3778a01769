using System.Collections.Generic;

namespace Pos_dk.Models.WordPress
{
    /// <summary>
    /// A web shop order as the WooCommerce REST API sends it.
    /// </summary>
    public class WP_OrderModel
    {
        public int id { get; set; }
        public System.DateTime date_created { get; set; }
        public string customer_note { get; set; }
        public string payment_method { get; set; }
        public string total { get; set; }
        public WP_BillingModel billing { get; set; }
        public WP_ShippingModel shipping { get; set; }
        public List<WP_LineItemModel> line_items { get; set; }
    }
}
