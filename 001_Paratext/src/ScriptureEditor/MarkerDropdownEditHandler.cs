/*
 * Editor key hook that opens the marker dropdown. PreHandleEvent runs before the editor's own
 * handling; returning 0 cancels the default action and returning 1 lets it go ahead. On Enter,
 * when a paragraph source is set, it writes its own line break padded with spaces and offers
 * paragraph markers. On a backslash it offers paragraph markers after a line break and character
 * markers anywhere else. While Enabled is false, every event passes through untouched.
 */
using System;
using System.Windows.Forms;
using Paratext.FormattedEditor;

namespace Paratext.ScriptureEditor
{
    public class MarkerDropdownEditHandler : BasicEditHandler
    {
        private ScriptureEditorControl scriptureEditorControl;
        private MarkerItemSource charMarkerItemSource;
        private MarkerItemSource paraMarkerItemSource;
        /// <summary>
        /// Can be changed after construction through Enabled to switch the handler off.
        /// </summary>
        private bool enabled = true;

        public MarkerDropdownEditHandler(UsfmEditorControl usfmEditorControl,
            ScriptureEditorControl scriptureEditorControl, MarkerItemSource charMarkerItemSource,
            MarkerItemSource paraMarkerItemSource, bool enabled)
            : base(usfmEditorControl)
        {
            this.scriptureEditorControl = scriptureEditorControl;
            this.charMarkerItemSource = charMarkerItemSource;
            this.paraMarkerItemSource = paraMarkerItemSource;
            this.enabled = enabled;
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public override int PreHandleEvent(int inEvtDispId, onlyconnect.IHTMLEventObj e)
        {
            if (!enabled)
                return S_FALSE; // allow default handling
            // Enter is intercepted only when a paragraph source is set; otherwise it goes to
            // default handling.
            if (e.EventType.Equals("keypress") && paraMarkerItemSource != null)
            {
                onlyconnect.IHTMLSelectionObject selection = htmlEditor.HtmlDocument2.GetSelection();
                onlyconnect.IHTMLTxtRange selectionRange = (onlyconnect.IHTMLTxtRange) selection.createRange();
                if (e.keyCode == (int)Keys.Enter)
                {
                    // This is the character just before the end of the selection, found by
                    // collapsing a duplicate to its end and moving its start back one.
                    onlyconnect.IHTMLTxtRange previousCharacterRange = selectionRange.duplicate();
                    previousCharacterRange.collapse(false);
                    previousCharacterRange.moveStart("character", -1);
                    string previousCharacter = previousCharacterRange.text;
                    onlyconnect.IHTMLTxtRange nextCharacterRange = selectionRange.duplicate();
                    nextCharacterRange.collapse(false);
                    nextCharacterRange.moveEnd("character", 1);
                    string nextCharacter = nextCharacterRange.text;
                    // Builds a space, a newline and a space, dropping either space when one is
                    // already there. Caret between "a" and "b" gives "a \n b"; caret after "a "
                    // gives "a \n b" with no new leading space.
                    string replaceContent = "";
                    if (previousCharacter == null || !previousCharacter.Equals(" "))
                        replaceContent += " ";
                    replaceContent += "\n";
                    if (nextCharacter == null || !nextCharacter.Equals(" "))
                        replaceContent += " ";
                    // Replaces the current selection with the built text.
                    selectionRange.text = replaceContent;
                    if (replaceContent.EndsWith(" "))
                    {
                        // Place the caret before the trailing space
                        selectionRange.collapse(false);
                        // Steps back over the trailing space, so the caret sits at the start of
                        // the new line and the chosen marker lands before that space.
                        selectionRange.move("character", -1);
                        selectionRange.select();
                    }

                    // The dropdown reads the selection at this new caret position, so the chosen
                    // paragraph marker is inserted there.
                    MarkerDropdownControl.ShowDropdown(editorControl as UsfmEditorControl, scriptureEditorControl,
                        paraMarkerItemSource.GetMarkerItems(editorControl as UsfmEditorControl));
                    return S_OK; // Disable default action, a new line has been started
                }
            }

            // Activate on the \ key
            if (e.EventType.Equals("keypress") && e.keyCode == 92)
            {
                onlyconnect.IHTMLTxtRange previousCharacters =
                    (onlyconnect.IHTMLTxtRange) htmlEditor.HtmlDocument2.GetSelection().createRange();
                // Extends the range one character back from the selection's start (the backslash
                // is not typed yet); the test below matches when that reads as a line break.
                previousCharacters.moveStart("character", -1);
                if ("\r\n".Equals(previousCharacters.text))
                {
                    if (paraMarkerItemSource != null)
                    {
                        // Select the text following the line break up to the end of the next word
                        previousCharacters.moveStart("character", 1);
                        previousCharacters.moveEnd("word", 1);
                        previousCharacters.moveEnd("character", -1);
                        previousCharacters.select();
                        MarkerDropdownControl.ShowDropdown(editorControl as UsfmEditorControl, scriptureEditorControl,
                            paraMarkerItemSource.GetMarkerItems(editorControl as UsfmEditorControl));
                    }
                    else return S_FALSE; // no dropdown: the backslash is typed as it is
                }
                else if (charMarkerItemSource != null)
                {
                    // Anywhere else the backslash offers character markers, when a character
                    // source is set.
                    MarkerDropdownControl.ShowDropdown(editorControl as UsfmEditorControl, scriptureEditorControl,
                        charMarkerItemSource.GetMarkerItems(editorControl as UsfmEditorControl));
                }
                else return S_FALSE; // no dropdown: the backslash is typed as it is

                // The typed backslash is cancelled once a dropdown is shown; the dropdown writes
                // its own backslash.
                return S_OK; //disable action
            }

            return S_FALSE; // allow default handling
        }
    }
}
