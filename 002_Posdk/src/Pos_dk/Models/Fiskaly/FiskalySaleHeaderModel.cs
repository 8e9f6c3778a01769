/*
 * Records the transaction state for one sale header. It pairs the header id and PcId with a
 * transaction id, a revision, a state string, the QR string, start and end times, and a receipt
 * type.
 */
using System;

namespace Pos_dk.Models.Fiskaly
{
    public class FiskalySaleHeaderModel
    {
        public long Id { get; set; }
        public long HeaderId { get; set; }
        public int PcId { get; set; }
        public int TxRevision { get; set; }
        public string State { get; set; }
        public string TransactionId { get; set; }
        public string QR { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDat { get; set; }
        public string ReceiptType { get; set; }
    }
}
