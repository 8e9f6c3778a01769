namespace Pos_dk.Models.WordPress
{
    /// <summary>
    /// A Class Named WordPress_Info
    /// </summary>
    public class WordPress_Info
    {
        /// <summary>
        /// A Property
        /// </summary>
        public int PcId { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public string FtpUsername { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public string FtpPassword { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public string WcApiKey { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public string WcApiSecret { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public string WcApiBaseUrl { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public string WpApiBaseUrl { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public string FTPImageUrl { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public string HttpImageUrl { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public int WpApiRunsInSeconds { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public string WpUserName { get; set; }
        /// <summary>
        /// A Property
        /// </summary>
        public string WpApplicationPassword { get; set; }
    }
}
