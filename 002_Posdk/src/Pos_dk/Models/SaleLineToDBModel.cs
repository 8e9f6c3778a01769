/*
 * Turns an in-memory sale line, or one extra added to or removed from a dish on that line, into a
 * flat record of values ready for storage. One constructor copies a sale line almost field for
 * field. The other builds a separate line for a single extra and takes its tax, unit, print state
 * and completion state from the parent line. All properties raise PropertyChanged through one
 * shared helper, so the record can also be bound in a WPF view.
 */
using Pos_dk.Helper;
using Pos_dk.View.HelperView.Restaurant;
using System.ComponentModel;

namespace Pos_dk.Models
{
    public class SaleLineToDBModel : INotifyPropertyChanged
    {
        private int _Id;
        private int _VareID;
        private int _Antal;
        private int _OfferId;
        private int _TaxId;
        private int _UnitId;
        private decimal _PriceAsIs;
        private decimal _TotalPriceAsIs;
        private decimal _PriceWithTax;
        private decimal _TotalTaxValue;
        private decimal _Indkøbspris;
        private bool _IsPrinted;
        private string _Varenr;
        private string _Kommentar;
        private string _Beskrivelse;
        private string _Enhed;
        private bool isCompleted;

        /// <summary>
        /// Copies a sale line as it stands. Only the unit price is converted, because the source
        /// holds it as text and this record stores a decimal parsed by
        /// TryParse.ReturnDecimalFromText. The item number comes from Modelnr, the description from
        /// Description and the unit text from UnitName.
        /// </summary>
        public SaleLineToDBModel(SaleLineModel item)
        {
            _Id = item.Id;
            _VareID = item.ItemId;
            _Antal = item.Quantity;
            _OfferId = item.OfferId;
            _TaxId = item.TaxId;
            _UnitId = item.UnitId;
            _PriceAsIs = TryParse.ReturnDecimalFromText(item.PriceAsIs);
            _TotalPriceAsIs = item.TotalPriceAsIs;
            _PriceWithTax = item.PriceWithTax;
            _TotalTaxValue = item.TotalTaxValue;
            _Indkøbspris = item.Indkøbspris;
            _IsPrinted = item.IsPrinted;
            _Varenr = item.Modelnr;
            _Kommentar = item.Kommentar;
            _Beskrivelse = item.Description;
            _Enhed = item.UnitName;
            isCompleted = item.IsCompleted;
        }

        /// <summary>
        /// Builds a stand-alone line for one dish extra so it can be stored beside its parent. Tax
        /// and unit come from the parent item, so the extra is always taxed and labelled like its
        /// dish. The extra never carries an offer, a cost price or a comment.
        /// </summary>
        public SaleLineToDBModel(SaleLineModel item, OrderItemModifierCopy extra)
        {
            _Id = extra.Id;
            _VareID = extra.ItemId;
            _Antal = extra.Quantity;
            _OfferId = 0;
            _TaxId = item.TaxId;
            _UnitId = item.UnitId;

            // Strips leading spaces, plus signs and minus signs before the code adds its own sign.
            // A name already stored as "+ Cheese" still becomes "+ Cheese" and not "+ + Cheese",
            // and a null name becomes empty.
            var name = (extra.Name ?? "").TrimStart(' ', '+', '-');
            // Only added extras carry money. A removed extra keeps all four price fields at their
            // default of zero and shows up only as a description with a minus sign.
            if (extra.IsAdded)
            {
                _Beskrivelse = "+ " + name;
                _PriceAsIs = extra.Price;
                _PriceWithTax = extra.Price;
                _TotalPriceAsIs = extra.LineTotal;
                // Backs the tax out of a gross total: tax = total − total / (1 + rate / 100). With
                // a decimal rate of 25 and a line total of 125, 125 / 1.25 = 100, so the stored
                // tax is 25.
                _TotalTaxValue = extra.LineTotal - (extra.LineTotal / (1 + (item.TaxPercent / 100)));
            }
            else
            {
                _Beskrivelse = "- " + name;
            }

            _Indkøbspris = 0;
            _IsPrinted = item.IsPrinted;
            _Varenr = extra.ItemNumber.ToString() ?? "";
            _Kommentar = "";
            _Enhed = item.UnitName;
            isCompleted = item.IsCompleted;
        }

