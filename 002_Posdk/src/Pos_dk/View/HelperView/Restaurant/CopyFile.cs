/*
 * Defines bindable view models for a restaurant order screen: menu buttons, order lines, and the
 * modifiers attached to those lines, plus two plain holder classes. Each view model raises
 * PropertyChanged so WPF bindings refresh, and setters also announce the computed properties that
 * depend on them. OrderLineCopy listens to its Modifiers collection and to every modifier added to
 * it, so toggling or repricing a modifier recomputes that line's extras text and totals. Menu
 * nodes and modifiers can be copied with Clone, and a menu node can be refreshed in place with
 * UpdateFrom so that existing bindings keep pointing at the same object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace Pos_dk.View.HelperView.Restaurant
{
    /// <summary>
    /// Bindable menu button. Most setters notify only when the value actually changes, but
    /// Quantity, IconKind, ButtonBrush and IsComment notify on every assignment, even when the
    /// value is the same.
    /// </summary>
    public class MenuNodeVmCopy : INotifyPropertyChanged
    {
        private int offerId;

        public int OfferId
        {
            get { return offerId; }
            set { if (offerId != value) { offerId = value; OnPropertyChanged("OfferId"); } }
        }

        private int itemId;

        public int ItemId
        {
            get { return itemId; }
            set { if (itemId != value) { itemId = value; OnPropertyChanged("ItemId"); } }
        }

        private int taxId;

        public int TaxId
        {
            get { return taxId; }
            set { if (taxId != value) { taxId = value; OnPropertyChanged("TaxId"); } }
        }

        private int unitId;

        public int UnitId
        {
            get { return unitId; }
            set { if (unitId != value) { unitId = value; OnPropertyChanged("UnitId"); } }
        }

        private int itemNumber;

        public int ItemNumber
        {
            get { return itemNumber; }
            set { if (itemNumber != value) { itemNumber = value; OnPropertyChanged("ItemNumber"); } }
        }

        private int weight;

        public int Weight
        {
            get { return weight; }
            set { if (weight != value) { weight = value; OnPropertyChanged("Weight"); } }
        }

        private decimal volume;

        public decimal Volume
        {
            get { return volume; }
            set { if (volume != value) { volume = value; OnPropertyChanged("Volume"); } }
        }

        private decimal _taxPercent;

        public decimal TaxPercent
        {
            get { return _taxPercent; }
            set { if (_taxPercent != value) { _taxPercent = value; OnPropertyChanged("TaxPercent"); } }
        }

        /// <summary>
        /// Id and GroupId are plain auto-properties with no notification, so a binding to them will
        /// not refresh when they are reassigned.
        /// </summary>
        public int Id { get; set; }
        public int GroupId { get; set; }

        private string _title;

        public string Title
        {
            get { return _title; }
            set { if (_title != value) { _title = value; OnPropertyChanged("Title"); } }
        }

        private int _quantity;

        public int Quantity
        {
            get { return _quantity; }
            set { _quantity = value; OnPropertyChanged("Quantity"); }
        }
        /// <summary>
        /// Default icon name, used until a caller sets IconKind.
        /// </summary>
        private string _iconKind = "SilverwareForkKnife";

        public string IconKind
        {
            get { return _iconKind; }
            set
            {
                _iconKind = value;
                OnPropertyChanged("IconKind");
            }
        }

        private decimal _price;

        public decimal Price
        {
            get { return _price; }
            set { if (_price != value) { _price = value; OnPropertyChanged("Price"); } }
        }

        public bool IsAutoAddItem { get; set; }

        // Exempel på bakgrundsfärg
        private Brush _buttonBrush = Brushes.DimGray;
        /// <summary>
        /// HasBackgroundImage is derived from this brush's runtime type, so the setter raises a
        /// second notification for it; without that, a binding on HasBackgroundImage would keep its
        /// old value after the brush changes.
        /// </summary>
        public Brush ButtonBrush
        {
            get { return _buttonBrush; }
            set
            {
                _buttonBrush = value;
                OnPropertyChanged("ButtonBrush");
                OnPropertyChanged("HasBackgroundImage");
            }
        }

        // Hjälpegenskap
        public bool HasBackgroundImage => ButtonBrush is ImageBrush;

        private int _displayQuantity;
        /// <summary>
        /// Negative input is clamped to 0, so setting -3 stores 0. The text and colour properties
        /// are derived from this value and are notified along with it.
        /// </summary>
        public int DisplayQuantity
        {
            get { return _displayQuantity; }
            set
            {
                var v = Math.Max(0, value);
                if (_displayQuantity != v)
                {
                    _displayQuantity = v;
                    OnPropertyChanged(nameof(DisplayQuantity));
                    OnPropertyChanged(nameof(DisplayQuantityText));
                    OnPropertyChanged(nameof(QuantityColor));
                }
            }
        }

        /// <summary>
        /// Returns a colour string for binding. A nonzero quantity shows the badge colour; zero
        /// gives "Transparent", which hides the badge.
        /// </summary>
        public string QuantityColor
        {
            get { if (_displayQuantity != 0) return "#5CFFBF"; return "Transparent"; }

        }

        private bool isComment;

        public bool IsComment
        {
            get { return isComment; }
            set { isComment = value; OnPropertyChanged("IsComment"); }
        }

        /// <summary>
        /// Formats the quantity for display, for example 2 becomes "x2" and 0 becomes "x0".
        /// </summary>
        public string DisplayQuantityText => $"x{DisplayQuantity}";

        // Uppdatera befintligt objekt från ny data (för resync)
        public void UpdateFrom(MenuNodeVmCopy s)
        {
            // Copies s onto this instance so that UI bound to this object updates without being
            // replaced; s must not be null. ItemVisibility, IsSelected and DisplayQuantity are not
            // copied, so that per-screen state survives a resync. Id, GroupId, IsAutoAddItem and
            // BackgroundColor change without notification.
            Id = s.Id;
            ItemId = s.ItemId;
            OfferId = s.OfferId;
            TaxId = s.TaxId;
            UnitId = s.UnitId;
            ItemNumber = s.ItemNumber;
            Weight = s.Weight;
            Volume = s.Volume;
            TaxPercent = s.TaxPercent;
            GroupId = s.GroupId;
            IsAutoAddItem = s.IsAutoAddItem;

            // Dessa triggar OnPropertyChanged
            Price = s.Price;
            // Quantity and the properties after Title notify even when the incoming value is the
            // same, so every one of them re-raises on each resync.
            Quantity = s.Quantity;
            Title = s.Title;

            TextColor = s.TextColor;
            BackgroundColor = s.BackgroundColor;
            ButtonBrush = s.ButtonBrush;
            IsComment = s.IsComment;
            IconKind = s.IconKind;
        }

        public MenuNodeVmCopy Clone()
        {
            // Shallow copy: ButtonBrush is the same Brush reference, not a new one.
            // DisplayQuantity, ItemVisibility and IsSelected are left at their defaults, and the
            // new object starts with no PropertyChanged subscribers.
            MenuNodeVmCopy clone = new MenuNodeVmCopy
            {
                Id = Id,
                ItemId = ItemId,
                OfferId = OfferId,
                TaxId = TaxId,
                UnitId = UnitId,
                ItemNumber = ItemNumber,
                Weight = Weight,
                Volume = Volume,
                TaxPercent = TaxPercent,
                GroupId = GroupId,
                IsAutoAddItem = IsAutoAddItem,
                Price = Price,
                Quantity = Quantity,
                Title = Title,
                TextColor = TextColor,
                BackgroundColor = BackgroundColor,
                ButtonBrush = ButtonBrush,
                IsComment = IsComment,
                IconKind = IconKind
            };
            return clone;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional call makes raising an event with no subscribers a no-op. Every call
        /// in this class passes an explicit name, so CallerMemberName is never relied on.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private string _textColor;

        public string TextColor
        {
            get { return _textColor; }
            set { if (_textColor != value) { _textColor = value; OnPropertyChanged("TextColor"); } }
        }

        /// <summary>
        /// Auto-property with no notification; BackgroundColor changes reach bindings only if they
        /// re-read it for another reason.
        /// </summary>
        public string BackgroundColor { get; set; }

        private Visibility _itemVisibility;

        public Visibility ItemVisibility
        {
            get { return _itemVisibility; }
            set { if (_itemVisibility != value) { _itemVisibility = value; OnPropertyChanged("ItemVisibility"); } }
        }

        private bool _isSelected;  // ny property

        public bool IsSelected
        {
            get { return _isSelected; }
            set { if (_isSelected != value) { _isSelected = value; OnPropertyChanged("IsSelected"); } }
        }
    }

    /// <summary>
    /// Order line whose money values are computed from Price, Quantity and the modifiers currently
    /// marked as added.
    /// </summary>
    public class OrderLineCopy : INotifyPropertyChanged
    {
        private int offerId;

        public int OfferId
        {
            get { return offerId; }
            set { if (offerId != value) { offerId = value; OnPropertyChanged("OfferId"); } }
        }

        private int itemId;

        public int ItemId
        {
            get { return itemId; }
            set { if (itemId != value) { itemId = value; OnPropertyChanged("ItemId"); } }
        }

        private int taxId;

        public int TaxId
        {
            get { return taxId; }
            set { if (taxId != value) { taxId = value; OnPropertyChanged("TaxId"); } }
        }

        private int unitId;

        public int UnitId
        {
            get { return unitId; }
            set { if (unitId != value) { unitId = value; OnPropertyChanged("UnitId"); } }
        }

        private int itemNumber;

        public int ItemNumber
        {
            get { return itemNumber; }
            set { if (itemNumber != value) { itemNumber = value; OnPropertyChanged("ItemNumber"); } }
        }

        private int weight;

        public int Weight
        {
            get { return weight; }
            set { if (weight != value) { weight = value; OnPropertyChanged("Weight"); } }
        }

        private decimal volume;

        public decimal Volume
        {
            get { return volume; }
            set { if (volume != value) { volume = value; OnPropertyChanged("Volume"); } }
        }

        private decimal _taxPercent;

        public decimal TaxPercent
        {
            get { return _taxPercent; }
            set { if (_taxPercent != value) { _taxPercent = value; OnPropertyChanged("TaxPercent"); } }
        }

        public int Id { get; set; }

        private int _groupId;

        public int GroupId
        {
            get { return _groupId; }
            // Always notifies, and also re-announces Line2Visibility because that property is
            // derived from GroupId.
            set { _groupId = value; OnPropertyChanged("GroupId"); OnPropertyChanged(nameof(Line2Visibility)); }
        }

        /// <summary>
        /// Visible when GroupId is 0 or higher. The value -1 collapses the second line.
        /// </summary>
        public Visibility Line2Visibility => GroupId > -1 ? Visibility.Visible : Visibility.Collapsed;

        private string _title;

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged("Title"); OnPropertyChanged(nameof(LineSummary)); }
        }

        private string _subtitle;

        public string Subtitle
        {
            get { return _subtitle; }
            set { _subtitle = value; OnPropertyChanged("Subtitle"); OnPropertyChanged(nameof(LineSummary)); }
        }

        /// <summary>
        /// Initialized to an empty list, so it is non-null unless a caller assigns null.
        /// </summary>
        public List<int> ParentIds { get; set; } = new List<int>();
        public ObservableCollection<OrderItemModifierCopy> Modifiers { get; } = new ObservableCollection<OrderItemModifierCopy>();

        public OrderLineCopy()
        {
            // The subscription is made in the constructor so that it exists before any modifier
            // can be added. Items added without it would never get their per-item handler and
            // would not refresh the totals.
            Modifiers.CollectionChanged += Modifiers_CollectionChanged;
        }

        private int _quantity = 1;

        public int Quantity
        {
            get { return _quantity; }
            set
            {
                // Negative input is clamped to 0, and the default is 1. Every total and the
                // summary text depend on Quantity, so all of them are announced together.
                var v = Math.Max(0, value);
                if (_quantity != v)
                {
                    _quantity = v;
                    OnPropertyChanged(nameof(Quantity));
                    OnPropertyChanged(nameof(BaseTotal));
                    OnPropertyChanged(nameof(ModifiersTotal));
                    OnPropertyChanged(nameof(Total));
                    OnPropertyChanged(nameof(LineSummary));
                }
            }
        }

        /// <summary>
        /// Setting Price raises no notification. Totals derived from it refresh only when some
        /// other notification, such as Quantity or a modifier change, re-announces them.
        /// </summary>
        public decimal Price { get; set; }
        public decimal BaseTotal => Price * Quantity;

        /// <summary>
        /// Sums LineTotal over added modifiers, and LineTotal already includes each modifier's own
        /// quantity. For example, an added modifier priced 5 with quantity 2 contributes 10, while
        /// a removed one contributes 0.
        /// </summary>
        public decimal ModifiersUnitTotal
        {
            get
            {
                return Modifiers.Where(x => x.IsAdded).Sum(x => x.LineTotal);
            }
        }

        /// <summary>
        /// Computed exactly like ModifiersUnitTotal. Both are per-unit amounts that are not
        /// multiplied by the line's Quantity.
        /// </summary>
        public decimal ModifiersTotal
        {
            get
            {
                return Modifiers.Where(x => x.IsAdded).Sum(x => x.LineTotal);
            }
        }

        /// <summary>
        /// Unit price including extras. For example, a Price of 50 plus added extras of 5 gives 55.
        /// </summary>
        public decimal UnitTotal => Price + ModifiersUnitTotal;

        /// <summary>
        /// With the example above and Quantity 2, the Total is 55 * 2 = 110.
        /// </summary>
        public decimal Total => UnitTotal * Quantity;

        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { if (_isExpanded != value) { _isExpanded = value; OnPropertyChanged(nameof(IsExpanded)); } }
        }

        /// <summary>
        /// True when any modifier exists, whether it is added or removed.
        /// </summary>
        public bool HasSelectedExtras => Modifiers.Any();
        public string ExtrasSummary
        {
            get
            {
                // Joins the modifiers with ", ". A label that already starts with + or - keeps its
                // own sign; otherwise "+ " or "- " is chosen from IsAdded. The price appears only
                // when it is above 0. For example, "Cheese", added, priced 10 gives "+ Cheese
                // (10.00)", and "-Onion" priced 0 stays "-Onion".
                return string.Join(", ", Modifiers.Select(x =>
                {
                    var label = x.Name?.Trim() ?? "";
                    var sign = (label.StartsWith("+") || label.StartsWith("-")) ? "" : (x.IsAdded ? "+ " : "- ");
                    return x.Price > 0 ? $"{sign}{label} ({x.Price:0.00})" : $"{sign}{label}";
                }));
            }
        }

        public string LineSummary
        {
            get
            {
                // Base shows the unit Price, not BaseTotal. For Quantity 2, Price 50 and extras 5,
                // the result is "Qty: 2  •  Base: 50.00  •  Extras: 5.00  •  Total: 110.00".
                var s = $"Qty: {Quantity}  •  Base: {(Price):0.00}";
                // The Extras segment is left out when ModifiersTotal is 0 or negative.
                if (ModifiersTotal > 0)
                    s += $"  •  Extras: {ModifiersTotal:0.00}";
                s += $"  •  Total: {Total:0.00}";
                return s;
            }
        }

        private bool _isTargeted;
        public bool IsTargeted
        {
            get { return _isTargeted; }
            set { if (_isTargeted != value) { _isTargeted = value; OnPropertyChanged(nameof(IsTargeted)); } }
        }

        private void Modifiers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Hooks modifiers as they are added and unhooks removed ones, so a modifier taken off
            // this line no longer triggers this line's recalculation.
            if (e.NewItems != null)
            {
                foreach (OrderItemModifierCopy m in e.NewItems)
                    m.PropertyChanged += Modifier_PropertyChanged;
            }
            if (e.OldItems != null)
            {
                foreach (OrderItemModifierCopy m in e.OldItems)
                    m.PropertyChanged -= Modifier_PropertyChanged;
            }
            // Adding or removing a modifier changes the sums, so every dependent property is
            // re-announced.
            OnModifiersChanged();
        }

        private void Modifier_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on any hooked modifier, even one that does not affect price,
            // re-raises the full set of dependent properties.
            OnModifiersChanged();
        }

        public string Kommentar { get; set; }


        /// <summary>
        /// Public so that callers can force a refresh after changing modifiers in a way these
        /// handlers do not see.
        /// </summary>
        public void OnModifiersChanged()
        {
            // Announces the collection property itself along with each derived value, so bindings
            // on Modifiers, the extras text and all totals re-read together.
            OnPropertyChanged(nameof(Modifiers));
            OnPropertyChanged(nameof(HasSelectedExtras));
            OnPropertyChanged(nameof(ExtrasSummary));
            OnPropertyChanged(nameof(ModifiersUnitTotal));
            OnPropertyChanged(nameof(ModifiersTotal));
            OnPropertyChanged(nameof(UnitTotal));
            OnPropertyChanged(nameof(Total));
            OnPropertyChanged(nameof(LineSummary));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Bindable add-on or removal for an order line. Its LineTotal and IsAdded feed the parent
    /// line's sums.
    /// </summary>
    public class OrderItemModifierCopy : INotifyPropertyChanged
    {
        private int taxId;

        public int TaxId
        {
            get { return taxId; }
            set { if (taxId != value) { taxId = value; OnPropertyChanged("TaxId"); } }
        }

        private int unitId;

        public int UnitId
        {
            get { return unitId; }
            set { if (unitId != value) { unitId = value; OnPropertyChanged("UnitId"); } }
        }

        private int itemNumber;

        public int ItemNumber
        {
            get { return itemNumber; }
            set { if (itemNumber != value) { itemNumber = value; OnPropertyChanged("ItemNumber"); } }
        }

        private decimal _taxPercent;

        public decimal TaxPercent
        {
            get { return _taxPercent; }
            set { if (_taxPercent != value) { _taxPercent = value; OnPropertyChanged("TaxPercent"); } }
        }

        private int _groupId;

        public int GroupId
        {
            get { return _groupId; }
            set { if (_groupId != value) { _groupId = value; OnPropertyChanged("GroupId"); } }
        }


        private int _quantity = 1;
        public int Quantity
        {
            get { return _quantity; }
            set
            {
                // Unlike the order line's Quantity, this value is not clamped, so 0 or negative
                // values pass through into LineTotal.
                if (_quantity != value)
                {
                    _quantity = value;
                    OnPropertyChanged("Quantity");
                    OnPropertyChanged("PriceText");
                    OnPropertyChanged("SignedPrice");
                    OnPropertyChanged("LineTotal");
                    OnPropertyChanged("PriceFormatted");
                    OnPropertyChanged("LineTotalFormatted");
                }
            }
        }

        /// <summary>
        /// A removed modifier counts as 0. An added one is Price times Quantity, so 5 * 2 gives 10.
        /// </summary>
        public decimal LineTotal => IsAdded ? Price * Quantity : 0;

        private int _id;

        public int Id
        {
            get { return _id; }
            set { _id = value; OnPropertyChanged("Id"); }
        }

        private int _itemId;

        public int ItemId
        {
            get { return _itemId; }
            set { _itemId = value; OnPropertyChanged(nameof(ItemId)); }
        }

        private string _name = "";
        public string Name
        {
            get { return _name; }
            // Notifies DisplayName as well, since DisplayName is built from the name.
            set { _name = value; OnPropertyChanged("Name"); OnPropertyChanged(nameof(DisplayName)); }
        }

        public string CleanName
        {
            get
            {
                // Trims the name, then strips any run of leading + or - signs and spaces. For
                // example, " + -Bacon" becomes "+ -Bacon", then "-Bacon", then "Bacon".
                string clean = Name?.Trim() ?? "";
                while (clean.StartsWith("+") || clean.StartsWith("-"))
                    clean = clean.Substring(1).Trim();
                return clean;
            }
        }

        public string DisplayName
        {
            get
            {
                // Re-prefixes the cleaned name from IsAdded, so the shown sign always follows the
                // flag rather than any sign typed into the name.
                var clean = CleanName.TrimStart(' ', '+', '-');
                return IsAdded ? $"+ {clean}" : $"- {clean}";
            }
        }

        private bool _isAdded;

        public bool IsAdded
        {
            get { return _isAdded; }
            set
            {
                // Toggling IsAdded changes the sign, the signed price and the line total, so all
                // of those are announced together. A parent OrderLineCopy that has hooked this
                // modifier then recomputes its own totals.
                if (_isAdded != value)
                {
                    _isAdded = value;
                    OnPropertyChanged("IsAdded");
                    OnPropertyChanged(nameof(CleanName));
                    OnPropertyChanged(nameof(DisplayName));
                    OnPropertyChanged(nameof(SignedPrice));
                    OnPropertyChanged(nameof(LineTotal));
                    OnPropertyChanged(nameof(PriceFormatted));
                    OnPropertyChanged(nameof(LineTotalFormatted));
                }
            }
        }

        private decimal _price;

        public decimal Price
        {
            get { return _price; }
            set
            {
                if (_price != value)
                {
                    _price = value;
                    OnPropertyChanged("Price");
                    OnPropertyChanged(nameof(SignedPrice));
                    OnPropertyChanged(nameof(PriceText));
                    OnPropertyChanged(nameof(LineTotal));
                    OnPropertyChanged(nameof(PriceFormatted));
                    OnPropertyChanged(nameof(LineTotalFormatted));
                }
            }
        }

        /// <summary>
        /// Shows the price in parentheses only when it is positive. For example, 7.5 becomes
        /// "(7.50)", and 0 gives an empty string.
        /// </summary>
        public string PriceText => Price > 0 ? $"({Price:0.00})" : "";

        /// <summary>
        /// Negative for a removed modifier. For example, a price of 5 gives -5 when IsAdded is
        /// false.
        /// </summary>
        public decimal SignedPrice => IsAdded ? Price : -Price;

        public string PriceFormatted => FormatDecimal(Price);
        public string LineTotalFormatted => FormatDecimal(LineTotal);

        public string FormatDecimal(decimal value)
        {
            // Whole numbers drop their decimals and others get two places, so 12.00 becomes "12"
            // and 12.5 becomes "12.50". Both formats follow the current culture's decimal
            // separator.
            return value % 1 == 0 ? value.ToString("0") : value.ToString("0.00");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }


        private bool isComment;

        public bool IsComment
        {
            get { return isComment; }
            set { isComment = value; OnPropertyChanged("IsComment"); }
        }

        public OrderItemModifierCopy Clone()
        {
            // Field-by-field copy into a new instance. The copy has no PropertyChanged subscribers
            // and is not attached to any order line's Modifiers collection.
            return new OrderItemModifierCopy
            {
                TaxId = this.TaxId,
                UnitId = this.UnitId,
                ItemNumber = this.ItemNumber,
                TaxPercent = this.TaxPercent,
                GroupId = this.GroupId,

                Quantity = this.Quantity,
                Id = this.Id,
                ItemId = this.ItemId,
                Name = this.Name,
                IsAdded = this.IsAdded,
                Price = this.Price,
                IsComment = this.IsComment
            };
        }

    }

    // Hjälpklasser (kan finnas separat i din lösning)
    internal class MenuLevelCopy
    {
        public int ParentId { get; set; }
        public int NodeId { get; set; }
        public string PathTitle { get; set; }
        /// <summary>
        /// Initialized empty so that a new level can be filled without a null check, unless a
        /// caller assigns null.
        /// </summary>
        public List<MenuNodeVmCopy> Items { get; set; } = new List<MenuNodeVmCopy>();
    }

    public class MenuNodeDtoCopy
    {
        public int Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// The same default icon name that MenuNodeVmCopy uses, so a node built from this DTO keeps
        /// the icon when none is given.
        /// </summary>
        public string IconKind { get; set; } = "SilverwareForkKnife";
    }
}
