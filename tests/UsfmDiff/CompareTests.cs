/*
 * Tests the compare window over two copies of the example project, where only the new copy's book
 * file is edited by string replacement. Each test opens a CompareForm with the new text on the
 * left and the old on the right, all at the main window's reference. It then drives the form
 * through its main menu items or simulated right-clicks. Finally it reads the HTML and the plain
 * text of the editors to check the diff markup of added and removed words, moves between
 * differences, undo and save, export, highlighting and hidden paragraphs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using onlyconnect;
using Paratext;
using Paratext.FormattedEditor;
using Paratext.ScriptureEditor;
using Paratext.UsfmDiff;
using Tests.Paratext;
using Xunit;

namespace Tests.UsfmDiff
{
    /// <summary>
    /// Every test uses its own name prefix, so the two copies of each test, named with the suffixes
    /// N and O, are never shared.
    /// </summary>
    public class CompareTests
    {
        /// <summary>
        /// Two copies of the example project, the new one changed in a few words of MAT 2 (one
        /// removed, two replaced) and one of MAT 3, and the words given added at the end of MAT 2;
        /// MAT 1 and Mark are the same in both.
        /// </summary>
        static ScrText[] Projects(string name, string added = "")
        {
            // Reading Folder comes before any copy is made, so CompareWith's test gets it through
            // this call.
            _ = TestSettings.Folder;
            ScrText oldText = TestSettings.CopyOfExample(name + "O", true);
            ScrText newText = TestSettings.CopyOfExample(name + "N", true);
            // Only the new copy's book file is rewritten; the old copy keeps the example's words.
            string book = newText.FileName(40);
            File.WriteAllText(book, File.ReadAllText(book).Replace("King Herod, behold", "Herod, behold")
                .Replace("wise men from", "learned men from").Replace("For we saw", "For we have seen").Replace("Repent,", "Turn back,").Replace("with him.", "with him" + added + "."));
            // New text first, old second, the order CompareForm's constructor and the Open helper
            // take them in.
            return new[] { newText, oldText };
        }

        /// <summary>A compare window of the two projects at the main window's reference.</summary>
        static CompareForm Open(MainForm main, string name, string reference, string added = "")
        {
            ScrText[] projects = Projects(name, added);
            main.Reference = new VerseRef(reference);
            // The new text becomes LeftEditorControl, and the old one the editor that Right finds.
            CompareForm form = new CompareForm(main, projects[0], projects[1]);
            form.Show();
            Application.DoEvents();
            return form;
        }

        static HtmlEditor Html(ScriptureEditorControl editor)
        {
            return editor.EditorControl.HtmlEditor;
        }

        static ScriptureEditorControl Right(CompareForm form)
        {
            // The diff control's first child is a split container whose second panel holds the old
            // text's editor.
            return (ScriptureEditorControl)((SplitContainer)form.Diff.Controls[0]).Panel2.Controls[0];
        }

        static string Body(HtmlEditor html)
        {
            // The inner HTML is read so the assertions can see the diff spans and the diffid
            // comments inside them.
            return ((IHTMLElement)html.HtmlDocument2.GetBody()).innerHTML;
        }

        static string Text(HtmlEditor html)
        {
            return ((IHTMLBodyElement)html.HtmlDocument2.GetBody()).createTextRange().text;
        }

        static void Menu(Form form, string item)
        {
            foreach (ToolStripMenuItem top in form.MainMenuStrip.Items)
                foreach (ToolStripItem sub in top.DropDownItems)
                    if (sub.Text.Replace("&", "") == item)
                    {
                        sub.PerformClick();
                        return;
                    }
            // A menu text that matches no item throws with that text, instead of the test going on
            // silently.
            throw new ArgumentException(item);
        }

        /// <summary>Right-clicks the text in the editor as the user's mouse would; gives the menu shown.</summary>
        static ContextMenuStrip RightClick(ScriptureEditorControl editor, string text)
        {
            HtmlEditor html = Html(editor);
            IHTMLTxtRange range = ((IHTMLBodyElement)html.HtmlDocument2.GetBody()).createTextRange();
            int index = range.text.IndexOf(text);
            range.collapse(true);
            // Moving one past the start of the text places the range at its second character,
            // inside the word.
            range.move("character", index + 1);
            mshtml.IHTMLTextRangeMetrics metrics = (mshtml.IHTMLTextRangeMetrics)range;
            // The point is 2 pixels right of the range and halfway down the line, well within the
            // character.
            MouseEventArgs m = new MouseEventArgs(MouseButtons.Right, 1, metrics.offsetLeft + 2, metrics.offsetTop + metrics.boundingHeight / 2, 0);
            ContextMenuStrip menu = null;
            EventHandler<CreateContextMenuEventArgs> shown = delegate(object sender, CreateContextMenuEventArgs e) { menu = e.ContextMenuStrip; };
            editor.EditorControl.ContextMenuEditHandler.CreateContextMenu += shown;
            // Down then up, as a real button press, lets the editor build its context menu.
            foreach (string method in new[] { "OnMouseDown", "OnMouseUp" })
                TestSettings.Raise(html, method, m);
            // The handler is removed again so later right-clicks do not report into this call.
            editor.EditorControl.ContextMenuEditHandler.CreateContextMenu -= shown;
            return menu;
        }

        [Fact]
        public void CompareWithShowsTheNewTextWithItsAddedWordsBesideTheOldWithItsRemovedWords()
        {
            ScrText[] projects = Projects("CMA");
            using (MainForm main = new MainForm())
            {
                main.Reference = new VerseRef("MAT 2:1");
                main.Controls.OfType<ListBox>().Single().SelectedItem = projects[0];
                // The handler returns on each idle pass until the project chooser is open, then
                // picks the old project and accepts it.
                EventHandler choose = delegate
                {
                    ChooseProjectForm dialog = Application.OpenForms.OfType<ChooseProjectForm>().FirstOrDefault();
                    if (dialog == null)
                        return;
                    dialog.Controls.OfType<ListBox>().Single().SelectedItem = projects[1];
                    dialog.AcceptButton.PerformClick();
                };
                Application.Idle += choose;
                try
                {
                    ((ToolStripMenuItem)main.MainMenuStrip.Items["project"]).DropDownItems["compareWith"].PerformClick();
                }
                finally
                {
                    Application.Idle -= choose;
                }
                // The title names the new project first, compared with the old.
                CompareForm form = Application.OpenForms.OfType<CompareForm>().Single(f => f.Text == "CMAN compared with CMAO");
                Application.DoEvents();

                string left = Body(Html(form.Diff.LeftEditorControl));
                // On the left, new words sit in diffadd spans, each followed by a diffid comment;
                // "have seen " carries its trailing space.
                Assert.Contains("<span class=\"diffadd\">learned<!--diffid:", left);
                Assert.Contains("<span class=\"diffadd\">have seen <!--diffid:", left);
                Assert.DoesNotContain("wise men from", Text(Html(form.Diff.LeftEditorControl)));
                Assert.Contains("in the days of Herod, behold, learned men", Text(Html(form.Diff.LeftEditorControl)));
                string right = Body(Html(Right(form)));
                // On the right, the removed "King " and the replaced "wise" sit in diffremove
                // spans.
                Assert.Contains("<span class=\"diffremove\">King <!--diffid:", right);
                Assert.Contains("<span class=\"diffremove\">wise<!--diffid:", right);
                Assert.Contains("in the days of King Herod, behold, wise men", Text(Html(Right(form))));
                // Showing the diff markup does not mark the new text as edited.
                Assert.False(form.Diff.LeftEditorControl.Modified);
                form.Close();
            }
        }

        [Fact]
        public void NextDifferenceWalksThroughTheChangesAndOnIntoTheNextChangedChapter()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                // Starting at MAT 1:1, which is unchanged, the first step must leave chapter 1.
                CompareForm form = Open(main, "CMB", "MAT 1:1");
                List<string> seen = new List<string>();
                // Up to eight steps are allowed, stopping once MAT 3:2 is reached; Distinct below
                // folds steps that stay on one verse, as MAT 2:1 holds two changes.
                for (int i = 0; i < 8 && seen.LastOrDefault() != "MAT 3:2"; i++)
                {
                    Menu(form, "Next Difference");
                    seen.Add(form.Diff.Reference.ToString());
                }
                Assert.Equal(new[] { "MAT 2:1", "MAT 2:2", "MAT 3:2" }, seen.Distinct());
                // The main window's reference follows the compare window.
                Assert.Equal("MAT 3:2", main.Reference.ToString());
                for (int i = 0; i < 3; i++)
                    TestSettings.AnswerMessageBoxes("OK", () => Menu(form, "Next Difference"));
                Assert.Equal("MAT 3:2", form.Diff.Reference.ToString());

                Menu(form, "Previous Difference");
                // From MAT 3:2 the previous difference is MAT 2:2, and First goes back to MAT 2:1.
                Assert.Equal("MAT 2:2", form.Diff.Reference.ToString());
                Menu(form, "First Difference");
                Assert.Equal("MAT 2:1", form.Diff.Reference.ToString());
                form.Close();
            }
        }

        [Fact]
        public void PreviousDifferenceFromTheNextChapterStopsAtTheLastChangeOfTheChapter()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                // The added " too" puts a change at the end of MAT 2, which the first step back
                // from MAT 3:2 must reach.
                CompareForm form = Open(main, "CMG", "MAT 3:2", " too");
                List<string> seen = new List<string>();
                for (int i = 0; i < 3; i++)
                {
                    Menu(form, "Previous Difference");
                    seen.Add(form.Diff.Reference.ToString());
                }
                // The first step lands on MAT 2:3, the last change of chapter 2, not its first.
                Assert.Equal(new[] { "MAT 2:3", "MAT 2:2", "MAT 2:1" }, seen);
                form.Close();
            }
        }

        [Fact]
        public void UndoChangedTextPutsTheOldWordsBackAndSaveWritesThemToTheBook()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                CompareForm form = Open(main, "CMC", "MAT 2:1");
                ContextMenuStrip menu = RightClick(form.Diff.LeftEditorControl, "learned");
                // The first two items of a menu on a changed word are the two undo commands.
                Assert.Equal(new[] { "Undo Changed Text", "Undo All Changes In Chapter" }, menu.Items.Cast<ToolStripItem>().Take(2).Select(i => i.Text));
                menu.Items[0].PerformClick();
                menu.Close();
                // Only the clicked change is undone: "wise" is back in the USFM, while the removal
                // of "King" stays.
                Assert.Contains("Herod, behold, wise men from the east", form.Diff.LeftEditorControl.EditorControl.Usfm);
                Assert.DoesNotContain("learned", Text(Html(form.Diff.LeftEditorControl)));
                // The change in MAT 2:2 keeps its diffadd markup, and its own menu still offers
                // Undo Changed Text.
                Assert.Contains("<span class=\"diffadd\">have seen ", Body(Html(form.Diff.LeftEditorControl)));
                menu = RightClick(form.Diff.LeftEditorControl, "have seen");
                Assert.Equal("Undo Changed Text", menu.Items[0].Text);
                menu.Close();

                Menu(form, "Save");
                // The file is read after Save to check that the undone word and the kept change
                // both reached the book.
                string book = File.ReadAllText(form.Diff.LeftEditorControl.ScriptureText.FileName(40));
                Assert.Contains("in the days of Herod, behold, wise men from the east", book);
                Assert.Contains("For we have seen his star", book);
                // Save clears the Modified flag that the undo set.
                Assert.False(form.Diff.LeftEditorControl.Modified);
                form.Close();
            }
        }

        [Fact]
        public void ExportHtmlWritesTheMarkedText()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                CompareForm form = Open(main, "CMD", "MAT 2:1");
                string path = Path.Combine(Path.GetTempPath(), "compare-" + Guid.NewGuid().ToString("N") + ".htm");
                form.Diff.ExportHtml(path);
                // The export is read as UTF-16, which is the encoding the test expects the file
                // in.
                string html = File.ReadAllText(path, Encoding.Unicode);
                // The file carries its own style rule for added words as well as the marked spans.
                Assert.Contains("span.diffadd { color: blue; font-weight: bold; }", html);
                Assert.Contains("<span class=\"diffadd\">learned<!--diffid:", html);
                // The temporary file is deleted only when the assertions pass.
                File.Delete(path);
                form.Close();
            }
        }

        [Fact]
        public void HighlightedDifferencesShowsTheChapterOfBothWithTheChangesHighlighted()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                CompareForm form = Open(main, "CME", "MAT 2:1");
                Menu(form, "Highlighted Differences");
                // The highlight window is found by its Name, since it is not a CompareForm.
                Form shown = Application.OpenForms.Cast<Form>().Single(f => f.Name == "HighlightedDifferences");
                SplitContainer split = (SplitContainer)shown.Controls[0];
                // Each panel's first control holds the HtmlEditor as its first child; panel 1 is
                // the new text, panel 2 the old.
                HtmlEditor[] editors = new[] { split.Panel1, split.Panel2 }.Select(panel => (HtmlEditor)panel.Controls[0].Controls[0]).ToArray();
                Assert.Contains("of Herod, behold, <span class=\"highlight\">learned</span> men", Body(editors[0]));
                Assert.Contains("of <span class=\"highlight\">King </span>Herod, behold, <span class=\"highlight\">wise</span> men", Body(editors[1]));
                // This view shows the raw USFM markers, such as "\v 1", as text.
                Assert.Contains("\\v 1 Now when Jesus", Text(editors[1]));
                shown.Close();
                form.Close();
            }
        }

        [Fact]
        public void HidingUnchangedParagraphsLeavesTheChangedOnesAndTellsOfAnUnchangedChapter()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                CompareForm form = Open(main, "CMF", "MAT 2:1");
                Menu(form, "Hide Unchanged Paragraphs");
                string text = Text(Html(form.Diff.LeftEditorControl));
                Assert.Contains("learned men", text);
                // Hidden paragraphs stay in the HTML, styled display:none.
                Assert.Contains("<p class=\"usfm_s\" style=\"display:none;\">", Body(Html(form.Diff.LeftEditorControl)));
                Menu(form, "Double Spaced");
                // Double Spaced sets line-height 2 on the shown paragraphs.
                Assert.Contains("<p class=\"usfm_p\" style=\"line-height:2;\">", Body(Html(form.Diff.LeftEditorControl)));

                form.Diff.Reference = new VerseRef("MAT 1:1");
                // Chapter 1 has no changes, so with unchanged paragraphs hidden the editor tells
                // that the chapter is unchanged.
                Assert.Contains("Chapter 1 unchanged", Text(Html(form.Diff.LeftEditorControl)));
                Assert.False(form.Diff.LeftEditorControl.Modified);
                form.Close();
            }
        }
    }
}
