/*
 * Carries one server-sent custom notification to CustomNotification handlers: its source, its name
 * and a key/value payload.
 */
using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.App.Connect
{
    public class CustomNotificationEventArgs : EventArgs
    {
        private readonly string source;
        private readonly string name;
        /// <summary>
        /// Unlike source and name this field is not readonly and Data has a public setter; since
        /// OnCustomNotification passes one args instance to every handler, a handler that replaces
        /// Data changes what later handlers see.
        /// </summary>
        private IReadOnlyDictionary<string, string> data;

        public CustomNotificationEventArgs(string source, string name, IReadOnlyDictionary<string, string> data)
        {
            this.source = source;
            this.name = name;
            this.Data = data;
        }

        public string Source
        {
            get { return this.source; }
        }

        public string Name
        {
            get { return this.name; }
        }

        public IReadOnlyDictionary<string, string> Data
        {
            get { return this.data; }
            set { this.data = value; }
        }
    }
}
