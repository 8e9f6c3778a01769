namespace Pos_dk.Models.Mobilepay 
{
    /// <summary>
    /// Represents the format and size of a QR code associated with a Mobile Pay transaction.
    /// </summary>
    public class MP_QrFormatModel
    {
        /// <summary>
        /// Gets or sets the format of the QR code.
        /// </summary>
        public string format { get; set; }

        /// <summary>
        /// Gets or sets the size of the QR code.
        /// </summary>
        public int size { get; set; }
    }
}
