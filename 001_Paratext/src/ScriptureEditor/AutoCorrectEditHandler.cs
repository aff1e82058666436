/*
 * Applies a project's AutoCorrect replacements to text just typed in the editor. Entries are
 * loaded once, when the handler is built. A space keydown runs the corrections before the space
 * goes in, and every keypress except backspace runs them after the character goes in.
 */
using System;
using System.Collections.Generic;
using Paratext;
using Paratext.FormattedEditor;
using onlyconnect;
using System.Windows.Forms;

namespace Paratext.ScriptureEditor
{
    /// <summary>
    /// Handles automatic entry of special characters as descibed by a AutoCorrect file.
    /// </summary>
    public class AutoCorrectEditHandler : BasicEditHandler
    {
        private const int S_FALSE = 1;

        private List<AutoCorrectEntry> autoCorrectEntries = new List<AutoCorrectEntry>();

        public AutoCorrectEditHandler(UsfmEditorControl editorControl, ScrText scrText)
            : base(editorControl)
        {
            // When the project has no AutoCorrect file this list is empty, so maxPatternLength
            // stays 0 and ApplyCorrections returns at once.
            this.autoCorrectEntries = AutoCorrectEntry.Load(scrText);
        }

        public override int PreHandleEvent(int inEvtDispId, IHTMLEventObj e)
        {
            if (e.EventType != "keydown" || e.keyCode != (int)Keys.Space)
                return S_FALSE;
            ApplyCorrections();
            return S_FALSE;
        }

        public override int PostEditorEventNotify(int inEvtDispId, IHTMLEventObj e)
        {
            if (e.EventType != "keypress" || e.keyCode == (int)Keys.Back)
                return S_FALSE;
            ApplyCorrections();
            return S_FALSE;
        }

        private void ApplyCorrections()
        {
            // Find the longest pattern length:

            int maxPatternLength = 0;
            foreach (var aEntry in autoCorrectEntries)
            {
                if (aEntry.Pattern.Length > maxPatternLength)
                    maxPatternLength = aEntry.Pattern.Length;
            }
            if (maxPatternLength == 0)
                return;

            // Replace the trailing text:

            IHTMLTxtRange sel = HtmlUtilities.GetSelection(editorControl.HtmlEditor.HtmlDocument2);
            if (sel == null)
                return;
            // Collapse to the caret and extend back by the longest pattern length, so the range
            // holds all the text any pattern could match.
            sel.collapse(false);
            sel.moveStart("character", -maxPatternLength);
            string text = sel.text;
            if (text == null)
                return;

            // Entries are tried in list order against text already changed by earlier entries. For
            // example, with "--" mapped to "—" and a longest pattern of 2, typing "a--" gives a
            // range of "--", which becomes "—".
            foreach (AutoCorrectEntry aEntry in autoCorrectEntries)
            {
                if (!text.EndsWith(aEntry.Pattern))
                    continue;
                text = text.Substring(0, text.Length - aEntry.Pattern.Length) + aEntry.Replacement;
            }
            // The range is written back only when a pattern matched, so plain typing leaves the
            // document untouched.
            if (sel.text != text)
                sel.text = text;
        }
    }
}
