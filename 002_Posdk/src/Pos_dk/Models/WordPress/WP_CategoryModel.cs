namespace Pos_dk.Models.WordPress
{
    /// <summary>
    /// A web shop product category; slug holds the POS group id.
    /// </summary>
    public class WP_CategoryModel
    {
        public int id { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
        public string display { get; set; }
        public string description { get; set; }
        public WP_ImageModel image { get; set; }
    }
}
