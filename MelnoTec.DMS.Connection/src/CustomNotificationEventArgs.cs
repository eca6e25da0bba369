/*
 * Carries a notification's source, name and string-keyed data to event handlers; Source and Data
 * are fixed at construction, while Name can be reassigned afterwards.
 */
using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.Connection
{
    public class CustomNotificationEventArgs : EventArgs
    {
        public CustomNotificationEventArgs(string source, string name, IReadOnlyDictionary<string, string> data)
        {
            this.Source = source;
            this.Name = name;
            this.Data = data;
        }

        public string Source { get; }

        public string Name { get; set; }

        public IReadOnlyDictionary<string, string> Data { get; }
    }
}
