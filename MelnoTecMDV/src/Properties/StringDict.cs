using System;
using System.Collections.Generic;

namespace TorroNix.Properties
{
    /// <summary>
    /// A key and its value (a server address or cloud client id and the connection id last used for it).
    /// </summary>
    [Serializable]
    public class StringTuple
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    [Serializable]
    public class StringDict : List<StringTuple> { }
}
