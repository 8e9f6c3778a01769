namespace Pos_dk.Models.Restaurant
{
    /// <summary>
    /// An item as the container manager lists and picks it: id, name and price.
    /// </summary>
    public class ItemDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
    }
}
