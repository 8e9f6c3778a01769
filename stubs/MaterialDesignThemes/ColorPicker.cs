// Stand-in for MaterialDesignThemes' ColorPicker (Material Design in XAML), which no package registry
// here serves: a swatch of the current Color over four sliders (alpha, red, green, blue) that change it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public class ColorPicker : Control
    {
        private readonly Border _swatch = new Border { Height = 40, Margin = new Thickness(0, 0, 0, 8), BorderThickness = new Thickness(1), BorderBrush = Brushes.Gray };
        private readonly Slider _alpha = NewSlider();
        private readonly Slider _red = NewSlider();
        private readonly Slider _green = NewSlider();
        private readonly Slider _blue = NewSlider();
        private readonly FrameworkElement _root;
        private bool _syncing;

        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            nameof(Color), typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Transparent, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColorChanged));

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public ColorPicker()
        {
            var panel = new StackPanel();
            panel.Children.Add(_swatch);
            foreach (var slider in new[] { _alpha, _red, _green, _blue })
            {
                slider.ValueChanged += (s, e) => ReadSliders();
                panel.Children.Add(slider);
            }
            _root = panel;
            // The built panel becomes the sole visual child and GetVisualChild always returns it,
            // so a ControlTemplate set on this picker is never shown, unlike the library's
            // ColorPicker, which draws from its template.
            AddVisualChild(_root);
            ShowColor();
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _root;

        protected override Size MeasureOverride(Size constraint)
        {
            _root.Measure(constraint);
            return _root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        private static Slider NewSlider()
        {
            return new Slider { Minimum = 0, Maximum = 255, SmallChange = 1, LargeChange = 16, IsSnapToTickEnabled = true, TickFrequency = 1, Margin = new Thickness(0, 2, 0, 2) };
        }

        private static void OnColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).ShowColor();
        }

        private void ShowColor()
        {
            var color = Color;
            _swatch.Background = new SolidColorBrush(color);
            if (_syncing)
                return;
            _syncing = true;
            try
            {
                _alpha.Value = color.A;
                _red.Value = color.R;
                _green.Value = color.G;
                _blue.Value = color.B;
            }
            finally
            {
                _syncing = false;
            }
        }

        private void ReadSliders()
        {
            if (_syncing)
                return;
            _syncing = true;
            try
            {
                Color = Color.FromArgb((byte)_alpha.Value, (byte)_red.Value, (byte)_green.Value, (byte)_blue.Value);
            }
            finally
            {
                _syncing = false;
            }
        }
    }
}
