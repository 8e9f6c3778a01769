namespace Pos_dk.Models
{
    public class HardwareModel
    {
        /// <summary>
        /// Hardware ID of the motherboard
        /// </summary>
        public string PcMotherboardId { get; set; }

        /// <summary>
        /// Serial number of the computer
        /// </summary>
        public string PcSerialNumber { get; set; }

        /// <summary>
        /// Combination of motherboard & serial number
        /// </summary>
        public string CombinationId { get; set; }

        public string PcFolderDate { get; set; }
    }
}
