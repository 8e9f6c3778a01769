/*
 * Carries a card-terminal transaction request: terminal id, type, whole-number amount, guid,
 * language and reference, with terminal prints disabled by default.
 */
namespace Pos_dk.Models
{
    public class FlatPayConnectTransactionRequestModel
    {
        public int terminalId { get; set; }
        public string transactionType { get; set; }
        public int amount { get; set; }
        public string guid { get; set; }
        public string language { get; set; }
        public bool disableTerminalPrints { get; set; } = true;
        public string reference { get; set; }
    }
}
