/*
 * The context menu being built for a right click; handlers add their items to it.
 */
using System;
using System.Windows.Forms;

namespace Paratext.FormattedEditor
{
	public class CreateContextMenuEventArgs : EventArgs
	{
		public CreateContextMenuEventArgs(ContextMenuStrip contextMenuStrip)
		{
			ContextMenuStrip = contextMenuStrip;
		}

		public ContextMenuStrip ContextMenuStrip { get; private set; }
	}
}
