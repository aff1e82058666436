/*
 * One step of a formatted editor's event handling: it sees each event of the HTML editor before
 * and after the editor handles it, in the order the handlers were given, and is bound while the
 * editor uses it.
 */
using onlyconnect;

namespace Paratext.FormattedEditor
{
	public abstract class EditHandler : IHTMLEditDesigner
	{
		public abstract int PreHandleEvent(int inEvtDispId, IHTMLEventObj e);
		public abstract int PostHandleEvent(int inEvtDispId, IHTMLEventObj e);
		public abstract int TranslateAccelerator(int inEvtDispId, IHTMLEventObj e);
		public abstract int PostEditorEventNotify(int inEvtDispId, IHTMLEventObj e);

		/// <summary>Called when the editor starts using the handler.</summary>
		public abstract void Bind();

		/// <summary>Called when the editor stops using the handler.</summary>
		public abstract void Unbind();
	}
}
