/*
 * Links a menu item to a container, with Queue as its position. Show, ShowItems and Items raise
 * the PropertyChanged event declared in this class on every set, even when the value has not
 * changed.
 */
using System.Collections.ObjectModel;

namespace Pos_dk.Models.Restaurant
{
    public class ItemContainerLinkDto : ObservableObject, System.ComponentModel.INotifyPropertyChanged
    {
        public int Id { get; set; }

        public int ItemId { get; set; }
        public string ItemName { get; set; }

        public int ContainerId { get; set; }
        public string ContainerName { get; set; }
        public int Queue { get; set; }

        private bool show { get; set; }
        public bool Show
        {
            get { return show; }
            set
            {
                show = value;
                RaisePropertyChanged("Show");
            }
        }

        private ObservableCollection<ContainerItemPriceDto> items = new ObservableCollection<ContainerItemPriceDto>();
        private bool showItems;

        /// <summary>
        /// Assigning a new Items collection raises the change for the property itself. Adding to or
        /// removing from the existing collection raises only that collection's own events.
        /// </summary>
        public bool ShowItems { get => showItems; set { showItems = value; RaisePropertyChanged("ShowItems"); } }
        public ObservableCollection<ContainerItemPriceDto> Items { get => items; set { items = value; RaisePropertyChanged("Items"); } }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
