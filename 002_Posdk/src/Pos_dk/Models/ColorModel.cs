/*
 * Named colour with its hex text, linked to an item colour through ItemColorId.
 */
namespace Pos_dk.Models
{
    public class ColorModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Hex { get; set; }
        public int ItemColorId { get; set; }
    }
}
