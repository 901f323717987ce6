/*
 * Lets XmlSerializer write and read a Dictionary through IXmlSerializable. Each entry becomes a
 * SerializableDictionary element with key and value children, each serialized for its own type.
 * ReadXml consumes the enclosing element whole, end tag included.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace OddishClientLib.Util
{
    [System.Serializable]
    public class SerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
        {
        }

        /// <summary>
        /// The caller writes the enclosing element, and this writes only the entries; an empty
        /// dictionary writes nothing inside it.
        /// </summary>
        public void WriteXml(XmlWriter write)
        {
            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            foreach (var keyValue in this)
            {
                write.WriteStartElement("SerializableDictionary");
                write.WriteStartElement("key");
                keySerializer.Serialize(write, keyValue.Key);
                write.WriteEndElement();

                write.WriteStartElement("value");
                valueSerializer.Serialize(write, keyValue.Value);
                write.WriteEndElement();

                write.WriteEndElement();
            }
        }

        public void ReadXml(XmlReader reader)
        {
            // IsEmptyElement must be read before Read moves past the start tag. A self-closing
            // element has no end tag, so returning early skips ReadEndElement.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
            {
                return;
            }

            var keySerializer = new XmlSerializer(typeof(TKey));
            var valueSerializer = new XmlSerializer(typeof(TValue));

            // Loops until the enclosing end tag. MoveToContent skips whitespace between entries,
            // and a repeated key makes Add throw ArgumentException.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("SerializableDictionary");
                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadEndElement();
                Add(key, value);
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        public XmlSchema GetSchema() 
        {
            // IXmlSerializable allows a null schema here.
            return null;
        }
    }
}
