/*
 * Code-behind for a XAML user control; its constructor only loads the markup-defined layout.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;


namespace Pos_dk.View
{
    public partial class DialogBoxDelete : UserControl
    {
        public DialogBoxDelete()
        {
            InitializeComponent();
        }
    }
}
