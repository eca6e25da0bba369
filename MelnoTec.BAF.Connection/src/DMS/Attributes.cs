/*
 * Declares attributes for annotating API members: markers with no data (huge payload, ignore,
 * background task), an export flag, and carriers for a header, query or path name, a URL order, or
 * a request, result or WebSocket type. None declares AttributeUsage, so each takes the language
 * defaults: allowed on any target, once per target, and inherited.
 */
using System;

namespace MelnoTec.DMS
{
    public class APIExportAttribute : Attribute
    {
        /// <summary>
        /// The parameterless form leaves Force at false.
        /// </summary>
        public APIExportAttribute() { }
        public APIExportAttribute(bool force) { Force = force; }
        public bool Force { get; set; }
    }

    public class APIExportPathAttribute : Attribute
    {
        public APIExportPathAttribute(string path) { Path = path; }
        public string Path { get; set; }
    }

    public class APIHugePayloadAttribute : Attribute
    {
        public APIHugePayloadAttribute() { }
    }

    public class APIHeaderValueAttribute : Attribute
    {
        public APIHeaderValueAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }

    public class APIIgnoreAttribute : Attribute
    {
        public APIIgnoreAttribute() { }
    }

    public class APIQueryValueAttribute : Attribute
    {
        public APIQueryValueAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }

    public class APIUrlValueAttribute : Attribute
    {
        /// <summary>
        /// Order is stored as given, with no range or uniqueness check.
        /// </summary>
        public APIUrlValueAttribute(int order) { Order = order; }
        public int Order { get; set; }
    }

    /// <summary>
    /// The request, result and WebSocket attributes each hold one Type.
    /// </summary>
    public class APIRequestTypeAttribute : Attribute
    {
        public APIRequestTypeAttribute(Type type) { Type = type; }
        public Type Type { get; set; }
    }

    public class APIResultTypeAttribute : Attribute
    {
        public APIResultTypeAttribute(Type type) { Type = type; }
        public Type Type { get; set; }
    }

    public class APIWebSocketAttribute : Attribute
    {
        public APIWebSocketAttribute(Type type) { Type = type; }
        public Type Type { get; set; }
    }

    public class APIBackgroundTaskAttribute : Attribute
    {
        public APIBackgroundTaskAttribute() { }
    }
}
