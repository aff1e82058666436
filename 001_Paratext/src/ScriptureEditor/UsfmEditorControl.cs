/*
 * Turns marker-based scripture text into XML through a replaceable converter, lets ProcessUsfx
 * subscribers change that XML, and turns it into XHTML with one XSLT and back with another. The
 * source text is normalized on the way in and on the way out. Setup must run before any
 * conversion, because every conversion and the CSS builder read the scrText, the stylesheets and
 * the resolver that Setup stores. Three static normalizers give three strengths of equality:
 * NormalizeUsfm shapes the stored text, ComparableUsfm decides whether a change counts for undo,
 * and EssentialUsfm decides whether a round trip failed. The position and selection methods walk
 * the displayed DOM and count text nodes plus the "usfm:" comments that hold marker text, so
 * offsets in the source can be matched to ranges in the view.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using System.Collections.Generic;
using System.ComponentModel;
using onlyconnect;
using NetLoc;
using Paratext.FormattedEditor;
using System.Globalization;

namespace Paratext.ScriptureEditor
{
	/// <summary>
	/// A USFM editor control
	/// </summary>
	public class UsfmEditorControl : FormattedEditorControl
	{
		/// <summary>
		/// Set only by Setup, and read by CSS creation, preprocessing, the default converter, tag
		/// lookup and the scrTextDir parameter.
		/// </summary>
		ScrText scrText;
		/// <summary>
		/// When this is null, RoundtripUsfm hands back its input unchanged, and Setup tells the
		/// base Setup that there is no way back to source.
		/// </summary>
		XslCompiledTransform xslXhtmlToUsfm;
		XslCompiledTransform xslUsfxToXhtml;
		XmlResolver xmlResolver;
		string extraCss;
		/// <summary>
		/// Holds the Zoom value the current style sheet was built for, so ApplyZoom rebuilds the
		/// sheet only when Zoom has changed since.
		/// </summary>
		double cssZoom;
		public delegate XmlDocument ConvertUsfmToUsfxHandler(ScrText scrText, string usfm);
		/// <summary>
		/// This is a public field, so callers may replace it. Whatever it returns is passed
		/// straight to ProcessUsfx and to OuterXml, so it must not return null.
		/// </summary>
		public ConvertUsfmToUsfxHandler ConvertUsfmToUsfx;
		public delegate void ProcessUsfxHandler(object sender, ProcessXmlEventArgs args);
		/// <summary>
		/// Subscribers receive the same XmlDocument that is converted next, so any edits they make
		/// in place show up in the XHTML.
		/// </summary>
		public event ProcessUsfxHandler ProcessUsfx;
		// Hashtable of params for ConvertXhtmlToUsfm
		Dictionary<string, object> xslParams = new Dictionary<string, object>();

		System.ComponentModel.IContainer components;

		/// <summary>
		/// Example: "3:16-18" becomes "3" RLM ":16" RLM "-18". The lookahead needs a digit after
		/// the separator and does not consume it, so "3:" at the end of a run stays as it is.
		/// </summary>
		Regex preRtlRefRegex = new Regex(@"(\d+)(:|-|,)(?=\d)");	// Insert a right-to-left mark before embedded colons in RTL text for Bidi comprehension purposes


		/// <summary>
		/// Initializes a new instance of the <see cref="UsfmEditorControl"/> class.
		/// </summary>
		public UsfmEditorControl()
		{
			// Creates the components container that Dispose releases.
			InitializeComponent();
			Localizer.Ctrl(this);

			// Assigned here so that a converter exists before Setup or any conversion can run.
			ConvertUsfmToUsfx = DefaultConvertUsfmToUsfx;
			// Make it behave like Paratext v6.0
			HtmlEditor.AcceptsTab = true;
		}


		/// <summary>
		/// Sets up the Control
		/// </summary>
		/// <param name="scrText"></param>
		/// <param name="extraCss">Css in addtion to what is generated based on the scrText's stylesheet.</param>
		/// <param name="xslUsfxToXhtml"></param>
		/// <param name="xslXhtmlToUsfm"></param>
		/// <param name="xmlResolver"></param>
		/// <param name="editHandlers"></param>
		public void Setup(ScrText scrText,
			string extraCss,
			XslCompiledTransform xslUsfxToXhtml,
			XslCompiledTransform xslXhtmlToUsfm,
			XmlResolver xmlResolver,
			List<EditHandler> editHandlers)
		{
			// These fields are assigned before CreateCss is called below, because it reads scrText
			// and extraCss.
			this.scrText = scrText;
			this.extraCss = extraCss;
			this.xslUsfxToXhtml = xslUsfxToXhtml;
			this.xslXhtmlToUsfm = xslXhtmlToUsfm;
			this.xmlResolver = xmlResolver;

			// Puts the generated CSS in place of the {$CSS} placeholder and records the zoom it
			// was built for, which keeps ApplyZoom from rebuilding it straight away.
			string baseHtml = EditorBaseHtml.Replace("{$CSS}", CreateCss());
			cssZoom = Zoom;
			// The last argument is true only when a stylesheet for converting XHTML back to source
			// was given.
			Setup(editHandlers, baseHtml, (xslXhtmlToUsfm != null));
		}

		string CreateCss()
		{
			// The CSS built from scrText at the current zoom comes first and extraCss is appended
			// after it, so extra rules win over generated ones of equal specificity.
			return new CSSCreator().CreateCSS(scrText, Zoom) + extraCss;
		}

		public Dictionary<string, object> XslParams
		{
			get
			{
				// This returns the live dictionary. Each entry is passed with an empty namespace
				// to every later transform in both directions.
				return xslParams;
			}
		}

		public string Css
		{
			get
			{
				// Builds new CSS on each read, so the value follows the current Zoom.
				return CreateCss();
			}
		}

		/// <summary>
		/// Loads an xsl or xslt stylesheet from the base directory of the assembly
		/// </summary>
		/// <param name="filename">The filename and possibly folder path of the xslt to load relative to the 
		/// base directory of the current AppDomain</param>
		/// <returns></returns>
		public static XslCompiledTransform LoadXsltFromFile(string filename)
		{
			// The path is taken relative to the AppDomain base directory, not the working
			// directory.
			using StreamReader stylestm = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename));
			XslCompiledTransform xslSheet = new XslCompiledTransform();
			// Enables the XSLT document() function and embedded script. The null resolver given to
			// Load means imports and includes are not resolved.
			XsltSettings xslSettings = new XsltSettings(true, true);
			xslSheet.Load(XmlReader.Create(stylestm), xslSettings, null);
			stylestm.Close();

			return xslSheet;
		}

		/// <summary>
		/// Get a compiled xslt from a string
		/// </summary>
		/// <param name="xsltStr">the string of the xslt</param>
		/// <returns>The XslCompiledTransform</returns>
		public static XslCompiledTransform LoadXsltFromString(string xsltStr)
		{
			XslCompiledTransform xslSheet = new XslCompiledTransform();
			XsltSettings xslSettings = new XsltSettings(true, true);
			xslSheet.Load(XmlReader.Create(new StringReader(xsltStr)), xslSettings, null);
			return xslSheet;
		}


		/// <summary>
		/// Gets or sets the usfm.
		/// </summary>
		/// <value>The usfm.</value>
		[ReadOnly(true), Browsable(false)]
		public string Usfm
		{
			get
			{
				// Gives null if Source holds anything other than a string.
				return Source as string;
			}
			set
			{
				// Normalized on the way in, so the stored text has the same shape as the text that
				// comes back from the XHTML.
				Source = NormalizeUsfm(value);
			}
		}

		/// <summary>
		/// This change the usfm content and attempts to preserve position of cursor,
		/// replace selection and preserve undo
		/// </summary>
		/// <param name="usfm"></param>
		public void ChangeUsfm(string usfm)
		{
			// Uses the same normalization as the setter, so the base class compares like with like
			// when it keeps the cursor and undo.
			ChangeSource(NormalizeUsfm(usfm));
		}


		/// <summary>
		/// Gets the scripture text.
		/// </summary>
		/// <value>The scripture text.</value>
		public ScrText ScriptureText
		{
			get
			{
				return scrText;
			}
		}

		#region Roundtripping between XHTML and Usfm

		protected override object ConvertXhtmlToSource(string xhtml)
		{
			return ConvertXhtmlToUsfm(xhtml);
		}

		protected override string ConvertSourceToXhtml(object source)
		{
			return ConvertUsfmToXhtml(source as string);
		}

		public string ConvertUsfmToXhtml(string usfm)
		{
			// The order is fixed: the right-to-left marks are added to the text first, then it is
			// converted to XML, then handlers run, then the XSLT runs.
			string usfmPre = PreprocessUsfm(usfm);
			XmlDocument xmlDocUsfx = ConvertUsfmToUsfx(scrText, usfmPre);

			// pass to Process Usfx handler if one is set.
			if (ProcessUsfx != null)
				ProcessUsfx(this, new ProcessXmlEventArgs(xmlDocUsfx));

			// Serialized after the handlers have run, so their in-place edits are included.
			string xmlStr = xmlDocUsfx.OuterXml;
			return ConvertUsfxToXhtml(xmlStr);
		}

		/// <summary>
		/// This roundtrips the Usfm provided using XHTML.
		/// </summary>
		/// <param name="usfm"></param>
		/// <param name="usfx">the converted original USFM before passing to any ProcessUSFX handlers</param>
		/// <param name="processedUsfx">the converted USFX after passing to any ProcessUSFX handlers</param>
		/// <param name="usfm"></param>
		public void RoundtripUsfm(string usfm, out string usfx, out string processedUsfx, out string xhtml, out string roundtrippedUsfm)
		{
			// Follows the same steps as ConvertUsfmToXhtml but takes a snapshot after each stage.
			// usfx is captured before the handlers run, so comparing it with processedUsfx shows
			// what they changed.
			string usfmPre = PreprocessUsfm(usfm);

			XmlDocument xmlDocUsfx = ConvertUsfmToUsfx(scrText, usfmPre);

			usfx = XmlDocumentToIndentedXml(xmlDocUsfx);
			
			// pass to Process Usfx handler if one is set.
			if (ProcessUsfx != null)
				ProcessUsfx(this, new ProcessXmlEventArgs(xmlDocUsfx));

			processedUsfx = XmlDocumentToIndentedXml(xmlDocUsfx);

			// The compact OuterXml, not the indented copy, goes into the transform, so the
			// whitespace added by indentation never reaches the conversion.
			string xmlXhtml = ConvertUsfxToXhtml(xmlDocUsfx.OuterXml);

			XmlDocument xmlDocXhtml = new XmlDocument();
			// Parsed only so it can be indented. This throws if the stylesheet's output is not
			// well-formed XML.
			xmlDocXhtml.LoadXml(xmlXhtml);
			xhtml = XmlDocumentToIndentedXml(xmlDocXhtml);
			
			if (xslXhtmlToUsfm != null)
			{
				roundtrippedUsfm = ConvertXhtmlToUsfm(xmlXhtml);
			}
			else
			{
				// The original text, not the preprocessed one, is given back when there is no way
				// to convert back.
				roundtrippedUsfm = usfm;
			}
		}

		private string XmlDocumentToIndentedXml(XmlDocument doc)
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter xw = new XmlTextWriter(sw);
			xw.Formatting = Formatting.Indented;
			doc.Save(xw);
			xw.Close();
			return sw.ToString();
		}

		private string ConvertUsfxToXhtml(string xml)
		{
			// turn off stylesheet validation. i.e pass null for schema validator
			#region Setup XSLT parameters
			XsltArgumentList xslList = new XsltArgumentList();
			// Stylesheets call XsltExtensions methods through the "urn:extensions" namespace URI.
			xslList.AddExtensionObject("urn:extensions", new XsltExtensions());
			foreach (string key in xslParams.Keys)
			{
				xslList.AddParam(key, "", xslParams[key]);
			}
			// These should always be included.
			xslList.AddParam("scrTextDir", "", scrText.Directory);
			#endregion Setup XSLT parameters

			StringBuilder xhtml = new StringBuilder();
			// Uses the stylesheet's own output settings, such as method and indentation, instead
			// of defaults.
			XmlWriter xwriter = XmlWriter.Create(xhtml, xslUsfxToXhtml.OutputSettings);
			// xmlResolver serves document() and similar lookups at transform time.
			xslUsfxToXhtml.Transform(XmlReader.Create(new StringReader(xml)), xslList, xwriter, xmlResolver);
			// Flushes so that buffered output reaches the StringBuilder before it is read.
			xwriter.Flush();
			return xhtml.ToString();
		}

		private string ConvertXhtmlToUsfm(string xhtml)
		{
			#region Setup XSLT parameters
			XsltArgumentList xslList = new XsltArgumentList();
			xslList.AddExtensionObject("urn:extensions", new XsltExtensions());
			foreach (string key in xslParams.Keys)
			{
				xslList.AddParam(key, "", xslParams[key]);
			}
			#endregion Setup XSLT parameters

			StringWriter sw = new StringWriter();
			// Unlike the forward direction, this passes no scrTextDir parameter and no resolver.
			xslXhtmlToUsfm.Transform(XmlReader.Create(new StringReader(xhtml)), xslList, sw);

			String usfm = sw.GetStringBuilder().ToString();

			// Apply post-processing steps
			string usfmPost = PostprocessUsfm(usfm);

			// Normalized so the converted-back text matches what the Usfm setter would store.
			return NormalizeUsfm(usfmPost);
		}

		private string PreprocessUsfm(string usfm)
		{
			string usfmPre = usfm;
			// Marks are added only for right-to-left texts. EssentialUsfm strips them again when
			// checking round trips.
			if (scrText.RightToLeft)
			{
				usfmPre = preRtlRefRegex.Replace(usfmPre, "$1\u200F$2");
			}
			return usfmPre;
		}

		private string PostprocessUsfm(string usfm)
		{
			// The transform writes its line breaks as the platform's; the USFM keeps CRLF.
			return usfm.Replace("\r\n", "\n").Replace("\n", "\r\n");
		}

		private XmlDocument DefaultConvertUsfmToUsfx(ScrText scrText, string usfm)
		{
			// The default converter, used unless a caller replaces ConvertUsfmToUsfx.
			return UsfmToXml.ConvertToXmlDocument(scrText, usfm);
		}

		/// <summary>
		/// Normalize the USFM. This is required for the way the FormattedEditorControl
		/// treats changes to HTML and the way it preserves the selection. It also cleans up
		/// the marker removal. Some nbsps around the markers is also hard to avoid as they
		/// can be removed or added on input hence confusing the user.
		/// </summary>
		/// <param name="usfm"></param>
		/// <returns></returns>
		public static string NormalizeUsfm(string usfm)
		{
			StringBuilder sb = new StringBuilder(usfm);

			// Empty input stays empty. Every other input ends up with a trailing CRLF.
			if (usfm == "")
				return "";

			// Control characters below 32, other than CR, LF and tab, become spaces, so they merge
			// with nearby spaces later on.
			for (int i = 0; i < sb.Length; i++)
			{
				if (sb[i] < 32 && sb[i] != '\r' && sb[i] != '\n' && sb[i] != '\t')
					sb[i] = ' ';
			}

			// A verse marker after a space starts a new line: "a \v 2" becomes "a" CRLF "\v 2".
			sb.Replace(" \\v ", "\r\n\\v ");
			while (sb.ToString().StartsWith("\r\n"))
				sb.Remove(0, 2);
			// Loops because Replace does not rescan what it produced. Three CRLFs become two after
			// one pass, and one after the next.
			while (sb.ToString().Contains("\r\n\r\n"))
				sb.Replace("\r\n\r\n", "\r\n");
			// A space next to a no-break space becomes a single ordinary space, in either order.
			while (sb.ToString().Contains(" \u00A0"))
				sb.Replace(" \u00A0", " ");
			while (sb.ToString().Contains("\u00A0 "))
				sb.Replace("\u00A0 ", " ");
			// Three spaces become two after one pass, so the loop runs until none are left.
			while (sb.ToString().Contains("  "))
				sb.Replace("  ", " ");
			// Trailing space or no-break space before a line break is dropped. Only one is left
			// after the collapsing above.
			sb.Replace("\u00A0\r\n", "\r\n");
			sb.Replace(" \r\n", "\r\n");

			if (!sb.ToString().EndsWith("\r\n"))
				sb.Append("\r\n");

			return sb.ToString();
		}

		/// <summary>
		/// Normalize the USFM, used for a comparison - For undo/redo checking.
		/// This affects the handling of Perform, CheckForUndo and the undo/redo stacks.
		/// </summary>
		/// <param name="usfm"></param>
		/// <returns></returns>
		public static string ComparableUsfm(string usfm)
		{
			// Line breaks, tabs and no-break spaces all become spaces. Runs of spaces collapse and
			// the ends are trimmed, so "\p" CRLF "\v 1  a" gives "\p \v 1 a". A null input gives
			// an empty string.
			StringBuilder sb = new StringBuilder(usfm);

			sb.Replace('\n', ' ');
			sb.Replace('\r', ' ');
			sb.Replace('\t', ' ');
			sb.Replace('\u00A0', ' ');
			while (sb.ToString().Contains("  "))
				sb.Replace("  ", " ");

			return sb.ToString().Trim();
		}

		public static string EssentialUsfm(string usfm)
		{
			string s = ComparableUsfm(usfm);
			// Also removes the space before a backslash and after an asterisk, so "Lord\nd* said"
			// and "Lord\nd*said" compare equal.
			s = s.Replace(" \\", "\\");
			s = s.Replace("* ", "*");

			// Removes the right-to-left marks that PreprocessUsfm inserts for display.
			s = s.Replace("\u200F", "");
			return s;
		}

		protected override bool IsChangeUndoSignificant(object before, object after)
		{
			string s1 = ComparableUsfm(before as string);
			string s2 = ComparableUsfm(after as string);
			// A change made only of whitespace, or only of no-break spaces, does not count for
			// undo.
			return !String.Equals(s1, s2);
		}

		protected override void CheckRoundtripIntegrity(object source, object roundTrippedSource)
		{
			string s1 = EssentialUsfm(source.ToString());
			string s2 = EssentialUsfm(roundTrippedSource.ToString());

			// A mismatch throws nothing. Both texts are written to files in the current working
			// directory, replacing any earlier pair.
			if (s1 != s2)
			{
				File.WriteAllText("Roundtrip Failure A.txt", source.ToString());
				File.WriteAllText("Roundtrip Failure B.txt", roundTrippedSource.ToString());
			}
		}

		/// <summary>
		/// Set the zoom level for the CSS editing elements adjusted for the base font
		/// as determined by the html document.
		/// </summary>
		protected override void ApplyZoom()
		{
			// create the new style sheet and remove the old.
			Perform(delegate()
			{
				// When the zoom is unchanged, the sheet is left alone.
				if (Zoom != cssZoom)
				{
					// Item 0 is the document's first style sheet. Its whole text is replaced with
					// CSS built at the new zoom.
					object i = 0;
					IHTMLStyleSheet styleSheet = (HtmlEditor.HtmlDocument2.GetStyleSheets() as mshtml.IHTMLStyleSheetsCollection)
						.item(ref i) as IHTMLStyleSheet;
					styleSheet.SetCssText(CreateCss());
					cssZoom = Zoom;
				}
			});
		}

		public void AddStandardContextMenuItems(ContextMenuStrip menu)
		{
			// Cut and Paste are added only when Editable, and Copy always is. The whole group is
			// framed by separators.
			menu.Items.Add(new ToolStripSeparator());
			if (Editable)
			{
				ToolStripMenuItem mnuCut = new ToolStripMenuItem(Localizer.Str("Cut"),
					null, delegate(object sender, EventArgs e)
					{   Cut(); }, Keys.Control | Keys.X);
				menu.Items.Add(mnuCut);
			}

			ToolStripMenuItem mnuCopy = new ToolStripMenuItem(Localizer.Str("Copy"),
				null, delegate(object sender, EventArgs e)
					{   Copy(); }, Keys.Control | Keys.C);
			menu.Items.Add(mnuCopy);

			if (Editable)
			{
				ToolStripMenuItem mnuPaste = new ToolStripMenuItem(Localizer.Str("Paste"),
					null, delegate(object sender, EventArgs e)
					{   Paste(); }, Keys.Control | Keys.V);
				menu.Items.Add(mnuPaste);
			}
			menu.Items.Add(new ToolStripSeparator());
		}

		#endregion

		#region Usfm position and selection

		/// <summary>
		/// Finds the content corresponding to the specified range in the usfm.
		/// </summary>
		public int FindUsfmPosition(IHTMLTxtRange txtRange, IHTMLElement startElement)
		{
			// Throws if there is no element before the range.
			IHTMLElement element = HtmlUtilities.GetPreviousElement(txtRange);
			if (element == null)
				throw new ArgumentException("Invalid range");

			// Position the character end of the range at the start of the text range
			IHTMLTxtRange endPosRange = txtRange.duplicate();
			// Starts at the beginning of the element's text and grows one character at a time
			// until its end reaches the start of txtRange. Its text length is then the offset
			// inside the element.
			endPosRange.moveToElementText(element);
			endPosRange.collapse(true);
			while (endPosRange.compareEndPoints("EndToStart", txtRange) < 0)
				endPosRange.moveEnd("character", 1);

			int pos = 0;
			// Walks back through the DOM. Text nodes add their length. A "usfm:N:text" comment
			// adds the unescaped text length minus N: unescaped text of 5 characters with N of 2
			// adds 3.
			foreach (IHTMLDOMNode node in HtmlUtilities.ReverseDOM(element as IHTMLDOMNode, true))
			{
				if (node.nodeType == 3) // dom text node
					pos += node.nodeValue.ToString().Length;
				if (node.nodeType == 8 && node.nodeValue != null &&
					node.nodeValue.ToString().StartsWith("usfm:"))
				{
					string content = node.nodeValue.ToString().Substring(5);
					int importantLength = int.Parse(content.Substring(0, content.IndexOf(':')));
					string usfm = XsltExtensions.UnescapeComment(content.Substring(content.IndexOf(':') + 1));
					pos += usfm.Length - importantLength;
				}
				// Stops after counting startElement, which sets the base the position is measured
				// from.
				if ((node.nodeType == 1) && (startElement == node))
					break;
			}
			// A null range text counts as zero.
			return pos + (endPosRange.text != null ? endPosRange.text.Length : 0);
		}

		/// <summary>
		/// Puts a usfm selection into the html.
		/// </summary>
		public void SelectUsfmSelection(ScriptureSelection value,
			IHTMLElement startElem, int startOffset, IHTMLElement stopElement,
			SelectionInUsfmRangeHandler usfmRangeHandler)
		{
			// Builds fragments, each tagged with its DOM node and its source offset counted from
			// startOffset. The offsets advance the same way as in FindUsfmPosition, so the two
			// methods agree on positions.
			List<TextFragment> frags = new List<TextFragment>();

			int offset = startOffset;
			foreach (IHTMLDOMNode node in HtmlUtilities.ForwardDOM(startElem as IHTMLDOMNode, false))
			{
				if (node.nodeType == 3) // dom text node
				{
					TextFragment frag = new TextFragment(node.nodeValue.ToString(), offset, node);
					frags.Add(frag);
					offset += node.nodeValue.ToString().Length;
				}
				if (node.nodeType == 8 && node.nodeValue != null &&
					node.nodeValue.ToString().StartsWith("usfm:"))
				{
					string content = node.nodeValue.ToString().Substring(5);
					int importantLength = int.Parse(content.Substring(0, content.IndexOf(':')));
					string usfm = XsltExtensions.UnescapeComment(content.Substring(content.IndexOf(':') + 1));
					// Comment fragments are added only when a handler exists, so without one, text
					// hidden in comments can never be matched.
					if (usfmRangeHandler != null)
					{
						TextFragment frag = new TextFragment(usfm, offset, node);
						frags.Add(frag);
					}
					offset += usfm.Length - importantLength;
				}
				if (node.nodeType == 1 && Equals(stopElement, node))
					break;
			}

			TextFragment bestMatch;
			int relativeOffset;
			// If no fragment can be found for SelectedText near StartPosition,
			// SelectionNotFoundException is thrown.
			if (!TextFragment.FindClosestSubstring(frags, value.SelectedText, value.StartPosition,
				out bestMatch, out relativeOffset))
			{
				throw new SelectionNotFoundException();
			}
			IHTMLDOMNode foundNode = (IHTMLDOMNode)bestMatch.Tag;
			// A match inside a comment is passed to the handler, and the HTML selection is left
			// unchanged.
			if (foundNode.nodeType == 8)
			{
				// selected USFM which resides in a comment
				if (usfmRangeHandler != null)
					usfmRangeHandler(value, foundNode);
				return;
			}

			// Moves to the start of the matched text node, steps relativeOffset characters,
			// extends by the length of the selected text, then selects and scrolls it into view.
			IHTMLBodyElement body = HtmlEditor.HtmlDocument2.GetBody() as IHTMLBodyElement;
			IHTMLTxtRange foundRange = body.createTextRange();
			HtmlUtilities.MoveRangeToTextNode(foundRange, foundNode);
			foundRange.collapse(true);
			foundRange.move("character", relativeOffset);
			foundRange.moveEnd("character", value.SelectedText.Length);
			foundRange.select();
			HtmlUtilities.ScrollIntoViewWithContext(foundRange, 1);
		}

		public delegate void SelectionInUsfmRangeHandler(ScriptureSelection scrSel, IHTMLDOMNode usfmRangeNode);

		#endregion

		#region Inquiries

		public ScrTag ElementToTag(IHTMLElement elem)
		{
			if (elem.className == null)
				return null;
			// Only class names with the "usfm_" prefix map to tags: "usfm_p" is looked up as
			// marker "p".
			if (elem.className.StartsWith("usfm_"))
				return ParatextUtils.MarkerToTag(elem.className.Substring(5), scrText);
			return null;
		}

		public ScrTag GetCharacterStyle()
		{
			// Returns the first character-style tag in the order GetParentTags yields them, or
			// null if there is none or nothing is selected. The two methods below work the same
			// way for paragraph and note styles.
			foreach (ScrTag tag in GetParentTags())
			{
				if (tag.StyleType == ScrStyleType.scCharacterStyle)
					return tag;
			}
			return null;
		}

		public ScrTag GetParagraphStyle()
		{
			foreach (ScrTag tag in GetParentTags())
			{
				if (tag.StyleType == ScrStyleType.scParagraphStyle)
					return tag;
			}
			return null;
		}

		public ScrTag GetNoteStyle()
		{
			foreach (ScrTag tag in GetParentTags())
			{
				if (tag.StyleType == ScrStyleType.scNoteStyle)
					return tag;
			}
			return null;
		}

		#region Tag enumerators

		public IEnumerable<ScrTag> GetParentTags()
		{
			// This is an iterator, so the selection is read when the sequence is enumerated, not
			// when the method is called. With no selection it yields nothing.
			IHTMLTxtRange selection = HtmlUtilities.GetSelection(HtmlEditor.HtmlDocument2);
			if (selection != null)
			{
				IHTMLElement selectionElement = selection.parentElement();
				foreach (IHTMLElement element in HtmlUtilities.Ancestors(selectionElement, true))
				{
					ScrTag tag = ElementToTag(element);
					if (tag != null)
						yield return tag;
				}
			}
		}

		public IEnumerable<ScrTag> GetPreviousTags()
		{
			IHTMLTxtRange selection = HtmlUtilities.GetSelection(HtmlEditor.HtmlDocument2);
			if (selection != null)
			{
				IHTMLElement selectionElement = selection.parentElement();
				// Walks backwards from the selection's parent element instead of only through its
				// ancestors.
				foreach (IHTMLElement element in HtmlUtilities.Reverse(selectionElement, true))
				{
					ScrTag tag = ElementToTag(element);
					if (tag != null)
						yield return tag;
				}
			}
		}
		#endregion Tag enumerators

		#endregion

		#region AutoReformat

		public void ToggleHexValue()
		{
			IHTMLTxtRange selection = HtmlUtilities.GetSelection(HtmlEditor.HtmlDocument2);
			if (selection == null)
				return;

			// Collapses to the end so the caret is the reference point. The four characters before
			// it are tried as hex first.
			selection.collapse(false);
			IHTMLTxtRange range = selection.duplicate();
			range.moveStart("character", -4);

			try
			{
				// Any four hex digits before the caret are replaced by the single character with
				// that code. Ordinary words made only of hex letters are converted too.
				char c = (char)int.Parse(range.text, NumberStyles.AllowHexSpecifier);
				range.text = c + "";
				return;
			}
			catch (ArgumentException)
			{
				// When the text cannot be parsed, only the one character before the caret is
				// converted. At the start of the text there is none, and nothing changes.
				range.collapse(false);
				range.moveStart("character", -1);
				if (range.text == null || range.text == "")
					return;
			}
			catch (FormatException)
			{
				range.collapse(false);
				range.moveStart("character", -1);
				if (range.text == null || range.text == "")
					return;
			}
			// Writes the character's code as at least four uppercase hex digits, so calling again
			// turns it back. The caret is placed after it.
			range.text = String.Format("{0:X4}", (int)range.text[0]);
			range.collapse(false);
			range.select();
		}

		protected override bool AutoReformatable
		{
			get
			{
				IHTMLTxtRange range = HtmlUtilities.GetSelection(HtmlEditor.HtmlDocument2);
				if (range == null)
					return true;
				// A non-empty selection, or no selection at all, allows reformatting.
				if (!String.IsNullOrEmpty(range.text))
					return true;

				range.moveStart("character", -1);
				// With a bare caret, this gives false right after a backslash or when there is no
				// character before the caret.
				if (range.text == "\\" || range.text == null)
					return false;

				return true;
			}
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}

	public class ProcessXmlEventArgs : EventArgs
	{
		/// <summary>
		/// The field is readonly, but the XmlDocument it holds can be changed, and that is how
		/// handlers alter the output.
		/// </summary>
		public readonly XmlDocument XmlDocument;
		public ProcessXmlEventArgs(XmlDocument xmlDocument)
		{
			XmlDocument = xmlDocument;
		}
	}
}
