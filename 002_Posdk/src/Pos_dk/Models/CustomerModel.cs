/*
 * Bindable customer record for the customer list, the sale screens and the invoice print. Setters
 * raise PropertyChanged on every assignment. The password is kept privately: Password reads back
 * masked and writes the raw value, PasswordValue reads the raw value. Clone returns a shallow copy.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Pos_dk.Models
{
    public class CustomerModel : INotifyPropertyChanged
    {
        private int id;
        private int customerId;
        private string name;
        private string address;
        private string postalCode;
        private string city;
        private string phoneNo;
        private string email;
        private string personalId;
        private string webSite;
        private string comment;
        private string cardId;
        private decimal maxCredit;
        private decimal totalCredit;
        private int priceLevel;
        private bool? isActive;
        private List<PriceLevelModel> priceLevels;
        private PriceLevelModel selectedPriceLevel;
        private string password;

        public int Id
        {
            get => id;
            set
            {
                id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public int CustomerId
        {
            get => customerId;
            set
            {
                customerId = value;
                OnPropertyChanged(nameof(CustomerId));
            }
        }

        public string Name
        {
            get => name;
            set
            {
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Address
        {
            get => address;
            set
            {
                address = value;
                OnPropertyChanged(nameof(Address));
            }
        }

        public string PostalCode
        {
            get => postalCode;
            set
            {
                postalCode = value;
                OnPropertyChanged(nameof(PostalCode));
            }
        }

        public string City
        {
            get => city;
            set
            {
                city = value;
                OnPropertyChanged(nameof(City));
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

        public string PersonalId
        {
            get => personalId;
            set
            {
                personalId = value;
                OnPropertyChanged(nameof(PersonalId));
            }
        }

        public string WebSite
        {
            get => webSite;
            set
            {
                webSite = value;
                OnPropertyChanged(nameof(WebSite));
            }
        }

        public string Comment
        {
            get => comment;
            set
            {
                comment = value;
                OnPropertyChanged(nameof(Comment));
            }
        }

        public string CardId
        {
            get => cardId;
            set
            {
                cardId = value;
                OnPropertyChanged(nameof(CardId));
            }
        }

        public decimal MaxCredit
        {
            get => maxCredit;
            set
            {
                maxCredit = value;
                OnPropertyChanged(nameof(MaxCredit));
            }
        }

        // The names the payments page (SaleHeaderPaymentView) shows the same values under.
        public string PostNo => PostalCode;
        public string Tlf => PhoneNo;
        public string VatNo => PersonalId;
        public string Website => WebSite;
        public string KortId => CardId;
        public decimal MaxKredit => MaxCredit;

        public decimal TotalCredit
        {
            get => totalCredit;
            set
            {
                totalCredit = value;
                OnPropertyChanged(nameof(TotalCredit));
            }
        }

        public int PriceLevel
        {
            get => priceLevel;
            set
            {
                priceLevel = value;
                OnPropertyChanged(nameof(PriceLevel));
            }
        }

        public bool? IsActive
        {
            get => isActive;
            set
            {
                isActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public List<PriceLevelModel> PriceLevels
        {
            get => priceLevels;
            set
            {
                priceLevels = value;
                OnPropertyChanged(nameof(PriceLevels));
            }
        }

        public PriceLevelModel SelectedPriceLevel
        {
            get => selectedPriceLevel;
            set
            {
                selectedPriceLevel = value;
                OnPropertyChanged(nameof(SelectedPriceLevel));
            }
        }

        /// <summary>
        /// Reading gives one '*' per stored character; writing stores the raw value.
        /// </summary>
        public string Password
        {
            get { return (password != null && password.Length > 0) ? new string('*', password.Length) : string.Empty; }
            set
            {
                password = value;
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

        public CustomerModel Clone()
        {
            return (CustomerModel)this.MemberwiseClone();
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
