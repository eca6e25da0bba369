/*
 * View model of the notification window. It exposes the notification manager's display collection
 * and offers postpone and discard commands that act on all active notifications sharing a title.
 * It also refreshes each item's time once a minute. After each command, the manager is asked to
 * check whether to close and to wake its notify logic. A static list supplies the durations
 * offered for postponing.
 */
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System;
using System.Linq;

namespace TorroNix.Notifications
{
    class ShowNotificationsModel : ViewModelBase
    {
        DispatcherTimer m_dispatcherTimer;
        NotificationManager m_manager;        
        CriteriaOperator m_filter;

        /// <summary>
        /// Starts the minute timer at once; StopTimer has to be called when the window closes,
        /// since a started DispatcherTimer keeps firing until stopped.
        /// </summary>
        public ShowNotificationsModel(NotificationManager manager)            
        {
            m_manager = manager;

            PostponeCommand = new DelegateCommand<object[]>(DoPostpone, CanPostpone);
            DiscardCommand = new DelegateCommand<string>(DoDiscard, CanDiscard);

            InitTimer();
        }

        public DelegateCommand<object[]> PostponeCommand { get; }
        public DelegateCommand<string> DiscardCommand { get; }

        /// <summary>
        /// True when at least one active notification with this title can be discarded.
        /// </summary>
        private bool CanDiscard(string title)
        {
            return Notifications.Where(a => a.State == NotificationState.Active && a.Title == title).Any(a => a.CanDiscard());
        }

        /// <summary>
        /// Expects exactly two items, the title and the duration. A null array, a wrong count or a
        /// null or empty title disables the command; the second item is not checked here.
        /// </summary>
        private bool CanPostpone(object[] objects)
        {
            if (objects == null || objects.Length != 2)
            {
                return false;
            }

            var title = objects[0] as string;

            if (string.IsNullOrEmpty(title))
            {
                return false;
            }

            return Notifications.Where(a => a.State == NotificationState.Active && a.Title == title).Any(a => a.CanDiscard());
        }

        private void DoPostpone(object[] objects)
        {
            if (!CanPostpone(objects))
            {
                return;
            }

            var title = objects[0] as string;
            // A missing duration, or one that is not a TimeSpan, becomes null and is passed on as
            // null.
            var time = objects[1] as TimeSpan?;

            // Copied to an array first, so the loop works on a fixed set even if postponing
            // changes the states the filter reads or the collection itself.
            foreach (var notifcation in Notifications.Where(a => a.State == NotificationState.Active && a.Title == title).ToArray())
            {
                if (notifcation.CanDiscard())
                {
                    notifcation.DoPostpone(false, time);
                }
            }

            // Called once after all items have been handled, not once per item.
            m_manager.CheckClose();
            m_manager.WakeUpNotify();
        }

        private void DoDiscard(string title)
        {
            foreach (var notifcation in Notifications.Where(a => a.State == NotificationState.Active && a.Title == title).ToArray())
            {
                if (notifcation.CanDiscard())
                {
                    notifcation.DoDiscard(false);
                }
            }

            m_manager.CheckClose();
            m_manager.WakeUpNotify();
        }

        /// <summary>
        /// Returns the manager's own instance, so changes the manager makes show up here without
        /// copying.
        /// </summary>
        public ObservableCollection<DisplayNotification> Notifications
        {
            get
            {
                return m_manager.DisplayNotifications;
            }
        }

        /// <summary>
        /// Shared by all instances and built on first read under m_staticLockObj, so concurrent
        /// first reads build it only once.
        /// </summary>
        static ObservableCollection<TimespanDisplayHelper> m_postponeTimes;
        static object m_staticLockObj = new object();

        /// <summary>
        /// Fifteen fixed durations from 5 minutes to 14 days; for example, TimeSpan(0, 0, 5, 0) is
        /// 5 minutes and TimeSpan(1, 0, 0, 0) is one day.
        /// </summary>
        public static ObservableCollection<TimespanDisplayHelper> PostponeTimes
        {
            get
            {
                lock (m_staticLockObj)
                {
                    if (m_postponeTimes == null)
                    {
                        m_postponeTimes = new ObservableCollection<TimespanDisplayHelper>();

                        m_postponeTimes.Add(new TimespanDisplayHelper(new TimeSpan(0, 0, 5, 0)));
                        m_postponeTimes.Add(new TimespanDisplayHelper(new TimeSpan(0, 0, 10, 0)));
                        m_postponeTimes.Add(new TimespanDisplayHelper(new TimeSpan(0, 0, 15, 0)));
                        m_postponeTimes.Add(new TimespanDisplayHelper(new TimeSpan(0, 0, 30, 0)));
                        m_postponeTimes.Add(new TimespanDisplayHelper(new TimeSpan(0, 1, 0, 0)));
                        m_postponeTimes.Add(new TimespanDisplayHelper(new TimeSpan(0, 2, 0, 0)));
                        m_postponeTimes.Add(new TimespanDisplayHelper(new TimeSpan(0, 4, 0, 0)));
                        m_postponeTimes.Add(new TimespanDisplayHelper(new TimeSpan(0, 8, 0, 0)));
                        m_postponeTimes.Add(new TimespanDisplayHelper(new TimeSpan(0, 12, 0, 0)));
                        m_postponeTimes.Add(new TimespanDisplayHelper(new TimeSpan(1, 0, 0, 0)));
                        m_postponeTimes.Add(new TimespanDisplayHelper(new TimeSpan(2, 0, 0, 0)));
                        m_postponeTimes.Add(new TimespanDisplayHelper(new TimeSpan(3, 0, 0, 0)));
                        m_postponeTimes.Add(new TimespanDisplayHelper(new TimeSpan(4, 0, 0, 0)));
                        m_postponeTimes.Add(new TimespanDisplayHelper(new TimeSpan(7, 0, 0, 0)));
                        m_postponeTimes.Add(new TimespanDisplayHelper(new TimeSpan(14, 0, 0, 0)));
                    }

                    return m_postponeTimes;
                }
            }
        }

        /// <summary>
        /// Created on first read and reused afterwards; it selects notifications whose State is
        /// Active.
        /// </summary>
        public CriteriaOperator Filter
        {
            get
            {
                if (ReferenceEquals(m_filter, null))
                {
                    m_filter = new BinaryOperator("State", NotificationState.Active);
                }

                return m_filter;
            }
        }

        void InitTimer()
        {
            m_dispatcherTimer = new DispatcherTimer();
            m_dispatcherTimer.Interval = TimeSpan.FromMinutes(1);
            m_dispatcherTimer.Tick += CurrentTimeText;
            m_dispatcherTimer.Start();
        }

        public void StopTimer()
        {
            m_dispatcherTimer?.Stop();
        }

        /// <summary>
        /// Runs on the dispatcher thread once a minute and lets every notification refresh its
        /// time.
        /// </summary>
        void CurrentTimeText(object sender, EventArgs e)
        {
            foreach (var item in Notifications)
            {
                item.UpdateTime();
            }
        }
    }
}
