/*
 * Plain unit record with an identifier and two forms of the name.
 */
namespace Pos_dk.Models
{
    public class UnitModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DanishName { get; set; }
    }
}
