namespace Pos_dk.Models.WordPress
{
    /// <summary>
    /// A POS item group as read for the web shop upload, with the category id the shop gave it.
    /// </summary>
    public class WP_DB_GroupsModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public byte[] Image { get; set; }
        public int WordPressId { get; set; }
    }
}
