/*
 * The context menu being built for a right click, and the click's event; handlers add their items
 * to it.
 */
using System;
using System.Windows.Forms;
using onlyconnect;

namespace Paratext.FormattedEditor
{
	public class CreateContextMenuEventArgs : EventArgs
	{
		public CreateContextMenuEventArgs(ContextMenuStrip contextMenuStrip, IHTMLEventObj htmlEvent)
		{
			ContextMenuStrip = contextMenuStrip;
			HtmlEvent = htmlEvent;
		}

		public ContextMenuStrip ContextMenuStrip { get; private set; }

		/// <summary>The right click, with the element clicked.</summary>
		public IHTMLEventObj HtmlEvent { get; private set; }
	}
}
