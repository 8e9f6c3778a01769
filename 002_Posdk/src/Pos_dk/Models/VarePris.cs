/*
 * A plain price and offer record for one item. It raises no change events, so bound views will not
 * see later edits.
 */
namespace Pos_dk.Models
{
    /// <summary>
    /// A Class For Item Price
    /// </summary>
    public class VarePris
    {
        /// <summary>
        /// A Property
        /// </summary>
        public int VareId { get; set; }
        public int Varenr { get; set; }
        public string Modelnr { get; set; }
        public string Stregkode { get; set; }
        public string Beskrivelse { get; set; }
        public int MiniQtySame { get; set; }
        public int MiniQtyDiff { get; set; }
        public decimal TotalPris { get; set; }
        /// <summary>
        /// StartDate and SlutDate are text, so any ordering or range check needs parsing first.
        /// </summary>
        public string StartDate { get; set; }
        public string SlutDate { get; set; }
        public decimal Rabat { get; set; }

        public int OfferId { get; set; }
    }
}
