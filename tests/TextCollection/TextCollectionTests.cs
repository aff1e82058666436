/*
 * Tests the text collection window by driving it through a real main window. Each test opens a
 * MainForm and builds a TextCollectionForm over fresh copies of the example project. It then
 * raises mouse and key events on the HTML editors and clicks context menu items and dialog
 * buttons. Finally it reads the rendered text of the upper pane, which lists every text at the
 * shared verse, and of the lower pane, which shows one text in full. Helpers find controls by
 * walking the control tree, turn a piece of text into an MSHTML text range and from that into a
 * click point, and answer the selection dialog from an Application.Idle handler installed around
 * the click that opens it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using onlyconnect;
using Paratext;
using Paratext.FormattedEditor;
using Paratext.Properties;
using Paratext.ScriptureEditor;
using Paratext.TextCollection;
using Tests.Paratext;
using Xunit;

namespace Tests.TextCollection
{
    /// <summary>
    /// Every test uses its own project names, from TCA to TCW, none shared with another test, and
    /// closes the collection form it opened before its main window is disposed.
    /// </summary>
    public class TextCollectionTests
    {
        /// <summary>A text collection window of copies of the example project, the first shown in full.</summary>
        static TextCollectionForm Open(MainForm main, string reference, params string[] projects)
        {
            // The shared reference is set before the form is made, so the collection starts at
            // this verse.
            main.Reference = new VerseRef(reference);
            // Only the first project goes to the constructor, which makes it item 0 and the text
            // shown in full, as later assertions on Single and Items[0] expect.
            TextCollectionForm form = new TextCollectionForm(main, TestSettings.CopyOfExample(projects[0], true));
            // The remaining projects are appended in the order given, so right after opening Names
            // returns the projects argument in order.
            foreach (string project in projects.Skip(1))
                form.Collection.Items.Add(new TextCollectionItem(TestSettings.CopyOfExample(project, true), 1.0));
            // Reload runs after all additions so the upper pane is built from the whole list
            // before the form is shown.
            form.Collection.Reload();
            form.Show();
            // DoEvents lets the form and its browser controls finish loading before any test reads
            // their text.
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Searches depth first, trying the control itself before its children in Controls order,
        /// and returns the first match or null; a child that holds a match is searched a second
        /// time to return it.
        /// </summary>
        static T Find<T>(Control control) where T : Control
        {
            if (control is T)
                return (T)control;
            foreach (Control child in control.Controls)
                if (Find<T>(child) != null)
                    return Find<T>(child);
            return null;
        }

        static XmlEditorControl Multi(Form form)
        {
            return Find<XmlEditorControl>(form);
        }

        static ScriptureEditorControl Single(Form form)
        {
            return Find<ScriptureEditorControl>(form);
        }

        static string Text(HtmlEditor html)
        {
            // The body's text range gives the rendered text, with each line break as \r\n, which
            // Names and the assertions search.
            return ((IHTMLBodyElement)html.HtmlDocument2.GetBody()).createTextRange().text;
        }

        /// <summary>The names of the texts in the upper pane, in order.</summary>
        static string[] Names(Form form)
        {
            // The lazy group takes the word characters that run straight into a reference, so
            // rendered text such as "TCAMAT 2:1Now when" yields "TCA"; one name is found per text
            // in the pane.
            return Regex.Matches(Text(Multi(form).HtmlEditor), @"(\w+?)MAT \d+:\d+").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>The first range of the document with this text, or the caret after it when select is false.</summary>
        static IHTMLTxtRange Range(HtmlEditor html, string text, bool select)
        {
            // The range starts out covering the whole body, so its text is the full document used
            // to locate the text.
            IHTMLTxtRange range = ((IHTMLBodyElement)html.HtmlDocument2.GetBody()).createTextRange();
            string all = range.text;
            // A line break reads as two characters but moves as one.
            int index = all.IndexOf(text) - Regex.Matches(all.Substring(0, all.IndexOf(text)), "\r\n").Count;
            // Collapsing to the start gives a caret at offset zero to move from.
            range.collapse(true);
            // With select false the caret moves past the text's length as well, landing just after
            // it.
            range.move("character", select ? index : index + text.Length);
            if (select)
                range.moveEnd("character", text.Length);
            return range;
        }

        /// <summary>Clicks the mouse button on the text in the upper pane.</summary>
        static void Click(Form form, string text, MouseButtons button)
        {
            HtmlEditor html = Multi(form).HtmlEditor;
            IHTMLTxtRange range = Range(html, text, true);
            // On the text's second character: a range is placed after the character before it,
            // which may end the line above.
            range.moveStart("character", 1);
            // The point is the range's offsets plus 2 pixels, inside the character rather than on
            // its top-left edge.
            MouseEventArgs e = new MouseEventArgs(button, 1, ((mshtml.IHTMLTextRangeMetrics)range).offsetLeft + 2, ((mshtml.IHTMLTextRangeMetrics)range).offsetTop + 2, 0);
            // ContextMenu relies on the right-button path, sent as mouse-up, raising
            // CreateContextMenu; a left button is sent as a click.
            TestSettings.Raise(html, button == MouseButtons.Right ? "OnMouseUp" : "OnMouseClick", e);
        }

        /// <summary>Chooses the item of the context menu of the text in the upper pane.</summary>
        static void ContextMenu(Form form, string text, string item)
        {
            ContextMenuStrip menu = null;
            // The handler captures the menu strip the edit handler creates, since the menu is not
            // reachable otherwise.
            EventHandler<CreateContextMenuEventArgs> shown = (s, e) => menu = e.ContextMenuStrip;
            Multi(form).ContextMenuEditHandler.CreateContextMenu += shown;
            Click(form, text, MouseButtons.Right);
            // Detached right after the click so a later right-click cannot overwrite the captured
            // menu.
            Multi(form).ContextMenuEditHandler.CreateContextMenu -= shown;
            // First throws InvalidOperationException when no item has this exact text, and menu
            // stays null if the click made no menu.
            menu.Items.Cast<ToolStripItem>().First(i => i.Text == item).PerformClick();
            // Closing the strip keeps it from staying open over later steps.
            menu.Close();
        }

        /// <summary>Chooses Modify Text Collection on the text and answers the dialog with the action.</summary>
        static void Modify(Form form, string text, Action<ScrTextListSelectionForm> answer)
        {
            // The handler runs on each idle pass while the click is in progress and acts only on a
            // visible selection dialog whose result is still None, so one dialog is answered once.
            EventHandler idle = delegate
            {
                foreach (Form open in Application.OpenForms)
                    if (open is ScrTextListSelectionForm && open.Visible && open.DialogResult == DialogResult.None)
                    {
                        answer((ScrTextListSelectionForm)open);
                        // An answer that already set a result, for example by pressing Cancel, is
                        // left as it is; otherwise the dialog is accepted.
                        if (open.DialogResult == DialogResult.None)
                            ((Button)open.AcceptButton).PerformClick();
                        return;
                    }
            };
            Application.Idle += idle;
            try
            {
                ContextMenu(form, text, "Modify Text Collection");
            }
            finally
            {
                // Removed in finally so a failing click cannot leave the handler answering dialogs
                // in later tests.
                Application.Idle -= idle;
            }
        }

        /// <summary>Checks the named texts in the dialog and unchecks the others.</summary>
        static void Check(ScrTextListSelectionForm dialog, params string[] names)
        {
            CheckedListBox texts = Find<CheckedListBox>(dialog);
            // Every item is set, so texts not named are unchecked; each item must be a ScrText or
            // the cast throws.
            for (int i = 0; i < texts.Items.Count; i++)
                texts.SetItemChecked(i, names.Contains(((ScrText)texts.Items[i]).Name));
        }

        [Fact]
        public void ProjectTextCollectionShowsTheVerseInTheSelectedProjectAndTheProjectInFull()
        {
            // The value is discarded; only reading the property matters, before any project is
            // copied.
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                main.Reference = new VerseRef("MAT 2:1");
                // Selecting the copied project in the main window's list box makes it the project
                // the menu command acts on.
                Find<ListBox>(main).SelectedItem = TestSettings.CopyOfExample("TCT", true);
                ToolStripMenuItem project = (ToolStripMenuItem)main.MainMenuStrip.Items["project"];
                project.DropDownItems["textCollection"].PerformClick();
                // Last takes the collection form most recently opened by the menu command.
                TextCollectionForm form = Application.OpenForms.OfType<TextCollectionForm>().Last();
                Application.DoEvents();
                // The upper pane holds only the selected project, and the lower pane shows that
                // same ScrText with text from later in the chapter.
                Assert.Equal(new[] { "TCT" }, Names(form));
                Assert.Contains("MAT 2:1Now when Jesus was born", Text(Multi(form).HtmlEditor));
                Assert.Equal(main.SelectedProject, Single(form).ScriptureText);
                Assert.Contains("wise men from the east", Text(Single(form).EditorControl.HtmlEditor));
                form.Close();
            }
        }

        [Fact]
        public void TypingAReferenceInTheMainWindowMovesAllTexts()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                TextCollectionForm form = Open(main, "MAT 2:1", "TCA", "TCB");
                TextBox box = Find<TextBox>(main);
                box.Text = "MAT 3:2";
                // Enter is sent as a KeyDown on the reference box once its text is set.
                TestSettings.Raise(box, "OnKeyDown", new KeyEventArgs(Keys.Enter));
                string multi = Text(Multi(form).HtmlEditor);
                // One "Repent" verse per text, two in all, shows that both texts moved and none
                // stayed at MAT 2:1.
                Assert.Equal(2, Regex.Matches(multi, @"MAT 3:2""Repent").Count);
                Assert.DoesNotContain("MAT 2:1", multi);
                Assert.Contains("John the Baptizer", Text(Single(form).EditorControl.HtmlEditor));
                form.Close();
            }
        }

        [Fact]
        public void EnterInTheFullTextMovesTheSharedReferenceToTheVerseAtTheCaret()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                TextCollectionForm form = Open(main, "MAT 2:1", "TCC");
                HtmlEditor single = Single(form).EditorControl.HtmlEditor;
                // The caret is put just after "For we saw", which lies in MAT 2:2, so Enter must
                // move the reference from 2:1 to 2:2.
                Range(single, "For we saw", false).select();
                // Enter arrives as the carriage return of a key press.
                TestSettings.Raise(single, "OnKeyPress", new KeyPressEventArgs('\r'));
                Assert.Equal("MAT 2:2", main.Reference.ToString());
                Assert.Contains("MAT 2:2\"Where is he", Text(Multi(form).HtmlEditor));
                form.Close();
            }
        }

        [Fact]
        public void AClickOnATextsNameShowsItInFull()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                TextCollectionForm form = Open(main, "MAT 2:1", "TCD", "TCE");
                Assert.Equal("TCD", Single(form).ScriptureText.Name);
                Click(form, "TCE", MouseButtons.Left);
                Assert.Equal("TCE", Single(form).ScriptureText.Name);
                // CurItem is the zero-based index of the text shown in full, 1 for the second
                // text.
                Assert.Equal(1, form.Collection.CurItem);
                Assert.Contains("wise men from the east", Text(Single(form).EditorControl.HtmlEditor));
                form.Close();
            }
        }

        [Fact]
        public void ModifyTextCollectionAddsTheTextsChosen()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                TextCollectionForm form = Open(main, "MAT 2:1", "TCF", "TCG");
                // The new copy is made before the dialog opens so that the dialog lists it among
                // the projects to choose.
                ScrText added = TestSettings.CopyOfExample("TCH", true);
                // Leaving TCF unchecked drops it, so the collection changes from TCF, TCG to TCG,
                // TCH.
                Modify(form, "TCF", dialog => Check(dialog, "TCG", "TCH"));
                Assert.Equal(new[] { "TCG", "TCH" }, Names(form));
                // Assert.Same shows the collection holds the very ScrText instance made above, not
                // one with the same name.
                Assert.Same(added, form.Collection.Items[1].ScrText);
                form.Close();
            }
        }

        [Fact]
        public void AChoiceSavedAsANamedListIsKeptAndChosenAgain()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                TextCollectionForm form = Open(main, "MAT 2:1", "TCI", "TCJ", "TCK");
                // A fresh GUID in the name keeps this list distinct from lists saved in earlier
                // runs.
                string listName = "Two texts " + Guid.NewGuid().ToString("N");
                Modify(form, "TCI", dialog =>
                {
                    Check(dialog, "TCK", "TCI");
                    ComboBox name = Find<ComboBox>(dialog);
                    name.Text = listName;
                    // Leave and TextUpdate are raised by hand after setting Text, as typing would,
                    // before Save is clicked.
                    TestSettings.Raise(name, "OnLeave", EventArgs.Empty);
                    TestSettings.Raise(name, "OnTextUpdate", EventArgs.Empty);
                    ((Button)Find<SettingSaverControl>(dialog).Controls.Find("uiSave", true)[0]).PerformClick();
                    // Cancel closes the dialog without applying the checks, so the collection
                    // keeps its three texts.
                    dialog.CancelButton.PerformClick();
                });
                Assert.Equal(new[] { "TCI", "TCJ", "TCK" }, Names(form));

                // The lists are read back from the user's settings.
                object settings = typeof(MainForm).Assembly.GetType("Paratext.Properties.Settings").GetProperty("Default").GetValue(null);
                // ApplicationSettingsBase.Reload drops the values in memory and reads the stored
                // ones again, so the list can be found below only if Save stored it.
                settings.GetType().GetMethod("Reload").Invoke(settings, null);
                Modify(form, "TCI", dialog =>
                {
                    ComboBox name = Find<ComboBox>(dialog);
                    // Choosing the list by its index checks TCI and TCK; the result is still None,
                    // so Modify then accepts the dialog.
                    name.SelectedIndex = name.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf(listName);
                });
                // The order follows the texts' order in the dialog, not the order the names were
                // given to Check.
                Assert.Equal(new[] { "TCI", "TCK" }, Names(form));
                // A setting the list does not touch keeps its value after Reload.
                Assert.Equal(":", settings.GetType().GetProperty("NoteUtils_ReferenceSeparator").GetValue(settings));
                form.Close();
            }
        }

        [Fact]
        public void ZoomInAndOutActOnTheTextClicked()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                TextCollectionForm form = Open(main, "MAT 2:1", "TCL", "TCM");
                System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                // A decimal comma in the culture still gives a size the stylesheet reads.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                try
                {
                    ContextMenu(form, "TCM", "Zoom In");
                }
                finally
                {
                    // The culture is restored in finally so later tests run under the culture they
                    // started with.
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                }
                // Only the clicked text, item 1, is zoomed, by 0.1, compared to six decimal
                // places.
                Assert.Equal(1.1, form.Collection.Items[1].Zoom, 6);
                Assert.Equal(1.0, form.Collection.Items[0].Zoom);
                // 13.2pt is 1.1 times 12pt, the size of the zoomed text in the upper pane's
                // stylesheet.
                Assert.Contains("font-size: 13.2pt", Multi(form).HtmlEditor.GetDocumentSource());
                ContextMenu(form, "TCM", "Zoom Out");
                Assert.Equal(1.0, form.Collection.Items[1].Zoom, 6);
                // Zooming out returns item 1 to 1.0, and its 13.2pt rule leaves the document.
                Assert.DoesNotContain("font-size: 13.2pt", Multi(form).HtmlEditor.GetDocumentSource());
                form.Close();
            }
        }

        [Fact]
        public void MoveUpAndDownMoveTheTextClicked()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                TextCollectionForm form = Open(main, "MAT 2:1", "TCN", "TCO", "TCP");
                ContextMenu(form, "TCP", "Move Up");
                // From TCN, TCO, TCP, moving TCP up swaps it with TCO.
                Assert.Equal(new[] { "TCN", "TCP", "TCO" }, Names(form));
                ContextMenu(form, "TCN", "Move Down");
                // Moving TCN down from the top swaps it with TCP, giving TCP, TCN, TCO.
                Assert.Equal(new[] { "TCP", "TCN", "TCO" }, Names(form));
                // The text shown in full stays shown as it moves.
                Assert.Equal("TCN", Single(form).ScriptureText.Name);
                ContextMenu(form, "TCO", "Move Down");
                // Move Down on the last text, TCO, leaves the order unchanged.
                Assert.Equal(new[] { "TCP", "TCN", "TCO" }, Names(form));
                form.Close();
            }
        }

        [Fact]
        public void CloseRemovesTheTextClicked()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                TextCollectionForm form = Open(main, "MAT 2:1", "TCQ", "TCR", "TCS");
                // TCR, item 1, is shown in full before TCQ above it is closed.
                Click(form, "TCR", MouseButtons.Left);
                ContextMenu(form, "TCQ", "Close");
                Assert.Equal(new[] { "TCR", "TCS" }, Names(form));
                // Closing a text above the one shown in full keeps that one shown.
                Assert.Equal("TCR", Single(form).ScriptureText.Name);
                // Closing the last text while it is shown in full shows the text before it.
                Click(form, "TCS", MouseButtons.Left);
                ContextMenu(form, "TCS", "Close");
                Assert.Equal("TCR", Single(form).ScriptureText.Name);
                form.Close();
            }
        }

        [Fact]
        public void AListChosenAgainIsDrawnAsItIsChecked()
        {
            _ = TestSettings.Folder;
            // Three fresh copies make up both the dialog's choices and the saved list.
            List<ScrText> texts = new[] { "TCU", "TCV", "TCW" }.Select(name => TestSettings.CopyOfExample(name, true)).ToList();
            SavedScrTextList saved = new SavedScrTextList();
            saved.Name = "Three texts " + Guid.NewGuid().ToString("N");
            saved.ScrTextNames.AddRange(texts.Select(text => text.Name));
            // The list is put straight into the user's settings, so the dialog can offer it
            // without a save step.
            Settings.Default.SavedScrTextLists.Add(saved);
            // Only the first text starts checked; the other two become checked only when the saved
            // list is chosen.
            using (ScrTextListSelectionForm dialog = new ScrTextListSelectionForm(texts, texts.Take(1).ToList()))
            {
                dialog.Show();
                Application.DoEvents();
                Find<ComboBox>(dialog).SelectedItem = saved;
                Application.DoEvents();

                // The check box of each row as shown on the screen.
                CheckedListBox list = Find<CheckedListBox>(dialog);
                Rectangle box = list.RectangleToScreen(list.GetItemRectangle(0));
                // The width is cut to the row's height, giving a square at the row's left edge
                // where its check box is drawn.
                box.Width = box.Height;
                // Three rows of equal height are copied from the screen, so the dialog must be
                // visible and uncovered.
                Bitmap screen = new Bitmap(box.Width, box.Height * 3);
                using (Graphics g = Graphics.FromImage(screen))
                    g.CopyFromScreen(box.Location, Point.Empty, screen.Size);
                // Pixel p of row i is at x = p % width and y = i * height + p / width; with width
                // 13, p = 14 gives (1, 1) of that row.
                Func<int, string> row = i => string.Concat(Enumerable.Range(0, box.Width * box.Height).Select(p => screen.GetPixel(p % box.Width, i * box.Height + p / box.Width).ToArgb()));
                // Row 0 was checked from the start and row 2 only by the list, so equal pixels
                // show that the list's check is drawn like a normal one.
                Assert.Equal(row(0), row(2));
            }
        }
    }
}
