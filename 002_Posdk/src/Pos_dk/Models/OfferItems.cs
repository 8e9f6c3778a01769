/*
 * Offer rule data: offer id, two minimum quantities, a total price, and per-item prices and
 * quantities keyed by item id.
 */
using System.Collections.Generic;

namespace Pos_dk.Models
{
    public class OfferItems
    {
        public int OfferId { get; set; }
        public int OfferMinQtyDiff { get; set; }
        public int OfferMinQtySamm { get; set; }
        public decimal OfferTotalPrice { get; set; }
        public Dictionary<int, decimal> ItemIdAndPrice { get; set; }
        public Dictionary<int, int> ItemIdAndQty { get; set; }
    }
}
