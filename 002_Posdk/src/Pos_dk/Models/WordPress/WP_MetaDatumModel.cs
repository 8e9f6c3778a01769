namespace Pos_dk.Models.WordPress
{
    /// <summary>
    /// A Class Named WP_MetaDatumModel
    /// </summary>
    public class WP_MetaDatumModel
    {
        /// <summary>
        /// A Property
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public string key { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public dynamic value { get; set; }
    }
}
