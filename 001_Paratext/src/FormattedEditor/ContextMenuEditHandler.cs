/*
 * Shows the editor's context menu on a right click: a new menu is built for each click by the
 * CreateContextMenu subscribers, and shown where the mouse is when it has items.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using onlyconnect;

namespace Paratext.FormattedEditor
{
	public class ContextMenuEditHandler : BasicEditHandler
	{
		public event EventHandler<CreateContextMenuEventArgs> CreateContextMenu;

		public ContextMenuEditHandler(FormattedEditorControl editorControl)
			: base(editorControl)
		{
		}

		public override int PreHandleEvent(int inEvtDispId, IHTMLEventObj e)
		{
			if (e.EventType != "contextmenu")
				return S_FALSE;
			ContextMenuStrip menu = new ContextMenuStrip();
			if (CreateContextMenu != null)
				CreateContextMenu(this, new CreateContextMenuEventArgs(menu, editorControl, e));
			if (menu.Items.Count > 0)
				menu.Show(htmlEditor, new Point(e.ClientX, e.ClientY));
			return S_OK;
		}
	}
}
