// Stand-in for MaterialDesignThemes' HintAssist and TextFieldAssist (Material Design in XAML), which no
// package registry here serves. A field given a Hint shows it in grey while the field is empty and as a
// small caption above it once filled (a DatePicker always above, as it shows its own watermark), drawn
// by an adorner over the field. The POS only clears SuffixText (sets it to ""), so no suffix is drawn.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist), new FrameworkPropertyMetadata(null, TextFieldAdorner.OnFieldPropertyChanged));

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);
    }

    public static class TextFieldAssist
    {
        public static readonly DependencyProperty SuffixTextProperty = DependencyProperty.RegisterAttached(
            "SuffixText", typeof(string), typeof(TextFieldAssist), new FrameworkPropertyMetadata(null));

        public static void SetSuffixText(DependencyObject element, string value) => element.SetValue(SuffixTextProperty, value);
    }

    /// <summary>
    /// Draws the hint of one field; laid on the field's adorner layer while the field is loaded.
    /// </summary>
    internal sealed class TextFieldAdorner : Adorner
    {
        private static readonly DependencyProperty AdornerProperty = DependencyProperty.RegisterAttached(
            "TextFieldAdorner", typeof(TextFieldAdorner), typeof(TextFieldAdorner), new PropertyMetadata(null));

        private static readonly DependencyProperty HookedProperty = DependencyProperty.RegisterAttached(
            "TextFieldAdornerHooked", typeof(bool), typeof(TextFieldAdorner), new PropertyMetadata(false));

        private TextFieldAdorner(UIElement field) : base(field)
        {
            IsHitTestVisible = false;
        }

        internal static void OnFieldPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement field))
                return;

            if (!(bool)field.GetValue(HookedProperty))
            {
                field.SetValue(HookedProperty, true);
                field.Loaded += (s, a) => Attach(field);
                field.Unloaded += (s, a) => Detach(field);
                field.IsVisibleChanged += (s, a) => Refresh(field);
                // Only these three field types get a change event hooked; any other field, a
                // ComboBox for one, is not refreshed when its value changes, and IsEmpty treats it
                // as never empty, so its hint always shows as the caption, whereas the library
                // also floats hints on combo boxes.
                switch (field)
                {
                    case TextBox textBox:
                        textBox.TextChanged += (s, a) => Refresh(field);
                        break;
                    case PasswordBox passwordBox:
                        passwordBox.PasswordChanged += (s, a) => Refresh(field);
                        break;
                    case DatePicker datePicker:
                        datePicker.SelectedDateChanged += (s, a) => Refresh(field);
                        break;
                }
                if (field.IsLoaded)
                    Attach(field);
            }
            Refresh(field);
        }

        private static void Refresh(FrameworkElement field)
        {
            (field.GetValue(AdornerProperty) as TextFieldAdorner)?.InvalidateVisual();
        }

        private static void Attach(FrameworkElement field)
        {
            if (field.GetValue(AdornerProperty) != null)
                return;
            var layer = AdornerLayer.GetAdornerLayer(field);
            if (layer == null)
                return;

            var adorner = new TextFieldAdorner(field);
            field.SetValue(AdornerProperty, adorner);
            layer.Add(adorner);
        }

        private static void Detach(FrameworkElement field)
        {
            if (!(field.GetValue(AdornerProperty) is TextFieldAdorner adorner))
                return;
            (VisualTreeHelper.GetParent(adorner) as AdornerLayer)?.Remove(adorner);
            field.ClearValue(AdornerProperty);
        }

        private bool IsEmpty()
        {
            switch (AdornedElement)
            {
                case TextBox textBox:
                    return string.IsNullOrEmpty(textBox.Text);
                case PasswordBox passwordBox:
                    return passwordBox.Password.Length == 0;
                default:
                    return false;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var field = (FrameworkElement)AdornedElement;
            if (!field.IsVisible)
                return;

            var control = field as Control;
            var typeface = control != null
                ? new Typeface(control.FontFamily, control.FontStyle, control.FontWeight, control.FontStretch)
                : new Typeface(SystemFonts.MessageFontFamily.Source);
            var fontSize = control?.FontSize ?? SystemFonts.MessageFontSize;
            var padding = control != null ? control.Padding.Left + control.BorderThickness.Left + 2 : 2;
            var pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;

            var hint = HintAssist.GetHint(field)?.ToString();
            if (string.IsNullOrEmpty(hint))
                return;
            if (IsEmpty())
            {
                var text = new FormattedText(hint, CultureInfo.CurrentCulture, field.FlowDirection, typeface, fontSize, Brushes.Gray, pixelsPerDip);
                drawingContext.DrawText(text, new Point(padding, Math.Max(0, (field.ActualHeight - text.Height) / 2)));
            }
            else
            {
                // The caption is three quarters of the field's font size, never below 8, and is
                // drawn wholly above the field's top edge on the adorner layer, while the library
                // moves the hint inside the field's own template.
                var caption = new FormattedText(hint, CultureInfo.CurrentCulture, field.FlowDirection, typeface, Math.Max(8, fontSize * 0.75), Brushes.Gray, pixelsPerDip);
                drawingContext.DrawText(caption, new Point(padding, -caption.Height));
            }
        }
    }
}
