/*
 * Hooks keydown events before the editor sees them, and returns 0 to stop handling and 1 to pass
 * the event on.
 */
using System;
using System.Windows.Forms;
using Paratext.FormattedEditor;

namespace Paratext.ScriptureEditor
{
    /// <summary>
    /// Suppresses the editor's default handling of Ctrl+Up and Ctrl+Down.
    /// </summary>
    class NextPrevVerseEditHandler : BasicEditHandler
    {
        private ScriptureEditorControl scriptureEditor;

        public NextPrevVerseEditHandler(ScriptureEditorControl scriptureEditor)
            : base(scriptureEditor.EditorControl)
        {
            this.scriptureEditor = scriptureEditor;
        }

        public override int PreHandleEvent(int inEvtDispId, onlyconnect.IHTMLEventObj e)
        {
            if (e.EventType.Equals("keydown"))
            {
                // Only the bare Ctrl chord is stopped; adding Shift or Alt lets the key reach
                // default handling.
                if (e.keyCode == (int) Keys.Up && e.CtrlKey && !e.ShiftKey && !e.AltKey)
                {
                    return S_OK; //Prevent any further handling of this event
                }

                if (e.keyCode == (int) Keys.Down && e.CtrlKey && !e.ShiftKey && !e.AltKey)
                {
                    return S_OK; //Prevent any further handling of this event
                }
            }

            return S_FALSE; //Allow other handling of this event
        }
    }
}
