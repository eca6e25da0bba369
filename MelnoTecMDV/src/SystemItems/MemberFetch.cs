using System.Collections.Concurrent;
using System.Reflection;

namespace TorroNix.SystemItems
{
    /// <summary>
    /// Reads a public instance property by name from an object whose type does not declare it
    /// statically (ProxyItem asks the wrapped item); the property lookup is cached per type and name.
    /// </summary>
    internal class MemberFetch
    {
        private readonly ConcurrentDictionary<(System.Type, string), PropertyInfo> m_properties = new ConcurrentDictionary<(System.Type, string), PropertyInfo>();

        /// <summary>The property's value, or null when the object is null or has no such property.</summary>
        public object GetValue(object obj, string name)
        {
            if (obj == null)
                return null;
            var property = m_properties.GetOrAdd((obj.GetType(), name), key => key.Item1.GetProperty(key.Item2, BindingFlags.Public | BindingFlags.Instance));
            return property?.GetValue(obj);
        }
    }
}
