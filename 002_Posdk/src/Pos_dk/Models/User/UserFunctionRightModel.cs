/*
 * Links one user to one user function by id, carrying both names and an IsEnable flag.
 */
namespace Pos_dk.Models.User
{
    public class UserFunctionRightModel
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public string UserName { get; set; }
        public string UserFunctionName { get; set; }
        public int UserFunctionId { get; set; }
        public bool IsEnable { get; set; }
    }
}
