using System.Windows;
using Pos_dk.Helper;
using Pos_dk.Models;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// Asks for the price and quantity of a touched item. Until OK is pressed the item's own
    /// price and a quantity of 1 stand.
    /// </summary>
    public partial class PriceForm : Window
    {
        public string priceValue { get; private set; }
        public int quantityValue { get; private set; } = 1;

        public PriceForm(ItemModel item)
        {
            InitializeComponent();
            priceValue = item.Price;
            TextBlockItem.Text = item.DescriptionOrModelNo;
            TextBoxPrice.Text = item.Price;
            Loaded += (s, e) =>
            {
                TextBoxPrice.Focus();
                TextBoxPrice.SelectAll();
            };
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            priceValue = TextBoxPrice.Text;
            int quantity = TryParse.ReturnIntFromText(TextBoxQuantity.Text);
            quantityValue = quantity > 0 ? quantity : 1;
            DialogResult = true;
        }
    }
}
