/*
 * Base class for a named job schedule whose timing comes from its configuration. SetConfig parses
 * a mode: a fixed interval in seconds, or daily, weekly, monthly or yearly slots built from times
 * of day and day numbers. GetSecondsUntilDue compares those slots with the last run time, and
 * IsDue is true when that count reaches zero. MarkRun must be called after each run, or the same
 * slot keeps reporting as due.
 */
using System;
using System.Linq;
using MelnoTec.Common;

internal abstract class Schedule
{
    private string name;
    private IConfig config;
    private DateTime lastRun;
    private int intervalSeconds;
    private ScheduleKind kind;
    private TimeSpan[] times;
    private int[] days;

    internal abstract int Run();

    public Schedule(string name, IConfig config)
    {
        // lastRun must be MinValue before SetConfig runs, because LoadSettings checks for
        // MinValue. SetName also comes first, because LoadSettings error messages include the
        // name.
        lastRun = DateTime.MinValue;
        SetName(name);
        SetConfig(config);
    }

    public string GetName()
    {
        return name;
    }

    private void SetName(string value)
    {
        name = value;
    }

    public IConfig Config
    {
        get
        {
            return config;
        }
    }

    public void SetConfig(IConfig value)
    {
        config = value;
        LoadSettings();
    }

    public bool IsDue()
    {
        // GetSecondsUntilDue never returns a negative number, so this is true exactly when it
        // returns 0.
        return GetSecondsUntilDue() < 1;
    }

    public int GetSecondsUntilDue()
    {
        int result = int.MaxValue;

        if (kind == ScheduleKind.Interval)
        {
            // An interval schedule that has never run is due at once.
            if (lastRun == DateTime.MinValue)
            {
                return 0;
            }

            TimeSpan elapsed = DateTime.Now - lastRun;
            int elapsedSeconds = (int)elapsed.TotalSeconds;
            result = intervalSeconds - elapsedSeconds;
            // For example, an interval of 10 with 4 seconds elapsed returns 6, and with 12 seconds
            // elapsed it returns 0.
            if (result <= 0)
            {
                return 0;
            }

            return result;
        }

        // Each time of day gives its earliest slot that is not before lastRun, and the smallest
        // number of seconds over all times is kept.
        foreach (TimeSpan time in times)
        {
            DateTime next = DateTime.MaxValue;

            switch (kind)
            {
                case ScheduleKind.Daily:
                    next = DateTime.Today + time;
                    // Slots are measured against lastRun, not now. With lastRun 08:00, time 09:00
                    // and now 09:30, the slot stays today and is already due. After MarkRun at
                    // 09:30, it moves to tomorrow.
                    if (next < lastRun)
                    {
                        next = next.AddDays(1);
                    }
                    break;

                case ScheduleKind.Weekly:
                    {
                        // Walks back to the Monday of the current week, at most six steps.
                        DateTime monday = DateTime.Today;
                        while (monday.DayOfWeek != DayOfWeek.Monday)
                        {
                            monday = monday.AddDays(-1);
                        }

                        next = DateTime.MaxValue;
                        foreach (int day in days)
                        {
                            // Positive days count from Monday, where 1 is Monday and 7 is Sunday.
                            // Negative days count back from Monday, where -1 is the previous
                            // Sunday. Each candidate is moved on in whole weeks until it reaches
                            // lastRun.
                            DateTime candidate = day > 0 ? monday.AddDays(day - 1) : monday.AddDays(day);
                            candidate += time;
                            while (candidate < lastRun)
                            {
                                candidate = candidate.AddDays(7);
                            }

                            if (candidate < next)
                            {
                                next = candidate;
                            }
                        }
                        break;
                    }

                case ScheduleKind.Monthly:
                    {
                        DateTime firstOfMonth = DateTime.Today.AddDays(1 - DateTime.Today.Day);
                        DateTime lastOfMonth = firstOfMonth.AddMonths(1).AddDays(-1);

                        next = DateTime.MaxValue;
                        foreach (int day in days)
                        {
                            // Negative days count back from the month's end: -1 is the last day
                            // and -2 the day before it. A positive day past the month's length
                            // spills into the next month through AddDays.
                            DateTime candidate = day > 0 ? firstOfMonth.AddDays(day - 1) : lastOfMonth.AddDays(day + 1);
                            candidate += time;
                            while (candidate < lastRun)
                            {
                                candidate = candidate.AddMonths(1);
                            }

                            if (candidate < next)
                            {
                                next = candidate;
                            }
                        }
                        break;
                    }

                case ScheduleKind.Yearly:
                    {
                        DateTime firstOfYear = DateTime.Today.AddDays(1 - DateTime.Today.DayOfYear);
                        DateTime lastOfYear = firstOfYear.AddYears(1).AddDays(-1);

                        next = DateTime.MaxValue;
                        foreach (int day in days)
                        {
                            DateTime candidate = day > 0 ? firstOfYear.AddDays(day - 1) : lastOfYear.AddDays(day + 1);
                            candidate += time;

                            // Positive day numbers are shifted forward and negative day numbers
                            // backward. This way, for example, day 60 in a leap year lands on
                            // March 1, the same as in other years, instead of February 29.
                            if (DateTime.IsLeapYear(candidate.Year))
                            {
                                if (day > 0 && (candidate.Month >= 3 || candidate.Month == 2 && candidate.Day == 29))
                                {
                                    candidate = candidate.AddDays(1);
                                }
                                else if (day < 0 && candidate.Month <= 2)
                                {
                                    candidate = candidate.AddDays(-1);
                                }
                            }

                            while (candidate < lastRun)
                            {
                                candidate = candidate.AddYears(1);
                            }

                            if (candidate < next)
                            {
                                next = candidate;
                            }
                        }
                        break;
                    }
            }

            // With no time values this loop does nothing and the result stays int.MaxValue.
            result = Math.Min(result, (int)(next - DateTime.Now).TotalSeconds);
        }

        // Past-due slots produce negative seconds, which are reported as 0.
        if (result >= 0)
        {
            return result;
        }

        return 0;
    }

