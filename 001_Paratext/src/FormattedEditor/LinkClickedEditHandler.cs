/*
 * Raises LinkClicked with the target of a link that the user clicks in the editor.
 */
using System;
using System.Windows.Forms;
using onlyconnect;
using Paratext.ScriptureEditor;

namespace Paratext.FormattedEditor
{
	public class LinkClickedEditHandler : BasicEditHandler
	{
		public event EventHandler<LinkClickedEventArgs> LinkClicked;

		public LinkClickedEditHandler(ScriptureEditorControl scriptureEditor)
			: base(scriptureEditor.EditorControl)
		{
		}

		/// <summary>
		/// Walks up from the clicked element through its parents, so a click on text nested inside
		/// a link still finds it; the nearest A element wins. Returning S_OK stops the event before
		/// later handlers see it, even when nothing listens to LinkClicked.
		/// </summary>
		public override int PreHandleEvent(int inEvtDispId, IHTMLEventObj e)
		{
			if (e.EventType != "click")
				return S_FALSE;
			for (IHTMLElement element = e.SrcElement; element != null; element = element.parentElement)
				if (element.tagName == "A")
				{
					// The href value is passed on through "as string", so a value that is not a
					// string arrives as null.
					if (LinkClicked != null)
						LinkClicked(this, new LinkClickedEventArgs(element.getAttribute("href", 0) as string));
					return S_OK;
				}
			return S_FALSE;
		}
	}
}
