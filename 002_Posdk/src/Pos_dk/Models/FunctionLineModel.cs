/*
 * A function line entry: its id, name and whether it is shown.
 */
namespace Pos_dk.Models
{
    public class FunctionLineModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Show { get; set; }
    }
}
