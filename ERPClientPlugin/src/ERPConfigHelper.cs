/*
 * Checks trees of ERPConfig definitions for structural errors and reads single top-level values
 * out of JSON configuration text. Validate works on one level of sibling configs at a time. It
 * recurses into the children of struct configs only after every sibling at the current level has
 * passed. ResolveConfig is independent of Validate and does no path traversal.
 */
using System.Dynamic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MelnoTec.Common;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal static class ERPConfigHelper
    {
        /// <summary>
        /// Returns true with message left null when the array and every nested level pass;
        /// otherwise it stops at the first failure and puts its text in message. A null array
        /// counts as valid, so a struct's child array is checked the same way.
        /// </summary>
        public static bool Validate(this ERPConfig[] configs, out string message)
        {
            message = null;

            if (configs == null)
            {
                return true;
            }

            foreach (var config in configs)
            {
                if (string.IsNullOrEmpty(config.Name))
                {
                    message = tr._("missing ERPConfig name");
                    return false;
                }

                // Uniqueness holds only among siblings at the same level, so the same name may
                // appear again under a different struct. ReferenceEquals keeps a config from
                // matching itself. With two siblings both named "A", the first one fails here.
                if (configs.Any(a => !ReferenceEquals(a, config) && config.Name == a.Name))
                {
                    message = tr._("Duplicate ERPConfig name for '{0}'", config.Name);

                    return false;
                }

                if (config.Type != ERPConfigType.Struct)
                {
                    if (config.Childs != null
                        && config.Childs.Any())
                    {
                        message = tr._("childs found for ERPConfig of non struct type");

                        return false;
                    }
                }

                if (config.Type == ERPConfigType.Struct)
                {
                    if (config.Childs == null
                        || !config.Childs.Any()) 
                    {
                        message = tr._("struct ERPConfig '{0}' does not have any childs", config.Name);

                        return false;
                    }
                }
            }

            // This runs only after the loop above has passed for every sibling, so each struct
            // here is known to have a non-empty Childs array.
            foreach (var child in configs.Where(a => a.Type == ERPConfigType.Struct))
            {
                if (!child.Childs.Validate(out message))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The path is matched only as an exact top-level key, so for {"a":{"b":1}} the path "a.b"
        /// returns null. An empty configJson or a missing key also yields null.
        /// </summary>
        public static object ResolveConfig(string configJson, string path)
        {
            if (!string.IsNullOrEmpty(configJson))
            {
                var converter = new ExpandoObjectConverter();

                var config = JsonConvert.DeserializeObject<ExpandoObject>(configJson, converter);

                // The null-conditional covers JSON text that deserializes to null, such as the
                // literal null.
                if (((IDictionary<string, object>)config)?.TryGetValue(path, out var value) ?? false)
                {
                    return value;
                }
            }

            return default(object);
        }
    }
}
