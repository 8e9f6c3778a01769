using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Pos_dk.View.Sale
{
    /// <summary>
    /// A resize grip of the sale window: dragging it near the right or bottom edge of targetTheEdge makes
    /// that Border grow. _moveMarge is how close (in pixels) to the edge the grip must be, _moveParameter
    /// how many pixels the Border grows per drag step.
    /// </summary>
    public class CustomResizeThumb : Thumb
    {
        public const double _moveMarge = 10;
        public const double _moveParameter = 2;

        public Border targetTheEdge { get; set; }
    }
}
