/*
 * Describes one payment method for binding and editing: country, name, account names and numbers,
 * amount, gift card details and type flags. Every setter stores the value and raises
 * PropertyChanged with the property's nameof, even when the value is unchanged. HasChanges
 * compares the live values against the instance held in OriginalCopy, and Clone builds a fresh
 * instance from the current values.
 */
using System;
using System.ComponentModel;

namespace Pos_dk.Models
{
    public class PaymentModel : INotifyPropertyChanged
    {
        private int _id;
        /// <summary>
        /// These setters have no equality guard, unlike PurchaseLineModel, so assigning the same
        /// value still notifies bound views.
        /// </summary>
        public int Id { get => _id; set { _id = value; OnPropertyChanged(nameof(Id)); } }

        private int _countryId;
        public int CountryId { get => _countryId; set { _countryId = value; OnPropertyChanged(nameof(CountryId)); } }

        private string _name;
        public string Name { get => _name; set { _name = value; OnPropertyChanged(nameof(Name)); } }

        private string _countryName;
        public string CountryName { get => _countryName; set { _countryName = value; OnPropertyChanged(nameof(CountryName)); } }

        private bool _isInternalPayment;
        public bool IsInternalPayment { get => _isInternalPayment; set { _isInternalPayment = value; OnPropertyChanged(nameof(IsInternalPayment)); } }

        private decimal _amount;
        public decimal Amount { get => _amount; set { _amount = value; OnPropertyChanged(nameof(Amount)); } }

        private bool _isActive;
        public bool IsActive { get => _isActive; set { _isActive = value; OnPropertyChanged(nameof(IsActive)); } }

        private bool _isActiveInPurchase;
        public bool IsActiveInPurchase { get => _isActiveInPurchase; set { _isActiveInPurchase = value; OnPropertyChanged(nameof(IsActiveInPurchase)); } }

        private bool _isRevenue;
        public bool IsRevenue { get => _isRevenue; set { _isRevenue = value; OnPropertyChanged(nameof(IsRevenue)); } }

        private string _giftCardNo;
        public string GiftCardNo { get => _giftCardNo; set { _giftCardNo = value; OnPropertyChanged(nameof(GiftCardNo)); } }

        /// <summary>
        /// A non-nullable DateTime, so an unset expiration date is DateTime.MinValue rather than
        /// null.
        /// </summary>
        private DateTime _giftCardExpirationDate;
        public DateTime GiftCardExpirationDate { get => _giftCardExpirationDate; set { _giftCardExpirationDate = value; OnPropertyChanged(nameof(GiftCardExpirationDate)); } }

        private string _debitName;
        public string DebitName { get => _debitName; set { _debitName = value; OnPropertyChanged(nameof(DebitName)); } }

        private string _creditName;
        public string CreditName { get => _creditName; set { _creditName = value; OnPropertyChanged(nameof(CreditName)); } }

        private string _debitAccountNumber;
        public string DebitAccountNumber { get => _debitAccountNumber; set { _debitAccountNumber = value; OnPropertyChanged(nameof(DebitAccountNumber)); } }

        private string _creditAccountNumber;
        public string CreditAccountNumber { get => _creditAccountNumber; set { _creditAccountNumber = value; OnPropertyChanged(nameof(CreditAccountNumber)); } }

        private bool _isCash;
        public bool IsCash { get => _isCash; set { _isCash = value; OnPropertyChanged(nameof(IsCash)); } }

        private bool _isCredit;
        public bool IsCredit { get => _isCredit; set { _isCredit = value; OnPropertyChanged(nameof(IsCredit)); } }

        private bool _isExternalGiftCard;
        public bool IsExternalGiftCard { get => _isExternalGiftCard; set { _isExternalGiftCard = value; OnPropertyChanged(nameof(IsExternalGiftCard)); } }

        /// <summary>
        /// The payment's type as the payment row gives it; the A4 invoice names the card line after the
        /// payment of type 2.
        /// </summary>
        public int PaymentTypeId { get; set; }

        /// <summary>
        /// IsNew and OriginalCopy are plain properties that raise no change notice.
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// The reference instance read by HasChanges; while it is null, every instance reports
        /// changes.
        /// </summary>
        public PaymentModel OriginalCopy { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// Builds a new instance from the current values through its setters. Fields left out of
        /// the initialiser keep their defaults, and OriginalCopy stays null, so the clone's own
        /// HasChanges returns true. No handlers exist on the new object yet, so the setter notices
        /// reach no one.
        /// </summary>
        public PaymentModel Clone() => new PaymentModel
        {
            Id = Id,
            CountryId = CountryId,
            Name = Name,
            IsInternalPayment = IsInternalPayment,
            Amount = Amount,
            IsActive = IsActive,
            IsActiveInPurchase = IsActiveInPurchase,
            IsRevenue = IsRevenue,
            GiftCardNo = GiftCardNo,
            GiftCardExpirationDate = GiftCardExpirationDate,
            DebitName = DebitName,
            CreditName = CreditName,
            DebitAccountNumber = DebitAccountNumber,
            CreditAccountNumber = CreditAccountNumber,
            IsCash = IsCash,
            IsCredit = IsCredit,
            IsExternalGiftCard = IsExternalGiftCard,
            IsNew = IsNew
        };

        /// <summary>
        /// Returns true at the first value that differs from OriginalCopy. Strings are compared
        /// after null is turned into an empty string, so a null Name against an original of ""
        /// counts as unchanged. "Cash" against "cash" counts as changed, because string != is
        /// ordinal and case-sensitive. Id and IsNew are not compared, so changing only those
        /// returns false.
        /// </summary>
        public bool HasChanges()
        {
            // With nothing to compare against, the object is treated as changed.
            if (OriginalCopy == null) return true;
            if (CountryId != OriginalCopy.CountryId) return true;
            if ((Name ?? "") != (OriginalCopy.Name ?? "")) return true;
            if (IsInternalPayment != OriginalCopy.IsInternalPayment) return true;
            if (Amount != OriginalCopy.Amount) return true;
            if (IsActive != OriginalCopy.IsActive) return true;
            if (IsActiveInPurchase != OriginalCopy.IsActiveInPurchase) return true;
            if (IsRevenue != OriginalCopy.IsRevenue) return true;
            if ((GiftCardNo ?? "") != (OriginalCopy.GiftCardNo ?? "")) return true;
            // DateTime equality compares ticks only, so two dates with the same clock time but a
            // different Kind still count as equal.
            if (GiftCardExpirationDate != OriginalCopy.GiftCardExpirationDate) return true;
            if ((DebitName ?? "") != (OriginalCopy.DebitName ?? "")) return true;
            if ((CreditName ?? "") != (OriginalCopy.CreditName ?? "")) return true;
            if ((DebitAccountNumber ?? "") != (OriginalCopy.DebitAccountNumber ?? "")) return true;
            if ((CreditAccountNumber ?? "") != (OriginalCopy.CreditAccountNumber ?? "")) return true;
            if (IsCash != OriginalCopy.IsCash) return true;
            if (IsCredit != OriginalCopy.IsCredit) return true;
            if (IsExternalGiftCard != OriginalCopy.IsExternalGiftCard) return true;
            return false;
        }
    }
}
