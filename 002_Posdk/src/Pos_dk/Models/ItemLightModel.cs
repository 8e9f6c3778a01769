/*
 * A light item row: the few item fields the item search, the inventory count, the offer form and
 * the web shop upload need. Setters raise PropertyChanged when the value changes, so the inventory
 * form sees Barcode and Quantity cleared after each scan.
 */
using Pos_dk.Models.Restaurant;

namespace Pos_dk.Models
{
    public class ItemLightModel : ObservableObject
    {
        private int id;
        private int number;
        private string name;
        private string description;
        private string barcode;
        private decimal price;
        private int quantity;
        private int groupId;
        private int unitId;
        private int wordPressId;
        private int wordPressCategoryId;
        private bool isShowInWebShop;

        public int Id { get => id; set => SetProperty(ref id, value); }
        public int Number { get => number; set => SetProperty(ref number, value); }
        public string Name { get => name; set => SetProperty(ref name, value); }
        public string Description { get => description; set => SetProperty(ref description, value); }
        public string Barcode { get => barcode; set => SetProperty(ref barcode, value); }
        public decimal Price { get => price; set => SetProperty(ref price, value); }
        public int Quantity { get => quantity; set => SetProperty(ref quantity, value); }
        public int GroupId { get => groupId; set => SetProperty(ref groupId, value); }
        public int UnitId { get => unitId; set => SetProperty(ref unitId, value); }
        public int WordPressId { get => wordPressId; set => SetProperty(ref wordPressId, value); }
        public int WordPressCategoryId { get => wordPressCategoryId; set => SetProperty(ref wordPressCategoryId, value); }
        public bool IsShowInWebShop { get => isShowInWebShop; set => SetProperty(ref isShowInWebShop, value); }
    }
}
