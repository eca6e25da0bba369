/*
 * Holds two small bindable types. TimeWithContext pairs a postpone duration with the notification
 * it applies to, and TimespanDisplayHelper turns a TimeSpan into text in its largest non-zero
 * unit. Both take their values in the constructor and keep their setters private.
 */
using TorroNix.Models;
using MelnoTec.Common;
using DevExpress.Mvvm;
using System;
using System.Linq.Expressions;
using MelnoTec.DMS.ClientPlugin.Base;

namespace TorroNix.Notifications
{
    class TimeWithContext : BindableClass
    {
        public TimeWithContext(TimespanDisplayHelper time, DisplayNotification model)
        {
            this.Time = time;
            this.Model = model;
        }
        public TimespanDisplayHelper Time
        {
            get { return GetProperty(() => Time); }
            private set { SetProperty(() => Time, value); }
        }

        public DisplayNotification Model
        {
            get { return GetProperty(() => Model); }
            private set { SetProperty(() => Model, value); }
        }
    }

    class TimespanDisplayHelper : BindableBase
    {
        bool m_withSeconds;

        public TimespanDisplayHelper(TimeSpan time, bool withSeconds = true)
        {
            m_withSeconds = withSeconds;
            Time = time;
        }

        public TimeSpan Time
        {
            get { return GetProperty(() => Time); }
            private set
            {
                // Text is rebuilt only when SetProperty reports a change; the assignment in the
                // constructor is what fills it.
                if (SetProperty(() => Time, value))
                {
                    UpdateText();
                }
            }
        }

        /// <summary>
        /// Picks the largest non-zero unit and drops the rest. For example, 14 days gives 2 weeks
        /// because 14 % 7 is 0, 10 days gives 10 days, and 1 hour 30 minutes gives 1 hour. Spans
        /// below a minute show seconds only when m_withSeconds is set.
        /// </summary>
        void UpdateText()
        {
            if (Time.Days > 0)
            {
                if ((Time.Days % 7) == 0)
                {
                    Text = tr.P_("{0} weeks", "{0} week", Time.Days / 7, Time.Days / 7);
                }
                else
                {
                    Text = tr.P_("{0} days", "{0} day", Time.Days, Time.Days);
                }
            }
            else if (Time.Hours > 0)
            {
                Text = tr.P_("{0} hours", "{0} hour", Time.Hours, Time.Hours);
            }
            else if (Time.Minutes > 0)
            {
                Text = tr.P_("{0} minutes", "{0} minute", Time.Minutes, Time.Minutes);
            }
            else if(m_withSeconds)
            {
                Text = tr.P_("{0} seconds", "{0} second", Time.Seconds, Time.Seconds);
            }
            else
            {
                Text = tr._("{0} minutes");
            }
        }

        public string Text
        {
            get { return GetProperty(() => Text); }
            private set { SetProperty(() => Text, value); }
        }
    }
}
