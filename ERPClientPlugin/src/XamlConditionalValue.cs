using System;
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
            if (value == null)
                return;
            // The object is written as XAML text, then Json.NET turns its root element into JSON,
            // so the JSON mirrors the XAML element tree.
            var xmlRep = XamlWriter.Save(value);

            var doc = new XmlDocument();
            doc.LoadXml(xmlRep);
            JObject jo = JObject.Parse(JsonConvert.SerializeXmlNode(doc.DocumentElement));
            jo.WriteTo(writer);
        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            // Reverses WriteJson: the JSON is turned back into XML, and XamlReader builds a new
            // object from its inner XML. A JSON null gives null.
            var jo = JObject.Load(reader);
            return XamlReader.Parse(JsonConvert.DeserializeXmlNode(jo.ToString()).InnerXml);
        }

        public override bool CanConvert(Type objectType)
        {
            // Accepts T and any type that derives from or implements it.
            return typeof(T).IsAssignableFrom(objectType);
        }
    }
    //    --- public class XamlJsonConverter --- //
    #endregion
}
