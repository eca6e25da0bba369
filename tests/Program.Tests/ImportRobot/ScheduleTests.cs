using System;
using System.Reflection;
using Xunit;

namespace Program.Tests.ImportRobot
{
    /// <summary>
    /// When a job is due, as PollingWorker asks each schedule (IsDue, GetSecondsUntilDue). A
    /// schedule reads its mode, interval, times and days in Schedule.LoadSettings, whose first line
    /// is a hidden string; here they are set as LoadSettings sets them.
    /// </summary>
    public class ScheduleTests
    {
        static Schedule Made(string kind, int interval = 0, TimeSpan[] times = null, int[] days = null, DateTime? lastRun = null)
        {
            object mode = Enum.Parse(typeof(Schedule).GetNestedType("ScheduleKind", BindingFlags.NonPublic), kind);
            return Jobs.Made<DocumentFileImporter>(("kind", mode), ("intervalSeconds", interval), ("times", times), ("days", days), ("lastRun", lastRun ?? DateTime.MinValue));
        }

        [Fact]
        public void IntervalDailyAndWeeklySchedulesDecideWhenTheJobIsDue()
        {
            DateTime now = DateTime.Now;
            TimeSpan minuteAgo = now - DateTime.Today - TimeSpan.FromMinutes(1);

            // Every 10 seconds: due at once, then once 10 seconds have passed since the last run.
            Schedule interval = Made("Interval", 10);
            Assert.True(interval.IsDue());
            interval.MarkRun();
            Assert.False(interval.IsDue());
            Assert.InRange(interval.GetSecondsUntilDue(), 9, 10);
            Assert.True(Made("Interval", 10, lastRun: now.AddSeconds(-11)).IsDue());

            // Daily: a time passed since the last run is due; once run, it is due again the next day.
            Schedule daily = Made("Daily", times: new[] { minuteAgo }, lastRun: now.AddHours(-1));
            Assert.True(daily.IsDue());
            daily.MarkRun();
            Assert.InRange(daily.GetSecondsUntilDue(), 86400 - 65, 86400 - 59);
            Assert.InRange(Made("Daily", times: new[] { minuteAgo + TimeSpan.FromHours(2) }, lastRun: now).GetSecondsUntilDue(), 7200 - 65, 7200 - 59);

            // Weekly, day 1 = Monday: today's passed time is due once; tomorrow's day is a day away.
            int today = ((int)now.DayOfWeek + 6) % 7 + 1;
            Schedule weekly = Made("Weekly", times: new[] { minuteAgo }, days: new[] { today }, lastRun: now.AddHours(-1));
            Assert.True(weekly.IsDue());
            weekly.MarkRun();
            Assert.InRange(weekly.GetSecondsUntilDue(), 7 * 86400 - 65, 7 * 86400 - 59);
            Assert.InRange(Made("Weekly", times: new[] { minuteAgo }, days: new[] { today + 1 }, lastRun: now).GetSecondsUntilDue(), 86400 - 65, 86400 - 59);
        }
    }
}
