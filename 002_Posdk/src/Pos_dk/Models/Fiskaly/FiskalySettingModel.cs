/*
 * Configuration record per PcId and LicenseId. It holds the API key and secret, a token, a client
 * id, Tss_Id, admin PUK and PIN values and a base URL, all as plain strings with no validation.
 */
namespace Pos_dk.Models.Fiskaly
{
    public class FiskalySettingModel
    {
        public int Id { get; set; }
        public int PcId { get; set; }
        public int LicenseId { get; set; }
        public string API_KEY { get; set; }
        public string API_SECRET { get; set; }
        public string Token { get; set; }
        public string ClientId { get; set; }
        public string Tss_Id { get; set; }
        public string AdminPuk { get; set; }
        public string AdminPin { get; set; }
        public string BaseUrl { get; set; }
    }
}
