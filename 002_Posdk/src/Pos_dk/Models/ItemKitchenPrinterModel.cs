/*
 * Bindable link between an item and a kitchen printer name, with an IsSelected flag for the view.
 * Unlike the ObservableObject models, each setter raises PropertyChanged even when the new value
 * equals the old one, because it never compares them.
 */
using System.ComponentModel;

namespace Pos_dk.Models
{
    public class ItemKitchenPrinterModel : INotifyPropertyChanged
    {
        private int _id;
        public int Id
        {
            get { return _id; }
            set
            {
                _id = value;
                RaisePropertyChanged(nameof(Id));
            }
        }

        private int _itemId;
        public int ItemId
        {
            get { return _itemId; }
            set
            {
                _itemId = value;
                RaisePropertyChanged(nameof(ItemId));
            }
        }

        private string _printer;
        public string Printer
        {
            get { return _printer; }
            set
            {
                _printer = value;
                RaisePropertyChanged(nameof(Printer));
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional call means nothing is raised while there are no subscribers.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
