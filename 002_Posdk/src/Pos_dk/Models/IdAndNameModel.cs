/*
 * Plain id and name pair for simple lists and lookups.
 */
namespace Pos_dk.Models
{
    public class IdAndNameModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
