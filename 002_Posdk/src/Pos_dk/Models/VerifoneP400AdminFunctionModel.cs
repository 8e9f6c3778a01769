/*
 * Pairs an Id and Name with an IsActive flag that defaults to false.
 */
namespace Pos_dk.Models
{
    public class VerifoneP400AdminFunctionModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
    }
}
