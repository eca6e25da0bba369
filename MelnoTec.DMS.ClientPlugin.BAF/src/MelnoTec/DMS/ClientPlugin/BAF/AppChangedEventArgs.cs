/*
 * Event data carrying an application id, copied from the dictionary's "AppId" entry when present;
 * otherwise AppId stays null.
 */
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
    public class AppChangedEventArgs : System.EventArgs
    {
        public AppChangedEventArgs()
        {
        }

        public AppChangedEventArgs(IReadOnlyDictionary<string, string> data)
        {
            if (data != null && data.TryGetValue(nameof(AppId), out string append))
            {
                AppId = append;
            }
        }

        public string AppId { get; set; }
    }
}
