/*
 * Drives the Scripture editor window end to end. Each test opens an EditorForm on its own copy of
 * the example project. It then moves the caret or selection in the hosted HTML editor, types by
 * raising key events, or clicks menu items. Finally it checks the USFM the editor holds, the HTML
 * it shows, the files on disk or the project locks. The internal static helpers are shared with
 * NoteTests. Message boxes raised along the way are answered through
 * TestSettings.AnswerMessageBoxes. Tests that change text without saving call Revert before
 * closing.
 */
using System;
using System.IO;
using System.Windows.Forms;
using onlyconnect;
using Paratext;
using Paratext.ScriptureEditor;
using Tests.Paratext;
using Xunit;

namespace Tests.ScriptureEditor
{
    public class EditorTests
    {
        /// <summary>A copy of the example project in an editor window at the main window's reference.</summary>
        internal static EditorForm Open(MainForm main, string project, bool editable, string reference)
        {
            ScrText scrText = TestSettings.CopyOfExample(project, editable);
            // The reference is set on the main window before the editor is built, since the editor
            // starts at the main window's reference.
            main.Reference = new VerseRef(reference);
            EditorForm editor = new EditorForm(main, scrText);
            editor.Show();
            // DoEvents lets the shown window load its document before the caller reads it.
            Application.DoEvents();
            return editor;
        }

        internal static HtmlEditor Html(EditorForm editor)
        {
            return editor.Editor.EditorControl.HtmlEditor;
        }

        internal static string Text(EditorForm editor)
        {
            // The body's text range gives the rendered text, with no markers or markup.
            return ((IHTMLBodyElement)Html(editor).HtmlDocument2.GetBody()).createTextRange().text;
        }

        internal static void Type(EditorForm editor, string text)
        {
            Type(Html(editor), text);
        }

        /// <summary>Types the text as the user's keyboard would: Enter goes down before its character comes.</summary>
        internal static void Type(HtmlEditor html, string text)
        {
            foreach (char c in text)
            {
                if (c == '\r')
                    TestSettings.Raise(html, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                TestSettings.Raise(html, "OnKeyPress", new KeyPressEventArgs(c));
            }
        }

        /// <summary>Selects the text in the document, or puts the caret after it when select is false.</summary>
        internal static void Select(EditorForm editor, string text, bool select)
        {
            IHTMLTxtRange range = ((IHTMLBodyElement)Html(editor).HtmlDocument2.GetBody()).createTextRange();
            int index = range.text.IndexOf(text);
            // The range is collapsed to the document start and then moved by a character count: to
            // the match's start when selecting, or past its end otherwise. Example: in "Now when",
            // Select("Now ", false) moves 0 + 4 characters, leaving the caret before "when".
            range.collapse(true);
            range.move("character", select ? index : index + text.Length);
            if (select)
                range.moveEnd("character", text.Length);
            range.select();
        }

        internal static void Menu(EditorForm editor, string item)
        {
            // Only items one level below the menu bar are searched. Ampersands are removed so
            // "&Undo" matches "Undo", and a name with no match throws ArgumentException.
            foreach (ToolStripMenuItem top in editor.MainMenuStrip.Items)
                foreach (ToolStripItem sub in top.DropDownItems)
                    if (sub.Text.Replace("&", "") == item)
                    {
                        sub.PerformClick();
                        return;
                    }
            throw new ArgumentException(item);
        }

        [Fact]
        public void AWordTypedIsSavedWhenMovingToAnotherChapterAndReadBack()
        {
            // The getter runs before any form is made; the value itself is discarded.
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = Open(main, "EDA", true, "MAT 2:1");
                Assert.Contains("wise men from the east", Text(editor));
                Select(editor, "Now ", false);
                Type(editor, "then ");
                Assert.Contains("Now then when", Text(editor));

                // Changing chapter with an edit pending raises a message box, answered Yes here,
                // and the edit is written to the book file.
                TestSettings.AnswerMessageBoxes("Yes", () => editor.Editor.Reference = new VerseRef("MAT 3:1"));
                Assert.Contains("Repent", Text(editor));
                Assert.Equal("MAT 3:1", main.Reference.ToString());
                // Coming back reloads MAT 2:1 with the typed word in it.
                editor.Editor.Reference = new VerseRef("MAT 2:1");
                Assert.Contains("Now then when", Text(editor));

                string book = editor.Editor.ScriptureText.FileName(40);
                Assert.Contains("\\v 1 Now then when Jesus", File.ReadAllText(book));
                // The .BAK file next to the book still holds the text from before the save.
                Assert.DoesNotContain("then", File.ReadAllText(Path.ChangeExtension(book, ".BAK")));
                editor.Close();
            }
        }

