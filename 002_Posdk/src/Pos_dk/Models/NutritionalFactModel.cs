/*
 * One nutritional fact (energy, fat, sugar ...) with its unit and the value an item has for it.
 * StringValue is the typed text: setting it parses the text into Value. A change of Value marks
 * the fact IsChanged until AcceptChanges; ItemNutritionalFactId is the item's row for this fact,
 * 0 while the item has none.
 */
using System.ComponentModel;

namespace Pos_dk.Models
{
    public class NutritionalFactModel : INotifyPropertyChanged, IChangeTracking
    {
        private int id;
        private string name;
        private string unit;
        private bool isMandatory;
        private int itemNutritionalFactId;
        private decimal value;
        private string stringValue;
        private bool isChanged;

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

        public string Unit
        {
            get => unit;
            set
            {
                unit = value;
                RaisePropertyChanged(nameof(Unit));
            }
        }

        public bool IsMandatory
        {
            get => isMandatory;
            set
            {
                isMandatory = value;
                RaisePropertyChanged(nameof(IsMandatory));
            }
        }

        public int ItemNutritionalFactId
        {
            get => itemNutritionalFactId;
            set
            {
                itemNutritionalFactId = value;
                RaisePropertyChanged(nameof(ItemNutritionalFactId));
            }
        }

        public decimal Value
        {
            get => this.value;
            set
            {
                if (this.value != value)
                    IsChanged = true;
                this.value = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        public string StringValue
        {
            get => stringValue;
            set
            {
                stringValue = value;
                Value = Helper.TryParse.ReturnDecimalFromText(value);
                RaisePropertyChanged(nameof(StringValue));
            }
        }

        public bool IsChanged
        {
            get => isChanged;
            set
            {
                isChanged = value;
                RaisePropertyChanged(nameof(IsChanged));
            }
        }

        public void AcceptChanges()
        {
            IsChanged = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
