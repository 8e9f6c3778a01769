/*
 * Bindable touch line: one item button under a touch header, with the item data the sale screen
 * needs to sell it. Setters raise PropertyChanged when the value changes. Choosing SelectedTouchHeader
 * also moves TouchHeaderId to that header, so a save writes the header picked in the list.
 */
using Pos_dk.Models.Restaurant;
using System.Collections.Generic;
using System.Windows;

namespace Pos_dk.Models
{
    /// <summary>
    /// Every property except SelectedTouchHeader uses ObservableObject.SetProperty and raises
    /// PropertyChanged only on a real change. Image byte arrays compare by reference, so assigning
    /// a new array always counts as a change.
    /// </summary>
    public class ItemTouchModel : ObservableObject
    {
        private int id;
        private string name;
        private string itemName;
        private int vareId;
        private int itemNumber;
        private int groupId;
        private int offerId;
        private int taxId;
        private decimal taxPercent;
        private int unitId;
        private decimal price;
        private int weight;
        private decimal volume;
        private bool show;
        private int queue;
        private int touchHeaderId;
        /// <summary>
        /// Replacing the list raises PropertyChanged, but adding to or removing from the same List
        /// instance does not.
        /// </summary>
        private List<TouchHeaderModel> touchHeaders;
        private string backgroundColor;
        private string textColor;
        private byte[] image;
        /// <summary>
        /// Until it is set this holds Visible, the default member of the Visibility enum.
        /// </summary>
        private Visibility removeImageVisibility;
        private bool isChanged;
        private TouchHeaderModel selectedTouchHeader;

        public int Id { get => id; set => SetProperty(ref id, value); }
        public string Name { get => name; set => SetProperty(ref name, value); }
        public string ItemName { get => itemName; set => SetProperty(ref itemName, value); }
        public int VareId { get => vareId; set => SetProperty(ref vareId, value); }
        public int ItemNumber { get => itemNumber; set => SetProperty(ref itemNumber, value); }
        public int GroupId { get => groupId; set => SetProperty(ref groupId, value); }
        public int OfferId { get => offerId; set => SetProperty(ref offerId, value); }
        public int TaxId { get => taxId; set => SetProperty(ref taxId, value); }
        public decimal TaxPercent { get => taxPercent; set => SetProperty(ref taxPercent, value); }
        public int UnitId { get => unitId; set => SetProperty(ref unitId, value); }
        public decimal Price { get => price; set => SetProperty(ref price, value); }
        public int Weight { get => weight; set => SetProperty(ref weight, value); }
        public decimal Volume { get => volume; set => SetProperty(ref volume, value); }
        public bool Show { get => show; set => SetProperty(ref show, value); }
        public int Queue { get => queue; set => SetProperty(ref queue, value); }
        public int TouchHeaderId { get => touchHeaderId; set => SetProperty(ref touchHeaderId, value); }
        public List<TouchHeaderModel> TouchHeaders { get => touchHeaders; set => SetProperty(ref touchHeaders, value); }
        public string BackgroundColor { get => backgroundColor; set => SetProperty(ref backgroundColor, value); }
        public string TextColor { get => textColor; set => SetProperty(ref textColor, value); }
        public byte[] Image { get => image; set => SetProperty(ref image, value); }
        public Visibility RemoveImageVisibility { get => removeImageVisibility; set => SetProperty(ref removeImageVisibility, value); }

        /// <summary>
        /// Writes the touchHeaderId field directly, without SetProperty, so no PropertyChanged is
        /// raised for TouchHeaderId and a binding on it will not refresh. Example: picking the
        /// header with Id 5 makes TouchHeaderId 5. Choosing null clears the selection but leaves
        /// TouchHeaderId at its previous value.
        /// </summary>
        public TouchHeaderModel SelectedTouchHeader
        {
            get => selectedTouchHeader;
            set
            {
                if (value != null)
                    touchHeaderId = value.Id;
                SetProperty(ref selectedTouchHeader, value);
            }
        }

        /// <summary>
        /// Nothing in this class sets IsChanged; it changes only when code outside assigns it.
        /// </summary>
        public bool IsChanged { get => isChanged; set => SetProperty(ref isChanged, value); }
    }
}
