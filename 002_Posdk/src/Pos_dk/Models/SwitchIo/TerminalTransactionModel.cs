/*
 * One terminal transaction record. TransactionId starts as an empty string rather than null, while
 * Status starts null.
 */
using System;

namespace Pos_dk.Models.SwitchIo
{
    public class TerminalTransactionModel
    {
        public long Id { get; set; }
        public string TransactionId { get; set; } = string.Empty;
        public int Computerid { get; set; }
        public decimal Amount { get; set; }
        public string Status { get; set; }
        public DateTime Created { get; set; }
    }
}
