/*
 * Record for one restaurant tab: Id, TabName, a Data string and a background image as raw bytes.
 */
namespace Pos_dk.Models
{
    public class RestaurantTableModel
    {
        public int Id { get; set; }
        public string TabName { get; set; }
        public string Data { get; set; }
        public byte[] BgImage { get; set; }
    }
}
