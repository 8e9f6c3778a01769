/*
 * Terminal configuration for each ComputerId: the API key, Tid, pairing code, auth token, terminal
 * IP, API URL and GuId strings, plus the IsPrintAfterEnable flag.
 */
namespace Pos_dk.Models.FlatPay
{
    public class FlatPayModel
    {
        public int Id { get; set; }
        public int ComputerId { get; set; }
        public string ApiKey { get; set; }
        public string Tid { get; set; }
        public string PairingCode { get; set; }
        public string AuthToken { get; set; }
        public string TerminalIP { get; set; }
        public string ApiUrl { get; set; }
        public bool IsPrintAfterEnable { get; set; }
        public string GuId { get; set; }
    }
}
