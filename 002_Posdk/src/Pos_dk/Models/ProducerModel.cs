/*
 * Bindable producer for the producer list and the item forms. Setters raise PropertyChanged on
 * every assignment; Image holds the picture bytes and ImagePath the file picked for a new one.
 */
using System.ComponentModel;
using System.Windows;

namespace Pos_dk.Models
{
    public class ProducerModel : INotifyPropertyChanged
    {
        private int id;
        private string name;
        private bool isActive;
        private byte[] image;
        private string imagePath;
        private Visibility removeImageVisibility;
        private int itemCount;
        private bool canDelete;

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

        public bool IsActive
        {
            get => isActive;
            set
            {
                isActive = value;
                RaisePropertyChanged(nameof(IsActive));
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

        public string ImagePath
        {
            get => imagePath;
            set
            {
                imagePath = value;
                RaisePropertyChanged(nameof(ImagePath));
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

        public int ItemCount
        {
            get => itemCount;
            set
            {
                itemCount = value;
                RaisePropertyChanged(nameof(ItemCount));
            }
        }

        public bool CanDelete
        {
            get => canDelete;
            set
            {
                canDelete = value;
                RaisePropertyChanged(nameof(CanDelete));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
