using System;
using System.Linq;
using System.Security.Principal;
using System.Security.Permissions;
using System.Collections.Generic;

namespace MelnoTec.DMS.PAC
{
    /// <summary>
    /// Defines event parameter for notification events
    /// containing informations about current quota information.
    /// </summary>
    public class PACDiskQuotaNotificationArgs : EventArgs
    {
        Dictionary<string, string> _args;

        /// <summary>
        /// Creates a new instance of event args for notifications
        /// </summary>
        public PACDiskQuotaNotificationArgs(Dictionary<string, string> args)
        {
            // Copies the passed dictionary so later changes by the caller do not affect these
            // args; a null argument throws.
            this._args = new Dictionary<string, string>(args);
        }

        public Dictionary<string, string> Args { get { return _args; } }

        /// <summary>
        /// Gets the size that is currently in use.
        /// </summary>
        public long CurrentSize
        {
            // A missing, empty or unparsable value yields 0, so 0 cannot be told apart from "not
            // reported".
            get
            {
                string xValue = this[PACDiskQuotaNotification.CurrentSize];
                long xResult = 0;
                long.TryParse(xValue, out xResult);
                return xResult;
            }
        }

        /// <summary>
        /// Gets the disk quota that is set for the current repository.
        /// </summary>
        public long DiskQuota
        {
            get
            {
                string xValue = this[PACDiskQuotaNotification.DiskQuota];
                long xResult = 0;
                long.TryParse(xValue, out xResult);
                return xResult;
            }
        }

        /// <summary>
        /// Returns an empty string for a missing key or a null or empty value, never null and never
        /// throws.
        /// </summary>
        public string this[string name]
        {
            get
            {
                if (!_args.ContainsKey(name))
                    return string.Empty;
                if (string.IsNullOrEmpty(_args[name]))
                    return string.Empty;
                return _args[name];
            }
        }

        public IEnumerable<string> Keys { get { return _args.Keys; } }
    }

    /// <summary>
    /// Defines event parameter for notification events
    /// containing informations about the adding or editing
    /// of fs entry to the repository.
    /// </summary>
    public class PACEntryEventArgs : EventArgs
    {
        string _item;
        string _parent;
        object[] _params;

        /// <summary>
        /// p is kept as passed, so Params can be null when the caller passes null explicitly.
        /// </summary>
        public PACEntryEventArgs(string item, string parent, params object[] p)
        {
            this._item = item;
            this._parent = parent;
            this._params = p;
        }

        /// <summary>
        /// The id of the item that is affected by the action
        /// contains a relative path to the item from the root directory
        /// that is given by <see cref="PACClientSettings.BaseDirectory"/>
        /// </summary>
        public string Item { get { return _item; } }

        /// <summary>
        /// The id of the parent item contains a relative path to the item from the root directory
        /// that is given by 
        /// <see cref="PACClientSettings.BaseDirectory"/>
        /// </summary>
        public string Parent { get { return _parent; } }

        /// <summary>
        /// Provides access to additional parameters.
        /// </summary>
        public object[] Params { get { return _params; } }
    }
}