        /// <summary>
        /// From here on, most setters notify only on a real change, so assigning the same value
        /// again does not refresh bound views.
        /// </summary>
        public int Id
        {
            get => _Id;
            set
            {
                if (_Id != value)
                {
                    _Id = value;
                    RaisePropertyChanged("Id");
                }
            }
        }

        public int VareID
        {
            get => _VareID;
            set
            {
                if (_VareID != value)
                {
                    _VareID = value;
                    RaisePropertyChanged("VareID");
                }
            }
        }

        public int Antal
        {
            get => _Antal;
            set
            {
                if (_Antal != value)
                {
                    _Antal = value;
                    RaisePropertyChanged("Antal");
                }
            }
        }

        public int OfferId
        {
            get => _OfferId;
            set
            {
                if (_OfferId != value)
                {
                    _OfferId = value;
                    RaisePropertyChanged("OfferId");
                }
            }
        }

        public int TaxId
        {
            get => _TaxId;
            set
            {
                if (_TaxId != value)
                {
                    _TaxId = value;
                    RaisePropertyChanged("TaxId");
                }
            }
        }

        public int UnitId
        {
            get => _UnitId;
            set
            {
                if (_UnitId != value)
                {
                    _UnitId = value;
                    RaisePropertyChanged("UnitId");
                }
            }
        }

        /// <summary>
        /// Unlike most setters in this class, this one and the TotalTaxValue setter raise
        /// PropertyChanged even when the value is unchanged.
        /// </summary>
        public decimal PriceAsIs
        {
            get => _PriceAsIs;
            set
            {
                _PriceAsIs = value;
                RaisePropertyChanged("PriceAsIs");
            }
        }

        public decimal TotalPriceAsIs
        {
            get => _TotalPriceAsIs;
            set
            {
                if (_TotalPriceAsIs != value)
                {
                    _TotalPriceAsIs = value;
                    RaisePropertyChanged("TotalPriceAsIs");
                }
            }
        }

        public decimal PriceWithTax
        {
            get => _PriceWithTax;
            set
            {
                if (_PriceWithTax != value)
                {
                    _PriceWithTax = value;
                    RaisePropertyChanged("PriceWithTax");
                }
            }
        }

        public decimal TotalTaxValue
        {
            get => _TotalTaxValue;
            set
            {
                _TotalTaxValue = value;
                RaisePropertyChanged("TotalTaxValue");
            }
        }

        public decimal Indkøbspris
        {
            get => _Indkøbspris;
            set
            {
                if (_Indkøbspris != value)
                {
                    _Indkøbspris = value;
                    RaisePropertyChanged("Indkøbspris");
                }
            }
        }

        public bool IsPrinted
        {
            get => _IsPrinted;
            set
            {
                if (_IsPrinted != value)
                {
                    _IsPrinted = value;
                    RaisePropertyChanged("IsPrinted");
                }
            }
        }

        public string Varenr
        {
            get => _Varenr;
            set
            {
                if (_Varenr != value)
                {
                    _Varenr = value;
                    RaisePropertyChanged("Varenr");
                }
            }
        }

        public string Kommentar
        {
            get => _Kommentar;
            set
            {
                if (_Kommentar != value)
                {
                    _Kommentar = value;
                    RaisePropertyChanged("Kommentar");
                }
            }
        }

        public string Beskrivelse
        {
            get => _Beskrivelse;
            set
            {
                if (_Beskrivelse != value)
                {
                    _Beskrivelse = value;
                    RaisePropertyChanged("Beskrivelse");
                }
            }
        }

        public string Enhed
        {
            get => _Enhed;
            set
            {
                if (_Enhed != value)
                {
                    _Enhed = value;
                    RaisePropertyChanged("Enhed");
                }
            }
        }

        public bool IsCompleted
        {
            get => isCompleted;
            set
            {
                if (IsCompleted != value)
                {
                    isCompleted = value;
                    RaisePropertyChanged("IsCompleted");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter goes through this helper. With no subscriber, the null-conditional call
        /// does nothing, so the record also works when nothing is bound to it.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
