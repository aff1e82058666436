/*
 * Turns USFM into XML by subclassing UsfmParser, with each Handle override writing straight to one
 * XmlWriter, so the XML nesting follows the order in which the base parser opens and closes
 * styles. Convert must run BeginParsing, Parse and EndParsing in that order. HandleBegin opens the
 * usfm root, and EndParsing closes any open char, note and paragraph before HandleEnd closes that
 * root. The book, para, char and note handlers leave their element open for a later end handler,
 * while chapter, verse, link, figure and unmatched markers become complete empty elements.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

namespace Paratext
{
	public class UsfmToXml2 : UsfmParser
	{
		private XmlWriter xml;

		public UsfmToXml2(XmlWriter xml, ScrText scrText) : base(scrText)
		{
			this.xml = xml;
		}

		/// ------------------------------------------------------------------------------------
		public static string ConvertToXmlString(ScrText scrText, string usfm)
		{
			// The StringWriter collects the indented output, and its text is complete only after
			// the Flush below pushes the writer's buffered output into it.
			StringWriter sw = new StringWriter();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.Encoding = Encoding.UTF8;
			XmlWriter xmlw = XmlWriter.Create(sw, settings);
			UsfmToXml2 usfmToXml = new UsfmToXml2(xmlw, scrText);
			usfmToXml.Convert(usfm);
			xmlw.Flush();
			return sw.ToString();
		}

		public static XmlDocument ConvertToXmlDocument(ScrText scrText, string usfm)
		{
			XmlDocument doc = new XmlDocument();
			// The writer from AppendChild builds nodes directly inside doc, and disposing it at
			// the end of the using block finishes them, so the usfm element becomes the document
			// element.
			using (XmlWriter xmlw = doc.CreateNavigator().AppendChild())
			{
				UsfmToXml2 usfmToXml = new UsfmToXml2(xmlw, scrText);
				usfmToXml.Convert(usfm);
				xmlw.Flush();
			}
			return doc;
		}
		
		private void Convert(string usfm)
		{
			BeginParsing();
			Parse(usfm);
			EndParsing();
		}
		
		/// ------------------------------------------------------------------------------------
		public static void ConvertToXmlWriter(ScrText scrText, string usfm, XmlWriter xmlw)
		{
			// The caller owns xmlw: nothing here flushes or disposes it.
			UsfmToXml2 usfmToXml = new UsfmToXml2(xmlw, scrText);
			usfmToXml.Convert(usfm);
		}
		
		#region Methods that handle specific tokens
		protected override void HandleBegin()
		{
			xml.WriteStartElement("usfm");
		}
		
		protected override void HandleEnd()
		{
			xml.WriteEndElement();
		}
		
		protected override void HandleUnmatchedEndMarker(List<UsfmToken> tokens, int i)
		{
			// An end marker that matches neither the open char's nor the open note's end marker
			// becomes an empty unmatched element, and the surrounding elements stay open.
			xml.WriteStartElement("unmatched");
			xml.WriteAttributeString("marker", tokens[i].Marker);
			xml.WriteEndElement();
		}
		
		protected override void HandleBeginBookLine(List<UsfmToken> tokens, int i, string id)
		{
			xml.WriteStartElement("book");
			xml.WriteAttributeString("id", id);
			xml.WriteAttributeString("style", tokens[i].Marker);
		}

		/// <summary>
		/// Book lines and paragraphs both close with a plain end element; the base class picks
		/// which of the two handlers to call from its inBookLine flag.
		/// </summary>
		protected override void HandleEndBookLine()
		{
			xml.WriteEndElement();
		}

		protected override void HandleEndPara()
		{
			xml.WriteEndElement(); // Close the marker element
		}
		
		protected override void HandleChapter(List<UsfmToken> tokens, int i, string number)
		{
			// The base class has already closed the open char, and for a chapter also the note and
			// paragraph, so this empty element sits between the surrounding elements rather than
			// containing anything.
			xml.WriteStartElement("chapter");
			xml.WriteAttributeString("number", number);
			xml.WriteAttributeString("style", tokens[i].Marker);
			xml.WriteEndElement();
		}
		
		protected override void HandleVerse(List<UsfmToken> tokens, int i, string number)
		{
			xml.WriteStartElement("verse");
			xml.WriteAttributeString("number", number);
			xml.WriteAttributeString("style", tokens[i].Marker);
			xml.WriteEndElement();
		}

		protected override void HandleBeginPara(List<UsfmToken> tokens, int i, bool unknown)
		{
			xml.WriteStartElement("para");
			xml.WriteAttributeString("style", tokens[i].Marker);
			if (unknown)
				xml.WriteAttributeString("status", "unknown");
		}
		
		protected override void HandleLink(List<UsfmToken> tokens, int i, string display, string target)
		{
			// display and target come from the text before and after the first '|', e.g. the text
			// "A|B" gives display "A" and target "B".
			xml.WriteStartElement("link");
			xml.WriteAttributeString("style", tokens[i].Marker);
			xml.WriteAttributeString("display", display);
			xml.WriteAttributeString("target", target);
			xml.WriteEndElement();
		}
		
		protected override void HandleFigure(List<UsfmToken> tokens, int i, string desc, string file, string size, string loc, string copy, string cap, string reference)
		{
			xml.WriteStartElement("figure");
			xml.WriteAttributeString("style", tokens[i].Marker);
			xml.WriteAttributeString("desc", desc);
			xml.WriteAttributeString("file", file);
			xml.WriteAttributeString("size", size);
			xml.WriteAttributeString("loc", loc);
			xml.WriteAttributeString("copy", copy);
			xml.WriteAttributeString("cap", cap);
			xml.WriteAttributeString("ref", reference);
			xml.WriteEndElement();
		}

		protected override void HandleBeginChar(List<UsfmToken> tokens, int i, bool closed, bool unknown)
		{
			xml.WriteStartElement("char");
			xml.WriteAttributeString("style", tokens[i].Marker);
			// closed is false when the lookahead finds no matching end marker before the next
			// marker, so the element is ended later by whatever closes the style.
			if (!closed)
				xml.WriteAttributeString("closed", "false");
			if (unknown)
				xml.WriteAttributeString("status", "unknown");
		}

		protected override void HandleBeginNote(List<UsfmToken> tokens, int i, string caller, bool closed)
		{
			xml.WriteStartElement("note");
			xml.WriteAttributeString("style", tokens[i].Marker);
			xml.WriteAttributeString("caller", caller);
			if (!closed)
				xml.WriteAttributeString("closed", "false");
		}

		protected override void HandleText(List<UsfmToken> tokens, int i, string text)
		{
			// XmlWriter.WriteString escapes markup characters, so the text becomes character
			// content of whichever element is open.
			xml.WriteString(text);
		}

		protected override void HandleEndChar()
		{
			xml.WriteEndElement();
		}

		protected override void HandleEndNote()
		{
			xml.WriteEndElement();
		}
		#endregion
	}
}
