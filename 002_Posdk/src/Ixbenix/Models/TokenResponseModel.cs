namespace Ixbenix.Models
{
    public class TokenResponseModel
    {
        public string Token { get; set; }
    }
}
