/*
 * An editor of XML shown as formatted XHTML through an XSLT, with the given CSS: setting Xml shows
 * it anew. Without an XSLT back from XHTML the XML is never taken back from the document; such a
 * view only displays (MakeReadOnly stops typing in it).
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;

namespace Paratext.FormattedEditor
{
	public class XmlEditorControl : FormattedEditorControl
	{
		private XslCompiledTransform xslToXhtml;
		private XslCompiledTransform xslFromXhtml;
		private XmlResolver xmlResolver;

		/// <summary>
		/// Sets up the view: the CSS of its page, the XSLT from XML to XHTML, the one back (or
		/// null), the resolver the transforms use, the edit handlers, and whether a marker typed
		/// is formatted at once.
		/// </summary>
		public void Setup(string css, XslCompiledTransform xslToXhtml, XslCompiledTransform xslFromXhtml,
			XmlResolver xmlResolver, List<EditHandler> editHandlers, bool automaticReformating)
		{
			this.xslToXhtml = xslToXhtml;
			this.xslFromXhtml = xslFromXhtml;
			this.xmlResolver = xmlResolver;
			AutomaticReformating = automaticReformating;
			Setup(editHandlers, EditorBaseHtml.Replace("{$CSS}", css), xslFromXhtml != null);
		}

		public void MakeReadOnly()
		{
			Editable = false;
		}

		/// <summary>
		/// Replaces the content with this XML, formatted through the XSLT.
		/// </summary>
		public string Xml
		{
			set { Source = value; }
		}

		protected override string ConvertSourceToXhtml(object source)
		{
			StringBuilder xhtml = new StringBuilder();
			XmlWriter writer = XmlWriter.Create(xhtml, xslToXhtml.OutputSettings);
			xslToXhtml.Transform(XmlReader.Create(new StringReader((string)source)), null, writer, xmlResolver);
			writer.Flush();
			return xhtml.ToString();
		}

		protected override object ConvertXhtmlToSource(string xhtml)
		{
			StringWriter xml = new StringWriter();
			xslFromXhtml.Transform(XmlReader.Create(new StringReader(xhtml)), null, xml);
			return xml.ToString();
		}
	}
}
