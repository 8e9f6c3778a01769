/*
 * Holds a single Definition string and has no other members.
 */
namespace Pos_dk.Models
{
    public class StoredProcedureModel
    {
        public string Definition { get; set; }
    }
}
