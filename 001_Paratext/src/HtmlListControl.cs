/*
 * Shows a list of arbitrary objects as rows of an HTML table inside an MSHTML-based editor
 * control, with mouse and key selection. Items live in a private list that callers reach through
 * the nested ItemList, and each change rebuilds the table body unless a BeginUpdate/EndUpdate
 * batch is open. Loading happens in two stages: the Load event writes a skeleton document carrying
 * the CSS, and only when the editor reports ready state "complete" does the control register
 * itself as edit designer and render the rows. Selection is shown by swapping a row's CSS class
 * between "selected" and "unselected" and scrolling that row into view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using onlyconnect;

namespace Paratext
{
	public class HtmlListControl : System.Windows.Forms.UserControl, IHTMLEditDesigner
	{	
		private const int S_OK = 0;
		private const int S_FALSE = 1;

		/// <summary>
		/// -1 means no selection. The value may be set before the document is ready; ReloadItems
		/// applies it once rows exist.
		/// </summary>
		private int selectedIndex = -1;
		/// <summary>
		/// Nesting depth of BeginUpdate calls. While it is above zero, item changes do not rebuild
		/// the rows.
		/// </summary>
		private int updating = 0;
		/// <summary>
		/// True only from ready state "complete" until the next ReloadList. Every DOM access is
		/// gated on it.
		/// </summary>
		private bool documentReady = false;
		private bool loaded;
		private List<object> items = new List<object>();
		private ItemList itemList;
		
		string css = "";
		string headerRowHtml = "";

		/// <summary>
		/// The color placeholders are filled once, when the control is built, from the current
		/// system highlight and window colors.
		/// </summary>
		private string baseCss = @"
body
{
	margin-left: 0px; margin-top: 0px; margin-right: 0px; margin-bottom: 0px;
}

table {
	border-collapse: collapse; 
}

tr.unselected {
	color: [UNSEL_FOREGROUND];
	background: [UNSEL_BACKGROUND];
}

tr.selected {
	color: [SEL_FOREGROUND];
	background: [SEL_BACKGROUND];
}
td { 
	border: none; 
}

".Replace("[SEL_FOREGROUND]", ColorTranslator.ToHtml(SystemColors.HighlightText))
		.Replace("[SEL_BACKGROUND]", ColorTranslator.ToHtml(SystemColors.Highlight))
		.Replace("[UNSEL_FOREGROUND]", ColorTranslator.ToHtml(SystemColors.WindowText))
		.Replace("[UNSEL_BACKGROUND]", ColorTranslator.ToHtml(SystemColors.Window));

		
		public event EventHandler SelectedIndexChanged;
		public event EventHandler ItemDoubleClick;
		public event EventHandler<HtmlListItemRenderEventArgs> OverrideRenderItem;
		
		public HtmlListControl()
		{
			InitializeComponent();
			itemList = new ItemList(this);
			
			// At design time the editor is hidden and a plain white background is shown instead.
			if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
			{
				uiHtmlEditor.Visible = false;
				BackColor = Color.White;
			}
		}
		
		#region The list items (ItemList)
		/// <summary>
		/// Wraps the shared item list so that each mutation can trigger a rebuild of the rows.
		/// </summary>
		public class ItemList : IEnumerable
		{
			HtmlListControl list;
			internal ItemList(HtmlListControl list) {
				this.list = list;
			}
			
			public void Add(object item)
			{
				list.items.Add(item);
				if (list.updating <= 0) list.ReloadItems();
			}
			/// <summary>
			/// The batch around the loop makes the whole range cause one rebuild instead of one per
			/// item.
			/// </summary>
			public void AddRange(IEnumerable itemlist)
			{
				list.BeginUpdate();
				foreach (object o in itemlist)
					Add(o);
				list.EndUpdate();
			}
			public void Insert(int index, object item)
			{
				list.items.Insert(index, item);
				if (list.updating <= 0) list.ReloadItems();
			}
			public void Remove(object item)
			{
				list.items.Remove(item);
				if (list.updating <= 0) list.ReloadItems();
			}
			public void RemoveAt(int index)
			{
				list.items.RemoveAt(index);
				if (list.updating <= 0) list.ReloadItems();
			}
			public void Clear()
			{
				list.items.Clear();
				// Selection is reset after the list is emptied, so the rebuild does not try to
				// reselect an index that SetSelectedIndex would reject with ArgumentException.
				list.SelectedIndex = -1;
				if (list.updating <= 0) list.ReloadItems();
			}
			
			
			public int Count {get {return list.items.Count;}}
			public object this[int index] {get{return list.items[index];}
				set {
				list.items[index] = value;
					if (list.updating <= 0) list.ReloadItems();
				}
			}
			
			public IEnumerator GetEnumerator()
			{
				return list.items.GetEnumerator();
			}
		}
		#endregion
		
		#region Public Properties
		/// <summary>
		/// The value is placed after baseCss only by the next ReloadList, so setting it does not
		/// restyle a document that is already loaded.
		/// </summary>
		public string Css
		{
			get { return css; }
			set { css = value; }
		}
		
		public bool ScrollBarVisible
		{
			get { return uiHtmlEditor.IsScrollBarShown; }
			set { uiHtmlEditor.IsScrollBarShown = value; }
		}
		
		public string HeaderRowHtml {
			get { return headerRowHtml; }
			set { headerRowHtml = value; }
		}
		#endregion
		
		public void BeginUpdate() {
			updating++;
		}
		
		/// <summary>
		/// Rebuilds when the depth falls to zero or below, so every BeginUpdate needs a matching
		/// EndUpdate.
		/// </summary>
		public void EndUpdate() {
			updating--;
			if (updating <= 0) ReloadItems();
		}
		
		public HtmlEditor HtmlEditor {get { return uiHtmlEditor; }}
		public ItemList Items {get { return itemList; }}

		[Browsable(false)]
		[ReadOnly(true)]
		public int SelectedIndex {
			get { return selectedIndex; }
			set {
				// Before the document is ready the index is only stored, with no range check.
				// ReloadItems applies it later.
				if (!documentReady) {
					selectedIndex = value;
					return;
				}
				SetSelectedIndex(value);
			}
		}
		
		[Browsable(false)]
		[ReadOnly(true)]
		public object SelectedItem
		{
			get { return (selectedIndex != -1 ? items[selectedIndex] : null); }
			// IndexOf gives -1 for an item that is not in the list, which clears the selection.
			set { SelectedIndex = items.IndexOf(value); }
		}
		
		#region Event Handlers
		private void HtmlListControl_Load(object sender, System.EventArgs e)
		{
			loaded = true;
			ReloadList();
		}
		
		/// <summary>
		/// Replaces the whole document and renders no rows itself; rows are written in the
		/// ready-state handler. Does nothing until Load has fired.
		/// </summary>
		public void ReloadList()
		{
			if (!loaded) return;
			
			documentReady = false;
			uiHtmlEditor.IsDesignMode = true;
			uiHtmlEditor.ReadyStateChanged += new ReadyStateChangedHandler(uiHtmlEditor_ReadyStateChanged);
			
			string html =
@"<html>
<head>	
	<style type=""text/css"">
		<!-- " + baseCss + "\r\n" + css + @" -->
	</style>
</head>
<body contentEditable=""false"">
</body>
</html>";
			uiHtmlEditor.LoadDocument(html);

		}

		private void uiHtmlEditor_ReadyStateChanged(object sender, onlyconnect.ReadyStateChangedEventArgs e)
		{
			if (e.ReadyState == "complete")
			{
				// Unsubscribing here stops later ready-state changes from rendering again.
				// Registering as edit designer is what routes events to PreHandleEvent.
				uiHtmlEditor.ReadyStateChanged -= new ReadyStateChangedHandler(uiHtmlEditor_ReadyStateChanged);
				uiHtmlEditor.SetEditDesigner(this);
				documentReady = true;
				ReloadItems();
			}
		}
		
		/// <summary>
		/// Returning S_OK consumes the event. Returning S_FALSE leaves it to the editor's default
		/// handling. The four key codes move the selection by one or ten rows.
		/// </summary>
		public virtual int PreHandleEvent(int inEvtDispId, IHTMLEventObj e)
		{
			if (e.EventType == "keydown")
			{
				if (e.keyCode == (int)Keys.Down) {ChangeSelectedIndex(1); return S_OK;}
				else if (e.keyCode == (int)Keys.Up) {ChangeSelectedIndex(-1); return S_OK;}
				else if (e.keyCode == (int)Keys.PageDown) {ChangeSelectedIndex(10); return S_OK;}
				else if (e.keyCode == (int)Keys.PageUp) {ChangeSelectedIndex(-10); return S_OK;}
			}
			else if (e.EventType == "mousedown")
			{
				// Walks up from the clicked element to its enclosing TR, whose id ReloadItems set
				// to the item index. For example, a click in a cell of <tr id="3"> selects item 3.
				// Clicks outside any row fall through.
				IHTMLElement row = e.SrcElement;
				while (row != null && row.tagName != "TR")
					row = row.parentElement;
				if (row != null)
				{
					SetSelectedIndex(int.Parse(row.id));
					return S_OK;
				}
				
			}
			else if (e.EventType == "contextmenu")
			{
				if (ContextMenu != null)
				{
					ContextMenu.Show(this, PointToClient(MousePosition));
				}
				// The event is consumed even when no menu is set, so the editor's own menu never
				// appears.
				return S_OK;
			}
			
			uiHtmlEditor.Cursor = Cursors.Arrow;
			return S_FALSE;
		}
		
		private void ChangeSelectedIndex(int delta)
		{
			// With nothing selected, upward moves are ignored, while downward moves count from -1
			// (a delta of 10 selects 9). The result is clamped: with 8 items, index 5 plus 10
			// gives 7.
			if (selectedIndex < 0 && delta < 0)
				return;
			
			int ind = selectedIndex + delta;
			if (ind < 0) ind = 0;
			if (ind >= items.Count) ind = items.Count - 1;
			SetSelectedIndex(ind);
		}
				
		public virtual int PostHandleEvent(int inEvtDispId, IHTMLEventObj e)
		{
			return S_FALSE;
		}
		
		public virtual int TranslateAccelerator(int inEvtDispId, IHTMLEventObj e)
		{
			return S_FALSE;
		}
		
		public virtual int PostEditorEventNotify(int inEvtDispId, IHTMLEventObj e)
		{
			return S_FALSE;
		}
		
		#endregion
		
		#region Private Methods		
		/// <summary>
		/// Each row gets id equal to its index and starts as "unselected". The closing
		/// SetSelectedIndex call gets the current index, so it only restores the highlight and
		/// returns early, without scrolling or raising an event; an index past the last row (its
		/// item removed) clears the selection instead.
		/// </summary>
		public void ReloadItems()
		{
			if (!documentReady) return;
			StringBuilder rowsHtml = new StringBuilder();
			
			rowsHtml.AppendLine("<table width=\"100%\" id=\"table\">");
			for (int i = 0; i < items.Count; i++)
			{
				rowsHtml.AppendFormat("<tr id=\"{0}\" class=\"unselected\">", i);
				string row = RenderItem(i);
				rowsHtml.Append(row);
				rowsHtml.AppendLine("</tr>");
			}
			rowsHtml.AppendLine("</table>");
			
			uiHtmlEditor.HtmlDocument2.GetBody().innerHTML = rowsHtml.ToString();
			SetSelectedIndex(selectedIndex < items.Count ? selectedIndex : -1);
		}
		
		/// <summary>
		/// A handler may set Html to the complete cell markup placed inside the tr, and it is
		/// inserted unescaped. If Html stays null, the item's ToString is escaped into a single
		/// cell.
		/// </summary>
		private string RenderItem(int i)
		{
			string html = null;

			HtmlListItemRenderEventArgs args = new HtmlListItemRenderEventArgs(i, items[i]);
			if (OverrideRenderItem != null) {
				OverrideRenderItem(this, args);
				if (args.Html != null)
					html = args.Html;
			}
			if (html == null)
				html = string.Format("<td>{0}</td>", args.EscapeHtml(items[i].ToString()));

			return html;
		}
		
		/// <summary>
		/// Indexes at or above Count throw, and negative indexes clear the selection. The classes
		/// are updated before the unchanged-index check, so passing the current index re-highlights
		/// the row after a rebuild without scrolling or firing SelectedIndexChanged.
		/// </summary>
		private void SetSelectedIndex(int index)
		{
			if (index >= items.Count)
				throw new ArgumentException("Index in list out of range");
			
			if (selectedIndex >= 0 && selectedIndex != index)
			{
				IHTMLElement oldRow = this.GetRow(selectedIndex);
				if (oldRow != null)
					oldRow.className = "unselected";
			}
			
			if (index >= 0)
			{
				IHTMLElement row = this.GetRow(index);
				if (row != null)
					row.className = "selected";
			}
			
			if (index == selectedIndex) return;
			
			selectedIndex = index;
			if (selectedIndex >= 0)
			{
				// A text range collapsed to the start of the row is used to scroll the row to the
				// top of the view.
				mshtml.IHTMLElement row = this.GetRow(selectedIndex) as mshtml.IHTMLElement;
				mshtml.IHTMLBodyElement body = uiHtmlEditor.HtmlDocument2.GetBody() as mshtml.IHTMLBodyElement;
				mshtml.IHTMLTxtRange range = body.createTextRange();
				range.moveToElementText(row);
				range.collapse(true);
				range.scrollIntoView(true);
			}
			
			if (SelectedIndexChanged != null)
				this.SelectedIndexChanged(this, EventArgs.Empty);
		}
		
		/// <summary>
		/// Depends on the row ids written by ReloadItems. Callers check for a null result.
		/// </summary>
		private IHTMLElement GetRow(int index)
		{
			return uiHtmlEditor.DocumentHTML.GetElementByID(index.ToString());
		}
		#endregion

		private void uiHtmlEditor_DoubleClick(object sender, EventArgs e)
		{
			if (ItemDoubleClick != null)
				ItemDoubleClick(this, EventArgs.Empty);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private System.ComponentModel.IContainer components;
		private onlyconnect.HtmlEditor uiHtmlEditor;
		
		private void InitializeComponent()
		{
			this.uiHtmlEditor = new onlyconnect.HtmlEditor();
			this.SuspendLayout();
			// 
			// uiHtmlEditor
			// 
			this.uiHtmlEditor.DefaultComposeSettings.BackColor = System.Drawing.Color.White;
			this.uiHtmlEditor.DefaultComposeSettings.DefaultFont = new System.Drawing.Font("Arial", 10F);
			this.uiHtmlEditor.DefaultComposeSettings.Enabled = false;
			this.uiHtmlEditor.DefaultComposeSettings.ForeColor = System.Drawing.Color.Black;
			this.uiHtmlEditor.DefaultPreamble = onlyconnect.EncodingType.eUnknown;
			this.uiHtmlEditor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.uiHtmlEditor.DocumentEncoding = onlyconnect.EncodingType.eUTF_8;
			this.uiHtmlEditor.Location = new System.Drawing.Point(0, 0);
			this.uiHtmlEditor.Name = "uiHtmlEditor";
			this.uiHtmlEditor.SelectionAlignment = System.Windows.Forms.HorizontalAlignment.Left;
			this.uiHtmlEditor.SelectionBackColor = System.Drawing.Color.Empty;
			this.uiHtmlEditor.SelectionBullets = false;
			this.uiHtmlEditor.SelectionFont = null;
			this.uiHtmlEditor.SelectionForeColor = System.Drawing.Color.Empty;
			this.uiHtmlEditor.SelectionNumbering = false;
			this.uiHtmlEditor.Size = new System.Drawing.Size(298, 269);
			this.uiHtmlEditor.TabIndex = 0;
			this.uiHtmlEditor.Text = "htmlEditor1";
			this.uiHtmlEditor.DoubleClick += new System.EventHandler(this.uiHtmlEditor_DoubleClick);
			// 
			// HtmlListControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.uiHtmlEditor);
			this.Name = "HtmlListControl";
			this.Size = new System.Drawing.Size(298, 269);
			this.Load += new System.EventHandler(this.HtmlListControl_Load);
			this.ResumeLayout(false);

		}
		#endregion
	}

	public class HtmlListItemRenderEventArgs : EventArgs
	{
		public readonly int Index;
		public readonly object Item;
		public string Html;
		
		internal HtmlListItemRenderEventArgs(int index, object item)
		{
			this.Item = item;
			this.Index = index;
		}
		
		/// <summary>
		/// "&amp;" is replaced first so the entities made by the later replacements are not escaped
		/// twice. For example, "a&lt;b" becomes "a&amp;lt;b".
		/// </summary>
		public string EscapeHtml(string html)
		{
			html = html.Replace("&", "&amp;");
			html = html.Replace("<", "&lt;");
			html = html.Replace(">", "&gt;");
			html = html.Replace("\"", "&quot;");
			return html;
		}
	}
}
