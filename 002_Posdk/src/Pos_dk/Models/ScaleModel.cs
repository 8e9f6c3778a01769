/*
 * Pairs an integer Id with a Name; both are stored as given.
 */
namespace Pos_dk.Models
{
    public class ScaleModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
