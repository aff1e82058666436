/*
 * Static helpers that rewrite relative url(...) references in stylesheets into file URLs under the
 * application's base directory and resolve paths against that directory. They also write XHTML
 * header pieces through an XmlWriter and convert objects to and from XML strings with serializers
 * from Memento.CreateXmlSerializer.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Text;
using ElleTro.Library;

namespace Utilities {
    public class XmlUiHelpers {
        
        // Find the URL(...) in the CSS file and (a) make them relative to the base directory of the program (which will make sense only
        // ON THE SERVER!), and (b) rewrite the '\' characters as '/' chars because Firefox doesn't like '\'.
        public static string PatchCssString(string css) {

            string replacement = "url(file:///" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "$1") + ")";

            // Firefox doesn't like backslashes. Convert all these to forward slashes.
            replacement = Regex.Replace(replacement, "\\\\", "/");  // "\" needs to be "\\" in our regex.

            // Only unquoted paths made of word characters, dots and slashes match, so quoted URLs
            // or names with hyphens are left as written.
            return CssUrlRE.Replace(css, replacement);
        }

        public static string PatchCssFile(string filename) {
            string css = File.ReadAllText(filename, Encoding.UTF8);
            return PatchCssString(css);
        }

        /// <summary>
        /// Path.Combine returns a rooted relativePath unchanged.
        /// </summary>
        public static string InDeployDir(string relativePath) {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath);
        }

		// CSS that changes URLs in this manner refers all relative local variables from
		// the "base directory" when viewed from the server. Since we're always running from
		// the same deploy directory, this always makes sense (though it'd be broken when viewed remotely).
		private static Regex CssUrlRE = new Regex(@"url\(([\w./]+?)\)");

        private static void WriteXhtmlDoctype(XmlWriter output)
        {
            // Must be written before the root element.
            output.WriteDocType("html", "-//W3C//DTD XHTML 1.1//EN", "http://www.w3.org/TR/xhtml11/DTD/xhtml11.dtd", null);
        }

        private static void AddHeaderResource(XmlWriter output, string element, string typeattribute, string content)
        {
            if (string.IsNullOrEmpty(content))
                return;
            output.WriteStartElement(element);
            output.WriteAttributeString("type", typeattribute);
            // Content is written as an XML comment, so it must not contain "--" or end with '-',
            // which XmlWriter rejects.
            output.WriteComment(content);
            output.WriteEndElement();
        }

        public static object XmlToObj(Type type, string Xml)
        {
            XmlSerializer serializer = Memento.CreateXmlSerializer(type);
            using (StringReader reader = new StringReader(Xml))
            {
                return serializer.Deserialize(reader);
            }
        }

        public static string ObjToXml(Type theType, object theObject)
        {
            StringBuilder builder = new StringBuilder();
            XmlSerializer serializer = Memento.CreateXmlSerializer(theType);
            using (StringWriter writer = new StringWriter(builder))
            {
                // StringWriter reports UTF-16, so the XML declaration names utf-16 whatever
                // encoding the string is later saved in.
                serializer.Serialize(writer, theObject);
            }
            return builder.ToString();
        }
    }
}
