namespace Pos_dk.Models.Mobilepay 
{
    /// <summary>
    /// Represents the profile information for a Mobile Pay transaction.
    /// </summary>
    public class MP_ProfileModel
    {
        /// <summary>
        /// Gets or sets the subject (sub) of the profile.
        /// </summary>
        public string sub { get; set; }

        /// <summary>
        /// Gets or sets the scope of the profile.
        /// </summary>
        public string scope { get; set; }
    }
}
