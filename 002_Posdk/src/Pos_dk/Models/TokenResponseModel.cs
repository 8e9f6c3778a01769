/*
 * Wraps one Token string so it can be passed as an object.
 */
namespace Pos_dk.Models
{
    public class TokenResponseModel
    {
        public string Token { get; set; }
    }
}
