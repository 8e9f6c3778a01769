/*
 * Pairs a WPF UserControl instance with a Uri string, with no behaviour.
 */
using System.Windows.Controls;

namespace Pos_dk.Models
{
    public class UserControlModel
    {
        public UserControl UserControl { get; set; }
        public string Uri { get; set; }
    }
}
