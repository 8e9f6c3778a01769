/*
 * A light item row: the few item fields the item search, the inventory count, the offer form and
 * the web shop upload need. Setters raise PropertyChanged on every assignment, so the inventory
 * form sees Barcode and Quantity cleared after each scan.
 */
using System.ComponentModel;

namespace Pos_dk.Models
{
    public class ItemLightModel : INotifyPropertyChanged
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

        public int Id
        {
            get => id;
            set
            {
                id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }

        public int Number
        {
            get => number;
            set
            {
                number = value;
                RaisePropertyChanged(nameof(Number));
            }
        }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                RaisePropertyChanged(nameof(Name));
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

        public string Barcode
        {
            get => barcode;
            set
            {
                barcode = value;
                RaisePropertyChanged(nameof(Barcode));
            }
        }

        public decimal Price
        {
            get => price;
            set
            {
                price = value;
                RaisePropertyChanged(nameof(Price));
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

        public int GroupId
        {
            get => groupId;
            set
            {
                groupId = value;
                RaisePropertyChanged(nameof(GroupId));
            }
        }

        public int UnitId
        {
            get => unitId;
            set
            {
                unitId = value;
                RaisePropertyChanged(nameof(UnitId));
            }
        }

        public int WordPressId
        {
            get => wordPressId;
            set
            {
                wordPressId = value;
                RaisePropertyChanged(nameof(WordPressId));
            }
        }

        public int WordPressCategoryId
        {
            get => wordPressCategoryId;
            set
            {
                wordPressCategoryId = value;
                RaisePropertyChanged(nameof(WordPressCategoryId));
            }
        }

        public bool IsShowInWebShop
        {
            get => isShowInWebShop;
            set
            {
                isShowInWebShop = value;
                RaisePropertyChanged(nameof(IsShowInWebShop));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
