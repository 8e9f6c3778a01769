/*
 * Small request and status shapes. One is a status value with its description and one is a
 * username and password pair. The last is a cancel request with a terminalId, a guid, an
 * objectType and a flag that turns off terminal prints.
 */
namespace Pos_dk.Models.FlatPay
{
    public class StatusModel
    {
        public string StatusValue { get; set; }
        public string StatusDescription { get; set; }
    }
    public class FlatPayConnectGuidRequest
    {
        public string username { get; set; }
        public string password { get; set; }
    }
    public class FlatPayConnectXZCancelTransactionRequest
    {
        public bool disableTerminalPrints { get; set; }
        public int terminalId { get; set; }
        public string guid { get; set; }
        public string objectType { get; set; }
    }
}
