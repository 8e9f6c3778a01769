/*
 * Holds one purchase invoice line for binding: header and line ids, item references, buy, sale and
 * new sale prices as text, an amount, a quantity, names, a unit and a row colour. Every setter
 * first compares the new value with the stored one, and only when they differ does it store the
 * value and call RaisePropertyChanged, so reassigning an equal value raises nothing. Prices stay
 * as raw strings, while Amount is a nullable decimal and Quantity is an int.
 */
using System.ComponentModel;

namespace Pos_dk.Models
{
    public class PurchaseLineModel : INotifyPropertyChanged
    {
        private int purchaseHeaderId;
        public int PurchaseHeaderId
        {
            get { return purchaseHeaderId; }
            set
            {
                // Equal-value guard: setting PurchaseHeaderId from 5 to 5 skips both the store and
                // the event, so bound views are not refreshed for nothing.
                if (purchaseHeaderId != value)
                {
                    purchaseHeaderId = value;
                    RaisePropertyChanged("PurchaseHeaderId");
                }
            }
        }
        private int lineId;
        public int LineId
        {
            get { return lineId; }
            set
            {
                if (lineId != value)
                {
                    lineId = value;
                    RaisePropertyChanged("LineId");
                }
            }
        }
        /// <summary>
        /// ItemId is backed by this field, and null is a valid stored value.
        /// </summary>
        private int? id;
        public int? ItemId
        {
            get { return id; }
            set
            {
                if (id != value)
                {
                    id = value;
                    RaisePropertyChanged("ItemId");
                }
            }
        }

        /// <summary>
        /// Prices are kept as the exact text that was set, with no parsing, so any string,
        /// including null or empty, is stored as given.
        /// </summary>
        private string buyPrice;
        public string BuyPrice
        {
            get { return buyPrice; }
            set
            {
                if (buyPrice != value)
                {
                    buyPrice = value;
                    RaisePropertyChanged("BuyPrice");
                }
            }
        }
        private string salePrice;
        public string SalePrice
        {
            get { return salePrice; }
            set
            {
                if (salePrice != value)
                {
                    salePrice = value;
                    RaisePropertyChanged("SalePrice");
                }
            }
        }
        private string newSalePrice;
        public string NewSalePrice
        {
            get { return newSalePrice; }
            set
            {
                if (newSalePrice != value)
                {
                    newSalePrice = value;
                    RaisePropertyChanged("NewSalePrice");
                }
            }
        }

        private decimal? amount;
        public decimal? Amount
        {
            get { return amount; }
            set
            {
                // The lifted decimal? comparison treats null and 0 as different, so changing
                // Amount from null to 0 counts as a change and raises the event.
                if (amount != value)
                {
                    amount = value;
                    RaisePropertyChanged("Amount");
                }
            }
        }
        /// <summary>
        /// Quantity is a plain int, so it cannot hold an empty value the way the nullable Amount
        /// can.
        /// </summary>
        private int quantity;
        public int Quantity
        {
            get { return quantity; }
            set
            {
                if (quantity != value)
                {
                    quantity = value;
                    RaisePropertyChanged("Quantity");
                }
            }
        }
        private string itemNo;
        public string ItemNo
        {
            get { return itemNo; }
            set
            {
                if (itemNo != value)
                {
                    itemNo = value;
                    RaisePropertyChanged("ItemNo");
                }
            }
        }
        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    RaisePropertyChanged("Name");
                }
            }
        }
        /// <summary>
        /// RowColor starts as the text "White" and uses the same equal-value guard as the other
        /// setters.
        /// </summary>
        private string rowColor = "White";
        public string RowColor
        {
            get => rowColor;
            set { if (rowColor != value) { rowColor = value; RaisePropertyChanged("RowColor"); } }
        }
        private int? unitId;
        public int? UnitId
        {
            get { return unitId; }
            set
            {
                if (unitId != value)
                {
                    unitId = value;
                    RaisePropertyChanged("UnitId");
                }
            }
        }

        /// <summary>
        /// Raised by RaisePropertyChanged with the name string it is given; nothing is raised when
        /// no handler is attached.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // Raise the event.
        private void RaisePropertyChanged(string propertyName)
        {
            // Raise the event.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
