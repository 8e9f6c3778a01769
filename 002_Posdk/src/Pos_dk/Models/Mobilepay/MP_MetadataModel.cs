namespace Pos_dk.Models.Mobilepay 
{
    /// <summary>
    /// Represents metadata for a Mobile Pay transaction.
    /// </summary>
    public class MP_MetadataModel
    {
        /// <summary>
        /// Gets or sets the metadata key1.
        /// </summary>
        public string key1 { get; set; }

        /// <summary>
        /// Gets or sets the metadata key2.
        /// </summary>
        public string key2 { get; set; }

        /// <summary>
        /// Gets or sets the metadata key3.
        /// </summary>
        public string key3 { get; set; }
 
    }
}
