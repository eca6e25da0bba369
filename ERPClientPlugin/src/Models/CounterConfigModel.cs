/*
 * Configuration model for choosing a counter, shown with the CounterSettings control.
 * InitCompleted fills CounterList with the application's counters as name and display-name pairs:
 * those without an ApplicationId come first, then those with one, each group sorted by display
 * name. It makes sure an empty key labelled as unassigned exists, then selects the entry matching
 * the stored name, or else the empty entry. The "counter" config value is read from the selected
 * Counter, while assigning it only records a name for the next InitCompleted.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    [ControlDialog(typeof(CounterSettings), 1113)]
    class CounterConfigModel : ConfigModelBase
    {
        private string m_counterName = string.Empty;

        public CounterConfigModel()
        {

        }

        protected override void InitCompleted()
        {
            ReleaseData();
            CounterList = new ObservableCollection<KeyValuePair<string, string>>();
            try
            {
                MgmtCounter[] mgmtCounters = Parent.ElementCache.GetApplicationCounter(ApplicationId);
                // If loading fails, the error is logged and the pairs added so far stay, so the
                // list may hold only the unassigned entry.
                foreach (MgmtCounter item in mgmtCounters.Where((MgmtCounter a) => !a.ApplicationId.HasValue).OrderBy((MgmtCounter a) => a.DisplayName))
                {
                    CounterList.Add(new KeyValuePair<string, string>(item.Name, item.DisplayName));
                }

                foreach (MgmtCounter item in from a in mgmtCounters
                                              where a.ApplicationId.HasValue
                                              orderby a.DisplayName
                                              select a)
                {
                    CounterList.Add(new KeyValuePair<string, string>(item.Name, item.DisplayName));
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }

            // The empty key goes to the top unless a counter already uses it, so after this step
            // the list always has an empty key to fall back to.
            if (!CounterList.Any((KeyValuePair<string, string> a) => a.Key.Equals(string.Empty)))
            {
                CounterList.Insert(0, new KeyValuePair<string, string>(string.Empty, tr._("unassigned")));
            }

            // A null stored name is normalized to the empty string so that it matches the
            // unassigned entry.
            if (string.IsNullOrEmpty(m_counterName))
            {
                m_counterName = string.Empty;
            }

            // Example: a stored name "X" that is not in the list falls to the second branch and
            // selects the empty entry, which is always present by now.
            if (CounterList.Any((KeyValuePair<string, string> c) => c.Key.Equals(m_counterName)))
            {
                Counter = CounterList.FirstOrDefault((KeyValuePair<string, string> c) => c.Key == m_counterName);
            }
            else if (CounterList.Any((KeyValuePair<string, string> a) => a.Key.Equals(string.Empty)))
            {
                Counter = CounterList.FirstOrDefault((KeyValuePair<string, string> c) => c.Key == string.Empty);
            }
        }


        [ConfigValue("counter", ERPConfigType.Counter, null)]
        public string CounterName
        {
            // The getter returns the selected pair's key, so the saved value follows the current
            // selection and not the last assigned name.
            get
            {
                return Counter.Key;
            }
            set
            {
                m_counterName = value;
            }
        }

        public ObservableCollection<KeyValuePair<string, string>> CounterList
        {
            get
            {
                return GetValue<ObservableCollection<KeyValuePair<string, string>>>("CounterList");
            }
            set
            {
                SetValue(value, "CounterList");
            }
        }

        public KeyValuePair<string, string> Counter
        {
            get
            {
                return GetValue<KeyValuePair<string, string>>("Counter");
            }
            set
            {
                SetValue(value, "Counter");
            }
        }
    }
}
