using System.Linq;

namespace Pos_dk.Models.CVR_DK
{
    /// <summary>
    /// Represents an owner obtained from the CVR API.
    /// </summary>
    public class CVR_ApiOwners
    {
        /// <summary>
        /// Gets or sets the name of the owner.
        /// </summary>
        public string Name { get; set; }

    }
}
