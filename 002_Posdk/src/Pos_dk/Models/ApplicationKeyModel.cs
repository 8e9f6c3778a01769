/*
 * Plain property bag for one activation key: its text, File-prefixed identifier strings,
 * activation type, expiry text and the hardware it belongs to.
 */
using Pos_dk.Enums;

namespace Pos_dk.Models
{
    public class ApplicationKeyModel
    {
        public int Id { get; set; }
        public string FileText { get; set; }
        public string FileMotherboardId { get; set; }
        public string FileSerialNumber { get; set; }
        public string FileFolderDate { get; set; }
        public SupportedActivationTypes ActivationType { get; set; }
        public string ExpireDate { get; set; }
        public HardwareModel Hardware { get; set; }
    }
}
