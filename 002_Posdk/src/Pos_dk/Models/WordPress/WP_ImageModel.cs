namespace Pos_dk.Models.WordPress
{
    /// <summary>
    /// A web shop image: src is the address it is fetched from.
    /// </summary>
    public class WP_ImageModel
    {
        public int id { get; set; }
        public string src { get; set; }
        public string name { get; set; }
        public string alt { get; set; }
    }
}
