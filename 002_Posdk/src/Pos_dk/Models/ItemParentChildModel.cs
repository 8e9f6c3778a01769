/*
 * Holds one child item linked to a parent item, with its quantity, price, tax, colors and an
 * optional image. Quantity, Price and IsAutoAddItem raise PropertyChanged only when the new value
 * differs, so setting the same value twice notifies once. Every other property is a plain
 * auto-property that never notifies. Clone produces an independent copy that can be edited without
 * touching the original.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Pos_dk.Models
{
    public class ItemParentChildModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the three notifying properties. Clone writes quantity directly, which
        /// skips the event, but that makes no difference because a fresh copy has no subscribers
        /// yet.
        /// </summary>
        private int quantity;
        private decimal price;
        private bool isAutoAddItem;

        public int Id { get; set; }
        public int ItemId { get; set; }
        public int ParentId { get; set; }
        public int ChildId { get; set; }

        public int Quantity
        {
            get => quantity;
            set
            {
                if (quantity != value)
                {
                    quantity = value;
                    OnPropertyChanged();
                }
            }
        }

        public int ItemNumber { get; set; }

        public decimal Price
        {
            get => price;
            set
            {
                if (price != value)
                {
                    price = value;
                    OnPropertyChanged();
                }
            }
        }

        public string ChildName { get; set; }

        public bool IsAutoAddItem
        {
            get => isAutoAddItem;
            set
            {
                if (isAutoAddItem != value)
                {
                    isAutoAddItem = value;
                    OnPropertyChanged();
                }
            }
        }
        public decimal TaxPercent { get; set; }

        public int GroupId { get; set; } = 0;
        public int OfferId { get; set; } = 0;
        public int UnitId { get; set; } = 0;
        public int Weight { get; set; } = 0;
        public decimal Volume { get; set; } = 0;
        public int TaxId { get; set; } = 0;
        public string? TextColor { get; set; }
        public string? BackgroundColor { get; set; }
        public byte[]? Image { get; set; }

        /// <summary>
        /// Copies every property value. The Image array is cloned, so editing bytes on the copy
        /// leaves the original intact, while the immutable strings are shared. PropertyChanged
        /// subscribers are not carried over to the copy.
        /// </summary>
        public ItemParentChildModel Clone()
        {
            return new ItemParentChildModel
            {
                Id = this.Id,
                ItemId = this.ItemId,
                ParentId = this.ParentId,
                ChildId = this.ChildId,
                quantity = this.Quantity,
                ItemNumber = this.ItemNumber,
                Price = this.Price,
                ChildName = this.ChildName,
                IsAutoAddItem = this.IsAutoAddItem,
                TaxPercent = this.TaxPercent,
                GroupId = this.GroupId,
                OfferId = this.OfferId,
                UnitId = this.UnitId,
                Volume = this.Volume,
                Weight = this.Weight,
                TaxId = this.TaxId,
                TextColor = this.TextColor,
                BackgroundColor = this.BackgroundColor,
                Image = this.Image != null ? (byte[])this.Image.Clone() : null
            };
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name; for example, a
        /// call from the Price setter passes "Price".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
