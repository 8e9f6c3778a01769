using System.Windows.Controls;

namespace Pos_dk.View
{
    /// <summary>
    /// Interaction logic for CalanderBrowserControl.xaml
    /// </summary>
    public partial class CalanderBrowserControl : UserControl
    {
        public CalanderBrowserControl()
        {
            InitializeComponent();
        }
    }
}
