/*
 * Converts a USFM token list to XML in a single pass of its own, writing elements directly.
 * Convert keeps the marker of the open paragraph or book, note and char style in fields. For each
 * token it first closes whatever that token ends, char before note before paragraph so the XML
 * stays nested, and then opens or writes the token's own element. Two lookahead helpers scan
 * forward from a token to see whether its end marker will appear, which sets the closed attribute
 * and decides whether an unknown marker is a paragraph.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;

namespace Paratext.ScriptureEditor
{
	public class UsfmToXml
	{
		private List<UsfmToken> tokens;
		private ScrText scrText;
		private XmlWriter xml;
		/// <summary>
		/// Marker of the open para or book element, or null when none is open; the note and char
		/// fields work the same way, each paired with the end marker that closes it.
		/// </summary>
		string paraMarker;
		string noteMarker;
		string charMarker;
		string charEndMarker;
		string noteEndMarker;

		/// ------------------------------------------------------------------------------------
		public UsfmToXml(XmlWriter xml, List<UsfmToken> tokens, ScrText scrText)
		{
			this.xml = xml;
			this.tokens = tokens;
			this.scrText = scrText;
		}

		/// ------------------------------------------------------------------------------------
		public UsfmToXml(XmlWriter xml, string usfm, ScrText scrText)
		{
			this.xml = xml;
			tokens = UsfmToken.Tokenize(scrText, usfm);
			this.scrText = scrText;
		}

		/// ------------------------------------------------------------------------------------
		public static string ConvertToXmlString(ScrText scrText, string usfm)
		{
			StringWriter sw = new StringWriter();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.Encoding = Encoding.UTF8;
			XmlWriter xmlw = XmlWriter.Create(sw, settings);
			UsfmToXml usfmToXml = new UsfmToXml(xmlw, usfm, scrText);
			usfmToXml.Convert();
			xmlw.Flush();
			return sw.ToString();
		}

		public static XmlDocument ConvertToXmlDocument(ScrText scrText, string usfm)
		{
			XmlDocument doc = new XmlDocument();
			using (XmlWriter xmlw = doc.CreateNavigator().AppendChild())
			{
				UsfmToXml usfmToXml = new UsfmToXml(xmlw, usfm, scrText);
				usfmToXml.Convert();
				xmlw.Flush();
			}
			return doc;
		}

		/// ------------------------------------------------------------------------------------
		public static void ConvertToXmlWriter(ScrText scrText, string usfm, XmlWriter xmlw)
		{
			UsfmToXml usfmToXml = new UsfmToXml(xmlw, usfm, scrText);
			usfmToXml.Convert();
		}

		/// ------------------------------------------------------------------------------------
		public void Convert()
		{
			paraMarker = null;
			noteEndMarker = null;
			noteMarker = null;
			charMarker = null;

			xml.WriteStartElement("usfm");
			for (int i = 0; i < tokens.Count; ++i)
			{
				UsfmToken token = tokens[i];
				bool unknownPara = false;
				// This is decided before any closing: an unknown marker outside a note, whose end
				// marker is not found ahead, opens a paragraph, and otherwise it is a char style.
				if (token.Type == UsfmTokenType.Unknown && noteMarker == null && !IsCharOrUnknownTagClosed(i))
					unknownPara = true;
				// This first switch closes what the token ends and the second opens what it
				// starts; a verse ends only the char style, a note also ends an open note, and
				// book, chapter and paragraph end all three.
				switch (token.Type)
				{
					case UsfmTokenType.Book:
					case UsfmTokenType.Chapter:
					case UsfmTokenType.Paragraph:
						CloseCharStyle();
						CloseNoteStyle();
						CloseParaStyle();
						break;
					case UsfmTokenType.Verse:
					case UsfmTokenType.Character:
						CloseCharStyle();
						break;
					case UsfmTokenType.Note:
						CloseCharStyle();
						CloseNoteStyle();
						break;
					case UsfmTokenType.End:
						// The note's end marker closes the char style too, because a char opened
						// inside the note is nested in its element.
						if (token.Marker.Equals(charEndMarker))
							CloseCharStyle();
						else if (token.Marker.Equals(noteEndMarker))
						{
							CloseCharStyle();
							CloseNoteStyle();
						}
						else
						{
							xml.WriteStartElement("unmatched");
							xml.WriteAttributeString("marker", token.Marker);
							xml.WriteEndElement();
						}
						break;
					case UsfmTokenType.Unknown:
						if (unknownPara)
						{
							CloseCharStyle();
							CloseNoteStyle();
							CloseParaStyle();
						}
						else
							CloseCharStyle();
						break;

				}

				switch (token.Type)
				{
					case UsfmTokenType.Book:
						// Setting paraMarker lets CloseParaStyle end the book element like a
						// paragraph once the next book, chapter or paragraph arrives.
						paraMarker = token.Marker;
						xml.WriteStartElement("book");
						xml.WriteAttributeString("id", token.Data[0]);
						xml.WriteAttributeString("style", token.Marker);
						break;
					case UsfmTokenType.Chapter:
						xml.WriteStartElement("chapter");
						xml.WriteAttributeString("number", token.Data[0]);
						xml.WriteAttributeString("style", token.Marker);
						xml.WriteEndElement();
						break;
					case UsfmTokenType.Verse:
						xml.WriteStartElement("verse");
						xml.WriteAttributeString("number", token.Data[0]);
						xml.WriteAttributeString("style", token.Marker);
						xml.WriteEndElement();
						break;
					case UsfmTokenType.Paragraph:
						paraMarker = token.Marker;
						xml.WriteStartElement("para");
						xml.WriteAttributeString("style", paraMarker);
						break;
					case UsfmTokenType.Character:
						// A jmp marker, or a tag whose name ends in "- link", becomes a link only
						// when text containing '|' follows, then its own end marker; otherwise the
						// break is skipped and the marker falls through to the figure and char
						// checks.
						if (token.Marker == "jmp" || ParatextUtils.MarkerToTag(token.Marker, scrText).Name.EndsWith("- link"))
						{
							if (i < tokens.Count - 2 && tokens[i + 1].Text != null && tokens[i + 1].Text.Contains("|") && tokens[i + 2].Type == UsfmTokenType.End && tokens[i + 2].Marker == token.EndMarker)
							{
								// Handle a link extension
								xml.WriteStartElement("link");
								xml.WriteAttributeString("style", token.Marker);
								xml.WriteAttributeString("display", tokens[i + 1].Text.Substring(0, tokens[i + 1].Text.IndexOf("|")));
								xml.WriteAttributeString("target", tokens[i + 1].Text.Substring(tokens[i + 1].Text.IndexOf("|") + 1));
								xml.WriteEndElement();
								// Together with the loop's ++i, this resumes at the token after
								// the end marker, so the text and end marker are not written again
								// as text or as unmatched.
								i += 2;
								break;
							}
						}

						// A figure needs its text to split into exactly seven fields on '|'; with
						// six or eight fields it is written as an ordinary char element with the
						// text inside.
						if (token.Marker == "fig" && i < tokens.Count - 2 && tokens[i + 1].Text != null && tokens[i + 1].Text.Split('|').Length == 7 && tokens[i + 2].Type == UsfmTokenType.End && tokens[i + 2].Marker == token.EndMarker)
						{
							// Handle a figure element
							string[] data = tokens[i + 1].Text.Split('|');
							xml.WriteStartElement("figure");
							xml.WriteAttributeString("style", token.Marker);
							xml.WriteAttributeString("desc", data[0]);
							xml.WriteAttributeString("file", data[1]);
							xml.WriteAttributeString("size", data[2]);
							xml.WriteAttributeString("loc", data[3]);
							xml.WriteAttributeString("copy", data[4]);
							xml.WriteAttributeString("cap", data[5]);
							xml.WriteAttributeString("ref", data[6]);
							xml.WriteEndElement();
							i += 2;
						}
						else
						{
							charMarker = token.Marker;
							charEndMarker = token.EndMarker;
							xml.WriteStartElement("char");
							xml.WriteAttributeString("style", charMarker);
							// The lookahead uses this token's own EndMarker, and closed="false"
							// means another marker or the open note's end comes first.
							if (!IsCharOrUnknownTagClosed(i))
								xml.WriteAttributeString("closed", "false");
						}
						break;
					case UsfmTokenType.Note:
						// noteEndMarker must be set before IsNoteTagClosed runs below, because
						// that helper searches for it.
						noteMarker = token.Marker;
						noteEndMarker = token.EndMarker;
						xml.WriteStartElement("note");
						xml.WriteAttributeString("style", noteMarker);
						xml.WriteAttributeString("caller", token.Data[0]);
						if (!IsNoteTagClosed(i))
							xml.WriteAttributeString("closed", "false");
						break;
					case UsfmTokenType.Unknown:
						if (unknownPara)
						{
							paraMarker = token.Marker;
							xml.WriteStartElement("para");
							xml.WriteAttributeString("style", paraMarker);
						}
						else
						{
							charMarker = token.Marker;
							charEndMarker = token.EndMarker;
							xml.WriteStartElement("char");
							xml.WriteAttributeString("style", charMarker);
							if (!IsCharOrUnknownTagClosed(i))
								xml.WriteAttributeString("closed", "false");
						}
						// No content has been written since the start tag, so status still lands
						// on the para or char element just opened.
						xml.WriteAttributeString("status", "unknown");
						break;
					case UsfmTokenType.Text:
						xml.WriteString(token.Text);
						break;
				}
			}
			// Anything still open after the last token is closed in nesting order before the root.
			CloseCharStyle();
			CloseNoteStyle();
			CloseParaStyle();
			xml.WriteEndElement();
		}

		/// ------------------------------------------------------------------------------------
		void CloseParaStyle()
		{
			if (paraMarker != null)
			{
				paraMarker = null;
				xml.WriteEndElement(); // Close the marker element
			}
		}

		/// ------------------------------------------------------------------------------------
		void CloseNoteStyle()
		{
			if (noteMarker != null)
			{
				noteMarker = null;
				noteEndMarker = null;
				xml.WriteEndElement(); // Close the note element
			}
		}

		/// ------------------------------------------------------------------------------------
		void CloseCharStyle()
		{
			if (charMarker != null)
			{
				charMarker = null;
				charEndMarker = null;
				xml.WriteEndElement(); // Close the marker element
			}
		}

		bool IsNoteTagClosed(int index)
		{
			// Only an end marker that comes before the next book, chapter, verse, paragraph or
			// note counts; other end markers are passed over.
			for (int i = index + 1; i < tokens.Count; ++i)
			{
				UsfmToken token = tokens[i];
				switch (token.Type)
				{
					case UsfmTokenType.Book:
					case UsfmTokenType.Chapter:
					case UsfmTokenType.Verse:
					case UsfmTokenType.Paragraph:
					case UsfmTokenType.Note:
						return false;
					case UsfmTokenType.End:
						if (token.Marker == noteEndMarker)
							return true;
						break;
				}
			}
			return false;
		}

		bool IsCharOrUnknownTagClosed(int index)
		{
			// Any opening marker, including another char or unknown, stops the scan with false, as
			// does the open note's end marker, e.g. "\bd text \p" returns false because the
			// paragraph comes first.
			for (int i = index + 1; i < tokens.Count; ++i)
			{
				UsfmToken token = tokens[i];
				switch (token.Type)
				{
					case UsfmTokenType.Book:
					case UsfmTokenType.Chapter:
					case UsfmTokenType.Verse:
					case UsfmTokenType.Paragraph:
					case UsfmTokenType.Character:
					case UsfmTokenType.Note:
					case UsfmTokenType.Unknown:
						return false;
					case UsfmTokenType.End:
						if (token.Marker == tokens[index].EndMarker)
							return true;
						if (noteEndMarker != null && token.Marker == noteEndMarker)
							return false;
						break;
				}
			}
			return false;
		}
	}
}
