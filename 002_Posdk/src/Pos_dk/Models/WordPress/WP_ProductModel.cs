using Newtonsoft.Json;
using System.Collections.Generic;

namespace Pos_dk.Models.WordPress
{
    /// <summary>
    /// A web shop product as the WooCommerce REST API sends and takes it.
    /// </summary>
    public class WP_ProductModel
    {
        public int id { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string regular_price { get; set; }
        public string description { get; set; }
        public string short_description { get; set; }
        public string sku { get; set; }
        public List<WP_ImageModel> images { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public List<object> categories { get; set; }
    }
}
