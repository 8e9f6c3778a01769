namespace Pos_dk.Models.Restaurant
{
    /// <summary>
    /// One choice (an item) inside a container step of a restaurant menu. IsSelected and Quantity
    /// raise PropertyChanged when they change; RefreshIsSelected raises it for IsSelected without a
    /// change, so a toggle that was refused snaps back to the stored state.
    /// </summary>
    public class OptionChoiceViewModel : ObservableObject
    {
        public int ItemId { get; set; }
        public string ItemName { get; set; } = "";
        public int ItemNumber { get; set; }
        public decimal Price { get; set; }
        public int UnitId { get; set; }
        public int GroupId { get; set; }
        public int TaxId { get; set; }
        public decimal TaxPercent { get; set; }
        public bool IsDefault { get; set; }
        public bool IsMandatory { get; set; }
        public int ContainerId { get; set; }
        public string ContainerName { get; set; } = "";
        public int Queue { get; set; }
        public ContainerStepViewModel ParentStep { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        private int _quantity;
        public int Quantity
        {
            get => _quantity;
            set => SetProperty(ref _quantity, value);
        }

        public void RefreshIsSelected()
        {
            OnPropertyChanged(nameof(IsSelected));
        }
    }
}
