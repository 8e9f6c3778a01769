/*
 * Bindable container that groups selectable items. Every scalar property keeps a private backing
 * field and passes it to SetProperty from ObservableObject. This covers Id, Name, IsMandatory,
 * MinValue, MaxValue, IsMultiSelect and CanDelete. Nothing here checks that MinValue is at most
 * MaxValue or that either value fits the number of Items.
 */
using System.Collections.ObjectModel;

namespace Pos_dk.Models.Restaurant
{
    public class ContainerDto : ObservableObject
    {
        private int _id;
        private string _name;
        private bool _isMandatory;
        private int _minValue;
        private int _maxValue;
        private bool _isMultiSelect;
        private bool _canDelete;
        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public bool IsMandatory
        {
            get => _isMandatory;
            set => SetProperty(ref _isMandatory, value);
        }
        public int MinValue
        {
            get => _minValue;
            set => SetProperty(ref _minValue, value);
        }
        public int MaxValue
        { 
            get => _maxValue;
            set => SetProperty(ref _maxValue, value);
        }
        public bool IsMultiSelect
        {
            get => _isMultiSelect;
            set => SetProperty(ref _isMultiSelect, value);
        }
        /// <summary>
        /// Items is created empty and has a plain setter, so replacing the whole collection does
        /// not go through SetProperty. Adding or removing items raises ObservableCollection's own
        /// collection-changed events.
        /// </summary>
        public ObservableCollection<ContainerItemDto> Items { get; set; } = new ObservableCollection<ContainerItemDto>();

        public bool CanDelete
        {
            get => _canDelete;
            set => SetProperty(ref _canDelete, value);
        }
    }
}
