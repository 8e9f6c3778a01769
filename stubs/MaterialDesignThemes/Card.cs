// Stand-in for MaterialDesignThemes' Card (Material Design in XAML), which no package registry here
// serves: a content control drawn as a paper-coloured panel with rounded corners and a light shadow
// (default style in Controls.xaml).
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    public class Card : ContentControl
    {
        static Card()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Card), new FrameworkPropertyMetadata(typeof(Card)));
        }
    }
}
