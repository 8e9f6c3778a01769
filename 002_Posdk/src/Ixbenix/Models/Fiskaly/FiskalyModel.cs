using Ixbenix.Fiskaly;

namespace Ixbenix.Models.Fiskaly
{
    public class FiskalyModel
    {
        public string TransactionId { get; set; }
        public ProcessDataStandardV1ReceiptReceipt_type Receipt_type { get; set; }
    }
}
