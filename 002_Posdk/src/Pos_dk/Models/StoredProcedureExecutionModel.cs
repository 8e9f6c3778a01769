/*
 * Plain data holder for a stored procedure entry, with a run flag, an optional start time and an
 * optional repeat interval.
 */
using System;

namespace Pos_dk.Models
{
    public class StoredProcedureExecutionModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool AutoRun { get; set; }
        public TimeSpan? StartTime { get; set; }
        public int? RepeatTaskEvery { get; set; }
    }
}
