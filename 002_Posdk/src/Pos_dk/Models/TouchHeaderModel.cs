/*
 * Bindable touch header (a tab of touch buttons on the sale screen). Setters raise
 * PropertyChanged on every assignment. Colours are stored as text that a BrushConverter reads.
 */
using System.ComponentModel;
using System.Windows;

namespace Pos_dk.Models
{
    public class TouchHeaderModel : INotifyPropertyChanged
    {
        private int id;
        private string name;
        private bool show;
        private int queue;
        private bool isScaleView;
        private string backgroundColor;
        private string textColor;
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

        public bool IsScaleView
        {
            get => isScaleView;
            set
            {
                isScaleView = value;
                RaisePropertyChanged(nameof(IsScaleView));
            }
        }

        public string BackgroundColor
        {
            get => backgroundColor;
            set
            {
                backgroundColor = value;
                RaisePropertyChanged(nameof(BackgroundColor));
                RaisePropertyChanged(nameof(Color));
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

        // The name the touch group page (TouchHeaderView) shows the background colour under.
        public string Color { get => BackgroundColor; set => BackgroundColor = value; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
