/*
 * The test builds OfferModel instances with dates relative to today and adds OfferScheduleModel
 * entries one by one. It checks when IsActiveNow turns true or false.
 */
using System;
using Pos_dk.Models;
using Pos_dk.Models.Item;
using Xunit;

namespace Pos_dk.Tests
{
    // The sale screen and price labels use an offer's price only while IsActiveNow holds.
    public class OfferModelTests
    {
        [Fact]
        public void IsActiveNow_WithinItsDatesAndOnAScheduledDay()
        {
            DateTime now = DateTime.Now;
            int today = (int)now.DayOfWeek;
            // EndDate is today at midnight, yet the offer is active now, so the end date counts
            // for the whole day.
            var offer = new OfferModel { StartDate = now.Date.AddDays(-1), EndDate = now.Date };
            Assert.True(offer.IsActiveNow());

            // (today + 3) % 7 is always another weekday; for example, Friday (5) gives Monday (1).
            // Once a schedule exists, today must match one of them.
            offer.Schedules.Add(new OfferScheduleModel { DayOfWeek = (today + 3) % 7, StartTime = TimeSpan.Zero, EndTime = TimeSpan.FromDays(1) });
            Assert.False(offer.IsActiveNow());
            // A window from zero to a full day covers any time of today.
            offer.Schedules.Add(new OfferScheduleModel { DayOfWeek = today, StartTime = TimeSpan.Zero, EndTime = TimeSpan.FromDays(1) });
            Assert.True(offer.IsActiveNow());

            // Ranges that ended yesterday or begin tomorrow are inactive whatever the schedules.
            Assert.False(new OfferModel { StartDate = now.Date.AddDays(-9), EndDate = now.Date.AddDays(-1) }.IsActiveNow());
            Assert.False(new OfferModel { StartDate = now.Date.AddDays(1), EndDate = now.Date.AddDays(9) }.IsActiveNow());
        }
    }
}
