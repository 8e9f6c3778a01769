/*
 * Position, size and visibility of a named border inside a named window, with X and Y as its
 * position.
 */
namespace Pos_dk.Models
{
    public class DynamicBorderModel
    {
        public string WindowName { get; set; }
        public string BorderName { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public bool Show { get; set; }
    }
}
