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
        private string itemNo;
        private string name;
        private string description;
        private string barcode;
        private string unit;
        private string groupName;
        private string category;
        private string producer;
        private string supplierName;
        private string supplierItemNo;
        private decimal salesPrice;
        private decimal costPrice;
        private decimal vatRate;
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

        public string ItemNo
        {
            get => itemNo;
            set
            {
                itemNo = value;
                RaisePropertyChanged(nameof(ItemNo));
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

        public string GroupName
        {
            get => groupName;
            set
            {
                groupName = value;
                RaisePropertyChanged(nameof(GroupName));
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

        public string SupplierName
        {
            get => supplierName;
            set
            {
                supplierName = value;
                RaisePropertyChanged(nameof(SupplierName));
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

        public decimal SalesPrice
        {
            get => salesPrice;
            set
            {
                salesPrice = value;
                RaisePropertyChanged(nameof(SalesPrice));
            }
        }

        public decimal CostPrice
        {
            get => costPrice;
            set
            {
                costPrice = value;
                RaisePropertyChanged(nameof(CostPrice));
            }
        }

        public decimal VatRate
        {
            get => vatRate;
            set
            {
                vatRate = value;
                RaisePropertyChanged(nameof(VatRate));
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

        // The names the AI readers and the import runner set and read the same values under.
        public string ItemNumber { get => ItemNo; set => ItemNo = value; }
        public string Group { get => GroupName; set => GroupName = value; }
        public decimal Price { get => SalesPrice; set => SalesPrice = value; }
        public decimal BuyPrice { get => CostPrice; set => CostPrice = value; }
        public decimal TaxPercent { get => VatRate; set => VatRate = value; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
