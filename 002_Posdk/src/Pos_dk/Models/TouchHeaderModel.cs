/*
 * Bindable touch header (a tab of touch buttons on the sale screen). Setters raise
 * PropertyChanged when the value changes. Colours are stored as text that a BrushConverter reads.
 */
using Pos_dk.Models.Restaurant;
using System.Windows;

namespace Pos_dk.Models
{
    public class TouchHeaderModel : ObservableObject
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

        public int Id { get => id; set => SetProperty(ref id, value); }
        public string Name { get => name; set => SetProperty(ref name, value); }
        public bool Show { get => show; set => SetProperty(ref show, value); }
        public int Queue { get => queue; set => SetProperty(ref queue, value); }
        public bool IsScaleView { get => isScaleView; set => SetProperty(ref isScaleView, value); }

        public string BackgroundColor
        {
            get => backgroundColor;
            set
            {
                if (SetProperty(ref backgroundColor, value))
                    OnPropertyChanged(nameof(Color));
            }
        }

        public string TextColor { get => textColor; set => SetProperty(ref textColor, value); }
        public byte[] Image { get => image; set => SetProperty(ref image, value); }
        public string ImagePath { get => imagePath; set => SetProperty(ref imagePath, value); }
        public Visibility RemoveImageVisibility { get => removeImageVisibility; set => SetProperty(ref removeImageVisibility, value); }
        public int ItemCount { get => itemCount; set => SetProperty(ref itemCount, value); }
        public bool CanDelete { get => canDelete; set => SetProperty(ref canDelete, value); }

        // The name the touch group page (TouchHeaderView) shows the background colour under.
        public string Color { get => BackgroundColor; set => BackgroundColor = value; }
    }
}
