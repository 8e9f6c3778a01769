/*
 * One item read from a supplier file by the AI import, shown in the review grid before it is saved
 * as a real item. Setters raise PropertyChanged, so the grid follows the select-all box and the
 * saved state the import runner sets. A new row starts included (IsSelected).
 */
using Pos_dk.Models.Restaurant;

namespace Pos_dk.Models.AI
{
    public class ImportedItemModel : ObservableObject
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

        public bool IsSelected { get => isSelected; set => SetProperty(ref isSelected, value); }
        public string ItemNo { get => itemNo; set => SetProperty(ref itemNo, value); }
        public string Name { get => name; set => SetProperty(ref name, value); }
        public string Description { get => description; set => SetProperty(ref description, value); }
        public string Barcode { get => barcode; set => SetProperty(ref barcode, value); }
        public string Unit { get => unit; set => SetProperty(ref unit, value); }
        public string GroupName { get => groupName; set => SetProperty(ref groupName, value); }
        public string Category { get => category; set => SetProperty(ref category, value); }
        public string Producer { get => producer; set => SetProperty(ref producer, value); }
        public string SupplierName { get => supplierName; set => SetProperty(ref supplierName, value); }
        public string SupplierItemNo { get => supplierItemNo; set => SetProperty(ref supplierItemNo, value); }
        public decimal SalesPrice { get => salesPrice; set => SetProperty(ref salesPrice, value); }
        public decimal CostPrice { get => costPrice; set => SetProperty(ref costPrice, value); }
        public decimal VatRate { get => vatRate; set => SetProperty(ref vatRate, value); }
        public decimal Weight { get => weight; set => SetProperty(ref weight, value); }
        public decimal Volume { get => volume; set => SetProperty(ref volume, value); }
        public bool IsSaved { get => isSaved; set => SetProperty(ref isSaved, value); }
        public string ValidationMessage { get => validationMessage; set => SetProperty(ref validationMessage, value); }

        // The names the AI readers and the import runner set and read the same values under.
        public string ItemNumber { get => ItemNo; set => ItemNo = value; }
        public string Group { get => GroupName; set => GroupName = value; }
        public decimal Price { get => SalesPrice; set => SalesPrice = value; }
        public decimal BuyPrice { get => CostPrice; set => CostPrice = value; }
        public decimal TaxPercent { get => VatRate; set => VatRate = value; }
    }
}
