/*
 * Record of one counting or day close, keyed by PengOptalingId, ComputerId and BogforingId:
 * counted totals, open and close dates with names, start amount, withdrawals, bank transfers, tips
 * and surcharge, all amounts as decimals starting at 0.
 */
using System;

namespace Pos_dk.Models
{
    public class DailyReportModel
    {
        public int PengOptalingId { get; set; }
        public decimal CountedCash { get; set; }
        public decimal CountedDankort { get; set; }
        public decimal Cash { get; set; }
        /// <summary>
        /// OpenDate and CloseDate are non-nullable, so an unset one reads as DateTime.MinValue, not
        /// null.
        /// </summary>
        public DateTime OpenDate { get; set; }
        public DateTime CloseDate { get; set; }
        public string OpenName { get; set; }
        public string CloseName { get; set; }
        public int ComputerId { get; set; }
        public decimal StartAmount { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// UdenlandskeValutaType is text and UdenlandskeValutaValue a decimal; nothing pairs or
        /// checks them.
        /// </summary>
        public string UdenlandskeValutaType { get; set; }
        public decimal UdenlandskeValutaValue { get; set; }
        public decimal WithdrawCash { get; set; }
        public decimal CashToBank { get; set; }
        public decimal DegitalToBank { get; set; }
        public int BogforingId { get; set; }
        public decimal CashTips { get; set; }
        public decimal DigitalTips { get; set; }
        public decimal Surcharge { get; set; }
    }
}
