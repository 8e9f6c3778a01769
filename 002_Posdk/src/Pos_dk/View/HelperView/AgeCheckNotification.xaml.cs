/*
 * Builds a user control that shows an age-check notice for one item and its minimum age, filling
 * in fixed English texts and recolouring the root border from an optional colour argument.
 */
using System.Windows;
using System.Windows.Controls;
using Pos_dk.Helper;


namespace Pos_dk.View.HelperView
{
    /// <summary>
    /// Interaction logic for AgeCheckNotification.xaml
    /// </summary>
    public partial class AgeCheckNotification : UserControl
    {
        public AgeCheckNotification(string itemName, int minAge, string color = null)
        {
            InitializeComponent();

            this.TitleText.Text = "Age check required";
            this.ItemText.Text = itemName;
            this.MessageText.Text = "Ask the customer for a valid ID";
            this.HintText.Text = "Tap to dismiss";
            this.MinAge.Text = minAge.ToString();

            // This cast throws an InvalidCastException if the control's root content is not a
            // Border.
            Border rootBorder = (Border)Content;

            rootBorder.Background = ColorHelper.ToBrush(color, rootBorder.Background);
        }
    }
}
