/*
 * One counted line of the inventory form: the item, its barcode and description and the counted
 * quantity. Setters raise PropertyChanged, so a second scan that adds to Quantity shows at once.
 */
using System.ComponentModel;

namespace Pos_dk.Models
{
    public class InventoryModel : INotifyPropertyChanged
    {
        private int itemId;
        private string barcode;
        private string description;
        private int quantity;

        public int ItemId
        {
            get => itemId;
            set
            {
                itemId = value;
                RaisePropertyChanged(nameof(ItemId));
            }
        }

        public string Barcode
        {
            get => barcode;
            set
            {
                barcode = value;
                RaisePropertyChanged(nameof(Barcode));
            }
        }

        public string Description
        {
            get => description;
            set
            {
                description = value;
                RaisePropertyChanged(nameof(Description));
            }
        }

        public int Quantity
        {
            get => quantity;
            set
            {
                quantity = value;
                RaisePropertyChanged(nameof(Quantity));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
