/*
 * A named user function with a comment, identified by an integer id.
 */
namespace Pos_dk.Models.User
{
    public class UserFunctionModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Comment { get; set; }
    }
}
