using System.Collections.Generic;

namespace Pos_dk.Models.WordPress
{
    /// <summary>
    /// One line of a web shop order; meta_data holds the options the customer chose.
    /// </summary>
    public class WP_LineItemModel
    {
        public string sku { get; set; }
        public string name { get; set; }
        public int quantity { get; set; }
        public decimal price { get; set; }
        public string total_tax { get; set; }
        public List<WP_MetaDatumModel> meta_data { get; set; }
    }
}
