/*
 * Holds one weekday and time window of an offer, plus display text for both.
 */
using System;

namespace Pos_dk.Models.Item
{
    public class OfferScheduleModel
    {
        public int OfferId { get; set; }

        public int DayOfWeek { get; set; }

        // Friendly display property
        public string DayName => $"{(System.DayOfWeek)DayOfWeek}";

        public TimeSpan StartTime { get; set; }

        public TimeSpan EndTime { get; set; }

        /// <summary>
        /// For example 09:30 and 17:00 give "09:30 - 17:00".
        /// </summary>
        public string DayTime =>
            $"{StartTime:hh\\:mm} - {EndTime:hh\\:mm}";
    }
}
