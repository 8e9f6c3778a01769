/*
 * Links an item id to a color id under its own Id.
 */
namespace Pos_dk.Models
{
    public class ItemColorModel
    {
        public int Id { get; set; }
        public int ItemId { get; set; }
        public int ColorId { get; set; }
    }
}
