/*
 * Builds a grid of colour swatch buttons from the public static properties of the WPF Colors class
 * and reports the user's choice through the ColorSelected event. A swatch click sets SelectedBrush
 * to that button's brush and the remove button sets it to null, each before raising the event, so
 * a listener reads SelectedBrush inside its handler to tell a chosen colour from a cleared one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Pos_dk.View.HelperView
{
    public partial class ColorPickerView : UserControl
    {
        public SolidColorBrush SelectedBrush { get; private set; }
        public event RoutedEventHandler ColorSelected;

        public ColorPickerView()
        {
            InitializeComponent();
            // LoadColors uses ColorGrid and FindResource, so it has to run after
            // InitializeComponent has loaded the XAML.
            LoadColors();
        }

        private void RemoveColorButton_Click(object sender, RoutedEventArgs e)
        {
            SelectedBrush = null;
            ColorSelected?.Invoke(this, new RoutedEventArgs());
        }

        private void LoadColors()
        {
            var colorPropertyInfos = typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static);
            var myColors = colorPropertyInfos.Select(p => (Color)p.GetValue(null, null));

            // Several Colors properties share one ARGB value, so this list of colour strings keeps
            // just one swatch for each distinct value.
            List<string> _lstContains = new List<string>();

            foreach (var color in myColors)
            {
                if (!_lstContains.Contains(color.ToString()))
                {
                    _lstContains.Add(color.ToString());

                    var btn = new Button
                    {
                        Background = new SolidColorBrush(color),
                        Margin = new Thickness(4),
                        Height = 40,
                        Width = 40,
                        Tag = color,
                        Style = (Style)FindResource("MaterialDesignFlatButton")
                    };

                    btn.Click += (s, e) =>
                    {
                        // The brush is read back from the clicked button, so SelectedBrush is the
                        // same brush instance the swatch shows.
                        SelectedBrush = (s as Button).Background as SolidColorBrush;
                        ColorSelected?.Invoke(this, new RoutedEventArgs());
                    };

                    ToolTip oToolTip = new ToolTip
                    {
                        Content = color.ToString(),
                        Background = new SolidColorBrush(Colors.Black),
                        Foreground = new SolidColorBrush(Colors.White)
                    };
                    ToolTipService.SetToolTip(btn, oToolTip);



                    ColorGrid.Children.Add(btn);
                }
            }
        }
    }
}