        /// <summary>Gives the marker dropdown keys as the user types them in it.</summary>
        internal static void ChooseMarker(params Keys[] keys)
        {
            MarkerDropdownControl dropdown = null;
            // Only the top-level controls of each open form are searched, and ?? keeps the first
            // dropdown met.
            foreach (Form form in Application.OpenForms)
                foreach (Control control in form.Controls)
                    dropdown = dropdown ?? control as MarkerDropdownControl;
            Assert.NotNull(dropdown);
            DataGridView grid = null;
            foreach (Control control in dropdown.Controls)
                grid = grid ?? FindGrid(control);
            // The letter keys go to the grid, and a space character then takes the entry. Keys.N
            // followed by Keys.D gives \nd in the next test.
            foreach (Keys key in keys)
                TestSettings.Raise(grid, "OnKeyDown", new KeyEventArgs(key));
            TestSettings.Raise(grid, "OnKeyPress", new KeyPressEventArgs(' '));
        }

        /// <summary>
        /// Depth-first search that returns the first DataGridView at or under the control, or null.
        /// </summary>
        static DataGridView FindGrid(Control control)
        {
            if (control is DataGridView)
                return (DataGridView)control;
            foreach (Control child in control.Controls)
                if (FindGrid(child) != null)
                    return FindGrid(child);
            return null;
        }

        internal static string Usfm(EditorForm editor)
        {
            return editor.Editor.EditorControl.Usfm;
        }