    public void MarkRun()
    {
        lastRun = DateTime.Now;
    }

    private void LoadSettings()
    {
        intervalSeconds = Config.GetIntSetting(StringTable.yf(-1086261703), 10);
        // Modes are compared after lowercasing. The same table entry serves as the
        // interval-seconds key, the default mode and the interval mode name.
        string mode = Config.GetStringSettingNonEmpty(StringTable.yf(-1086261306), StringTable.yf(-1086261703));
        mode = mode.ToLower();

        if (mode == StringTable.yf(-1086261703))
        {
            kind = ScheduleKind.Interval;
        }
        else if (mode == StringTable.yf(-1086261290))
        {
            kind = ScheduleKind.Daily;
        }
        else if (mode == StringTable.yf(-1086261280))
        {
            kind = ScheduleKind.Weekly;
        }
        else if (mode == StringTable.yf(-1086261267))
        {
            kind = ScheduleKind.Monthly;
        }
        else if (mode == StringTable.yf(-1086261255))
        {
            kind = ScheduleKind.Yearly;
        }
        else
        {
            throw new Exception(StringTable.yf(-1086261374) + mode + StringTable.yf(-1086261344) + GetName() + StringTable.yf(-1086261324));
        }

        if (kind != ScheduleKind.Interval)
        {
            // A calendar schedule that has never run counts as run at load time, so today's slots
            // earlier than that moment are not reported as due.
            if (lastRun == DateTime.MinValue)
            {
                lastRun = DateTime.Now;
            }

            TimeSpan parsedTime;
            string[] timeValues = Config.GetSplitListSetting(StringTable.yf(-1086261430), ',');
            if (timeValues == null || timeValues.Length == 0)
            {
                throw new Exception(StringTable.yf(-1086261413) + GetName() + StringTable.yf(-1086261324));
            }

            foreach (string value in timeValues)
            {
                if (!TimeSpan.TryParse(value, out parsedTime))
                {
                    throw new Exception(StringTable.yf(-1086261494) + value + StringTable.yf(-1086261344) + GetName() + StringTable.yf(-1086261324));
                }
            }

            // Every value was already checked with TryParse, so Parse here cannot fail.
            times = timeValues.Select(p => TimeSpan.Parse(p)).ToArray();

            string[] dayValues = Config.GetStringSettingNonEmpty(StringTable.yf(-1086261463), "1").Split(',');
            // The day list defaults to "1". Zero or any non-integer entry rejects the whole
            // configuration.
            if (dayValues.Length == 0 || dayValues.Any(p => !int.TryParse(p, out int parsedDay) || parsedDay == 0))
            {
                throw new Exception(StringTable.yf(-1086261448) + GetName() + StringTable.yf(-1086261324));
            }

            days = dayValues.Select(p => int.Parse(p)).ToArray();
        }
    }

    internal virtual int GetDelaySeconds()
    {
        return 0;
    }

    private enum ScheduleKind
    {
        Interval,
        Daily,
        Weekly,
        Monthly,
        Yearly
    }
}
