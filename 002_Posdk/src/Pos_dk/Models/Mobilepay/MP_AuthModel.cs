namespace Pos_dk.Models.Mobilepay 
{
    /// <summary>
    /// Access token answer of the MobilePay API; expires_on is the expiry as Unix seconds.
    /// </summary>
    public class MP_AuthModel
    {
        public string access_token { get; set; }

        public long expires_on { get; set; }
    }
}
