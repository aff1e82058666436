/*
 * Saves and restores objects of any type with a parameterless constructor as XML. They go either
 * into a settings dictionary, as strings keyed by type name, or into files. A file holds either
 * the whole object or one object under /Settings/section, so several sections can share a file.
 * Every read falls back to a new T when nothing is stored or anything fails, so callers always get
 * an object.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Windows.Forms;
using Utilities.Properties;
using System.Runtime.InteropServices;

namespace Utilities {
  public class Memento {
    private static XmlSerializerNamespaces xsn;

    /// <summary>
    /// Runs once before first use, making sure the dictionary exists and is saved. The empty prefix
    /// and namespace keep xmlns attributes off the XML that the section form embeds.
    /// </summary>
    static Memento() {
      if (Settings.Default.MementoData == null)
        Settings.Default.MementoData = new SerializableStringDictionary();
      Settings.Default.Save();

      xsn = new XmlSerializerNamespaces();
      xsn.Add(string.Empty, string.Empty);
    }

    // Sometimes XmlSerializer fails with an ExternalException because the
    // process environment got clobbered.  This code resets the current
    // directory to My Documents and retries once.
    public static XmlSerializer CreateXmlSerializer(Type type) {
      try {
        return new XmlSerializer(type);
      } catch (ExternalException) {
        // This changes the working directory for the whole process, so later relative paths
        // resolve under My Documents.
        Environment.CurrentDirectory = Environment.GetFolderPath(
          Environment.SpecialFolder.MyDocuments);
        return new XmlSerializer(type);
      }
    }

    public static T GetXml<T>(string path, string section) where T : class, new() {
      XmlSerializer serializer = CreateXmlSerializer(typeof(T));
      if (!File.Exists(path))
        return new T();
      try {
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.XmlResolver = null;
        xmlDocument.Load(path);
        XPathNavigator navigator = xmlDocument.CreateNavigator().SelectSingleNode("/Settings/" + section);
        if (navigator == null)
          return new T();
        // Only the first child element of the section is read, matching the single element SetXml
        // leaves there.
        XPathNavigator child = navigator.SelectSingleNode("*");
        if (child == null)
          return new T();
        XmlReader subReader = child.ReadSubtree();
        T returnValue = serializer.Deserialize(subReader) as T;
        if (returnValue != null)
          return returnValue;
      } catch {
        // Hey what else could we do.
      }
      return new T();
    }

    public static void SetXml<T>(T t, string path, string section) where T : class, new() {
      XmlSerializer serializer = CreateXmlSerializer(typeof(T));
      XmlDocument xmlDoc = new XmlDocument();
      xmlDoc.XmlResolver = null;
      try {
        if (File.Exists(path)) {
          xmlDoc.Load(path);
        } else {
          xmlDoc.AppendChild(xmlDoc.CreateElement("Settings"));
        }
      } catch {
        xmlDoc.AppendChild(xmlDoc.CreateElement("Settings"));
      }
      XPathNavigator navigator = xmlDoc.CreateNavigator().SelectSingleNode("/Settings/" + section);
      if (navigator == null) {
        // Adds the section under the document's first child, which is the Settings root when this
        // method built the document.
        xmlDoc.FirstChild.CreateNavigator().AppendChildElement("", section, "", "");
        navigator = xmlDoc.CreateNavigator().SelectSingleNode("/Settings/" + section);
      }
      XPathNavigator child;
      // Deletes every existing element in the section, so after saving it holds exactly one
      // serialized object.
      while ((child = navigator.SelectSingleNode("*")) != null) {
        child.DeleteSelf();
      }

      StringBuilder sb = new StringBuilder();
      XmlWriter xmlWriter = XmlWriter.Create(sb);
      serializer.Serialize(xmlWriter, t, xsn);
      xmlWriter.Close();

      XPathDocument d = new XPathDocument(new StringReader(sb.ToString()));
      // The serialized root element is copied in, so section Window becomes
      // <Settings><Window>…object element…</Window></Settings>.
      navigator.AppendChild(d.CreateNavigator().SelectSingleNode("/*"));
      xmlDoc.Save(path);
    }

    public static T GetXml<T>(string path) where T : class, new() {
      XmlSerializer serializer = CreateXmlSerializer(typeof(T));
      if (!File.Exists(path))
        return new T();
      try {
        using (StreamReader reader = new StreamReader(path)) {
          T returnValue = serializer.Deserialize(reader) as T;
          if (returnValue != null)
            return returnValue;
        }
      } catch {
      }
      return new T();
    }

    /// <summary>
    /// Replaces the whole file; unlike the section form, it passes no namespace list.
    /// </summary>
    public static void SetXml<T>(T t, string path) where T : class, new() {
      XmlSerializer serializer = CreateXmlSerializer(typeof(T));
      using (XmlWriter writer = XmlWriter.Create(path)) {
        serializer.Serialize(writer, t);
      }
    }

    public static T Get<T>(Control control) where T : class, new() {
      // The key joins the control's type full name and its Name. A type Demo.MainForm named
      // mainForm gives Demo.MainForm(mainForm), so two controls of one type keep separate entries.
      return Get<T>(control.GetType(), control.Name);
    }

    public static T Get<T>(Type type) where T : class, new() {
      return Get<T>(type.FullName);
    }

    public static T Get<T>(Type type, string key) where T : class, new() {
      return Get<T>(type.FullName + "(" + key + ")");
    }

    /// <summary>
    /// A missing key, a stored string that fails to deserialize, or a null result all give a new T.
    /// </summary>
    private static T Get<T>(string key) where T : class, new() {
      string value;
      if (!Settings.Default.MementoData.TryGetValue(key, out value))
        return new T();
      try {
        XmlSerializer serializer = CreateXmlSerializer(typeof(T));
        T o = serializer.Deserialize(new StringReader(value)) as T;
        if (o != null)
          return o;
        return new T();
      } catch {
        return new T();
      }
    }

    public static void Set<T>(Type type, T t) where T : class, new() {
      Set<T>(type.FullName, t);
    }

    public static void Set<T>(Type type, string key, T t) where T : class, new() {
      Set<T>(type.FullName + "(" + key + ")", t);
    }

    private static void Set<T>(string key, T t) where T : class, new() {
      // Passing null removes the entry instead of storing it.
      if (t == null) {
        Settings.Default.MementoData.Remove(key);
        return;
      }
      XmlSerializer serializer = CreateXmlSerializer(typeof(T));
      StringWriter writer = new StringWriter();
      serializer.Serialize(writer, t);
      writer.Flush();
      Settings.Default.MementoData[key] = writer.GetStringBuilder().ToString();
      // Every stored value is written to the settings at once.
      Settings.Default.Save();
    }

    public static void Set<T>(Control control, T t) where T : class, new() {
      Set<T>(control.GetType(), control.Name, t);
    }
  }
}
