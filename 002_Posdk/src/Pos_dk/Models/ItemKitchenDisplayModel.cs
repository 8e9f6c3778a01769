/*
 * Bindable data holder that raises PropertyChanged after each of its five setters stores the new
 * value, so views bound to it refresh. The event fires on every set, including when the new value
 * equals the old one.
 */
using System.ComponentModel;

namespace Pos_dk.Models
{
    public class ItemKitchenDisplayModel : INotifyPropertyChanged
    {
        private int _id;
        public int Id
        {
            get => _id;
            set 
            {
                // The field is stored before the event is raised, so a handler reading Id sees the
                // new value.
                _id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }

        private int _itemId;
        public int ItemId
        {
            get => _itemId;
            set
            {
                _itemId = value;
                RaisePropertyChanged(nameof(ItemId));
            }
        }

        private int _computerId;
        public int ComputerId
        {
            get => _computerId;
            set
            {
                _computerId = value;
                RaisePropertyChanged(nameof(ComputerId));
            }
        }

        private string _computerName;
        public string ComputerName
        {
            get => _computerName;
            set
            {
                _computerName = value;
                RaisePropertyChanged(nameof(ComputerName));
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null-conditional Invoke does nothing when no handler has subscribed, so the setters
        /// still work with no handlers attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
