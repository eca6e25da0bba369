/*
 * Converts values of type T to and from JSON by way of XAML markup, and XamlConditionalValue ties
 * ConditionalValue to this converter. WriteJson saves the object as XAML and turns that XML into a
 * JSON object, while ReadJson rebuilds the XML and checks every object type in it before parsing.
 */
using System;
using System.IO;
using System.Windows.Markup;
using System.Xml;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    ////--------------------------------------------------------------------------
    #region --- public class XamlConditionalValue ---
    ////--------------------------------------------------------------------------
    public class XamlConditionalValue<T> : ConditionalValue<T, XamlJsonConverter<T>>
    { }
    //    --- public class XamlConditionalValue --- //
    #endregion
    ////--------------------------------------------------------------------------
    #region --- public class XamlJsonConverter ---
    ////--------------------------------------------------------------------------
    public class XamlJsonConverter<T> : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A null value writes no token at all, not even a JSON null.
            if (value == null)
                return;
            var xmlRep = XamlWriter.Save(value);

            var doc = new XmlDocument();
            doc.LoadXml(xmlRep);
            // The root element becomes the single key, with attributes prefixed by "@", so a brush
            // element with a Color attribute gives an object keyed by its element name that holds
            // "@Color".
            JObject jo = JObject.Parse(JsonConvert.SerializeXmlNode(doc.DocumentElement));
            jo.WriteTo(writer);
        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var jo = JObject.Load(reader);
            // The single root key is turned back into the root element, and InnerXml yields the
            // markup text.
            var xaml = JsonConvert.DeserializeXmlNode(jo.ToString()).InnerXml;
            // The text comes from stored view settings: only media objects (brushes, fonts and their
            // parts, as WriteJson writes them) are created, as any other type may run code when built.
            using (var nodes = new System.Xaml.XamlXmlReader(new StringReader(xaml), XamlReader.GetWpfSchemaContext()))
            {
                while (nodes.Read())
                {
                    // Types with no CLR type, or with a CLR namespace not starting with
                    // System.Windows.Media, fail this check and stop the read.
                    if (nodes.NodeType == System.Xaml.XamlNodeType.StartObject && nodes.Type.UnderlyingType?.Namespace?.StartsWith("System.Windows.Media") != true)
                        throw new JsonSerializationException("XAML type " + nodes.Type.Name + " is not allowed in a format value");
                }
            }
            // Parsing only happens after the whole scan has passed.
            return XamlReader.Parse(xaml);
        }

        public override bool CanConvert(Type objectType)
        {
            // This accepts T and any type assignable to it.
            return typeof(T).IsAssignableFrom(objectType);
        }
    }
    //    --- public class XamlJsonConverter --- //
    #endregion
}
