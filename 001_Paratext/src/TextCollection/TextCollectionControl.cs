/*
 * Shows the current verse from several texts side by side in a read-only HTML pane, and one of
 * those texts in full in a scripture editor, inside a split container. Setup loads an embedded
 * XSLT and stylesheet, hooks editor events and calls Reload, which rebuilds both panes from the
 * shared verse reference, the item list and the current item index. The multi pane is built as
 * XML, with one element per item holding its reference in that text's versification, alignment,
 * font and zoomed font size. Clicks in that pane arrive as navigation targets, the context menu
 * edits the item list, and Enter in the single pane moves the shared reference.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;
using System.Reflection;
using Paratext.ScriptureEditor;
using Paratext.FormattedEditor;
using NetLoc;
using onlyconnect;

namespace Paratext.TextCollection
{
	public partial class TextCollectionControl: UserControl
	{
		/// <summary>
		/// Raised whenever curItem is assigned through CurItem, Reload's clamp or a select link,
		/// even when the value is unchanged.
		/// </summary>
		public event EventHandler CurItemChanged;

		private VerseRef verseRef = new VerseRef();

		private List<TextCollectionItem> items = new List<TextCollectionItem>();
		/// <summary>
		/// Index into items of the text shown in the single pane; -1 means none, in which case
		/// ReloadSingle does nothing.
		/// </summary>
		private int curItem = -1;

		private bool multiShown = true;
		private bool singleShown = true;

		/// <summary>
		/// Zoom of the single pane for each text Name, so switching back to a text restores its
		/// previous zoom.
		/// </summary>
		private Dictionary<String, Double> singleTextZooms = new Dictionary<string, double>();
		public TextCollectionControl()
		{
			InitializeComponent();
			Localizer.Ctrl(this);
		}

		ScriptureViewSource viewSource;
		/// <summary>
		/// Must run before Reload builds any content; until then viewSource is null and Reload only
		/// collapses panels.
		/// </summary>
		public void Setup(ScriptureViewSource viewSource)
		{
			this.viewSource = viewSource;
			uiMultiResource.HtmlEditor.BeforeNavigate += new BeforeNavigateEventHandler(uiMultiResource_BeforeNavigate);
			uiSingleResource.Setup();
			uiSingleResource.EditorControl.HtmlEditor.HtmlKeyPress += new HtmlKeyPressHandler(HtmlEditor_HtmlKeyPress);

			XslCompiledTransform t = new XslCompiledTransform();
			// The XSLT and CSS are manifest resources looked up relative to this type's namespace.
			using XmlReader xsltReader = XmlReader.Create(Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType(), "TextCollectionForward.xslt"), new XmlReaderSettings { CloseInput = true });
			t.Load(xsltReader);
			using StreamReader cssReader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType(), "TextCollectionCss.css"));
			string css = cssReader.ReadToEnd();
			// The multi pane gets an empty edit handler list and is then made read-only; it only
			// displays verses.
			uiMultiResource.Setup(css, t, null, null, new List<EditHandler>(), false);
			uiMultiResource.MakeReadOnly();
			uiMultiResource.ContextMenuEditHandler.CreateContextMenu += new EventHandler<CreateContextMenuEventArgs>(ContextMenuEditHandler_CreateContextMenu);
			Reload();
		}

		void ContextMenuEditHandler_CreateContextMenu(object sender, Paratext.FormattedEditor.CreateContextMenuEventArgs e)
		{
			ToolStripMenuItem addTexts = new ToolStripMenuItem(Localizer.Str("Modify Text Collection"), null, (s, ev) =>
			{
				SelectTexts();
			});
			e.ContextMenuStrip.Items.Add(addTexts);

			int itemNum = -1;
			IHTMLElement element = e.HtmlEvent.SrcElement;
			// Climbs from the clicked element to the nearest ancestor whose id starts with "item";
			// the rest of the id is the item index, so "item3" gives 3.
			while (element != null && (element.id == null || !element.id.StartsWith("item")))
			{
				element = element.parentElement;
			}
			if (element != null && element.id.StartsWith("item"))
			{
				itemNum = int.Parse(element.id.Substring(4));
			}
			// A click outside any item gets only the Modify entry.
			if (itemNum == -1)
				return;
			e.ContextMenuStrip.Items.Add(new ToolStripSeparator());

			ToolStripMenuItem close = new ToolStripMenuItem(Localizer.Str("Close"), null, (s, ev) =>
			{
				// Reload clamps curItem if the removal left it pointing past the end.
				items.RemoveAt(itemNum);
				if (itemNum < curItem) curItem--;
				Reload();
			});
			e.ContextMenuStrip.Items.Add(close);

			ToolStripMenuItem zoomIn = new ToolStripMenuItem(Localizer.Str("Zoom In"), null, (s, ev) =>
			{
				// Each step scales by 1.1, for example 1.0 to 1.1 to 1.21; Zoom Out divides, so in
				// then out returns to the start apart from rounding.
				items[itemNum].Zoom *= 1.1;
				Reload();
			});
			e.ContextMenuStrip.Items.Add(zoomIn);

			ToolStripMenuItem zoomOut = new ToolStripMenuItem(Localizer.Str("Zoom Out"), null, (s, ev) =>
			{
				items[itemNum].Zoom /= 1.1;
				Reload();
			});
			e.ContextMenuStrip.Items.Add(zoomOut);

			ToolStripMenuItem moveUp = new ToolStripMenuItem(Localizer.Str("Move Up"), null, (s, ev) =>
			{
				if (itemNum > 0)
				{
					// Inserting a copy first shifts the original to itemNum + 1, which is then
					// removed. For example, [A,B,C] with itemNum 1 becomes [B,A,B,C], then
					// [B,A,C].
					items.Insert(itemNum - 1, items[itemNum]);
					items.RemoveAt(itemNum + 1);
					if (curItem == itemNum) curItem--; else if (curItem == itemNum - 1) curItem++;
					Reload();
				}
			});
			e.ContextMenuStrip.Items.Add(moveUp);

			ToolStripMenuItem moveDown = new ToolStripMenuItem(Localizer.Str("Move Down"), null, (s, ev) =>
			{
				if (itemNum < items.Count - 1)
				{
					// Inserting at itemNum + 2 leaves the original at itemNum to remove. For
					// example, [A,B,C] with itemNum 0 becomes [A,B,A,C], then [B,A,C].
					items.Insert(itemNum + 2, items[itemNum]);
					items.RemoveAt(itemNum);
					if (curItem == itemNum) curItem++; else if (curItem == itemNum + 1) curItem--;
					Reload();
				}
			});
			e.ContextMenuStrip.Items.Add(moveDown);
		}

		private void HtmlEditor_HtmlKeyPress(object sender, HtmlKeyPressEventArgs e)
		{
			// Only the multi pane is rebuilt, since the single pane already shows the new reference.
			if (e.HtmlEventObject.keyCode == (int)Keys.Enter)
			{
				if (!uiSingleResource.Reference.Equals(verseRef))
				{
					verseRef = uiSingleResource.Reference;
					ReloadMulti();
					// raise the reference changed event
					if (ReferenceChanged != null)
						ReferenceChanged(this, EventArgs.Empty);
				}
			}
		}

		#region Data properties
		[ReadOnly(true)]
		[Browsable(false)]
		public List<TextCollectionItem> Items
		{
			get { return items; }
			set { items = value; }
		}

		[ReadOnly(true)]
		[Browsable(false)]
		public int CurItem
		{
			get { return curItem; }
			// Setting this raises CurItemChanged but does not reload; the caller must call Reload
			// to update the panes.
			set
			{
				curItem = value;
				if (CurItemChanged != null)
					CurItemChanged(this, EventArgs.Empty);
			}
		}
		#endregion

		public void Reload()
		{
			// *** SHOW/HIDE VIEWS ***
			splitContainer1.Panel1Collapsed = !multiShown;
			splitContainer1.Panel2Collapsed = !singleShown;

			if (viewSource == null)
				return;

			// Clamps the index to the last item; for example, 2 items with curItem 5 gives 1, and
			// an empty list gives -1.
			if (curItem >= items.Count)
			{
				curItem = (items.Count - 1);
				if (CurItemChanged != null)
					CurItemChanged(this, EventArgs.Empty);
			}

			ReloadMulti();
			ReloadSingle();
		}

		private void ReloadMulti()
		{
			if (!multiShown)
				return;

			StringBuilder sb = new StringBuilder();
			XmlWriter writer = XmlWriter.Create(sb);
			writer.WriteStartElement("resources");
			foreach (TextCollectionItem item in items)
			{
				ScrText text = item.ScrText.GetJoinedText(verseRef.Book);
				writer.WriteStartElement("resource");
				writer.WriteAttributeString("abbrev", item.ScrText.JoinedName);
				VerseRef curRef = new VerseRef(verseRef);
				// Each text gets its own copy of the reference, mapped to its versification, so
				// the shared verseRef is not changed.
				curRef.ChangeVersification(text.Versification);
				writer.WriteAttributeString("verseref", curRef.ToString());
				bool textRTL = false;
				string defaultFont = "Arial";
				int defaultFontSize = 10;
				// Values read before an exception are kept; the rest stay at the defaults of
				// Arial, size 10 and left-to-right.
				try
				{
					textRTL = text.RightToLeft;
					defaultFont = text.DefaultFont;
					defaultFontSize = text.DefaultFontSize;
				}
				catch (Exception)
				{
				}
				writer.WriteAttributeString("align", textRTL ? "right" : "left");
				// A verse past the chapter's end is clamped; for example, verse 40 in a 36-verse
				// chapter shows verse 36.
				if (curRef.LastVerse < curRef.VerseNum)
					curRef.VerseNum = curRef.LastVerse;
				string verseText = "";
				if (curRef.Valid)
				{
					try
					{
						verseText = text.GetVerseText(curRef, true);
					}
					catch (Exception e)
					{
						// A failing text shows its error message as the verse text, so the other
						// texts still render.
						verseText = e.Message;
					}
				}
				writer.WriteStartElement("versetext");
				writer.WriteAttributeString("fontname", defaultFont);
				// Font size is the text's default size times the item zoom; for example, 10 at
				// zoom 1.21 gives 12.1.
				writer.WriteAttributeString("fontsize", (defaultFontSize * item.Zoom).ToString(System.Globalization.CultureInfo.InvariantCulture));
				writer.WriteString(verseText);
				writer.WriteEndElement();

				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			writer.Close();

			// Assigning Xml replaces the whole content of the multi pane.
			uiMultiResource.Xml = sb.ToString();
		}

		private void ReloadSingle()
		{
			if (!singleShown)
				return;

			if (curItem == -1)
				return;

			if (!verseRef.Valid)
			{
				uiSingleResource.Visible = false;
				return;
			}
			uiSingleResource.Visible = true;

			// When the current item's text for this book differs from the loaded one, the new text
			// is loaded; otherwise only the reference moves.
			if (items[curItem].ScrText.GetJoinedText(verseRef.Book) != uiSingleResource.ScriptureText)
			{
				if (uiSingleResource.ScriptureText != null)
					singleTextZooms[uiSingleResource.ScriptureText.Name] = uiSingleResource.Zoom;
				uiSingleResource.LoadText(items[curItem].ScrText.GetJoinedText(verseRef.Book), viewSource.GetViewByName("Preview"), verseRef, true);
				// A text shown for the first time starts at zoom 1.0.
				if (!singleTextZooms.ContainsKey(items[curItem].ScrText.GetJoinedText(verseRef.Book).Name))
					singleTextZooms[items[curItem].ScrText.GetJoinedText(verseRef.Book).Name] = 1.0;
				uiSingleResource.Zoom = singleTextZooms[items[curItem].ScrText.GetJoinedText(verseRef.Book).Name];
			}
			else
				uiSingleResource.Reference = verseRef;
		}
		#region Property accessors
		/// <summary>
		/// These setters only store the flag; the panels change on the next Reload.
		/// </summary>
		public bool MultiShown
		{
			get
			{
				return multiShown;
			}
			set
			{
				multiShown = value;
			}
		}

		public bool SingleShown
		{
			get
			{
				return singleShown;
			}
			set
			{
				singleShown = value;
			}
		}

		/// <summary>
		/// Gets or sets the position of the draggable splitter between panels.
		/// </summary>
		public int SplitterPosition
		{
			get
			{
				return splitContainer1.SplitterDistance;
			}
			set
			{
				splitContainer1.SplitterDistance = value;
			}
		}

		public event EventHandler ReferenceChanged;

		[Browsable(false), ReadOnly(true)]
		public VerseRef Reference
		{
			// Both accessors clone, so neither callers nor this control share a VerseRef instance.
			// Setting the reference does not reload the panes.
			get { return verseRef.Clone(); }
			set { verseRef = value.Clone(); }
		}

		[Browsable(false), ReadOnly(true)]
		public ScriptureSelection Selection
		{
			set
			{
				// Ignored while the single pane is hidden.
				if (!singleShown)
					return;

				uiSingleResource.Selection = value;
			}
		}

		[ReadOnly(true)]
		[Browsable(false)]
		public string SelectedText
		{
			get
			{
				if (singleShown && uiSingleResource.SelectedText != "")
					return uiSingleResource.SelectedText;
				return "";
			}
		}
		#endregion

		public void SelectTexts()
		{
			// build list of ScrTextS
			List<ScrText> texts = new List<ScrText>();
			foreach (TextCollectionItem item in items)
			{
				texts.Add(item.ScrText);
			}

			// The dialog starts with the current texts preselected. Texts still selected keep
			// their item and zoom, in the dialog's order; new texts get zoom 1.0; deselected texts
			// are dropped.
			using (ScrTextListSelectionForm dialog = new ScrTextListSelectionForm(ScrTextCollection.ScrTexts, texts))
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
				{
					// build our new list of TextCollectionItems
					List<TextCollectionItem> newItems = new List<TextCollectionItem>();
					foreach (ScrText newText in dialog.Selections)
					{
						bool found = false;
						foreach (TextCollectionItem item in items)
						{
							// Texts are matched with ==.
							if (item.ScrText == newText)
							{
								newItems.Add(item);
								found = true;
								break;
							}
						}
						if (!found)
							newItems.Add(new TextCollectionItem(newText, 1.0));
					}
					items = newItems;
					Reload();
				}
			}
		}

		private void uiMultiResource_BeforeNavigate(object s, BeforeNavigateEventArgs e)
		{
			// Every navigation is cancelled, so the pane never leaves its generated content. Only
			// "select:N" targets act; for example, "select:2" sets curItem to 2 and shows the
			// single pane.
			e.Cancel = true;
			if (e.Target.StartsWith("select:"))
			{
				singleShown = true;
				curItem = int.Parse(e.Target.Substring(7));
				if (CurItemChanged != null)
					CurItemChanged(this, EventArgs.Empty);
			}
			Reload();
		}

		/// <summary>
		/// Zoom of the multi pane as a whole, separate from each item's Zoom, which scales font
		/// sizes in the generated XML.
		/// </summary>
		public double Zoom
		{
			get
			{
				return uiMultiResource.Zoom;
			}
			set
			{
				uiMultiResource.Zoom = value;
			}
		}
	}

	/// <summary>
	/// Pairs a text with its font-size multiplier in the multi pane; 1.0 means unscaled.
	/// </summary>
	public class TextCollectionItem
	{
		public ScrText ScrText;
		public double Zoom = 1.0;

		public TextCollectionItem(ScrText scrText, double zoom)
		{
			this.ScrText = scrText;
			this.Zoom = zoom;
		}
	}
}
