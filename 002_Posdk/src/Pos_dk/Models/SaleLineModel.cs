/*
 * Holds one sale or order line that screens bind to, filled either from a catalogue item or from
 * another line, with prices, tax, offer and age-limit data, raising PropertyChanged so bound views
 * refresh. Most properties wrap a backing field and notify only on a real change, while some
 * setters also announce the computed properties that read them, as Quantity does for the totals
 * and LineSummary. Selected extras live in Modifiers; the totals and summary text are recalculated
 * on every read from PriceWithTax, Quantity and the modifiers, and OnModifiersChanged re-announces
 * all of them at once. Clone, CloneOld and the copy constructor each copy a different subset of
 * fields.
 */
using Pos_dk.Helper;
using Pos_dk.View.HelperView.Restaurant;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Pos_dk.Models
{
    /// <summary>
    /// Every notice goes through RaisePropertyChanged, which does nothing until a listener
    /// subscribes, so setters run during construction or cloning raise nothing anyone sees.
    /// </summary>
    public class SaleLineModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Leaves every field at its default: Quantity 0, PriceAsIs null, GroupId 0 (so
        /// Line2Visibility is Visible), and empty ParentIds and Modifiers; CloneOld and Clone start
        /// from this and then set fields in initializers.
        /// </summary>
        public SaleLineModel() { Modifiers.CollectionChanged += Modifiers_CollectionChanged; }

        /// <summary>
        /// Settable, so callers may swap the list; Clone gives the copy its own list, so later
        /// edits to one line's parents never show in the other.
        /// </summary>
        public List<int> ParentIds { get; set; } = new List<int>();

        // Modifier selections
        public ObservableCollection<OrderItemModifierCopy> Modifiers { get; } = new ObservableCollection<OrderItemModifierCopy>();
        /// <summary>
        /// Builds a fresh line from a catalogue item: text fields such as the special prices and
        /// VolumeLiter become decimals via TryParse.ReturnDecimalFromText, a null Price becomes an
        /// empty string and a missing Weight becomes 0. The line always starts as a normal included
        /// item, neither comment nor offer; Id, PriceWithTax, the stored totals and the modifiers
        /// are not set here.
        /// </summary>
        public SaleLineModel(ItemModel spVarelager) : this()
        {
            Quantity = spVarelager.Quantity;
            IsComment = false;
            IsOffer = false;
            IsItemIncluded = true;
            TaxPercent = spVarelager.TaxPercent;
            UnitId = spVarelager.UnitId;
            // Goes through the PriceAsIs setter, so TryParse.AcceptDecimalWithNigativValue
            // receives the current text, still null at this point, together with the new text.
            PriceAsIs = spVarelager.Price ?? "";
            SpecialPrice1 = TryParse.ReturnDecimalFromText(spVarelager.SpecialPrice1);
            SpecialPrice2 = TryParse.ReturnDecimalFromText(spVarelager.SpecialPrice2);
            SpecialPrice3 = TryParse.ReturnDecimalFromText(spVarelager.SpecialPrice3);
            SpecialPrice4 = TryParse.ReturnDecimalFromText(spVarelager.SpecialPrice4);
            SpecialPrice5 = TryParse.ReturnDecimalFromText(spVarelager.SpecialPrice5);
            SpecialPrice6 = TryParse.ReturnDecimalFromText(spVarelager.SpecialPrice6);
            SpecialPrice7 = TryParse.ReturnDecimalFromText(spVarelager.SpecialPrice7);
            SpecialPrice8 = TryParse.ReturnDecimalFromText(spVarelager.SpecialPrice8);
            SpecialPrice9 = TryParse.ReturnDecimalFromText(spVarelager.SpecialPrice9);
            SpecialPrice10 = TryParse.ReturnDecimalFromText(spVarelager.SpecialPrice10);
            ItemId = spVarelager.Id;
            ItemNumber = spVarelager.ItemNumber;
            Barcode = spVarelager.Stregkode;
            Modelnr = spVarelager.Modelnr;
            Description = spVarelager.DescriptionOrModelNo;
            // GetValueOrDefault turns a null weight into 0.
            Weight = spVarelager.Weight.GetValueOrDefault();
            Volume = TryParse.ReturnDecimalFromText(spVarelager.VolumeLiter);
            UnitName = spVarelager.UnitName;
            Producent = spVarelager.Producent;
            OfferId = spVarelager.OfferId;
            TaxId = spVarelager.TaxId;
            Kommentar = spVarelager.Kommontar;
            GroupId = spVarelager.GroupId;
            // Written to the fields directly, so the GroupMiniAge setter and its IsAgeRestricted
            // notice are skipped; IsAgeRestricted still sees the new value because it is computed
            // on each read.
            groupMiniAge = spVarelager.GroupMiniAge;
            groupMiniAgeColor = spVarelager.GroupMiniAgeColor;
        }

        /// <summary>
        /// Starts a new line from another line's item data and quantity. The three flags are reset
        /// to a normal included item rather than copied, while Id, BordeId, PriceWithTax, the
        /// stored totals, Comment, ParentIds and Modifiers keep their defaults; Clone is the method
        /// that carries extras and flags over.
        /// </summary>
        public SaleLineModel(SaleLineModel item) : this()
        {
            Quantity = item.Quantity;
            IsComment = false;
            IsOffer = false;
            IsItemIncluded = true;
            TaxPercent = item.TaxPercent;
            PriceAsIs = string.Format("{0:0.00}", item.PriceAsIs);
            SpecialPrice1 = item.SpecialPrice1;
            SpecialPrice2 = item.SpecialPrice2;
            SpecialPrice3 = item.SpecialPrice3;
            SpecialPrice4 = item.SpecialPrice4;
            SpecialPrice5 = item.SpecialPrice5;
            SpecialPrice6 = item.SpecialPrice6;
            SpecialPrice7 = item.SpecialPrice7;
            SpecialPrice8 = item.SpecialPrice8;
            SpecialPrice9 = item.SpecialPrice9;
            SpecialPrice10 = item.SpecialPrice10;
            ItemId = item.ItemId;
            ItemNumber = item.ItemNumber;
            Barcode = item.Barcode;
            Modelnr = item.Modelnr;
            Description = item.Description;
            Weight = item.Weight;
            Volume = item.Volume;
            UnitName = item.UnitName;
            Producent = item.Producent;
            OfferId = item.OfferId;
            TaxId = item.TaxId;
            Kommentar = item.Kommentar;
            UnitId = item.UnitId;
            GroupId = item.GroupId;
            HeaderId = item.HeaderId;
            // The age goes through its setter, while the color is written to the field directly.
            GroupMiniAge = item.GroupMiniAge;
            groupMiniAgeColor = item.GroupMiniAgeColor;
        }

        private int groupId;
        /// <summary>
        /// Also announces Line2Visibility, which is derived only from this value.
        /// </summary>
        public int GroupId
        {
            get => groupId;
            set
            {
                if (groupId != value)
                {
                    groupId = value;
                    RaisePropertyChanged(nameof(GroupId));
                    RaisePropertyChanged(nameof(Line2Visibility));
                }
            }
        }

        private bool isCompleted;
        public bool IsCompleted
        {
            get { return isCompleted; }
            set
            {
                if (this.IsCompleted != value)
                {
                    isCompleted = value;
                    RaisePropertyChanged(nameof(IsCompleted));
                }
            }
        }

        private int _BordeId;
        public int BordeId
        {
            get { return _BordeId; }
            set
            {
                if (_BordeId != value)
                {
                    _BordeId = value;
                    RaisePropertyChanged("BordeId");
                }
            }
        }

        private int _HeaderId;
        public int HeaderId
        {
            get { return _HeaderId; }
            set
            {
                if (_HeaderId != value)
                {
                    _HeaderId = value;
                    RaisePropertyChanged("HeaderId");
                }
            }
        }

        /// <summary>
        /// The sale a line touched in the sale view belongs to, as that view sets it; apart from
        /// HeaderId, which links the line to a saved header.
        /// </summary>
        private int _SaleHeaderId;
        public int SaleHeaderId
        {
            get { return _SaleHeaderId; }
            set
            {
                if (_SaleHeaderId != value)
                {
                    _SaleHeaderId = value;
                    RaisePropertyChanged("SaleHeaderId");
                }
            }
        }

        private int _Id;
        public int Id
        {
            get { return _Id; }
            set
            {
                if (_Id != value)
                {
                    _Id = value;
                    RaisePropertyChanged("Id");
                }
            }
        }

        private int itemNumber;
        public int ItemNumber
        {
            get { return itemNumber; }
            set
            {
                if (itemNumber != value)
                {
                    itemNumber = value;
                    RaisePropertyChanged("ItemNumber");
                }
            }
        }

        private string barcode;
        public string Barcode
        {
            get { return barcode; }
            set
            {
                if (barcode != value)
                {
                    barcode = value;
                    RaisePropertyChanged("Barcode");
                }
            }
        }

        private string _Modelnr;
        public string Modelnr
        {
            get { return _Modelnr; }
            set
            {
                if (_Modelnr != value)
                {
                    _Modelnr = value;
                    RaisePropertyChanged("Modelnr");
                }
            }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set
            {
                if (description != value)
                {
                    description = value;
                    RaisePropertyChanged("Description");
                    RaisePropertyChanged(nameof(LineSummary));
                }
            }
        }

        private int quantity;
        /// <summary>
        /// Also announces BaseTotal, ModifiersTotal, Total and LineSummary, which are computed on
        /// read, so bound totals refresh; UnitTotal is per unit and is not announced here.
        /// </summary>
        public int Quantity
        {
            get { return quantity; }
            set
            {
                if (quantity != value)
                {
                    quantity = value;
                    RaisePropertyChanged("Quantity");
                    RaisePropertyChanged(nameof(BaseTotal));
                    RaisePropertyChanged(nameof(ModifiersTotal));
                    RaisePropertyChanged(nameof(Total));
                    RaisePropertyChanged(nameof(LineSummary));
                }
            }
        }

        private int _UnitQuantity;
        public int UnitQuantity
        {
            get { return _UnitQuantity; }
            set
            {
                if (_UnitQuantity != value)
                {
                    _UnitQuantity = value;
                    RaisePropertyChanged("UnitQuantity");
                }
            }
        }

        private string _PriceAsIs;
        /// <summary>
        /// Holds the price as text. The setter hands both the current and the new text to
        /// TryParse.AcceptDecimalWithNigativValue and stores whatever it returns, then raises
        /// PriceAsIs every time, even when the stored text stays the same.
        /// </summary>
        public string PriceAsIs
        {
            get { return _PriceAsIs; }
            set
            {
                _PriceAsIs = TryParse.AcceptDecimalWithNigativValue(_PriceAsIs, value);
                RaisePropertyChanged("PriceAsIs");
            }
        }

        /// <summary>
        /// Parses PriceAsIs with TryParse.ReturnDecimalFromText on every read; the empty setter
        /// discards any assigned value, so this always follows the text.
        /// </summary>
        public decimal DecimalPriceAsIs
        {
            get
            {
                return TryParse.ReturnDecimalFromText(PriceAsIs);
            }
            set { }
        }

        private decimal _TotalPriceWithTax;
        /// <summary>
        /// Stored, not computed: nothing in this class recalculates it when Quantity, PriceWithTax
        /// or the modifiers change, and it is separate from the computed Total.
        /// </summary>
        public decimal TotalPriceWithTax
        {
            get { return _TotalPriceWithTax; }
            set
            {
                if (_TotalPriceWithTax != value)
                {
                    _TotalPriceWithTax = value;
                    RaisePropertyChanged("TotalPriceWithTax");
                }
            }
        }

        private decimal _TotalPriceAsIs;
        /// <summary>
        /// Also stored rather than computed; both CloneOld and Clone copy it.
        /// </summary>
        public decimal TotalPriceAsIs
        {
            get { return _TotalPriceAsIs; }
            set
            {
                if (_TotalPriceAsIs != value)
                {
                    _TotalPriceAsIs = value;
                    RaisePropertyChanged("TotalPriceAsIs");
                }
            }
        }

        private decimal _PriceWithTax;
        /// <summary>
        /// Unit price read by BaseTotal, UnitTotal, Total and LineSummary; neither constructor sets
        /// it, so a new line starts at 0 here.
        /// </summary>
        public decimal PriceWithTax
        {
            get { return _PriceWithTax; }
            set
            {
                if (_PriceWithTax != value)
                {
                    _PriceWithTax = value;
                    RaisePropertyChanged("PriceWithTax");
                    RaisePropertyChanged(nameof(BaseTotal));
                    RaisePropertyChanged(nameof(UnitTotal));
                    RaisePropertyChanged(nameof(Total));
                    RaisePropertyChanged(nameof(LineSummary));
                }
            }
        }

        private decimal vatValue;
        /// <summary>
        /// Stored value that nothing in this class derives from TaxPercent; Clone leaves it at 0.
        /// </summary>
        public decimal VatValue
        {
            get { return vatValue; }
            set
            {
                if (vatValue != value)
                {
                    vatValue = value;
                    RaisePropertyChanged("VatValue");
                }
            }
        }

        private string _Udsalgspris;
        public string Udsalgspris
        {
            get { return _Udsalgspris; }
            set
            {
                if (_Udsalgspris != value)
                {
                    _Udsalgspris = value;
                    RaisePropertyChanged("Udsalgspris");
                }
            }
        }

        private decimal _Indkøbspris;
        public decimal Indkøbspris
        {
            get { return _Indkøbspris; }
            set
            {
                if (_Indkøbspris != value)
                {
                    _Indkøbspris = value;
                    RaisePropertyChanged("Indkøbspris");
                }
            }
        }

        private decimal _Tilbud;
        public decimal Tilbud
        {
            get { return _Tilbud; }
            set
            {
                if (_Tilbud != value)
                {
                    _Tilbud = value;
                    RaisePropertyChanged("Tilbud");
                }
            }
        }

        private string _Totalpris;
        public string Totalpris
        {
            get { return _Totalpris; }
            set
            {
                if (_Totalpris != value)
                {
                    _Totalpris = value;
                    RaisePropertyChanged("Totalpris");
                }
            }
        }

        private int _TilbudMinimumAntal;
        public int TilbudMinimumAntal
        {
            get { return _TilbudMinimumAntal; }
            set
            {
                if (_TilbudMinimumAntal != value)
                {
                    _TilbudMinimumAntal = value;
                    RaisePropertyChanged("TilbudMinimumAntal");
                }
            }
        }

        private DateTime _TilbudStartDato;
        public DateTime TilbudStartDato
        {
            get { return _TilbudStartDato; }
            set
            {
                if (_TilbudStartDato != value)
                {
                    _TilbudStartDato = value;
                    RaisePropertyChanged("TilbudStartDato");
                }
            }
        }

        private DateTime _TilbudSlutDato;
        public DateTime TilbudSlutDato
        {
            get { return _TilbudSlutDato; }
            set
            {
                if (_TilbudSlutDato != value)
                {
                    _TilbudSlutDato = value;
                    RaisePropertyChanged("TilbudSlutDato");
                }
            }
        }

        private int itemId;
        public int ItemId
        {
            get { return itemId; }
            set
            {
                if (itemId != value)
                {
                    itemId = value;
                    RaisePropertyChanged("ItemId");
                }
            }
        }

        private int _OfferId;
        public int OfferId
        {
            get { return _OfferId; }
            set
            {
                if (_OfferId != value)
                {
                    _OfferId = value;
                    RaisePropertyChanged("OfferId");
                }
            }
        }

        private bool _IsItemIncluded;
        public bool IsItemIncluded
        {
            get { return _IsItemIncluded; }
            set
            {
                if (_IsItemIncluded != value)
                {
                    _IsItemIncluded = value;
                    RaisePropertyChanged("IsItemIncluded");
                }
            }
        }

        private bool _IsOffer;
        public bool IsOffer
        {
            get { return _IsOffer; }
            set
            {
                if (_IsOffer != value)
                {
                    _IsOffer = value;
                    RaisePropertyChanged("IsOffer");
                }
            }
        }

        private bool _IsComment;
        public bool IsComment
        {
            get { return _IsComment; }
            set
            {
                if (_IsComment != value)
                {
                    _IsComment = value;
                    RaisePropertyChanged("IsComment");
                }
            }
        }

        private string _Varegruppe;
        public string Varegruppe
        {
            get { return _Varegruppe; }
            set
            {
                if (_Varegruppe != value)
                {
                    _Varegruppe = value;
                    RaisePropertyChanged("Varegruppe");
                }
            }
        }

        private int weight;
        public int Weight
        {
            get { return weight; }
            set
            {
                if (weight != value)
                {
                    weight = value;
                    RaisePropertyChanged("Weight");
                }
            }
        }

        private decimal volume;
        public decimal Volume
        {
            get { return volume; }
            set
            {
                if (volume != value)
                {
                    volume = value;
                    RaisePropertyChanged("Volume");
                }
            }
        }

        private string _Kommentar;
        public string Kommentar
        {
            get { return _Kommentar; }
            set
            {
                if (_Kommentar != value)
                {
                    _Kommentar = value;
                    RaisePropertyChanged("Kommentar");
                }
            }
        }

        private string unitName;
        public string UnitName
        {
            get { return unitName; }
            set
            {
                if (unitName != value)
                {
                    unitName = value;
                    RaisePropertyChanged("UnitName");
                }
            }
        }

        private string _Producent;
        public string Producent
        {
            get { return _Producent; }
            set
            {
                if (_Producent != value)
                {
                    _Producent = value;
                    RaisePropertyChanged("Producent");
                }
            }
        }

        private string _Beskrivelse2;
        public string Beskrivelse2
        {
            get { return _Beskrivelse2; }
            set
            {
                if (_Beskrivelse2 != value)
                {
                    _Beskrivelse2 = value;
                    RaisePropertyChanged("Beskrivelse2");
                }
            }
        }

        private int _TaxId;
        public int TaxId
        {
            get { return _TaxId; }
            set
            {
                if (_TaxId != value)
                {
                    _TaxId = value;
                    RaisePropertyChanged("TaxId");
                }
            }
        }

        private decimal _SpecialPrice1;
        public decimal SpecialPrice1
        {
            get { return _SpecialPrice1; }
            set
            {
                if (_SpecialPrice1 != value)
                {
                    _SpecialPrice1 = value;
                    RaisePropertyChanged("SpecialPrice1");
                }
            }
        }

        private decimal _SpecialPrice2;
        public decimal SpecialPrice2
        {
            get { return _SpecialPrice2; }
            set
            {
                if (_SpecialPrice2 != value)
                {
                    _SpecialPrice2 = value;
                    RaisePropertyChanged("SpecialPrice2");
                }
            }
        }

        private decimal _SpecialPrice3;
        public decimal SpecialPrice3
        {
            get { return _SpecialPrice3; }
            set
            {
                if (_SpecialPrice3 != value)
                {
                    _SpecialPrice3 = value;
                    RaisePropertyChanged("SpecialPrice3");
                }
            }
        }

        private decimal _SpecialPrice4;
        public decimal SpecialPrice4
        {
            get { return _SpecialPrice4; }
            set
            {
                if (_SpecialPrice4 != value)
                {
                    _SpecialPrice4 = value;
                    RaisePropertyChanged("SpecialPrice4");
                }
            }
        }

        private decimal _SpecialPrice5;
        public decimal SpecialPrice5
        {
            get { return _SpecialPrice5; }
            set
            {
                if (_SpecialPrice5 != value)
                {
                    _SpecialPrice5 = value;
                    RaisePropertyChanged("SpecialPrice5");
                }
            }
        }

        private decimal _SpecialPrice6;
        public decimal SpecialPrice6
        {
            get { return _SpecialPrice6; }
            set
            {
                if (_SpecialPrice6 != value)
                {
                    _SpecialPrice6 = value;
                    RaisePropertyChanged("SpecialPrice6");
                }
            }
        }

        private decimal _SpecialPrice7;
        public decimal SpecialPrice7
        {
            get { return _SpecialPrice7; }
            set
            {
                if (_SpecialPrice7 != value)
                {
                    _SpecialPrice7 = value;
                    RaisePropertyChanged("SpecialPrice7");
                }
            }
        }

        private decimal _SpecialPrice8;
        public decimal SpecialPrice8
        {
            get { return _SpecialPrice8; }
            set
            {
                if (_SpecialPrice8 != value)
                {
                    _SpecialPrice8 = value;
                    RaisePropertyChanged("SpecialPrice8");
                }
            }
        }

        private decimal _SpecialPrice9;
        public decimal SpecialPrice9
        {
            get { return _SpecialPrice9; }
            set
            {
                if (_SpecialPrice9 != value)
                {
                    _SpecialPrice9 = value;
                    RaisePropertyChanged("SpecialPrice9");
                }
            }
        }

        private decimal _SpecialPrice10;
        public decimal SpecialPrice10
        {
            get { return _SpecialPrice10; }
            set
            {
                if (_SpecialPrice10 != value)
                {
                    _SpecialPrice10 = value;
                    RaisePropertyChanged("SpecialPrice10");
                }
            }
        }

        private decimal _Procent;
        /// <summary>
        /// Backed by _Procent; both constructors copy it from their source, and Clone copies it
        /// too.
        /// </summary>
        public decimal TaxPercent
        {
            get { return _Procent; }
            set
            {
                if (_Procent != value)
                {
                    _Procent = value;
                    RaisePropertyChanged("TaxPercent");
                }
            }
        }

        private decimal _TotalTaxValue;
        /// <summary>
        /// Unlike most setters here, this one raises TotalTaxValue on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        public decimal TotalTaxValue
        {
            get { return _TotalTaxValue; }
            set
            {
                _TotalTaxValue = value;
                RaisePropertyChanged("TotalTaxValue");
            }
        }

        private bool _IsChanged;
        public bool IsChanged
        {
            get { return _IsChanged; }
            set
            {
                if (_IsChanged != value)
                {
                    _IsChanged = value;
                    RaisePropertyChanged("IsChanged");
                }
            }
        }

        private bool _IsPrinted;
        public bool IsPrinted
        {
            get { return _IsPrinted; }
            set
            {
                if (_IsPrinted != value)
                {
                    _IsPrinted = value;
                    RaisePropertyChanged("IsPrinted");
                }
            }
        }

        private int _UnitId;
        public int UnitId
        {
            get { return _UnitId; }
            set
            {
                if (_UnitId != value)
                {
                    _UnitId = value;
                    RaisePropertyChanged("UnitId");
                }
            }
        }

        private int _VarenrStegkodeModelnr;
        public int VarenrStegkodeModelnr
        {
            get { return _VarenrStegkodeModelnr; }
            set
            {
                if (_VarenrStegkodeModelnr != value)
                {
                    _VarenrStegkodeModelnr = value;
                    RaisePropertyChanged("VarenrStegkodeModelnr");
                }
            }
        }

        private string varenrStegkodeModelnrValue;
        public string VarenrStegkodeModelnrValue
        {
            get { return varenrStegkodeModelnrValue; }
            set
            {
                if (varenrStegkodeModelnrValue != value)
                {
                    varenrStegkodeModelnrValue = value;
                    RaisePropertyChanged("VarenrStegkodeModelnrValue");
                }
            }
        }

        private string comment;
        public string Comment
        {
            get { return comment; }
            set
            {
                if (comment != value)
                {
                    comment = value;
                    RaisePropertyChanged("Comment");
                }
            }
        }

        private bool _IsItemReturned;
        public bool IsItemReturned
        {
            get { return _IsItemReturned; }
            set
            {
                if (_IsItemReturned != value)
                {
                    _IsItemReturned = value;
                    RaisePropertyChanged("IsItemReturned");
                }
            }
        }

        private int creditQuantity;
        public int CreditQuantity
        {
            get { return creditQuantity; }
            set
            {
                if (creditQuantity != value)
                {
                    creditQuantity = value;
                    RaisePropertyChanged("CreditQuantity");
                }
            }
        }

        private bool canCredit;
        public bool CanCredit
        {
            get { return canCredit; }
            set
            {
                if (canCredit != value)
                {
                    canCredit = value;
                    RaisePropertyChanged("CanCredit");
                }
            }
        }

        private string _location;
        public string Location
        {
            get { return _location; }
            set
            {
                if (_location != value)
                {
                    _location = value;
                    RaisePropertyChanged("Location");
                }
            }
        }

        /// <summary>
        /// True only when GroupMiniAge is above zero, so 0 or a negative age means no limit;
        /// computed on read and announced by the GroupMiniAge setter.
        /// </summary>
        public bool IsAgeRestricted
        {
            get { return GroupMiniAge > 0; }
        }

        private string groupMiniAgeColor;
        /// <summary>
        /// Raises on every assignment, with no equality check.
        /// </summary>
        public string GroupMiniAgeColor
        {
            get { return groupMiniAgeColor; }
            set
            {
                groupMiniAgeColor = value;
                RaisePropertyChanged(nameof(GroupMiniAgeColor));
            }
        }
        private int groupMiniAge;
        /// <summary>
        /// Raises its own name and IsAgeRestricted on every assignment, so anything bound to
        /// IsAgeRestricted follows the age.
        /// </summary>
        public int GroupMiniAge
        {
            get { return groupMiniAge; }
            set
            {
                groupMiniAge = value;
                RaisePropertyChanged(nameof(GroupMiniAge));
                RaisePropertyChanged(nameof(IsAgeRestricted));
            }
        }

        /// <summary>
        /// Plain auto-property: assigning it raises no PropertyChanged, and neither constructor nor
        /// Clone sets it.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Visible for any GroupId of 0 or more and Collapsed for negative ones; since groupId
        /// starts at 0 a new line shows it by default, while GroupId -1 gives Collapsed.
        /// </summary>
        public Visibility Line2Visibility => GroupId > -1 ? Visibility.Visible : Visibility.Collapsed;

        private string _subtitle;
        /// <summary>
        /// Raises on every assignment and also announces LineSummary.
        /// </summary>
        public string Subtitle
        {
            get => _subtitle;
            set
            {
                _subtitle = value;
                RaisePropertyChanged(nameof(Subtitle));
                RaisePropertyChanged(nameof(LineSummary));
            }
        }

        // Computed totals
        public decimal BaseTotal => PriceWithTax * Quantity;
        /// <summary>
        /// Sums Price over modifiers with IsAdded set; unticked modifiers add nothing and an empty
        /// collection gives 0.
        /// </summary>
        public decimal ModifiersUnitTotal => Modifiers.Where(x => x.IsAdded).Sum(x => x.Price);
        /// <summary>
        /// Sums each added modifier's LineTotal rather than its Price and does not multiply by
        /// Quantity here.
        /// </summary>
        public decimal ModifiersTotal => Modifiers.Where(x => x.IsAdded).Sum(x => x.LineTotal);
        /// <summary>
        /// One unit including its added extras: PriceWithTax 40 with added modifiers priced 5 and 3
        /// gives 48.
        /// </summary>
        public decimal UnitTotal => PriceWithTax + ModifiersUnitTotal;
        /// <summary>
        /// Multiplies the per-unit figure by Quantity, so the numbers above with Quantity 2 give
        /// 96, and Quantity 0 gives 0.
        /// </summary>
        public decimal Total => UnitTotal * Quantity;

        private bool _isExpanded;
        /// <summary>
        /// Returns early on an unchanged value, so no redundant notice is raised; IsTargeted
        /// follows the same rule.
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (_isExpanded == value)
                    return;
                _isExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// True as soon as Modifiers holds any entry, whether or not it is added; Modifiers is
        /// created with the object and cannot be replaced, so the null fallback is never reached.
        /// </summary>
        public bool HasSelectedExtras => Modifiers?.Any() ?? false;

        /// <summary>
        /// Lists every modifier, added or not, separated by commas. Names are trimmed and a null
        /// name becomes empty; a "+ " or "- " prefix from IsAdded is added unless the name already
        /// starts with + or -, and the price follows in brackets only when above zero, in the
        /// current culture. Example: added "Cheese" at 5 and not added "Onion" at 0 give "+ Cheese
        /// (5.00), - Onion".
        /// </summary>
        public string ExtrasSummary => string.Join(", ", Modifiers.Select(x =>
        {
            string name = x.Name?.Trim() ?? "";
            string prefix = name.StartsWith("+") || name.StartsWith("-") ? "" : (x.IsAdded ? "+ " : "- ");
            if (x.Price > 0)
                return $"{prefix}{name} ({x.Price:0.00})";
            return $"{prefix}{name}";
        }));

        /// <summary>
        /// Builds display text from Quantity times PriceWithTax, an Extras part and a Total that
        /// adds ModifiersTotal to that base. Example: Quantity 2, PriceWithTax 30 and
        /// ModifiersTotal 10 give "Base: 60.00  •  Extras: 10.00  •  Total: 70.00".
        /// </summary>
        public string LineSummary
        {
            get
            {
                string baseLine = $"Base: {Quantity * PriceWithTax:0.00}";
                // A zero or negative extras total leaves the Extras part out, yet it is still
                // added into Total below.
                if (ModifiersTotal > 0)
                    baseLine += $"  •  Extras: {ModifiersTotal:0.00}";
                baseLine += $"  •  Total: {ModifiersTotal + (Quantity * PriceWithTax):0.00}";
                return baseLine;
            }
        }

        private bool _isTargeted;
        public bool IsTargeted
        {
            get => _isTargeted;
            set
            {
                if (_isTargeted == value)
                    return;
                _isTargeted = value;
                RaisePropertyChanged(nameof(IsTargeted));
            }
        }

        /// <summary>
        /// Subscribes Modifier_PropertyChanged to every added modifier and unsubscribes it from
        /// every removed one, so a removed modifier stops driving this line's totals, then
        /// refreshes all derived values for the collection change itself.
        /// </summary>
        private void Modifiers_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // NewItems and OldItems are null for change kinds that carry no such items, hence both
            // checks.
            if (e.NewItems != null)
            {
                // The cast holds because the collection is typed to OrderItemModifierCopy.
                foreach (OrderItemModifierCopy item in e.NewItems)
                    item.PropertyChanged += Modifier_PropertyChanged;
            }
            if (e.OldItems != null)
            {
                foreach (OrderItemModifierCopy item in e.OldItems)
                    item.PropertyChanged -= Modifier_PropertyChanged;
            }
            // Runs for every collection change, including ones that carry neither new nor old
            // items.
            OnModifiersChanged();
        }

        /// <summary>
        /// Any property change on a subscribed modifier, whatever its name, triggers a full refresh
        /// of the derived values.
        /// </summary>
        private void Modifier_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnModifiersChanged();
        }

        /// <summary>
        /// Announces every value derived from Modifiers, from the totals and summary text to
        /// ModifiersVisibility; public, so code that edits modifiers can call it to refresh bound
        /// views in one step.
        /// </summary>
        public void OnModifiersChanged()
        {
            RaisePropertyChanged(nameof(Modifiers));
            RaisePropertyChanged(nameof(HasSelectedExtras));
            RaisePropertyChanged(nameof(ExtrasSummary));
            RaisePropertyChanged(nameof(ModifiersUnitTotal));
            RaisePropertyChanged(nameof(ModifiersTotal));
            RaisePropertyChanged(nameof(UnitTotal));
            RaisePropertyChanged(nameof(Total));
            RaisePropertyChanged(nameof(LineSummary));
            RaisePropertyChanged(nameof(ModifiersVisibility));
        }

        /// <summary>
        /// Visible whenever Modifiers has any entry, even when none is added, matching
        /// HasSelectedExtras.
        /// </summary>
        public Visibility ModifiersVisibility => Modifiers.Any() ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Makes a minimal copy holding only Id, the item id, Quantity and TotalPriceAsIs; prices,
        /// flags and modifiers keep their defaults. The item id is written to the field directly,
        /// so no ItemId notice is raised, though the new object has no listeners yet anyway.
        /// </summary>
        public SaleLineModel CloneOld()
        {
            return new SaleLineModel
            {
                Id = this.Id,
                itemId = this.itemId,
                Quantity = this.Quantity,
                TotalPriceAsIs = this.TotalPriceAsIs
            };
        }

        /// <summary>
        /// Copies the stored state through the setters into an object made by the parameterless
        /// constructor, which has no listeners yet, so those setters raise nothing anyone sees.
        /// Fields not listed, such as TotalPriceWithTax, VatValue, Location, Created and the
        /// age-limit fields, keep their defaults in the copy.
        /// </summary>
        public SaleLineModel Clone()
        {
            SaleLineModel clone = new SaleLineModel
            {
                // Header
                BordeId = this.BordeId,
                HeaderId = this.HeaderId,
                Id = this.Id,

                // Item refs
                ItemNumber = this.ItemNumber,
                Barcode = this.Barcode,
                Modelnr = this.Modelnr,
                Description = this.Description,

                // Quantities
                Quantity = this.Quantity,
                UnitQuantity = this.UnitQuantity,

                // Prices
                PriceAsIs = this.PriceAsIs,
                PriceWithTax = this.PriceWithTax,
                TotalPriceAsIs = this.TotalPriceAsIs,
                Udsalgspris = this.Udsalgspris,
                Indkøbspris = this.Indkøbspris,
                Tilbud = this.Tilbud,
                Totalpris = this.Totalpris,

                // Offer details
                TilbudMinimumAntal = this.TilbudMinimumAntal,
                TilbudStartDato = this.TilbudStartDato,
                TilbudSlutDato = this.TilbudSlutDato,

                // Item & offer ids
                ItemId = this.ItemId,
                OfferId = this.OfferId,

                // Flags
                IsItemIncluded = this.IsItemIncluded,
                IsOffer = this.IsOffer,
                IsComment = this.IsComment,

                // Varegruppe
                Varegruppe = this.Varegruppe,

                // Physical
                Weight = this.Weight,
                Volume = this.Volume,
                Kommentar = this.Kommentar,
                UnitName = this.UnitName,
                Producent = this.Producent,
                Beskrivelse2 = this.Beskrivelse2,

                // Taxes & special prices
                TaxId = this.TaxId,
                SpecialPrice1 = this.SpecialPrice1,
                SpecialPrice2 = this.SpecialPrice2,
                SpecialPrice3 = this.SpecialPrice3,
                SpecialPrice4 = this.SpecialPrice4,
                SpecialPrice5 = this.SpecialPrice5,
                SpecialPrice6 = this.SpecialPrice6,
                SpecialPrice7 = this.SpecialPrice7,
                SpecialPrice8 = this.SpecialPrice8,
                SpecialPrice9 = this.SpecialPrice9,
                SpecialPrice10 = this.SpecialPrice10,
                TaxPercent = this.TaxPercent,
                TotalTaxValue = this.TotalTaxValue,

                // UI status
                IsChanged = this.IsChanged,
                IsPrinted = this.IsPrinted,
                UnitId = this.UnitId,
                VarenrStegkodeModelnr = this.VarenrStegkodeModelnr,
                VarenrStegkodeModelnrValue = this.VarenrStegkodeModelnrValue,
                Comment = this.Comment,
                IsItemReturned = this.IsItemReturned,
                CreditQuantity = this.CreditQuantity,
                CanCredit = this.CanCredit,
                IsCompleted = this.IsCompleted,

                // Layout & targeting
                GroupId = this.GroupId,
                Subtitle = this.Subtitle,
                IsExpanded = this.IsExpanded,
                IsTargeted = this.IsTargeted,

                // Parent links
                ParentIds = new List<int>(this.ParentIds),
            };

            // Modifiers is get-only and cannot be set in the initializer, so each modifier's Clone
            // result is added to the copy's own collection in the same order, and the two lines
            // never share the collection.
            foreach (OrderItemModifierCopy m in Modifiers)
            {
                clone.Modifiers.Add(m.Clone());
            }

            return clone;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is attached, which is the case during construction and
        /// cloning.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                // Sender is this line and the name is passed as given, so each caller's string
                // must match a property name for bindings to refresh.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
