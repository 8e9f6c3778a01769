/*
 * Wraps a single airline data object whose class declares no members, so the whole model carries
 * no values of its own.
 */
namespace Pos_dk.Models.Mobilepay 
{
    /// <summary>
    /// Represents industry-specific data for a Mobile Pay transaction.
    /// </summary>
    public class MP_IndustryDataModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MP_IndustryDataModel"/> class.
        /// </summary>
        public MP_IndustryDataModel()
        {
            // Created up front so airlineData is never null on a new instance and can be reached
            // without a null check.
            airlineData = new AirlineData();
        }

        /// <summary>
        /// Represents airline-specific data for a Mobile Pay transaction.
        /// </summary>
        public AirlineData airlineData { get; set; }

        /// <summary>
        /// Represents airline-specific data for a Mobile Pay transaction.
        /// </summary>
        public class AirlineData
        {
        }
    }
}
