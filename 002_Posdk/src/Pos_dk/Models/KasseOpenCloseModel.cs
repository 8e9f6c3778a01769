/*
 * Pairs a KasseAfstemningId with a ComputerId and a display name.
 */
namespace Pos_dk.Models
{
    public class KasseOpenCloseModel
    {
        public int KasseAfstemningId { get; set; }
        public int ComputerId { get; set; }
        public string Name { get; set; }
    }
}
