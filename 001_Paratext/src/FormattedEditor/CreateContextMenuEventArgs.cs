/*
 * The context menu being built for a right click; handlers add their items to it. It tells which
 * editor was clicked and the click's event (its element).
 */
using System;
using System.Windows.Forms;
using onlyconnect;

namespace Paratext.FormattedEditor
{
	public class CreateContextMenuEventArgs : EventArgs
	{
		public CreateContextMenuEventArgs(ContextMenuStrip contextMenuStrip, FormattedEditorControl editorControl, IHTMLEventObj htmlEvent)
		{
			ContextMenuStrip = contextMenuStrip;
			EditorControl = editorControl;
			HtmlEvent = htmlEvent;
		}

		public ContextMenuStrip ContextMenuStrip { get; private set; }

		public FormattedEditorControl EditorControl { get; private set; }

		/// <summary>The right click, with the element clicked.</summary>
		public IHTMLEventObj HtmlEvent { get; private set; }
	}
}
