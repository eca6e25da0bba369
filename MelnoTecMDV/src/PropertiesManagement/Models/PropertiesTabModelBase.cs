/*
 * Abstract base for one tab of a properties view. It holds the tab's bindable name, image, type
 * and path, and its read-only state, which depends on whether a lock is needed and held. It gives
 * default hooks for checking, reloading and committing the tab's data. A shared helper formats the
 * part of several dates that they all have in common. OnGotoPath passes navigation requests on to
 * subscribers of GotoPath.
 */
using TorroNix.SystemItems;
using MelnoTec.Common;
using MelnoTec.DMS.PAC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TorroNix.PropertiesManagement.Models
{
    internal abstract class PropertiesTabModelBase : DevExpress.Mvvm.ViewModelBase
    {
        internal PropertiesTabModelBase()
        {
            this.ImageName = "ManageItemsHS";
        }

        public event EventHandler<GotoEventArgs> GotoPath;

        public string Name { get { return GetValue<string>(); } set { SetValue<string>(value); } }
        public string ImageName { get { return GetValue<string>(); } set { SetValue(value); } }
        public string ItemType { get { return GetValue<string>(); } set { SetValue(value); } }

        public string Path { get { return GetValue<string>(); } set { SetValue(value); } }
        public virtual bool IsReadOnly
        {
            get
            {
                // When a lock is needed and not held, the tab is read-only whatever value was
                // stored through the setter.
                if (NeedsLock && NoLock)
                    return true;
                return GetValue<bool>();
            }
            set
            {
                SetValue<bool>(value);
            }
        }
        public virtual bool NeedsLock
        {
            get
            {
                return true;
            }
        }

        public virtual bool NoLock
        {
            get { return GetValue<bool>(); }
            set
            {
                // SetValue returns true only when the value really changed. IsReadOnly is derived
                // from NoLock, so bindings to it are notified as well.
                if (SetValue(value))
                {
                    RaisePropertyChanged(nameof(IsReadOnly));
                }
            }
        }
        
        internal virtual bool HasChanges { get { return false; } }

        internal virtual bool CheckData()
        {
            return true;
        }

        internal virtual void ReloadData()
        {
            return;
        }

        internal virtual bool CommitData()
        {
            return true;
        }

        /// <summary>
        /// Checks from the finest detail to the coarsest and returns the first level at which every
        /// date agrees. For example, 10:15:30 and 10:15:45 on the same day differ in seconds, so
        /// the second check matches and gives the long date with the short time.
        /// </summary>
        public static string CommonDate<T>(IEnumerable<T> source, Func<T, DateTime> func)
        {
            DateTime[] dates = source.Select<T, DateTime>(a => func(a)).ToArray();

            if (dates.AllEqual(a => a.Subtract(new TimeSpan(0, 0, 0, 0, a.Millisecond))))
            {
                return dates[0].ToLongDateString() + " " + dates[0].ToLongTimeString();
            }
            if (dates.AllEqual(a => a.Subtract(new TimeSpan(0, 0, 0, a.Second, a.Millisecond))))
            {
                return dates[0].ToLongDateString() + " " + dates[0].ToShortTimeString();
            }
            if (dates.AllEqual(a => a.Subtract(new TimeSpan(0, a.Hour, a.Minute, a.Second, a.Millisecond))))
            {
                return dates[0].ToLongDateString();
            }
            // Year plus month times 10000 gives one number per year and month pair. For example,
            // March 2023 becomes 30000 + 2023 = 32023.
            if (dates.AllEqual(a => a.Year + a.Month * 10000))
            {
                return dates[0].ToString("yyyy.MM");
            }
            if (dates.AllEqual(a => a.Year))
            {
                return dates[0].ToString("yyyy");
            }

            // When the dates do not all share even the same year, a translated "~" is returned
            // instead of a date.
            return tr._("~");
        }
        public void OnGotoPath(GotoPath gotoPath)
        {
            // The event arguments carry the path and true. Nothing is raised when GotoPath has no
            // subscribers.
            GotoPath?.Invoke(this, new GotoEventArgs(gotoPath, true));
        }
    }
}