        [Fact]
        public void ABackslashOffersCharacterMarkersAndTheChosenOneWrapsTheSelection()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = Open(main, "EDB", true, "MAT 2:1");
                Select(editor, "King Herod", true);
                // A backslash typed over a selection opens the marker dropdown. Choosing nd wraps
                // the selection in \nd...\nd*. The HTML shows it as class usfm_nd, while the
                // visible text stays free of backslashes.
                Type(editor, "\\");
                ChooseMarker(Keys.N, Keys.D);
                Assert.Contains("\\nd King Herod\\nd*", Usfm(editor));
                Assert.Contains("usfm_nd", Html(editor).GetDocumentSource());
                Assert.Contains("King Herod", Text(editor));
                Assert.DoesNotContain("\\", Text(editor));
                editor.Editor.Revert();
                editor.Close();
            }
        }

        [Fact]
        public void APopupIsPlacedAtTheOffsetFromItsParentsCorner()
        {
            using (Form form = new Form())
            {
                Panel parent = new Panel { Location = new System.Drawing.Point(50, 40) };
                form.Controls.Add(parent);
                form.Show();
                // The window manager places the window first.
                for (int i = 0; i < 10; i++, System.Threading.Thread.Sleep(20))
                    Application.DoEvents();
                // The expected point is the offset 10,20 from the parent's top-left corner, in
                // screen coordinates.
                System.Drawing.Point expected = parent.PointToScreen(new System.Drawing.Point(10, 20));
                Label label = new Label { Size = new System.Drawing.Size(20, 10) };
                PopupForm.Display(label, parent, 10, 20, null);
                // Display puts the label on a form of its own, reached through the label.
                Form popup = label.FindForm();
                Assert.Equal(expected, popup.Location);
                popup.Close();
            }
        }

        [Fact]
        public void EnterOffersParagraphMarkersAndStartsTheParagraphChosen()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = Open(main, "EDC", true, "MAT 2:1");
                Select(editor, "behold, ", false);
                // Enter opens the paragraph list. Q then 1 picks q1, which starts a new USFM line
                // holding the text after the caret.
                Type(editor, "\r");
                ChooseMarker(Keys.Q, Keys.D1);
                Assert.Contains("\r\n\\q1 wise men from the east", Usfm(editor));
                Assert.Contains("class=\"usfm_q1\"", Html(editor).GetDocumentSource());
                editor.Editor.Revert();
                editor.Close();
            }
        }

        [Fact]
        public void InsertVerseNumberAddsTheNextVerseAndUndoTakesItBack()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = Open(main, "EDD", true, "MAT 2:3");
                Select(editor, "heard it,", false);
                // With a space typed after "heard it,", the Verse Number item adds \v 4 on a new
                // line, one past the current verse 3. The editor's reference moves to MAT 2:4.
                Type(editor, " ");
                Menu(editor, "Verse Number");
                Assert.Contains("heard it,\r\n\\v 4 he was", Usfm(editor));
                Assert.Equal("MAT 2:4", editor.Editor.Reference.ToString());

                // Undo removes the marker and leaves the space joining the two parts; Redo brings
                // the marker back.
                Menu(editor, "Undo");
                Assert.DoesNotContain("\\v 4", Usfm(editor));
                Assert.Contains("heard it, he was", Text(editor));
                Menu(editor, "Redo");
                Assert.Contains("\\v 4", Usfm(editor));
                editor.Editor.Revert();
                editor.Close();
            }
        }

        [Fact]
        public void AMarkerOutOfPlaceIsShownAsInvalid()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = Open(main, "EDE", true, "MAT 2:1");
                Assert.DoesNotContain("status=\"invalid\"", Html(editor).GetDocumentSource());
                // ChangeUsfm replaces the editor's USFM as a whole. An \fr outside a footnote is
                // then shown with class usfm_fr and status invalid.
                editor.Editor.EditorControl.ChangeUsfm(Usfm(editor).Replace("King Herod", "\\fr King\\fr* Herod"));
                Assert.Contains("class=\"usfm_fr\" status=\"invalid\"", Html(editor).GetDocumentSource());
                editor.Editor.Revert();
                editor.Close();
            }
        }

        [Fact]
        public void AReadOnlyProjectOpensWithoutALockAndRefusesTyping()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = Open(main, "EDF", false, "MAT 2:1");
                Select(editor, "Now ", false);
                Type(editor, "then ");
                // A non-editable copy ignores the typed text.
                Assert.False(editor.Editor.Editable);
                Assert.DoesNotContain("then", Text(editor));
                // Another writer can lock the book because the read-only editor holds no lock. The
                // lock is released right away.
                ITextLock other = ScrTextLock.ObtainLock("EDF", "MAT", null);
                Assert.NotNull(other);
                other.Release();
                editor.Close();
            }
        }

        [Fact]
        public void AnotherWriterGetsTheLockOfAnUnchangedChapter()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = Open(main, "EDG", true, "MAT 2:1");
                Select(editor, "Now ", false);
                Type(editor, "then ");
                Assert.True(editor.Editor.Editable);
                // While the chapter has unsaved changes, another ObtainLock raises a message box.
                // Answering Cancel leaves that caller with null and the editor still writable.
                Assert.Null(TestSettings.AnswerMessageBoxes("Cancel", () => ScrTextLock.ObtainLock("EDG", "MAT", "2")));
                Assert.True(editor.Editor.Editable);

                editor.Editor.Revert();
                // After Revert the chapter is unchanged, so the lock goes to the other writer with
                // no question asked and the editor turns read-only.
                ITextLock other = ScrTextLock.ObtainLock("EDG", "MAT", "2");
                Assert.NotNull(other);
                Assert.False(editor.Editor.Editable);
                other.Release();
                editor.Close();
            }
        }

        [Fact]
        public void ASelectionIsFoundAgainByItsVerseTextAndOffset()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = Open(main, "EDH", true, "MAT 3:1");
                Select(editor, "wilderness of Judea", true);
                // A ScriptureSelection records the verse and the selected text, so it can be
                // applied again after the editor moves.
                ScriptureSelection selection = editor.Editor.Selection;
                Assert.Equal("MAT 3:1", selection.VerseRef.ToString());
                Assert.Equal("wilderness of Judea", selection.SelectedText);

                editor.Editor.Reference = new VerseRef("MAT 3:3");
                // Set after moving to MAT 3:3, it brings the editor back to the same words in 3:1.
                editor.Editor.Selection = selection;
                Assert.Equal("wilderness of Judea", editor.Editor.SelectedText);
                // A selection whose text is not in the verse throws SelectionNotFoundException.
                Assert.Throws<SelectionNotFoundException>(() =>
                    editor.Editor.Selection = new ScriptureSelection(new VerseRef("MAT 3:2"), "nowhere", 3));
                editor.Close();
            }
        }

        [Fact]
        public void UndoTakesBackAnUnknownMarkerTyped()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = Open(main, "EDJ", true, "MAT 2:1");
                // With UseMarkerPopup off, no ChooseMarker step follows the typed backslash.
                editor.Editor.UseMarkerPopup = false;
                Select(editor, "King Her", false);
                Type(editor, "\\zz ");
                Assert.Contains("\\zz", Usfm(editor));
                // Four Undo steps take the typed marker back out of the USFM.
                for (int i = 0; i < 4; i++)
                    Menu(editor, "Undo");
                Assert.DoesNotContain("\\zz", Usfm(editor));
                editor.Editor.Revert();
                editor.Close();
            }
        }

        [Fact]
        public void ZoomInEnlargesTheTextShownAndZoomOutShrinksIt()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = Open(main, "EDK", true, "MAT 2:1");
                // The width in pixels of the selected words' bounding box, measured again after
                // each zoom.
                Func<int> width = delegate
                {
                    Select(editor, "King Herod", true);
                    return ((mshtml.IHTMLTextRangeMetrics)Html(editor).HtmlDocument2.GetSelection().createRange()).boundingWidth;
                };
                int before = width();
                Menu(editor, "Zoom In");
                Assert.True(width() > before);
                // After one Zoom In and two Zoom Outs, the words must end narrower than at the
                // start.
                Menu(editor, "Zoom Out");
                Menu(editor, "Zoom Out");
                Assert.True(width() < before);
                editor.Close();
            }
        }

        [Fact]
        public void UsfmRoundTripsThroughTheEditorsXhtml()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                EditorForm editor = Open(main, "EDI", true, "MAT 1:1");
                // The text mixes characters that HTML escapes (&, <, >), a verse range, character
                // and note markers, a link with a |-attribute, an unknown marker and an \x* with
                // no opening. All of these must survive the trip to XHTML and back.
                string usfm = "\\c 1\r\n\\s Heading & <more>\r\n\\p\r\n\\v 1-2 Text \\nd Lord\\nd* and\\f + \\fr 1:1 \\ft a-b -- c\\f* more.\r\n"
                    + "\\v 3 \\jmp Link|GEN 1:1\\jmp* \\zz unknown\r\n\\q1 \\v 4 Poem\\x*\r\n";
                editor.Editor.EditorControl.Usfm = usfm;
                // Both sides go through EssentialUsfm, so only what it keeps has to survive the
                // round trip.
                Assert.Equal(UsfmEditorControl.EssentialUsfm(usfm), UsfmEditorControl.EssentialUsfm(Usfm(editor)));
                editor.Editor.Revert();
                editor.Close();
            }
        }
    }
}
