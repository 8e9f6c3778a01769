/*
 * Holds a timed price offer for one item: price text, dates, display fields, weekly schedules and
 * tiers, with change notices and a change flag. IsActiveNow decides from the clock whether the
 * offer applies at this moment, checking the date range first and then the schedules. IsChanged is
 * not touched by any setter here; AcceptChanges clears it, as IChangeTracking requires.
 */
using Pos_dk.Models.Item;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Pos_dk.Models
{
    public class OfferModel : INotifyPropertyChanged, IChangeTracking
    {
        private int? id;
        private int itemId;
        private int quantity;
        private string offerPrice;
        private decimal itemPrice;
        private bool canSave;
        private string barcode;
        private string itemNo;
        private string description;
        private string name;
        private DateTime startDate;
        private DateTime endDate;
        private DateTime minDate;
        /// <summary>
        /// New offers start read-only.
        /// </summary>
        private bool isReadOnly = true;

        public List<OfferScheduleModel> Schedules { get; set; } = new List<OfferScheduleModel>();
        public List<OfferTierModel> Tiers { get; set; } = new List<OfferTierModel>();

        /// <summary>
        /// Defaults to a window from today to seven days later, both at midnight, with MinDate set
        /// to today.
        /// </summary>
        public OfferModel()
        {
            StartDate = DateTime.Today;
            EndDate = DateTime.Today.AddDays(7);
            MinDate = DateTime.Today;
        }

        public int? Id
        {
            get => id;
            set { id = value; RaisePropertyChanged("Id"); }
        }

        public int ItemId
        {
            get => itemId;
            set { itemId = value; RaisePropertyChanged("ItemId"); }
        }

        public int Quantity
        {
            get => quantity;
            set { quantity = value; RaisePropertyChanged("Quantity"); }
        }

        public string OfferPrice
        {
            get => offerPrice;
            set
            {
                // Null becomes an empty string; otherwise dots become commas, so "9.95" goes to
                // AcceptDecimal as "9,95" together with the current text.
                if (value == null)
                    offerPrice = "";
                else
                    offerPrice = Pos_dk.Helper.TryParse.AcceptDecimal(offerPrice, value?.Replace('.', ','));
                RaisePropertyChanged("OfferPrice");
                RaisePropertyChanged("PriceDecimal");
            }
        }

        public decimal ItemPrice
        {
            get => itemPrice;
            set { itemPrice = value; RaisePropertyChanged("ItemPrice"); }
        }

        /// <summary>
        /// Always derived from the OfferPrice text; the setter discards whatever is assigned.
        /// </summary>
        public decimal PriceDecimal
        {
            get => Pos_dk.Helper.TryParse.ReturnDecimalFromText(OfferPrice);
            set { }
        }

        public bool CanSave
        {
            get => canSave;
            set { canSave = value; RaisePropertyChanged("CanSave"); }
        }

        public bool IsReadOnly
        {
            get => isReadOnly;
            set { isReadOnly = value; RaisePropertyChanged("IsReadOnly"); }
        }

        public string Barcode
        {
            get => barcode;
            set { barcode = value; RaisePropertyChanged("Barcode"); }
        }

        public string ItemNo
        {
            get => itemNo;
            set { itemNo = value; RaisePropertyChanged("ItemNo"); }
        }

        public string Description
        {
            get => description;
            set { description = value; RaisePropertyChanged("Description"); }
        }

        public string Name
        {
            get => name;
            set { name = value; RaisePropertyChanged("Name"); }
        }

        public DateTime StartDate
        {
            get => startDate;
            set { startDate = value; RaisePropertyChanged("StartDate"); }
        }

        public DateTime EndDate
        {
            get => endDate;
            set { endDate = value; RaisePropertyChanged("EndDate"); }
        }

        public DateTime MinDate
        {
            get => minDate;
            set { minDate = value; RaisePropertyChanged("MinDate"); }
        }

        /// <summary>
        /// A plain flag that raises no notice when it changes.
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// Compares StartDate and EndDate with today's date at midnight, with both ends inclusive.
        /// It then requires a schedule for today's weekday whose inclusive time window holds the
        /// current time; with no schedules, the offer is active all day. For example, on a
        /// Wednesday at 14:30 a schedule with DayOfWeek 3 and 09:00 to 17:00 matches, since
        /// DayOfWeek numbers Sunday as 0.
        /// </summary>
        public bool IsActiveNow()
        {
            var now = DateTime.Now;
            if (StartDate > now.Date || EndDate < now.Date) return false;
            if (Schedules.Count == 0) return true;
            return Schedules.Any(s =>
                s.DayOfWeek == (int)now.DayOfWeek &&
                now.TimeOfDay >= s.StartTime &&
                now.TimeOfDay <= s.EndTime);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Clears IsChanged only and leaves every field value as it is.
        /// </summary>
        public void AcceptChanges() => IsChanged = false;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
