/*
 * Editable label data for one item: name, normal and offer price and quantity, and country, unit
 * and grade held both as ids and as selected list entries. Every setter stores the value and then
 * raises PropertyChanged with the property's name, even when the value is unchanged, so listeners
 * hear about each assignment.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Pos_dk.Models
{
    public class ItemPriceLabelModel : INotifyPropertyChanged
    {
        private int id;
        private string name;
        private decimal price;
        private decimal offerPrice;
        private decimal quantity;
        private decimal offerQuantity;

        private int countryId;
        private int unitId;
        private int gradeId;

        /// <summary>
        /// The selected entries are stored apart from CountryId, UnitId and GradeId. Nothing in
        /// this class keeps the two in step, so a caller that changes one must set the matching
        /// value itself.
        /// </summary>
        private IdAndNameModel selectedCountry;
        private IdAndNameModel selectedGrade;
        private IdAndNameModel selectedUnit;

        // Primitive properties
        public int Id
        {
            // There is no equality check, so assigning the current value still raises
            // PropertyChanged for Id. The same holds for every other property here.
            get => id;
            set
            {
                id = value;
                RaisePropertyChanged(nameof(Id));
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

        public decimal Price
        {
            get => price;
            set
            {
                price = value;
                RaisePropertyChanged(nameof(Price));
            }
        }

        public decimal OfferPrice
        {
            get => offerPrice;
            set
            {
                offerPrice = value;
                RaisePropertyChanged(nameof(OfferPrice));
            }
        }

        /// <summary>
        /// Quantity and OfferQuantity are decimal, so fractional amounts such as 0.5 are kept
        /// exactly as given.
        /// </summary>
        public decimal Quantity
        {
            get => quantity;
            set
            {
                quantity = value;
                RaisePropertyChanged(nameof(Quantity));
            }
        }

        public decimal OfferQuantity
        {
            get => offerQuantity;
            set
            {
                offerQuantity = value;
                RaisePropertyChanged(nameof(OfferQuantity));
            }
        }

        public int CountryId
        {
            get => countryId;
            set
            {
                countryId = value;
                RaisePropertyChanged(nameof(CountryId));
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

        public int GradeId
        {
            get => gradeId;
            set
            {
                gradeId = value;
                RaisePropertyChanged(nameof(GradeId));
            }
        }

        // Selected ComboBox Items
        public IdAndNameModel SelectedCountry
        {
            // Setting SelectedCountry leaves CountryId as it was; only the name SelectedCountry is
            // raised.
            get => selectedCountry;
            set
            {
                selectedCountry = value;
                RaisePropertyChanged(nameof(SelectedCountry));
            }
        }

        public IdAndNameModel SelectedGrade
        {
            get => selectedGrade;
            set
            {
                selectedGrade = value;
                RaisePropertyChanged(nameof(SelectedGrade));
            }
        }

        public IdAndNameModel SelectedUnit
        {
            get => selectedUnit;
            set
            {
                selectedUnit = value;
                RaisePropertyChanged(nameof(SelectedUnit));
            }
        }

        // INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises only the single name it is given. No setter raises a related property, so a view
        /// showing both SelectedUnit and UnitId sees each change separately. With no subscribers
        /// the call does nothing.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
