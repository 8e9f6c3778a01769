using System.Collections.Generic;

namespace Pos_dk.Models.WordPress
{
    #region Web Shop Product Detailss
    /// <summary>
    /// A Class Named WP_DimensionsModel
    /// </summary>
    class WP_DimensionsModel
    {
        /// <summary>
        /// A Property
        /// </summary>
        public string length { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public string width { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public string height { get; set; }
    }

    /// <summary>
    /// A Class Named Links
    /// </summary>
    public class Links
    {
        /// <summary>
        /// A Property
        /// </summary>
        public List<Self> self { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public List<Collection> collection { get; set; }
    }

    /// <summary>
    /// A Class Named Self
    /// </summary>
    public class Self
    {
        /// <summary>
        /// A Property
        /// </summary>
        public string href { get; set; }
    }

    /// <summary>
    /// A Class Named Collection
    /// </summary>
    public class Collection
    {
        /// <summary>
        /// A Property
        /// </summary>
        public string href { get; set; }
    }

    /// <summary>
    /// A Class Named WP_LinkModel
    /// </summary>
    public class WP_LinkModel
    {
        /// <summary>
        /// A Property
        /// </summary>
        public string href { get; set; }
    }

    /// <summary>
    /// A Class Named WP_LinksModel
    /// </summary>
    class WP_LinksModel
    {
        /// <summary>
        /// A Property
        /// </summary>
        public List<WP_LinkModel> self { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public List<WP_LinkModel> collection { get; set; }
    }

    /// <summary>
    /// A Class Named WP_TaxModel
    /// </summary>
    public class WP_TaxModel
    {
        /// <summary>
        /// A Property
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public string total { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public string subtotal { get; set; }
    }
    #endregion
}
