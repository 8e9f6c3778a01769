/*
 * A small tile that shows Title and Value in two text blocks bound in its markup; both are
 * dependency properties so a host can bind to them.
 */
using System.Windows.Controls;

namespace Pos_dk.SubView
{
    /// <summary>
    /// Interaction logic for SubMenuControl.xaml
    /// </summary>
    public partial class ControlSmall : UserControl
    {
        public static readonly System.Windows.DependencyProperty TitleProperty =
            System.Windows.DependencyProperty.Register(nameof(Title), typeof(string), typeof(ControlSmall), new System.Windows.PropertyMetadata(""));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Registered without a default, so Value starts at 0 and the tile shows 0 until a host
        /// sets it.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ValueProperty =
            System.Windows.DependencyProperty.Register(nameof(Value), typeof(double), typeof(ControlSmall), new System.Windows.PropertyMetadata());

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public ControlSmall()
        {
            InitializeComponent();
        }
    }
}
