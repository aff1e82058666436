/*
 * Keeps keys out of the text that the editor does not allow: Enter where no new line may start,
 * and the backslash where markers may not be typed.
 */
using onlyconnect;

namespace Paratext.FormattedEditor
{
	public class KeyPressEditHandler : BasicEditHandler
	{
		private readonly bool allowsEnter;
		private readonly bool allowsBackslash;

		public KeyPressEditHandler(FormattedEditorControl editorControl, bool allowsEnter, bool allowsBackslash)
			: base(editorControl)
		{
			this.allowsEnter = allowsEnter;
			this.allowsBackslash = allowsBackslash;
		}

		public override int PreHandleEvent(int inEvtDispId, IHTMLEventObj e)
		{
			if (e.EventType != "keypress")
				return S_FALSE;
			if ((e.keyCode == '\r' && !allowsEnter) || (e.keyCode == '\\' && !allowsBackslash))
				return S_OK;
			return S_FALSE;
		}
	}
}
