/*
 * A string-to-string dictionary that XmlSerializer can write and read, so a settings file can
 * hold it. Each entry is an item element with the key as its attribute and the value as its text.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Utilities {
  public class SerializableStringDictionary : Dictionary<string, string>, IXmlSerializable {
    public XmlSchema GetSchema() {
      return null;
    }

    public void ReadXml(XmlReader reader) {
      bool empty = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (empty)
        return;
      while (reader.MoveToContent() == XmlNodeType.Element) {
        string key = reader.GetAttribute("key");
        this[key] = reader.ReadElementContentAsString();
      }
      reader.ReadEndElement();
    }

    public void WriteXml(XmlWriter writer) {
      foreach (KeyValuePair<string, string> pair in this) {
        writer.WriteStartElement("item");
        writer.WriteAttributeString("key", pair.Key);
        writer.WriteString(pair.Value);
        writer.WriteEndElement();
      }
    }
  }
}
