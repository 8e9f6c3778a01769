/*
 * Wraps a Material Design DialogHost holding a saving message and an indeterminate bar; callers
 * open and close it through its DialogHost's IsOpen.
 */
using System.Windows;
using System.Windows.Controls;

namespace Pos_dk.View
{
    /// <summary>
    /// Interaktionslogik for DialogBoxSaveProgressBar.xaml
    /// </summary>
    public partial class DialogBoxSaveProgressBar : UserControl
    {
        public DialogBoxSaveProgressBar()
        {
            InitializeComponent();
        }
    }
}
