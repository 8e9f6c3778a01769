/*
 * Offer line kept for listing: model number, description, offer price, item id and offer id.
 */
namespace Pos_dk.Models
{
    public class ListOfferAfterDeleteItem
    {
        public string ModelNo { get; set; }
        public string Description { get; set; }
        public decimal OfferPrice { get; set; }
        public int ItemId { get; set; }
        public int OfferId { get; set; }
    }
}
