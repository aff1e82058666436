/*
 * An edit handler that lets every event pass (1, S_FALSE); subclasses override the events they
 * handle and return 0 (S_OK) to stop an event.
 */
using onlyconnect;

namespace Paratext.FormattedEditor
{
	public class BasicEditHandler : EditHandler
	{
		protected const int S_OK = 0;
		protected const int S_FALSE = 1;

		protected FormattedEditorControl editorControl;
		protected HtmlEditor htmlEditor;

		public BasicEditHandler(FormattedEditorControl editorControl)
		{
			this.editorControl = editorControl;
			htmlEditor = editorControl.HtmlEditor;
		}

		public override int PreHandleEvent(int inEvtDispId, IHTMLEventObj e)
		{
			return S_FALSE;
		}

		public override int PostHandleEvent(int inEvtDispId, IHTMLEventObj e)
		{
			return S_FALSE;
		}

		public override int TranslateAccelerator(int inEvtDispId, IHTMLEventObj e)
		{
			return S_FALSE;
		}

		public override int PostEditorEventNotify(int inEvtDispId, IHTMLEventObj e)
		{
			return S_FALSE;
		}

		public override void Bind()
		{
		}

		public override void Unbind()
		{
		}
	}
}
