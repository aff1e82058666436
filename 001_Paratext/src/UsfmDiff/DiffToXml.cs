/*
 * Writes a diffed token list as nested XML under a usfm element, with book or chapter, para, note
 * and char elements. Which of these is open is tracked by the marker fields: a non-null marker
 * means its element is still open on the writer. Tokens with the recessive operation become flat
 * text elements and never open or close structure. Tokens with the dominant operation shape
 * structure like unchanged tokens, but also carry diffop and diffid on their own element. Closing
 * always goes char, then note, then para, then chapter, matching how the elements nest.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Paratext.UsfmDiff
{
	class DiffToXml
	{
		private XmlWriter xmlw;
		/// <summary>
		/// The operation whose tokens keep their place in the structure and are marked on their
		/// element; the recessive one is written only as flat text elements.
		/// </summary>
		private DiffTokenOps dominantOp;
		private DiffTokenOps recessiveOp;
		private string dominantOpName;
		private string recessiveOpName;

		/// <summary>
		/// Set by both Book and Chapter tokens, so a chapter closes the book element and the two
		/// are siblings rather than nested.
		/// </summary>
		private string chapMarker;
		private string paraMarker;
		private string noteMarker;
		private string charMarker;
		/// <summary>
		/// Compared with End tokens to decide whether an end marker closes the open char element.
		/// </summary>
		private string charEndMarker;
		/// <summary>
		/// Compared with End tokens to decide whether an end marker closes the open note, and used
		/// by GetCloseTag to stop a char search at the note's end.
		/// </summary>
		private string noteEndMarker;

		/// <summary>
		/// Sets up for converting DiffTokens into XML
		/// </summary>
		/// <param name="addDominant"><c>true</c> to mark Adds as dominant changes, <c>false</c> to mark Removes as dominant changes</param>
		public DiffToXml(bool addDominant)
		{
			// With addDominant true, an added paragraph marker becomes a para element carrying
			// diffop="add", and a removed token becomes a text element with diffop="remove" and
			// its USFM in difftext.
			this.dominantOp = addDominant ? DiffTokenOps.Add : DiffTokenOps.Remove;
			this.recessiveOp = addDominant ? DiffTokenOps.Remove : DiffTokenOps.Add;

			this.dominantOpName = addDominant ? "add" : "remove";
			this.recessiveOpName = addDominant ? "remove" : "add";
		}

		/// <summary>
		/// Converts the diffTokens into an XmlDocument with a root element of "usfm".
		/// </summary>
		/// <param name="diffTokens">The diff tokens.</param>
		/// <returns></returns>
		public XmlDocument ConvertToXmlDocument(List<DiffToken> diffTokens)
		{
			XmlDocument xmldoc = new XmlDocument();
			// The writer from AppendChild builds nodes straight into xmldoc, and Flush inside the
			// using block completes them before the document is returned.
			using (XmlWriter xmlw = xmldoc.CreateNavigator().AppendChild())
			{
				this.Convert(diffTokens, xmlw);
				xmlw.Flush();
			}
			return xmldoc;
		}

		/// <summary>
		/// Converts the diffTokens into xml that represents them in a structured way and
		/// writes that structured xml to the given xml writer.
		/// </summary>
		/// <param name="diffTokens">The diff tokens.</param>
		/// <param name="xmlw">The xml writer.</param>
		public void Convert(List<DiffToken> diffTokens, XmlWriter xmlw)
		{
			// Clears the open-structure markers so each call starts with nothing open; the writer
			// is kept in a field so the Close methods can end elements.
			this.xmlw = xmlw;
			this.chapMarker = null;
			this.paraMarker = null;
			this.noteEndMarker = null;
			this.noteMarker = null;
			this.charMarker = null;
			xmlw.WriteStartElement("usfm");

			// Extract the UsfmTokens
			var tokens = new List<UsfmToken>(diffTokens.Count);
			foreach (var diffToken in diffTokens)
			{
				tokens.Add(diffToken.Token);
			}

			// Parse all the UsfmTokens
			for (int i = 0; i < tokens.Count; i++)
			{
				UsfmToken token = tokens[i];

				DiffTokenOps op = diffTokens[i].Op;

				// A recessive token is written in full as USFM and skipped, so, for example, a
				// removed paragraph marker under add-dominance neither closes nor opens a para.
				if (op == this.recessiveOp)
				{
					// this is easy, write a <text /> element and move on
					xmlw.WriteStartElement("text");
					xmlw.WriteAttributeString("diffid", diffTokens[i].Id);
					xmlw.WriteAttributeString("diffop", this.recessiveOpName);
					xmlw.WriteAttributeString("difftext", token.ToUsfm());
					xmlw.WriteEndElement();
					continue;
				}

				// When true, the token indicates a paragraph(-like) token that acts as a paragraph
				// only when there isn't an open note. If there is an open note then it is a character(-like) token
				bool treatAsPara = false;

				if (token.Type == UsfmTokenType.Unknown)
				{
					// If we're not in a note and we haven't seen a matching closing token
					// then we're going to assume that every unknown token is a paragraph-like token.
					if (this.noteMarker == null && this.GetCloseTag(diffTokens, i) == null)
					{
						treatAsPara = true;
					}
				}

				// When the token begins a new "structure", we close the "old" structure element
				switch (token.Type)
				{
					case UsfmTokenType.Book:
					case UsfmTokenType.Chapter:
						this.CloseCharStyle();
						this.CloseNoteStyle();
						this.CloseParaStyle();
						this.CloseChapStyle();
						break;
					case UsfmTokenType.Paragraph:
						this.CloseCharStyle();
						this.CloseNoteStyle();
						this.CloseParaStyle();
						break;
					case UsfmTokenType.Character:
						this.CloseCharStyle();
						break;
					case UsfmTokenType.Verse:
					case UsfmTokenType.Note:
						this.CloseCharStyle();
						this.CloseNoteStyle();
						break;
					// An end marker closes the char or the note whose end marker it equals. Any
					// other end marker is written as an empty unmatched element at the current
					// position.
					case UsfmTokenType.End:
						// check to see if end closes a note, chapterCharStyle or char we need to close
						if (token.Marker.Equals(this.charEndMarker))
						{
							this.CloseCharStyle();
						}
						else if (token.Marker.Equals(this.noteEndMarker))
						{
							this.CloseCharStyle();
							this.CloseNoteStyle();
						}
						else
						{
							xmlw.WriteStartElement("unmatched");
							xmlw.WriteAttributeString("marker", token.Marker);
							this.WriteDiffInfo(diffTokens[i]);
							xmlw.WriteEndElement();
						}
						break;
					case UsfmTokenType.Unknown:
						if (treatAsPara)
						{
							this.CloseCharStyle();
							this.CloseNoteStyle();
							this.CloseParaStyle();
						}
						else
						{
							this.CloseCharStyle();
						}
						break;
				}

				// When the token begins a new "structure", we open it here
				DiffToken closeTag; // may be needed throughout the switch
				switch (token.Type)
				{
					case UsfmTokenType.Book:
						this.chapMarker = token.Marker;
						xmlw.WriteStartElement("book");
						// Data[0] supplies the book id here, the number for chapter and verse, and
						// the caller for a note.
						xmlw.WriteAttributeString("id", token.Data[0]);
						xmlw.WriteAttributeString("style", token.Marker);
						this.WriteDiffInfo(diffTokens[i]);
						break;
					case UsfmTokenType.Chapter:
						this.chapMarker = token.Marker;
						xmlw.WriteStartElement("chapter");
						xmlw.WriteAttributeString("number", token.Data[0]);
						xmlw.WriteAttributeString("style", token.Marker);
						this.WriteDiffInfo(diffTokens[i]);
						break;
					case UsfmTokenType.Verse:
						// A verse element is closed at once, so the verse text follows it as
						// sibling content rather than inside it.
						xmlw.WriteStartElement("verse");
						xmlw.WriteAttributeString("number", token.Data[0]);
						xmlw.WriteAttributeString("style", token.Marker);
						this.WriteDiffInfo(diffTokens[i]);
						xmlw.WriteEndElement();
						break;
					case UsfmTokenType.Paragraph:
						this.paraMarker = token.Marker;
						xmlw.WriteStartElement("para");
						xmlw.WriteAttributeString("style", this.paraMarker);
						this.WriteDiffInfo(diffTokens[i]);
						break;
					case UsfmTokenType.Character:
						this.charMarker = token.Marker;
						this.charEndMarker = token.EndMarker;
						xmlw.WriteStartElement("char");
						xmlw.WriteAttributeString("style", this.charMarker);
						this.WriteDiffInfo(diffTokens[i]);
						// Check to see if we have a difftoken for the closing tag, and record that too
						closeTag = this.GetCloseTag(diffTokens, i);
						if (closeTag == null)
						{
							xmlw.WriteAttributeString("closed", "false");
						}
						else if (closeTag.Op == this.dominantOp)
						{
							xmlw.WriteAttributeString("closediffop", this.dominantOpName);
							xmlw.WriteAttributeString("closediffid", closeTag.Id);
						}
						break;
					case UsfmTokenType.Note:
						this.noteMarker = token.Marker;
						this.noteEndMarker = token.EndMarker;
						xmlw.WriteStartElement("note");
						xmlw.WriteAttributeString("style", this.noteMarker);
						xmlw.WriteAttributeString("caller", token.Data[0]);
						this.WriteDiffInfo(diffTokens[i]);
						// Check to see if we have a difftoken for the closing tag, and record that too
						closeTag = this.GetCloseTag(diffTokens, i);
						if (closeTag == null)
						{
							xmlw.WriteAttributeString("closed", "false");
						}
						else if (closeTag.Op == this.dominantOp)
						{
							xmlw.WriteAttributeString("closediffop", this.dominantOpName);
							xmlw.WriteAttributeString("closediffid", closeTag.Id);
						}
						break;
					case UsfmTokenType.Unknown:
						// there's not much to do for an unknown element that doesn't close/end another sytle, all we can do is record it as a char
						if (treatAsPara)
						{
							this.paraMarker = token.Marker;
							xmlw.WriteStartElement("para");
							xmlw.WriteAttributeString("style", this.paraMarker);
							this.WriteDiffInfo(diffTokens[i]);
						}
						else
						{
							this.charMarker = token.Marker;
							this.charEndMarker = token.EndMarker;
							xmlw.WriteStartElement("char");
							xmlw.WriteAttributeString("style", this.charMarker);
							this.WriteDiffInfo(diffTokens[i]);
							// Check to see if we have a difftoken for the closing tag, and record that too
							closeTag = this.GetCloseTag(diffTokens, i);
							if (closeTag == null)
							{
								xmlw.WriteAttributeString("closed", "false");
							}
							else if (closeTag.Op == this.dominantOp)
							{
								xmlw.WriteAttributeString("closediffop", this.dominantOpName);
								xmlw.WriteAttributeString("closediffid", closeTag.Id);
							}
						}
						// Written after either branch, so both an unknown para and an unknown char
						// carry status="unknown".
						xmlw.WriteAttributeString("status", "unknown");
						break;
					case UsfmTokenType.Text:
						// text does not open any style
						if (op == DiffTokenOps.None)
						{
							xmlw.WriteString(token.Text);
						}
						else
						{
							xmlw.WriteStartElement("text");
							this.WriteDiffInfo(diffTokens[i]);
							xmlw.WriteString(token.Text);
							xmlw.WriteEndElement();
						}
						break;
				}
			}
			// Close any pending styles
			this.CloseCharStyle();
			this.CloseNoteStyle();
			this.CloseParaStyle();
			this.CloseChapStyle();

			xmlw.WriteEndElement();
		}

		/// <summary>
		/// Each Close method ends one element only when its marker is set and then clears the
		/// marker, so calling it again does nothing.
		/// </summary>
		private void CloseChapStyle()
		{
			if (this.chapMarker != null)
			{
				this.chapMarker = null;
				this.xmlw.WriteEndElement();
			}
		}
		private void CloseParaStyle()
		{
			if (this.paraMarker != null)
			{
				this.paraMarker = null;
				this.xmlw.WriteEndElement();
			}
		}
		private void CloseNoteStyle()
		{
			if (this.noteMarker != null)
			{
				this.noteMarker = null;
				this.noteEndMarker = null;
				this.xmlw.WriteEndElement();
			}
		}
		private void CloseCharStyle()
		{
			if (this.charMarker != null)
			{
				this.charMarker = null;
				this.charEndMarker = null;
				this.xmlw.WriteEndElement();
			}
		}

		/// <summary>
		/// Adds attributes, so it must run while the element's start tag is still open, before any
		/// content is written.
		/// </summary>
		private void WriteDiffInfo(DiffToken diffToken)
		{
			if (diffToken.Op == this.dominantOp)
			{
				this.xmlw.WriteAttributeString("diffop", this.dominantOpName);
				this.xmlw.WriteAttributeString("diffid", diffToken.Id);
			}
		}

		/// <summary>
		/// Scans forward from a note, char or unknown token, skipping recessive tokens, for the End
		/// token whose marker equals the opener's EndMarker. For a note the search stops with null
		/// at a book, chapter, verse, paragraph or another note. For char and unknown tokens it
		/// also stops at a char or unknown token, or at the end marker of the open note, so a char
		/// inside a note never claims an end beyond that note. Any other token type throws.
		/// </summary>
		private DiffToken GetCloseTag(List<DiffToken> tokens, int index)
		{
			if (tokens[index].Token.Type == UsfmTokenType.Note)
			{
				for (int i = index + 1; i < tokens.Count; i++)
				{
					if (tokens[i].Op == this.recessiveOp)
					{
						continue;
					}
					switch (tokens[i].Token.Type)
					{
						case UsfmTokenType.Book:
						case UsfmTokenType.Chapter:
						case UsfmTokenType.Verse:
						case UsfmTokenType.Paragraph:
						case UsfmTokenType.Note: // comes before matching note close
							return null;
						case UsfmTokenType.End:
							if (tokens[i].Token.Marker.Equals(tokens[index].Token.EndMarker))
							{
								return tokens[i];
							}
							break;
					}
				}

				return null;
			}
			else if (tokens[index].Token.Type == UsfmTokenType.Character ||
				tokens[index].Token.Type == UsfmTokenType.Unknown)
			{
				for (int i = index + 1; i < tokens.Count; i++)
				{
					if (tokens[i].Op == this.recessiveOp)
					{
						continue;
					}
					switch (tokens[i].Token.Type)
					{
						case UsfmTokenType.Book:
						case UsfmTokenType.Chapter:
						case UsfmTokenType.Verse:
						case UsfmTokenType.Paragraph:
						case UsfmTokenType.Character: // comes before matching end
						case UsfmTokenType.Note: // comes before matching end
						case UsfmTokenType.Unknown:
							return null;
						case UsfmTokenType.End:
							if (tokens[i].Token.Marker == tokens[index].Token.EndMarker)
							{
								return tokens[i];
							}
							else if (this.noteEndMarker != null && tokens[i].Token.Marker == this.noteEndMarker)
							{
								return null;
							}
							break;
					}
				}

				return null;
			}
			else
			{
				throw new ArgumentException("Token not character or note");
			}
		}
	}
}
