/*
 * A price level as an id and a name, the type CustomerModel.PriceLevels holds.
 */
namespace Pos_dk.Models
{
    public class PriceLevelModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
