/*
 * A count together with the WPF visibility to show it with.
 */
using System.Windows;

namespace Pos_dk.Models
{
    public class IconModel
    {
        public int Count { get; set; }
        public Visibility IsVisible { get; set; }
    }
}
