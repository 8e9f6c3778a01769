using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;


namespace Ixbenix.View
{
    public partial class DialogBoxDelete : UserControl
    {
        public DialogBoxDelete()
        {
            InitializeComponent();
        }
    }
}
