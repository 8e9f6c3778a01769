/*
 * A larger tile with the same behaviour: Title and Value are dependency properties that its markup
 * shows in two text blocks.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.SubView
{
    /// <summary>
    /// Interaction logic for SubMenuControlLarge.xaml
    /// </summary>
    public partial class ControlLarge : UserControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(ControlLarge), new PropertyMetadata(""));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// No default value is given, so Value reads 0 until set, while Title starts as an empty
        /// string.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(double), typeof(ControlLarge), new PropertyMetadata());

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public ControlLarge()
        {
            InitializeComponent();
        }
    }
}
