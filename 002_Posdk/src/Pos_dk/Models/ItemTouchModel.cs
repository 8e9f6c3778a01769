/*
 * Bindable touch line: one item button under a touch header, with the item data the sale screen
 * needs to sell it. Setters raise PropertyChanged on every assignment. Choosing SelectedTouchHeader
 * also moves TouchHeaderId to that header, so a save writes the header picked in the list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Pos_dk.Models
{
    public class ItemTouchModel : INotifyPropertyChanged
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
        private List<TouchHeaderModel> touchHeaders;
        private string backgroundColor;
        private string textColor;
        private byte[] image;
        private Visibility removeImageVisibility;
        private bool isChanged;
        private TouchHeaderModel selectedTouchHeader;

        public int Id
        {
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

        public string ItemName
        {
            get => itemName;
            set
            {
                itemName = value;
                RaisePropertyChanged(nameof(ItemName));
            }
        }

        public int VareId
        {
            get => vareId;
            set
            {
                vareId = value;
                RaisePropertyChanged(nameof(VareId));
            }
        }

        public int ItemNumber
        {
            get => itemNumber;
            set
            {
                itemNumber = value;
                RaisePropertyChanged(nameof(ItemNumber));
            }
        }

        public int GroupId
        {
            get => groupId;
            set
            {
                groupId = value;
                RaisePropertyChanged(nameof(GroupId));
            }
        }

        public int OfferId
        {
            get => offerId;
            set
            {
                offerId = value;
                RaisePropertyChanged(nameof(OfferId));
            }
        }

        public int TaxId
        {
            get => taxId;
            set
            {
                taxId = value;
                RaisePropertyChanged(nameof(TaxId));
            }
        }

        public decimal TaxPercent
        {
            get => taxPercent;
            set
            {
                taxPercent = value;
                RaisePropertyChanged(nameof(TaxPercent));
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

        public decimal Price
        {
            get => price;
            set
            {
                price = value;
                RaisePropertyChanged(nameof(Price));
            }
        }

        public int Weight
        {
            get => weight;
            set
            {
                weight = value;
                RaisePropertyChanged(nameof(Weight));
            }
        }

        public decimal Volume
        {
            get => volume;
            set
            {
                volume = value;
                RaisePropertyChanged(nameof(Volume));
            }
        }

        public bool Show
        {
            get => show;
            set
            {
                show = value;
                RaisePropertyChanged(nameof(Show));
            }
        }

        public int Queue
        {
            get => queue;
            set
            {
                queue = value;
                RaisePropertyChanged(nameof(Queue));
            }
        }

        public int TouchHeaderId
        {
            get => touchHeaderId;
            set
            {
                touchHeaderId = value;
                RaisePropertyChanged(nameof(TouchHeaderId));
            }
        }

        public List<TouchHeaderModel> TouchHeaders
        {
            get => touchHeaders;
            set
            {
                touchHeaders = value;
                RaisePropertyChanged(nameof(TouchHeaders));
            }
        }

        public string BackgroundColor
        {
            get => backgroundColor;
            set
            {
                backgroundColor = value;
                RaisePropertyChanged(nameof(BackgroundColor));
            }
        }

        public string TextColor
        {
            get => textColor;
            set
            {
                textColor = value;
                RaisePropertyChanged(nameof(TextColor));
            }
        }

        public byte[] Image
        {
            get => image;
            set
            {
                image = value;
                RaisePropertyChanged(nameof(Image));
            }
        }

        public Visibility RemoveImageVisibility
        {
            get => removeImageVisibility;
            set
            {
                removeImageVisibility = value;
                RaisePropertyChanged(nameof(RemoveImageVisibility));
            }
        }

        public TouchHeaderModel SelectedTouchHeader
        {
            get => selectedTouchHeader;
            set
            {
                selectedTouchHeader = value;
                if (value != null)
                    touchHeaderId = value.Id;
                RaisePropertyChanged(nameof(SelectedTouchHeader));
            }
        }

        public bool IsChanged
        {
            get => isChanged;
            set
            {
                isChanged = value;
                RaisePropertyChanged(nameof(IsChanged));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
