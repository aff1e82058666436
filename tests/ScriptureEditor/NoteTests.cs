/*
 * Checks footnotes, figures and annotations in the Scripture editor, using the EditorTests helpers
 * to open a project copy and to type, select and click. OnDialog handles the dialogs the editor
 * opens and must be set up before the action that opens one. Mouse clicks on a spot of the
 * rendered text, which is how a note caller or a figure is opened again. The tests then check the
 * USFM, the rendered text or HTML, and, for saved changes, the book file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using onlyconnect;
using Paratext;
using Paratext.ScriptureEditor;
using Tests.Paratext;
using Xunit;

namespace Tests.ScriptureEditor
{
    /// <summary>Footnotes, figures and annotations in the editor window.</summary>
    public class NoteTests
    {
        /// <summary>Runs the action on the dialog of type T once it is shown, then presses its OK button.</summary>
        static void OnDialog<T>(Action<T> action) where T : Form
        {
            // handler is first set to null so the delegate can refer to itself and unhook itself.
            EventHandler handler = null;
            handler = delegate
            {
                foreach (Form form in Application.OpenForms)
                    if (form is T && form.Visible)
                    {
                        // Unhooking first makes the action run for one dialog only.
                        Application.Idle -= handler;
                        // The action fills in the dialog, then its AcceptButton, which must be a
                        // Button, is clicked to close it.
                        action((T)form);
                        ((Button)form.AcceptButton).PerformClick();
                        return;
                    }
            };
            Application.Idle += handler;
        }

        /// <summary>Gives the mouse event at the first character of the text after the given text.</summary>
        static void Mouse(EditorForm editor, string method, string before)
        {
            HtmlEditor html = EditorTests.Html(editor);
            IHTMLTxtRange range = ((IHTMLBodyElement)html.HtmlDocument2.GetBody()).createTextRange();
            // The target is the character right after before. For "troubled," found at index 10
            // with length 9, that is index 19.
            int index = range.text.IndexOf(before) + before.Length;
            range.collapse(true);
            range.move("character", index);
            range.moveEnd("character", 1);
            mshtml.IHTMLTextRangeMetrics metrics = (mshtml.IHTMLTextRangeMetrics)range;
            // The click lands 2 pixels inside that character's box, using the offsets from its
            // metrics.
            MouseEventArgs args = new MouseEventArgs(MouseButtons.Left, 1, metrics.offsetLeft + 2, metrics.offsetTop + 2, 0);
            TestSettings.Raise(html, method, args);
        }

        static void TypeInNote(NoteEditForm form, string text)
        {
            EditorTests.Type(form.EditorControl.HtmlEditor, text);
        }

        [Fact]
        public void AFootnoteInsertedIsSavedAndItsCallerOpensItAgainForChange()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = EditorTests.Open(main, "NTA", true, "MAT 2:3");
                EditorTests.Select(editor, "he was troubled,", false);
                // OnDialog is set up first because the note dialog opens inside the Footnote menu
                // click.
                OnDialog<NoteEditForm>(form => TypeInNote(form, "Or alarmed"));
                EditorTests.Menu(editor, "Footnote");
                // The new note gets caller + and an \fr holding the current chapter and verse.
                Assert.Contains("troubled,\\f + \\fr 2:3 \\ft Or alarmed\\f*", EditorTests.Usfm(editor));

                OnDialog<NoteEditForm>(form => TypeInNote(form, " and afraid"));
                // Clicking just after "troubled," reopens the note's dialog with its text, and the
                // typed words are added to it.
                Mouse(editor, "OnMouseUp", "troubled,");
                Assert.Contains("Or alarmed and afraid", EditorTests.Text(editor));

                // Moving chapter and answering Yes saves, so the file holds the edited note where
                // it was inserted.
                TestSettings.AnswerMessageBoxes("Yes", () => editor.Editor.Reference = new VerseRef("MAT 3:1"));
                string book = editor.Editor.ScriptureText.FileName(40);
                Assert.Contains("troubled,\\f + \\fr 2:3 \\ft Or alarmed and afraid\\f* and all", File.ReadAllText(book));
                editor.Close();
            }
        }

        [Fact]
        public void ANoteBuiltAsHtmlOpensInTheDialogWithItsOwnParts()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = EditorTests.Open(main, "NTF", true, "MAT 2:3");
                EditorTests.Select(editor, "he was troubled,", false);
                // NoteUtils.CreateNoteHtml is reached by reflection and given marker, caller and
                // contents. Its HTML is pasted at the caret.
                string html = (string)typeof(NoteEditForm).Assembly.GetType("Paratext.ScriptureEditor.NoteUtils")
                    .GetMethod("CreateNoteHtml").Invoke(null, new object[] { "f", "+", "\\ft Or alarmed" });
                ((IHTMLTxtRange)EditorTests.Html(editor).HtmlDocument2.GetSelection().createRange()).pasteHTML(html);
                string parts = null;
                // Reading the dialog's fields back shows the pasted note keeps marker, caller and
                // contents apart.
                OnDialog<NoteEditForm>(form => parts = form.NoteMarker + "|" + form.Caller + "|" + form.Contents);
                Mouse(editor, "OnMouseUp", "troubled,");
                Assert.Equal("f|+|\\ft Or alarmed", parts);
                editor.Editor.Revert();
                editor.Close();
            }
        }

        [Fact]
        public void EnterInTheNoteInsertsNothing()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = EditorTests.Open(main, "NTE", true, "MAT 2:3");
                EditorTests.Select(editor, "he was troubled,", false);
                // The '\r' typed inside the note adds nothing, so the result is "Or alarmed".
                OnDialog<NoteEditForm>(form => TypeInNote(form, "Or\r alarmed"));
                EditorTests.Menu(editor, "Footnote");
                Assert.Contains("\\ft Or alarmed\\f*", EditorTests.Usfm(editor));
                editor.Editor.Revert();
                editor.Close();
            }
        }

        [Fact]
        public void FigTypedWithASpaceInsertsTheFigureFilledInAndEachClickEditsIt()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = EditorTests.Open(main, "NTB", true, "MAT 2:3");
                EditorTests.Select(editor, "all Jerusalem with him.", false);
                editor.Editor.UseMarkerPopup = false;
                OnDialog<FigurePropertiesForm>(form => form.Controls[3].Text = "star.jpg");
                // Typing \fig and a space opens the figure dialog. The text put in Controls[3]
                // becomes the second |-separated field, and the last field is filled with the
                // verse reference MAT 2.3.
                EditorTests.Type(editor, "\\fig ");
                Assert.Contains("with him.\\fig |star.jpg|col||||MAT 2.3\\fig*", EditorTests.Usfm(editor));

                OnDialog<FigurePropertiesForm>(form => form.Controls[1].Text = "The star");
                // Each click after "with him." reopens the dialog on the figure. The text set in
                // Controls[1] becomes the first field, replacing what the previous click set.
                Mouse(editor, "OnMouseUp", "with him.");
                Assert.Contains("\\fig The star|star.jpg|col||||MAT 2.3\\fig*", EditorTests.Usfm(editor));

                OnDialog<FigurePropertiesForm>(form => form.Controls[1].Text = "A bright star");
                Mouse(editor, "OnMouseUp", "with him.");
                Assert.Contains("\\fig A bright star|star.jpg|col||||MAT 2.3\\fig*", EditorTests.Usfm(editor));
                editor.Editor.Revert();
                editor.Close();
            }
        }

        [Fact]
        public void TheMarkerDropdownsFigureItemOpensTheFigureDialog()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = EditorTests.Open(main, "NTD", true, "MAT 2:3");
                EditorTests.Select(editor, "all Jerusalem with him.", false);
                OnDialog<FigurePropertiesForm>(form => form.Controls[3].Text = "star.jpg");
                EditorTests.Type(editor, "\\");
                // Choosing fig from the dropdown opens the same figure dialog that typing it does.
                EditorTests.ChooseMarker(Keys.F, Keys.I, Keys.G);
                Assert.Contains("with him.\\fig |star.jpg|col||||MAT 2.3\\fig*", EditorTests.Usfm(editor));
                editor.Editor.Revert();
                editor.Close();
            }
        }

        [Fact]
        public void AnAnnotationIsMarkedInTheTextWithItsHoverText()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = EditorTests.Open(main, "NTC", true, "MAT 2:1");
                SimpleAnnotationSource source = new SimpleAnnotationSource();
                // The annotation covers "King Herod" in MAT 2:1, with type spelling and text
                // "Check the name".
                source.Annotations.Add(new SimpleAnnotation("NTC", new ScriptureSelection(new VerseRef("MAT 2:1"), "King Herod", 60), "spelling", null, "Check the name"));
                editor.Editor.AddAnnotationSource(source);
                // Reformat renders the text again so the new source's annotations appear.
                editor.Editor.Reformat();
                // The annotation becomes a span with class annot_ plus its type, with an HTML
                // comment following the words. The USFM holds no trace of it.
                Assert.Contains("<span class=\"annot_spelling\">King Herod<!--", EditorTests.Html(editor).GetDocumentSource());
                Assert.DoesNotContain("annot", EditorTests.Usfm(editor));
                editor.Close();
            }
        }
    }
}
