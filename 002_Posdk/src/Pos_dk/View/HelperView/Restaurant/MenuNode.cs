/*
 * View models and data shapes for a restaurant ordering screen: menu buttons, basket lines with
 * their add and remove modifiers, a menu level and a plain menu node. Setters of properties that
 * feed computed text also raise change notifications for those computed properties, so WPF
 * bindings refresh them. OrderLine watches its Modifiers collection and each modifier in it, so
 * adding, removing or changing a modifier refreshes the line's extras and summary text.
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
    public class MenuNodeVm : INotifyPropertyChanged
    {
        /// <summary>
        /// Id through IsAutoAddItem are plain auto-properties, so changing them after binding
        /// raises no notification.
        /// </summary>
        public int Id { get; set; }
        public int GroupId { get; set; }
        public string Title { get; set; }
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        public bool IsAutoAddItem { get; set; }

        /// <summary>
        /// Starts as an empty list, so readers need no null check unless someone replaces it with
        /// null.
        /// </summary>
        public List<int> ParentIdsPath { get; set; } = new List<int>();

        private string _iconKind = "SilverwareForkKnife";
        public string IconKind
        {
            get => _iconKind;
            // Raises on every set, even when the value is unchanged.
            set { _iconKind = value; OnPropertyChanged(nameof(IconKind)); }
        }

        private Brush _buttonBrush = Brushes.DimGray;
        public Brush ButtonBrush
        {
            get => _buttonBrush;
            set { _buttonBrush = value; OnPropertyChanged(nameof(ButtonBrush)); }
        }

        public int UnitId { get; set; }

        // Shown as "x12" on the button corner.
        private int _displayQuantity = 1;
        /// <summary>
        /// Clamped to at least 1, so setting 0 or -5 stores 1, and an unchanged value raises
        /// nothing. DisplayQuantityText is raised as well because it is computed from this value.
        /// </summary>
        public int DisplayQuantity
        {
            get => _displayQuantity;
            set
            {
                // Always enforce minimum of 1
                int enforced = Math.Max(1, value);
                if (_displayQuantity == enforced) return;
                _displayQuantity = enforced;
                OnPropertyChanged(nameof(DisplayQuantity));
                OnPropertyChanged(nameof(DisplayQuantityText));
            }
        }
        public string DisplayQuantityText => $"x{DisplayQuantity}";

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every caller passes the name explicitly, so the CallerMemberName default is not relied
        /// on.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    // ── OrderLine ─────────────────────────────────────────────────────────────
    // One line in the basket / order grid.
    public class OrderLine : INotifyPropertyChanged
    {
        private int _groupId;
        private string _title;
        private string _subtitle;
        private int _quantity = 1;
        private bool _isExpanded;
        private bool _isTargeted;

        public int Id { get; set; }

        public List<int> ParentIds { get; set; } = new List<int>();

        /// <summary>
        /// Line2Visibility depends on GroupId, so it is raised here too.
        /// </summary>
        public int GroupId
        {
            get => _groupId;
            set
            {
                _groupId = value;
                OnPropertyChanged(nameof(GroupId));
                OnPropertyChanged(nameof(Line2Visibility));
            }
        }

        /// <summary>
        /// A GroupId of 0 or above shows the second line; -1 or lower collapses it.
        /// </summary>
        public Visibility Line2Visibility => GroupId > -1 ? Visibility.Visible : Visibility.Collapsed;

        public string Kommentar { get; set; }

        public string Title
        {
            get => _title;
            set { _title = value; OnPropertyChanged(nameof(Title)); OnPropertyChanged(nameof(LineSummary)); }
        }

        public string Subtitle
        {
            get => _subtitle;
            set { _subtitle = value; OnPropertyChanged(nameof(Subtitle)); OnPropertyChanged(nameof(LineSummary)); }
        }

        /// <summary>
        /// Clamped at zero, unlike DisplayQuantity's minimum of 1, so setting -3 stores 0. Total
        /// and LineSummary are raised with it because both derive from the quantity.
        /// </summary>
        public int Quantity
        {
            get => _quantity;
            set
            {
                int newVal = Math.Max(0, value);
                if (_quantity == newVal) return;
                _quantity = newVal;
                OnPropertyChanged(nameof(Quantity));
                OnPropertyChanged(nameof(Total));
                OnPropertyChanged(nameof(LineSummary));
            }
        }

        /// <summary>
        /// Plain property: changing Price raises nothing, so Total and LineSummary refresh only
        /// when another notifying property changes.
        /// </summary>
        public decimal Price { get; set; }
        /// <summary>
        /// Example: Price 12.50 and Quantity 3 give 37.50.
        /// </summary>
        public decimal Total => Price * Quantity;

        /// <summary>
        /// Getter-only, so the collection created here is the one the constructor subscribes to for
        /// the object's whole life.
        /// </summary>
        public ObservableCollection<OrderItemModifier> Modifiers { get; } = new ObservableCollection<OrderItemModifier>();

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value) return;
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public decimal UnitId { get; set; }

        public bool HasSelectedExtras => Modifiers.Any();
        /// <summary>
        /// Example: Cheese added and Onion removed give "+ Cheese, - Onion".
        /// </summary>
        public string ExtrasSummary => string.Join(", ", Modifiers.Select(x => (x.IsAdded ? "+" : "-") + " " + x.Name));
        /// <summary>
        /// Example: Quantity 2, Price 4.50 and no modifiers give "Qty: 2  •  4.50 each  •  Total:
        /// 9.00"; extras are appended only when at least one modifier exists. Numbers use the
        /// current culture.
        /// </summary>
        public string LineSummary =>
            $"Qty: {Quantity}  •  {Price:0.00} each  •  Total: {Total:0.00}" +
            (HasSelectedExtras ? "  •  " + ExtrasSummary : "");

        public bool IsTargeted
        {
            get => _isTargeted;
            set { if (_isTargeted == value) return; _isTargeted = value; OnPropertyChanged(nameof(IsTargeted)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// Raises the four names that depend on modifiers; both handlers below call it, and it is
        /// public, so outside code can call it too.
        /// </summary>
        public void OnModifiersChanged()
        {
            OnPropertyChanged(nameof(Modifiers));
            OnPropertyChanged(nameof(HasSelectedExtras));
            OnPropertyChanged(nameof(ExtrasSummary));
            OnPropertyChanged(nameof(LineSummary));
        }

        public OrderLine()
        {
            Modifiers.CollectionChanged += Modifiers_CollectionChanged;
        }

        /// <summary>
        /// Hooks each new modifier and unhooks each removed one, so a change on a modifier, such as
        /// toggling IsAdded, reaches this line through Modifier_PropertyChanged.
        /// </summary>
        private void Modifiers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (OrderItemModifier item in e.NewItems)
                    item.PropertyChanged += Modifier_PropertyChanged;
            if (e.OldItems != null)
                foreach (OrderItemModifier item in e.OldItems)
                    item.PropertyChanged -= Modifier_PropertyChanged;
            OnModifiersChanged();
        }

        private void Modifier_PropertyChanged(object sender, PropertyChangedEventArgs e) => OnModifiersChanged();
    }

    public class OrderItemModifier : INotifyPropertyChanged
    {
        /// <summary>
        /// The empty default keeps Name, and so ExtrasSummary, free of null text.
        /// </summary>
        private string _name = "";
        private bool _isAdded;

        public string Name
        {
            get => _name;
            set { _name = value; OnPropertyChanged(nameof(Name)); }
        }

        public bool IsAdded
        {
            get => _isAdded;
            // Only a real change raises, so setting the same value again does not refresh the
            // owning line.
            set { if (_isAdded == value) return; _isAdded = value; OnPropertyChanged(nameof(IsAdded)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Holds the nodes shown at one menu level, with its parent and node ids and a path title;
    /// being internal, it is visible only inside this assembly.
    /// </summary>
    internal class MenuLevel
    {
        public int ParentId { get; set; }
        public int NodeId { get; set; }
        public string PathTitle { get; set; }

        public List<MenuNodeVm> Items { get; set; } = new List<MenuNodeVm>();
    }

    public class MenuNodeDto
    {
        public int Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Same default icon as MenuNodeVm.
        /// </summary>
        public string IconKind { get; set; } = "SilverwareForkKnife";
    }
}
