/*
 * The value of one nutritional fact, linked through NutritionalFactId and stored under Id.
 */
namespace Pos_dk.Models
{
    public class ItemNutritionalFactMode
    {
        public int Id { get; set; }
        public int NutritionalFactId { get; set; }
        public decimal Value { get; set; }
    }
}
