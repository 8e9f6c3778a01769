/*
 * One item inside a container. The ids, item name and number, container name and price are plain
 * auto-properties. Only IsDefault goes through SetProperty.
 */
namespace Pos_dk.Models.Restaurant
{    
    public class ContainerItemDto : ObservableObject
    {
        private bool _isDefault;
        public int Id { get; set; }
        public int ContainerId { get; set; }
        public int ItemId { get; set; }
        public string ItemName { get; set; }
        public int ItemNumber { get; set; }
        public string ContainerName { get; set; }
        public decimal Price { get; set; }        
        public bool IsDefault
        {
            get => _isDefault;
            set => SetProperty(ref _isDefault, value);
        }
    }
}
