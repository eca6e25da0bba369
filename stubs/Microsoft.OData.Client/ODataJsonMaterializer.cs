// Stand-in for Microsoft.OData.Client (not served by NuGet): reads an OData V4 JSON reply
// ({"value":[...]}) into client objects, matching JSON names to property names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.OData.Client
{
    internal class ODataJsonMaterializer
    {
        private readonly DataServiceContext m_context;

        internal ODataJsonMaterializer(DataServiceContext context)
        {
            m_context = context;
        }

        internal IList ReadEntries(string body, Type elementType)
        {
            // Dates stay strings and numbers keep their decimal digits until the target type is known.
            JToken token;
            using (var reader = new JsonTextReader(new System.IO.StringReader(body)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
                token = JToken.ReadFrom(reader);
            var list = new List<object>();
            // A collection reply holds its entries in "value"; a single entity is the object itself.
            var entries = token is JObject obj && obj["value"] is JArray arr ? (IEnumerable<JToken>)arr : new[] { token };
            foreach (var entry in entries)
                list.Add(ReadValue(entry, elementType));
            return list;
        }

        private object ReadEntity(JObject json, Type type)
        {
            // @odata.type names the server type, e.g. "#ns.Customer"; ResolveType maps it to a client type.
            var typeName = (string)json["@odata.type"];
            if (typeName != null && m_context.ResolveType != null)
            {
                var resolved = m_context.ResolveType(typeName.TrimStart('#'));
                if (resolved != null && type.IsAssignableFrom(resolved))
                    type = resolved;
            }

            var result = Activator.CreateInstance(type);
            foreach (var p in json.Properties())
            {
                if (p.Name.Contains("@"))
                    continue;
                var prop = type.GetProperty(p.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (prop == null || !prop.CanWrite)
                    continue;
                prop.SetValue(result, ReadValue(p.Value, prop.PropertyType));
            }
            return result;
        }

        private object ReadValue(JToken value, Type type)
        {
            if (value == null || value.Type == JTokenType.Null)
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;

            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsEnum)
                return value.Type == JTokenType.String ? Enum.Parse(target, (string)value, true) : Enum.ToObject(target, (long)value);
            if (target == typeof(DateTime))
            {
                return DateTimeOffset.Parse((string)value, CultureInfo.InvariantCulture).UtcDateTime;
            }
            if (target == typeof(DateTimeOffset))
                return DateTimeOffset.Parse((string)value, CultureInfo.InvariantCulture);
            if (target == typeof(Guid))
                return Guid.Parse((string)value);
            if (target == typeof(byte[]))
                return Convert.FromBase64String((string)value);
            if (value is JObject o && !IsDictionary(target))
                return ReadEntity(o, target);
            if (value is JArray a && target != typeof(string))
            {
                var elementType = target.IsArray ? target.GetElementType() : DataServiceQueryProvider.GetElementType(target);
                var items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (var item in a)
                    items.Add(ReadValue(item, elementType));
                if (target.IsArray)
                {
                    var array = Array.CreateInstance(elementType, items.Count);
                    items.CopyTo(array, 0);
                    return array;
                }
                return target.IsAssignableFrom(items.GetType()) ? items : Activator.CreateInstance(target, items);
            }
            return value.ToObject(target);
        }

        private static bool IsDictionary(Type t) => typeof(IDictionary).IsAssignableFrom(t);
    }
}
