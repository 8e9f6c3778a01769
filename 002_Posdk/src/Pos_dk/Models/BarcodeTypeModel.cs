/*
 * Describes one barcode layout as integer start and length pairs for its segments, plus a
 * read-only label for lists.
 */
namespace Pos_dk.Models
{
    public class BarcodeTypeModel
    {
        public int Id { get; set; }
        public string Name { get; set; } = null!;
        public int BarcodeStart { get; set; }
        public int BarcodeLength { get; set; }

        public int KgStart { get; set; }
        public int KgLength { get; set; }
        public int GStartd { get; set; }
        public int GLength { get; set; }
        public int BarcodeTypeLength { get; set; }

        public string DisplayName
        {
            get
            {
                return $"{Id} - {Name}";
            }
            // Assigned values are discarded, and the getter always rebuilds the text; for example,
            // Id 3 and Name "EAN" give "3 - EAN".
            set
            {

            }
        }
    }
}
