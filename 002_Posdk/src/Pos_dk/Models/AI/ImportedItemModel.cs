/*
 * One item read from a supplier file by the AI import, shown in the review grid before it is saved
 * as a real item. Setters raise PropertyChanged, so the grid follows the select-all box and the
 * saved state the import runner sets. A new row starts included (IsSelected).
 */
using System.ComponentModel;

namespace Pos_dk.Models.AI
{
    public class ImportedItemModel : INotifyPropertyChanged
    {
        private bool isSelected = true;
        private string itemNumber;
        private string name;
        private string description;
        private string barcode;
        private string unit;
        private string group;
        private string category;
        private string producer;
        private string supplierItemNo;
        private decimal price;
        private decimal buyPrice;
        private decimal taxPercent;
        private decimal weight;
        private decimal volume;
        private bool isSaved;
        private string validationMessage;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        public string ItemNumber
        {
            get => itemNumber;
            set
            {
                itemNumber = value;
                RaisePropertyChanged(nameof(ItemNumber));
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

        public string Unit
        {
            get => unit;
            set
            {
                unit = value;
                RaisePropertyChanged(nameof(Unit));
            }
        }

        public string Group
        {
            get => group;
            set
            {
                group = value;
                RaisePropertyChanged(nameof(Group));
            }
        }

        public string Category
        {
            get => category;
            set
            {
                category = value;
                RaisePropertyChanged(nameof(Category));
            }
        }

        public string Producer
        {
            get => producer;
            set
            {
                producer = value;
                RaisePropertyChanged(nameof(Producer));
            }
        }

        public string SupplierItemNo
        {
            get => supplierItemNo;
            set
            {
                supplierItemNo = value;
                RaisePropertyChanged(nameof(SupplierItemNo));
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

        public decimal BuyPrice
        {
            get => buyPrice;
            set
            {
                buyPrice = value;
                RaisePropertyChanged(nameof(BuyPrice));
            }
        }

        public decimal TaxPercent
        {
            get => taxPercent;
            set
            {
                taxPercent = value;
                RaisePropertyChanged(nameof(TaxPercent));
            }
        }

        public decimal Weight
        {
            get => weight;
            set
            {
                weight = value;
                RaisePropertyChanged(nameof(Weight));
            }
        }

        public decimal Volume
        {
            get => volume;
            set
            {
                volume = value;
                RaisePropertyChanged(nameof(Volume));
            }
        }

        public bool IsSaved
        {
            get => isSaved;
            set
            {
                isSaved = value;
                RaisePropertyChanged(nameof(IsSaved));
            }
        }

        public string ValidationMessage
        {
            get => validationMessage;
            set
            {
                validationMessage = value;
                RaisePropertyChanged(nameof(ValidationMessage));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
