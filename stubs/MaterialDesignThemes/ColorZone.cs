// Stand-in for MaterialDesignThemes' ColorZone (Material Design in XAML), which no package registry here
// serves: a content control that paints its area in the theme's colours (Standard) or in its own
// Background/Foreground (Custom). Look in Controls.xaml.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    public enum ColorZoneMode
    {
        Standard,
        Custom,
    }

    public class ColorZone : ContentControl
    {
        static ColorZone()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorZone), new FrameworkPropertyMetadata(typeof(ColorZone)));
        }

        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register(
            nameof(Mode), typeof(ColorZoneMode), typeof(ColorZone), new FrameworkPropertyMetadata(ColorZoneMode.Standard));

        public ColorZoneMode Mode
        {
            get => (ColorZoneMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }
    }
}
