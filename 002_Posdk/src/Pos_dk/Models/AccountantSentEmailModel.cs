/*
 * Record with an Id, a date range from QuarterStart to QuarterEnd, and a Created timestamp.
 */
using System;

namespace Pos_dk.Models
{
    public class AccountantSentEmailModel
    {
        public int Id { get; set; }
        public DateTime QuarterStart { get; set; }
        public DateTime QuarterEnd { get; set; }

        public DateTime Created { get; set; }
    }
}
