/*
 * Picture bytes stored under an integer id.
 */
namespace Pos_dk.Models
{
    public class ImageModel
    {
        public int Id { get; set; }
        public byte[] Image { get; set; }
    }
}
