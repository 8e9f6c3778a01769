/*
 * Bindable producer for the producer list and the item forms. Setters raise PropertyChanged
 * when the value changes; Image holds the picture bytes and ImagePath the file picked for a new one.
 */
using Pos_dk.Models.Restaurant;
using System.Windows;

namespace Pos_dk.Models
{
    public class ProducerModel : ObservableObject
    {
        private int id;
        private string name;
        private bool isActive;
        private byte[] image;
        private string imagePath;
        private Visibility removeImageVisibility;
        private int itemCount;
        private bool canDelete;

        public int Id { get => id; set => SetProperty(ref id, value); }
        public string Name { get => name; set => SetProperty(ref name, value); }
        public bool IsActive { get => isActive; set => SetProperty(ref isActive, value); }
        public byte[] Image { get => image; set => SetProperty(ref image, value); }
        public string ImagePath { get => imagePath; set => SetProperty(ref imagePath, value); }
        public Visibility RemoveImageVisibility { get => removeImageVisibility; set => SetProperty(ref removeImageVisibility, value); }
        public int ItemCount { get => itemCount; set => SetProperty(ref itemCount, value); }
        public bool CanDelete { get => canDelete; set => SetProperty(ref canDelete, value); }
    }
}
