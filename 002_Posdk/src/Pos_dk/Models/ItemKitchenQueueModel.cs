/*
 * Record holding one level's name and its LevelOrder number.
 */
namespace Pos_dk.Models
{
    public class ItemKitchenQueueModel
    {
        public int LevelOrder { get; set; }
        public string LevelName { get; set; }
    }
}
