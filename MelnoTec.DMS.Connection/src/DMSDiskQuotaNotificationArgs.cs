/*
 * Event data for a disk quota notification: a private copy of the string arguments, read through
 * an indexer that turns missing or empty values into "", plus two numeric views of the size and
 * quota keys.
 */
using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.Connection
{
    public class DMSDiskQuotaNotificationArgs : EventArgs
    {
        private Dictionary<String, String> m_args;

        public Int64 CurrentSize {
            get {
                string s = this["current_size"];
                Int64 value = 0;

                // A failed parse sets value to 0, so a missing, empty or non-numeric entry such as
                // "12 MB" reads as 0.
                Int64.TryParse(s, out value);

                return value;
            }
        }

        public Int64 DiskQuota {
            get {
                string s = this["disk_quota"];
                Int64 value = 0;

                Int64.TryParse(s, out value);

                return value;
            }
        }

        public DMSDiskQuotaNotificationArgs(Dictionary<String, String> args)
        {
            m_args = new Dictionary<String, String>(args);
        }

        public String this[String name] {
            get {
                if (!m_args.ContainsKey(name))
                    return "";

                if (String.IsNullOrEmpty(m_args[name]))
                    return "";

                return m_args[name];
            }
        }

        public IEnumerable<String> Keys {
            get {
                return m_args.Keys;
            }
        }
    }
}
