/*
 * Pairs an Id with an IsOpen flag that defaults to false.
 */
namespace Pos_dk.Models
{
    public class LagerStatusStartEndModel
    {
        public int Id { get; set; }
        public bool IsOpen { get; set; }
    }
}
