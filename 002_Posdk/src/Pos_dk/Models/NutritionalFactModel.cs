/*
 * One nutritional fact (energy, fat, sugar ...) with its unit and the value an item has for it.
 * StringValue is the typed text: setting it parses the text into Value. A change of Value marks
 * the fact IsChanged until AcceptChanges; ItemNutritionalFactId is the item's row for this fact,
 * 0 while the item has none.
 */
using Pos_dk.Models.Restaurant;
using System.ComponentModel;

namespace Pos_dk.Models
{
    public class NutritionalFactModel : ObservableObject, IChangeTracking
    {
        private int id;
        private string name;
        private string unit;
        private bool isMandatory;
        private int itemNutritionalFactId;
        private decimal value;
        private string stringValue;
        private bool isChanged;

        public int Id { get => id; set => SetProperty(ref id, value); }
        public string Name { get => name; set => SetProperty(ref name, value); }
        public string Unit { get => unit; set => SetProperty(ref unit, value); }
        public bool IsMandatory { get => isMandatory; set => SetProperty(ref isMandatory, value); }
        public int ItemNutritionalFactId { get => itemNutritionalFactId; set => SetProperty(ref itemNutritionalFactId, value); }

        public decimal Value
        {
            get => this.value;
            set
            {
                if (SetProperty(ref this.value, value))
                    IsChanged = true;
            }
        }

        public string StringValue
        {
            get => stringValue;
            set
            {
                SetProperty(ref stringValue, value);
                Value = Helper.TryParse.ReturnDecimalFromText(value);
            }
        }

        public bool IsChanged { get => isChanged; set => SetProperty(ref isChanged, value); }

        public void AcceptChanges()
        {
            IsChanged = false;
        }
    }
}
