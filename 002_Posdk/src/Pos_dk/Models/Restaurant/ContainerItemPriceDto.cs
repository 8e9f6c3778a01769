/*
 * Editable item price that keeps Price as text and implements INotifyPropertyChanged itself
 * instead of using ObservableObject.
 */
using Pos_dk.Helper;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Pos_dk.Models.Restaurant
{
    public class ContainerItemPriceDto : INotifyPropertyChanged
    {
        public int ContainerItemId { get; set; }
        public int ItemId { get; set; }
        public string ItemName { get; set; }
        private string price;
        public string Price
        {
            get => price;
            set
            {
                if (price != value)
                {
                    // TryParse.AcceptDecimal receives both the previous and the proposed text, and
                    // its result becomes the stored price. The event is raised whenever the
                    // incoming value differed, even if the stored text ends up unchanged.
                    price = TryParse.AcceptDecimal(price, value);
                    OnPropertyChanged();
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name, so the call inside Price's setter
        /// reports "Price".
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
