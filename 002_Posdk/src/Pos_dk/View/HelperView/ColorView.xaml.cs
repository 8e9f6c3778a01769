/*
 * Wraps a colour picker with buttons to clear the colour, save it, and copy or paste it through
 * the clipboard as text. Saving raises ColorSelected with the picker as the sender, so listeners
 * read the chosen colour from that sender.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Pos_dk.View.HelperView
{
    /// <summary>
    /// Interaction logic for ColorView.xaml
    /// </summary>
    public partial class ColorView : UserControl
    {
        public event RoutedEventHandler ColorSelected;

        public SolidColorBrush SelectedBrush { get; private set; }

        public ColorView()
        {
            InitializeComponent();
        }

        private void ButtonCleare_Click(object sender, RoutedEventArgs e)
        {
            // Clearing sets Transparent instead of removing the colour, so the picker still holds
            // a value.
            ColorPicker.Color = System.Windows.Media.Colors.Transparent;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The sender is the picker rather than this control, and a new RoutedEventArgs is
            // passed with no routed event set.
            ColorSelected?.Invoke(this.ColorPicker, new RoutedEventArgs());
        }

        private void ContentPaste_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ConvertFromString accepts colour names or hex text such as #FF0000. Text it
                // cannot parse throws a FormatException, which is caught so the current colour
                // stays.
                Color? color = ColorConverter.ConvertFromString(Clipboard.GetText()) as Color?;
                if (color.HasValue)
                    ColorPicker.Color = color.Value;
            }
            catch (System.FormatException)
            {
            }
        }

        private void ContentCopy_Click(object sender, RoutedEventArgs e)
        {
            // Color.ToString gives #AARRGGBB text, which the paste handler can parse back.
            Clipboard.SetText(ColorPicker.Color.ToString(), TextDataFormat.UnicodeText);
        }
    }
}
