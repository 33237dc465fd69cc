using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The game's times: config and server strings read in the zone they name or the caller's default (Pacific for
    // event schedules and sales, UTC for synced timers), and durations shown as countdowns.
    public class TimeUtilsTests
    {
        static DateTime Utc(int month, int day, int hour)
        {
            return new DateTime(2026, month, day, hour, 0, 0, DateTimeKind.Utc);
        }

        [Fact]
        public void ATimeIsReadInTheZoneItsSuffixNames_ElseInTheCallersDefault_PacificKeepingSummerTime()
        {
            Assert.Equal(Utc(1, 15, 10), TimeUtils.GetDateTimeFromString("2026-01-15 10:00:00 UTC"));
            Assert.Equal(Utc(1, 15, 18), TimeUtils.GetDateTimeFromString("2026-01-15 10:00:00 P", TimeUtils.DefaultTimeZone.UTC));
            Assert.Equal(Utc(1, 15, 18), TimeUtils.GetDateTimeFromString("2026-01-15 10:00:00"));
            Assert.Equal(Utc(7, 15, 17), TimeUtils.GetDateTimeFromString("2026-07-15 10:00:00", TimeUtils.DefaultTimeZone.Pacific));
            Assert.Equal(Utc(7, 15, 10), TimeUtils.GetDateTimeFromString("2026-07-15 10:00:00", TimeUtils.DefaultTimeZone.UTC));
            Assert.Equal(new DateTime(2026, 7, 15, 10, 0, 0, DateTimeKind.Local).ToUniversalTime(),
                TimeUtils.GetDateTimeFromString("2026-07-15 10:00:00 L", TimeUtils.DefaultTimeZone.UTC));
            // "PM" is the hour's half of the day, not the zone
            Assert.Equal(Utc(1, 15, 22), TimeUtils.GetDateTimeFromString("2026-01-15 10:00:00 PM", TimeUtils.DefaultTimeZone.UTC));

            // what cannot be read is the caller's default time
            Assert.Equal(DateTime.MinValue, TimeUtils.GetDateTimeFromString("soon"));
            Assert.Equal(DateTime.MaxValue, TimeUtils.GetDateTimeFromString(null, TimeUtils.DefaultTime.Max));
        }

        [Fact]
        public void ADurationShowsAsDaysThenHoursMinutesAndSeconds_LeadingZerosOnlyWhereSomethingComesBefore()
        {
            GameObject text = new GameObject("Text");
            try
            {
                text.AddComponent<Text>();
                Assert.Equal("1d 2:03:04", TimeUtils.GetTimeString(new TimeSpan(1, 2, 3, 4)));
                Assert.Equal("5:07", TimeUtils.GetTimeString(new TimeSpan(0, 0, 5, 7)));
                Assert.Equal("0:09", TimeUtils.GetTimeString(TimeSpan.FromSeconds(9)));
                Assert.Equal("1:00:00", TimeUtils.GetTimeString(TimeSpan.FromHours(1)));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(text);
            }
        }
    }
}
