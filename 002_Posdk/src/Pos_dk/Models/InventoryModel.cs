/*
 * One counted line of the inventory form: the item, its barcode and description and the counted
 * quantity. Setters raise PropertyChanged, so a second scan that adds to Quantity shows at once.
 */
using Pos_dk.Models.Restaurant;

namespace Pos_dk.Models
{
    public class InventoryModel : ObservableObject
    {
        private int itemId;
        private string barcode;
        private string description;
        private int quantity;

        public int ItemId { get => itemId; set => SetProperty(ref itemId, value); }
        public string Barcode { get => barcode; set => SetProperty(ref barcode, value); }
        public string Description { get => description; set => SetProperty(ref description, value); }
        public int Quantity { get => quantity; set => SetProperty(ref quantity, value); }
    }
}
