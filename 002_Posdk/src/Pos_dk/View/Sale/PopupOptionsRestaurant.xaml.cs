using System.Windows;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// The texts the restaurant popup can show.
    /// </summary>
    public enum PopupOptionsRestaurantText
    {
        QuantityTip
    }

    /// <summary>
    /// Small message window of the restaurant sale screen; the caller picks the text through
    /// MainView.SetPopupText and shows it with ShowDialog.
    /// </summary>
    public partial class PopupOptionsRestaurant : Window
    {
        public PopupOptionsRestaurant()
        {
            InitializeComponent();
        }

        /// <summary>The window is its own view.</summary>
        public PopupOptionsRestaurant MainView => this;

        public void SetPopupText(PopupOptionsRestaurantText text)
        {
            switch (text)
            {
                case PopupOptionsRestaurantText.QuantityTip:
                    TextBlockPopupText.Text = "Type the quantity followed by * before choosing the item, e.g. 3* and then the item.";
                    break;
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
