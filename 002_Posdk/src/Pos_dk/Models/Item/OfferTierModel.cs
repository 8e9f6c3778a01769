/*
 * Pairs a minimum quantity with a total price for one offer tier.
 */
namespace Pos_dk.Models.Item
{
    public class OfferTierModel
    {
        public int MinQuantity {  get; set; } 

        public decimal TotalPrice { get; set; }
    }
}
