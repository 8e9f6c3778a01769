namespace Pos_dk.Models.WordPress
{
    /// <summary>
    /// A Class Named WP_DB_WebServiceModel
    /// </summary>
    public class WP_DB_WebServiceModel
    {
        /// <summary>
        /// A Property
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// A Property
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public string Link { get; set; }
    }
}
