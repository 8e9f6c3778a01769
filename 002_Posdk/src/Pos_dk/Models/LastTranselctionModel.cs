/*
 * Record holding a string Id and whether that entry IsCompleted, which is false by default.
 */
namespace Pos_dk.Models
{
    public class LastTranselctionModel
    {
        public string Id { get; set; } = null!;
        public bool IsCompleted { get; set; } = false;
    }
}
