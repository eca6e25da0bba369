using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace MelnoTec.SME.SharedTypes.Layout
{
    /// <summary>
    /// Reads and writes a dialog layout as JSON (the text edited in the dialog designer). Layout
    /// elements carry their kind as "type", layout-only fields as "fieldType": the name of their
    /// LayoutTypeAttribute.
    /// </summary>
    public static class LayoutParsing
    {
        /// <summary>
        /// Both converters pick the concrete class through LayoutTypeAttribute. Every layout
        /// property is written in camelCase, and null properties are left out.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore,
            Converters = { new TypedConverter(typeof(LayoutElement), "type"), new TypedConverter(typeof(DialogField), "fieldType"), new Newtonsoft.Json.Converters.StringEnumConverter() },
            Formatting = Formatting.Indented,
        };

        /// <summary>
        /// Null or blank text gives null.
        /// </summary>
        public static DialogLayout GetDialogFromString(string layout)
        {
            if (string.IsNullOrWhiteSpace(layout))
                return null;
            return JsonConvert.DeserializeObject<DialogLayout>(layout, Settings);
        }

        public static string GetStringFromDialog(DialogLayout dialog)
        {
            return JsonConvert.SerializeObject(dialog, Settings);
        }

        private class TypedConverter : JsonConverter
        {
            private readonly Type baseType;
            private readonly string key;

            public TypedConverter(Type baseType, string key)
            {
                this.baseType = baseType;
                this.key = key;
            }

            /// <summary>
            /// The base type itself also matches, so every property declared as LayoutElement or
            /// DialogField goes through this converter.
            /// </summary>
            public override bool CanConvert(Type objectType) => baseType.IsAssignableFrom(objectType);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                    return null;
                var obj = JObject.Load(reader);
                var name = (string)obj[key];
                // Only concrete subclasses in the base type's own assembly are searched, and the
                // name is matched without regard to case.
                var type = baseType.Assembly.GetTypes().FirstOrDefault(t => baseType.IsAssignableFrom(t) && !t.IsAbstract
                    && string.Equals(t.GetCustomAttribute<LayoutTypeAttribute>()?.LayoutType, name, StringComparison.OrdinalIgnoreCase));
                if (type == null)
                    throw new JsonSerializationException("Unknown layout type '" + name + "' at " + obj.Path + ".");
                // The matched class needs a public parameterless constructor.
                var value = Activator.CreateInstance(type);
                serializer.Populate(obj.CreateReader(), value);
                return value;
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // Properties are written one by one because serializing the value itself would
                // pick this converter again and recurse.
                var contract = (JsonObjectContract)serializer.ContractResolver.ResolveContract(value.GetType());
                writer.WriteStartObject();
                writer.WritePropertyName(key);
                // A class without LayoutTypeAttribute writes a null discriminator.
                writer.WriteValue(value.GetType().GetCustomAttribute<LayoutTypeAttribute>()?.LayoutType);
                foreach (var prop in contract.Properties.Where(p => !p.Ignored && p.Readable))
                {
                    var propertyValue = prop.ValueProvider.GetValue(value);
                    // This loop bypasses the serializer's own null handling, so the Ignore setting
                    // is applied here by hand.
                    if (propertyValue == null && serializer.NullValueHandling == NullValueHandling.Ignore)
                        continue;
                    writer.WritePropertyName(prop.PropertyName);
                    serializer.Serialize(writer, propertyValue);
                }
                writer.WriteEndObject();
            }
        }
    }
}
