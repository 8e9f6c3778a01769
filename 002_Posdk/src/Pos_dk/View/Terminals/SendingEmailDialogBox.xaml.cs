/*
 * Hosts a fixed sending-email dialog; the code-behind only loads the XAML layout and holds no
 * state or handlers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Pos_dk.View.Terminals
{
    /// <summary>
    /// Interaction logic for SendingEmailDialogBox.xaml
    /// </summary>
    public partial class SendingEmailDialogBox : UserControl
    {
        public SendingEmailDialogBox()
        {
            InitializeComponent();
        }
    }
}
