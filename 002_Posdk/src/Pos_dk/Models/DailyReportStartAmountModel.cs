/*
 * Start amount record linked to a daily report through DailyReportId, with its date and comment.
 */
using System;

namespace Pos_dk.Models
{
    public class DailyReportStartAmountModel
    {
        public long Id { get; set; }
        public long DailyReportId { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
        public string Comment { get; set; } = null!;
    }
}
