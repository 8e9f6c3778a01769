/*
 * Bindable models for the WPF views: product images, shelf-label print fields, staff users and
 * suppliers raise PropertyChanged so bound controls refresh, while the command record and the
 * gift-card record are plain holders with no notification. The image and label models compare
 * before raising, so assigning an equal value stays silent (strings by value, bitmaps by
 * reference). The user and supplier models raise on every set. The user model keeps its password
 * privately and exposes it two ways, masked for display and raw through a read-only path. User and
 * supplier offer Clone, which returns a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Pos_dk.Models
{
    /// <summary>
    /// Holds one image tied to an item through ItemId, plus a visibility value for its remove
    /// control. IsChanged is independent of the property setters: none of them touch it, so it
    /// becomes true only when a caller assigns it, and AcceptChanges is the only member here that
    /// clears it.
    /// </summary>
    public class ItemImageModel : INotifyPropertyChanged, IChangeTracking
    {
        private int itemId;
        private int id;
        private string imageName;
        private BitmapImage image;
        /// <summary>
        /// Starts as Visibility.Visible, the enum's zero value, so a new instance reports the
        /// remove control as shown until a caller sets otherwise.
        /// </summary>
        private Visibility removeImageVisibility;


        public int Id
        {
            get { return id; }
            set
            {
                // Only a real change raises PropertyChanged; assigning the current id again is
                // silent.
                if ((id != value))
                {
                    id = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }

        public string ImageName
        {
            get { return imageName; }
            set
            {
                // String != compares by value, so an equal string held in a different object
                // raises nothing, while going from null to an empty string counts as a change.
                if ((imageName != value))
                {
                    imageName = value;
                    this.RaisePropertyChanged("ImageName");
                }
            }
        }

        public int ItemId
        {
            get { return itemId; }
            set
            {
                if ((itemId != value))
                {
                    itemId = value;
                    this.RaisePropertyChanged("ItemId");
                }
            }
        }

        public BitmapImage Image
        {
            get { return image; }
            set
            {
                // For a BitmapImage this is a reference comparison: assigning the same instance is
                // silent, but a different bitmap object with identical pixels still raises the
                // event.
                if ((image != value))
                {
                    image = value;
                    this.RaisePropertyChanged("Image");
                }
            }
        }

        public Visibility RemoveImageVisibility
        {
            get { return removeImageVisibility; }
            set
            {
                // Unlike the other setters there is no equality check, so every assignment, even
                // of the same value, raises PropertyChanged.
                removeImageVisibility = value;
                this.RaisePropertyChanged("RemoveImageVisibility");
            }
        }

        public bool IsChanged { get; set; }

        /// <summary>
        /// Resets only the flag; property values stay as they are and no change event is raised.
        /// </summary>
        public void AcceptChanges()
        {
            IsChanged = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when no handler is subscribed; otherwise handlers receive this instance as
        /// sender and the name passed in, which WPF bindings match against the bound property's
        /// name, so the string must equal the property name exactly.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Collects the text and counts used to print labels for one item. Prices and offer prices are
    /// kept as text, each split over two properties (Price with PriceDecimal, OfferPrice with
    /// OfferPriceDecimal); nothing here parses, formats or checks them. The quantity properties are
    /// plain ints with no range check, so zero or negative values pass through unchanged.
    /// </summary>
    public class ItemLabelModel : INotifyPropertyChanged
    {
        private int id;
        private int quantitySmall;
        private int quantityLarge;
        private int quantityTable;
        private string name;
        private string itemNumber;
        private string barcode;
        private string unit;
        private string price;
        private string priceDecimal;
        private string unitValue;
        private string beskrivelse;
        private string stregkode;
        private string modelnr;
        private string ingredienser;
        private int offerQuantity;
        private string offerPrice;
        private string offerPriceDecimal;
        private int quantityPriceLabel;
        /// <summary>
        /// Holds an already rendered image; nothing in this class builds it from Barcode or
        /// Stregkode, so it is not updated when either of those changes.
        /// </summary>
        private BitmapImage barcodeImage;

        public int Id
        {
            get { return id; }
            set
            {
                if ((id != value))
                {
                    id = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }

        public int QuantityPriceLabel
        {
            get { return quantityPriceLabel; }
            set
            {
                if ((quantityPriceLabel != value))
                {
                    quantityPriceLabel = value;
                    this.RaisePropertyChanged("QuantityPriceLabel");
                }
            }
        }


        public int QuantitySmall
        {
            get { return quantitySmall; }
            set
            {
                if ((quantitySmall != value))
                {
                    quantitySmall = value;
                    this.RaisePropertyChanged("QuantitySmall");
                }
            }
        }

        public int QuantityLarge
        {
            get { return quantityLarge; }
            set
            {
                if ((quantityLarge != value))
                {
                    quantityLarge = value;
                    this.RaisePropertyChanged("QuantityLarge");
                }
            }
        }

        public int QuantityTable
        {
            get { return quantityTable; }
            set
            {
                if ((quantityTable != value))
                {
                    quantityTable = value;
                    this.RaisePropertyChanged("QuantityTable");
                }
            }
        }

        public int OfferQuantity
        {
            get { return offerQuantity; }
            set
            {
                if ((offerQuantity != value))
                {
                    offerQuantity = value;
                    this.RaisePropertyChanged("OfferQuantity");
                }
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if ((name != value))
                {
                    name = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }

        public string ItemNumber
        {
            get { return itemNumber; }
            set
            {
                if ((itemNumber != value))
                {
                    itemNumber = value;
                    this.RaisePropertyChanged("ItemNumber");
                }
            }
        }

        public string Barcode
        {
            get { return barcode; }
            set
            {
                if ((barcode != value))
                {
                    barcode = value;
                    this.RaisePropertyChanged("Barcode");
                }
            }
        }

        public string Unit
        {
            get { return unit; }
            set
            {
                if ((unit != value))
                {
                    unit = value;
                    this.RaisePropertyChanged("Unit");
                }
            }
        }


        /// <summary>
        /// Text only: a price stored as "12" here and "50" in PriceDecimal remains two separate
        /// strings, and no member combines them or checks that they are numeric.
        /// </summary>
        public string Price
        {
            get { return price; }
            set
            {
                if ((price != value))
                {
                    price = value;
                    this.RaisePropertyChanged("Price");
                }
            }
        }

        public string PriceDecimal
        {
            get { return priceDecimal; }
            set
            {
                if ((priceDecimal != value))
                {
                    priceDecimal = value;
                    this.RaisePropertyChanged("PriceDecimal");
                }
            }
        }

        public string UnitValue
        {
            get { return unitValue; }
            set
            {
                if ((unitValue != value))
                {
                    unitValue = value;
                    this.RaisePropertyChanged("UnitValue");
                }
            }
        }

        public string Modelnr
        {
            get { return modelnr; }
            set
            {
                if ((modelnr != value))
                {
                    modelnr = value;
                    this.RaisePropertyChanged("Modelnr");
                }
            }
        }

        public string Stregkode
        {
            get { return stregkode; }
            set
            {
                if ((stregkode != value))
                {
                    stregkode = value;
                    this.RaisePropertyChanged("Stregkode");
                }
            }
        }

        public string Beskrivelse
        {
            get { return beskrivelse; }
            set
            {
                if ((beskrivelse != value))
                {
                    beskrivelse = value;
                    this.RaisePropertyChanged("Beskrivelse");
                }
            }
        }

        public string Ingredienser
        {
            get { return ingredienser; }
            set
            {
                if ((ingredienser != value))
                {
                    ingredienser = value;
                    this.RaisePropertyChanged("Ingredienser");
                }
            }
        }

        public string OfferPrice
        {
            get { return offerPrice; }
            set
            {
                if ((offerPrice != value))
                {
                    offerPrice = value;
                    this.RaisePropertyChanged("OfferPrice");
                }
            }
        }

        public string OfferPriceDecimal
        {
            get { return offerPriceDecimal; }
            set
            {
                if ((offerPriceDecimal != value))
                {
                    offerPriceDecimal = value;
                    this.RaisePropertyChanged("OfferPriceDecimal");
                }
            }
        }

        public BitmapImage BarcodeImage
        {
            get { return barcodeImage; }
            set
            {
                if ((barcodeImage != value))
                {
                    barcodeImage = value;
                    this.RaisePropertyChanged("BarcodeImage");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Bindable staff user record. Every setter raises PropertyChanged without first comparing
    /// values, so assigning the same value still notifies. Name and UserName read back as an empty
    /// string when unset, while PhoneNo, Email, Note and Language return whatever was stored,
    /// including null.
    /// </summary>
    public class UserModel : INotifyPropertyChanged
    {
        private int id;
        private string name;
        private string userName;
        private string phoneNo;
        private string email;
        private string note;
        private bool isActive;
        private DateTime createdDate;
        private LanguageModel selectedLanguage;
        /// <summary>
        /// SelectedLanguage and Languages are set independently; nothing here checks that the
        /// selection is one of the list's entries, and the Language string is a third, separate
        /// value.
        /// </summary>
        private List<LanguageModel> languages;
        private string language;
        private bool canDelete;

        // Masked password shown in place of the real one
        private string _localPasswordDisplayed
        {
            // Builds one '*' per stored character, so a stored password of length 6 reads back as
            // "******", and null and "" both read back as "".
            get { return (password != null && password.Length > 0) ? new string('*', password.Length) : string.Empty; }
            // Writes are ignored, so the masked text can't be set directly.
            set { }
        }

        public int Id
        {
            get => id;
            set
            {
                id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public string Name
        {
            get => name ?? string.Empty;
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string UserName
        {
            get => userName ?? string.Empty;
            set
            {
                userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        public string PhoneNo
        {
            get => phoneNo;
            set
            {
                phoneNo = value;
                OnPropertyChanged(nameof(PhoneNo));
            }
        }

        public string Email
        {
            get => email;
            set
            {
                email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public string Note
        {
            get => note;
            set
            {
                note = value;
                OnPropertyChanged(nameof(Note));
            }
        }

        public bool IsActive
        {
            get => isActive;
            set
            {
                isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public DateTime CreatedDate
        {
            get => createdDate;
            set
            {
                createdDate = value;
                OnPropertyChanged(nameof(CreatedDate));
            }
        }

        /// <summary>
        /// Holds the real password; only Password's setter writes it, and Clone copies it along
        /// with the other fields.
        /// </summary>
        private string password;

        /// <summary>
        /// Reading gives the masked text, while writing stores the raw value, so the getter and
        /// setter are not symmetric: writing back the masked text read from here would store the
        /// asterisks themselves.
        /// </summary>
        public string Password
        {
            get { return _localPasswordDisplayed; }
            set
            {
                password = value;
                // Raises only "Password"; bindings on PasswordValue are not notified by this
                // setter.
                OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// Gives the raw stored password, or an empty string when none was set; writes are ignored.
        /// </summary>
        public string PasswordValue
        {
            get { return (password ?? string.Empty); }
            set { }
        }

        public bool CanDelete
        {
            get => canDelete;
            set
            {
                canDelete = value;
                OnPropertyChanged(nameof(CanDelete));
            }
        }

        public string Language
        {
            get => language;
            set
            {
                language = value;
                OnPropertyChanged(nameof(Language));
            }
        }

        public LanguageModel SelectedLanguage
        {
            get => selectedLanguage;
            set
            {
                selectedLanguage = value;
                OnPropertyChanged(nameof(SelectedLanguage));
            }
        }

        public List<LanguageModel> Languages
        {
            get => languages;
            set
            {
                languages = value;
                OnPropertyChanged(nameof(Languages));
            }
        }

        /// <summary>
        /// MemberwiseClone copies fields shallowly: the copy shares the same Languages list and
        /// SelectedLanguage object, and its PropertyChanged field starts with the original's
        /// subscribers. Strings and value fields, the password included, are copied as they are,
        /// and reassigning them on one object afterwards does not affect the other.
        /// </summary>
        public UserModel Clone()
        {
            return (UserModel)this.MemberwiseClone();
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }


    /// <summary>
    /// Bindable supplier record whose string properties all read back as an empty string when
    /// unset, so callers and bindings never get null from them. Setters raise PropertyChanged on
    /// every assignment without comparing values.
    /// </summary>
    public class SupplierModel : INotifyPropertyChanged
    {
        private int id;
        private string name;
        private string address;
        private string postalCode;
        private string city;
        private string email;
        private string phoneNo;
        private string vatNo;
        private string webSite;
        private string comment;
        private bool isActive;

        public int Id
        {
            get => id;
            set
            {
                id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public string Name
        {
            get => name ?? string.Empty;
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Address
        {
            get => address ?? string.Empty;
            set
            {
                address = value;
                OnPropertyChanged(nameof(Address));
            }
        }

        public string PostalCode
        {
            get => postalCode ?? string.Empty;
            set
            {
                postalCode = value;
                OnPropertyChanged(nameof(PostalCode));
            }
        }

        public string City
        {
            get => city ?? string.Empty;
            set
            {
                city = value;
                OnPropertyChanged(nameof(City));
            }
        }

        public string VatNo
        {
            get => vatNo ?? string.Empty;
            set
            {
                vatNo = value;
                OnPropertyChanged(nameof(VatNo));
            }
        }

        public string PhoneNo
        {
            get => phoneNo ?? string.Empty;
            set
            {
                phoneNo = value;
                OnPropertyChanged(nameof(PhoneNo));
            }
        }

        public string Email
        {
            get => email ?? string.Empty;
            set
            {
                email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public string WebSite
        {
            get => webSite ?? string.Empty;
            set
            {
                webSite = value;
                OnPropertyChanged(nameof(WebSite));
            }
        }

        public string Comment
        {
            get => comment ?? string.Empty;
            set
            {
                comment = value;
                OnPropertyChanged(nameof(Comment));
            }
        }

        public bool IsActive
        {
            get => isActive;
            set
            {
                isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        /// <summary>
        /// Shallow copy; since every field is a string, int or bool, assigning properties on the
        /// copy doesn't reach the original, but the copy starts with the original's PropertyChanged
        /// subscribers.
        /// </summary>
        public SupplierModel Clone()
        {
            return (SupplierModel)this.MemberwiseClone();
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }


    /// <summary>
    /// Plain command record: a function name and string-keyed string parameters. Parameters is null
    /// until a caller assigns a dictionary, and no change notification is raised.
    /// </summary>
    public class VerifoneP400Model
    {
        public string FunctionName { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
    }

    /// <summary>
    /// Plain record with four string fields, all null until set; no value is parsed or checked.
    /// </summary>
    public class AllGaveKortClass
    {
        public string Kortnr { get; set; }
        public string Pris { get; set; }
        public string Dato { get; set; }
        public string Belob { get; set; }
    }
}
