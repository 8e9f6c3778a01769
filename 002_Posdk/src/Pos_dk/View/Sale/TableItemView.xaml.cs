/*
 * Lets the user drag a table tile across its parent Canvas and rounds its corners by shape name.
 * Pressing stores the grab point inside the tile and captures the mouse, moving keeps that point
 * under the pointer, and releasing ends the drag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pos_dk.View.Sale
{
    public partial class TableItemView : UserControl
    {
        private Point _dragOffset;
        private bool _isDragging;

        public TableItemView()
        {
            InitializeComponent();

            MouseLeftButtonDown += Table_MouseLeftButtonDown;
            MouseMove += Table_MouseMove;
            MouseLeftButtonUp += Table_MouseLeftButtonUp;
        }
        public void SetShape(string shape)
        {
            // Any other shape name, in any letter case, gets the small radius.
            if (shape.ToLower() == "round")
            {
                Table.CornerRadius = new CornerRadius(30);
            }
            else
            {
                Table.CornerRadius = new CornerRadius(5);
            }
        }
        private void Table_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragOffset = e.GetPosition(this);
            _isDragging = true;
            // Capture keeps move and release events arriving even after the pointer leaves the
            // tile.
            CaptureMouse();
        }

        private void Table_MouseMove(object sender, MouseEventArgs e)
        {
            if (_isDragging)
            {
                if (Parent is Canvas canvas)
                {
                    Point position = e.GetPosition(canvas);
                    // Grabbing at (20,10) in the tile with the pointer at (200,150) on the canvas
                    // puts the tile's corner at (180,140).
                    Canvas.SetLeft(this, position.X - _dragOffset.X);
                    Canvas.SetTop(this, position.Y - _dragOffset.Y);
                }
            }
        }

        private void Table_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _isDragging = false;
            ReleaseMouseCapture();
        }       
       
    }
}
