/*
 * Bindable customer record for the customer list, the sale screens and the invoice print. Setters
 * raise PropertyChanged when the value changes. The password is kept privately: Password reads back
 * masked and writes the raw value, PasswordValue reads the raw value. Clone returns a shallow copy.
 */
using Pos_dk.Models.Restaurant;
using System.Collections.Generic;

namespace Pos_dk.Models
{
    public class CustomerModel : ObservableObject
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

        public int Id { get => id; set => SetProperty(ref id, value); }
        public int CustomerId { get => customerId; set => SetProperty(ref customerId, value); }
        public string Name { get => name; set => SetProperty(ref name, value); }
        public string Address { get => address; set => SetProperty(ref address, value); }
        public string PostalCode { get => postalCode; set => SetProperty(ref postalCode, value); }
        public string City { get => city; set => SetProperty(ref city, value); }
        public string PhoneNo { get => phoneNo; set => SetProperty(ref phoneNo, value); }
        public string Email { get => email; set => SetProperty(ref email, value); }
        public string PersonalId { get => personalId; set => SetProperty(ref personalId, value); }
        public string WebSite { get => webSite; set => SetProperty(ref webSite, value); }
        public string Comment { get => comment; set => SetProperty(ref comment, value); }
        public string CardId { get => cardId; set => SetProperty(ref cardId, value); }
        public decimal MaxCredit { get => maxCredit; set => SetProperty(ref maxCredit, value); }

        // The names the payments page (SaleHeaderPaymentView) shows the same values under.
        public string PostNo => PostalCode;
        public string Tlf => PhoneNo;
        public string VatNo => PersonalId;
        public string Website => WebSite;
        public string KortId => CardId;
        public decimal MaxKredit => MaxCredit;

        public decimal TotalCredit { get => totalCredit; set => SetProperty(ref totalCredit, value); }
        public int PriceLevel { get => priceLevel; set => SetProperty(ref priceLevel, value); }
        public bool? IsActive { get => isActive; set => SetProperty(ref isActive, value); }
        public List<PriceLevelModel> PriceLevels { get => priceLevels; set => SetProperty(ref priceLevels, value); }
        public PriceLevelModel SelectedPriceLevel { get => selectedPriceLevel; set => SetProperty(ref selectedPriceLevel, value); }

        /// <summary>
        /// Reading gives one '*' per stored character; writing stores the raw value.
        /// </summary>
        public string Password
        {
            get { return (password != null && password.Length > 0) ? new string('*', password.Length) : string.Empty; }
            set { SetProperty(ref password, value); }
        }

        /// <summary>
        /// Gives the raw stored password, or an empty string when none was set.
        /// </summary>
        public string PasswordValue => password ?? string.Empty;

        public CustomerModel Clone()
        {
            return (CustomerModel)this.MemberwiseClone();
        }
    }
}
