/*
 * Holds one gift card for binding: id, amount as text, residual value, number, expiration date,
 * and edit, delete and sold flags. Setters store the value and raise PropertyChanged without an
 * equality check. AmountDecimal is worked out from the Amount text each time it is read.
 */
using Pos_dk.Helper;
using System;
using System.ComponentModel;

namespace Pos_dk.Models
{
    public class GiftCardModel : INotifyPropertyChanged
    {
        private int id;
        public int Id
        {
            get => id;
            set { id = value; RaisePropertyChanged("Id"); }
        }
        private string amount;
        public string Amount
        {
            get { return amount; }
            set
            {
                // Dots become commas before AcceptDecimal sees the value, so typing "12.50" is
                // passed on as "12,50". A null value stays null through the ?. call and reaches
                // AcceptDecimal as null.
                amount = Helper.TryParse.AcceptDecimal(amount, value?.Replace('.', ','));
                RaisePropertyChanged("Amount");
            }
        }
        /// <summary>
        /// Read-only and never raised as changed, so views bound to it refresh only when they read
        /// it again.
        /// </summary>
        public decimal AmountDecimal
        {
            get { return Helper.TryParse.ReturnDecimalFromText(Amount); }
        }
        private decimal residualValue;
        public decimal ResidualValue
        {
            get => residualValue;
            set { residualValue = value; RaisePropertyChanged("ResidualValue"); }
        }
        private string number;
        public string Number
        {
            get => number;
            set { number = value; RaisePropertyChanged("Number"); }
        }
        private DateTime expirationDate;
        public DateTime ExpirationDate
        {
            get => expirationDate;
            set { expirationDate = value; RaisePropertyChanged("ExpirationDate"); }
        }
        private bool canEdit;
        public bool CanEdit
        {
            get => canEdit;
            set { canEdit = value; RaisePropertyChanged("CanEdit"); }
        }
        private bool canDelete;
        public bool CanDelete
        {
            get => canDelete;
            set { canDelete = value; RaisePropertyChanged("CanDelete"); }
        }
        private bool isCardSold;
        public bool IsCardSold
        {
            get => isCardSold;
            set { isCardSold = value; RaisePropertyChanged("IsCardSold"); }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            // Raise the event.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
