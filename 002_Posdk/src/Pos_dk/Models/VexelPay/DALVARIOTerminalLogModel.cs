/*
 * Plain record of one terminal log entry, holding a reference, an amount, status text and a date,
 * with no behaviour of its own.
 */
using System;

namespace Pos_dk.Models.VexelPay
{
    public class DALVARIOTerminalLogModel
    {
        public string Reference { get; set; }
        public string Uti { get; set; }
        public decimal Amount { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public DateTime Date { get; set; }
    }
}
