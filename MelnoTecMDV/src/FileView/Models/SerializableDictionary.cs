using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace TorroNix.FileView.Models
{
    /// <summary>
    /// A dictionary the settings can keep (XML: an &lt;item&gt; with &lt;key&gt; and &lt;value&gt; per entry; also
    /// binary and JSON serializable as a dictionary).
    /// </summary>
    [Serializable]
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
        {
        }

        /// <summary>
        /// Needed for binary deserialization of a Dictionary subclass; without it, reading such
        /// data throws.
        /// </summary>
        protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public XmlSchema GetSchema() => null;

        public void ReadXml(XmlReader reader)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));
            // Must be read before Read(). An empty <dictionary/> has no end tag, so the final
            // ReadEndElement would fail on it.
            bool empty = reader.IsEmptyElement;
            reader.Read();
            if (empty)
                return;
            // Stops at the closing tag or at the end of input. Whitespace and comments between
            // items are skipped.
            while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    reader.Read();
                    continue;
                }
                // Each item must hold key and value in that order, each wrapping the element the
                // type's own serializer writes.
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                var key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                var value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                // The indexer lets a repeated key keep its last value instead of throwing.
                this[key] = value;
                reader.ReadEndElement();
                reader.MoveToContent();
            }
            // Leaves the reader after the dictionary's end tag, where the caller expects it.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the items. The enclosing element is written by the caller.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));
            foreach (var pair in this)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, pair.Key);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, pair.Value);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
