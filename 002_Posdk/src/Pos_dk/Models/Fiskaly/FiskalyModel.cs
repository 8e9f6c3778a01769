/*
 * Pairs a transaction id with a Fiskaly receipt type value.
 */
using Pos_dk.Fiskaly;

namespace Pos_dk.Models.Fiskaly
{
    public class FiskalyModel
    {
        public string TransactionId { get; set; }
        public ProcessDataStandardV1ReceiptReceipt_type Receipt_type { get; set; }
    }
}
