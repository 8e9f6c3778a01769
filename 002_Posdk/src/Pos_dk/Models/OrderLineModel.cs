/*
 * One order line for display: quantity, item name and description, a comment, plus and minus item
 * comments, and a color string.
 */
namespace Pos_dk.Models
{
    public class OrderLineModel
    {
        public int Id { get; set; }
        public int Quantity { get; set; }
        public string ItemName { get; set; }
        public string ItemDescription { get; set; }
        public string Comment { get; set; }
        public string ItemCommentPlus { get; set; }
        public string ItemCommentMinus { get; set; }
        public string Color { get; set; }
    }
}
