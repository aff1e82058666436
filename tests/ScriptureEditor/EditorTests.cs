using System;
using System.IO;
using System.Reflection;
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
        static EditorForm Open(MainForm main, string project, bool editable, string reference)
        {
            ScrText scrText = TestSettings.CopyOfExample(project, editable);
            main.Reference = new VerseRef(reference);
            EditorForm editor = new EditorForm(main, scrText);
            editor.Show();
            Application.DoEvents();
            return editor;
        }

        static HtmlEditor Html(EditorForm editor)
        {
            return editor.Editor.EditorControl.HtmlEditor;
        }

        static string Text(EditorForm editor)
        {
            return ((IHTMLBodyElement)Html(editor).HtmlDocument2.GetBody()).createTextRange().text;
        }

        /// <summary>Types the text as the user's keyboard would.</summary>
        static void Type(EditorForm editor, string text)
        {
            MethodInfo keyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (char c in text)
                keyPress.Invoke(Html(editor), new object[] { new KeyPressEventArgs(c) });
        }

        /// <summary>Selects the text in the document, or puts the caret after it when select is false.</summary>
        static void Select(EditorForm editor, string text, bool select)
        {
            IHTMLTxtRange range = ((IHTMLBodyElement)Html(editor).HtmlDocument2.GetBody()).createTextRange();
            int index = range.text.IndexOf(text);
            range.collapse(true);
            range.move("character", select ? index : index + text.Length);
            if (select)
                range.moveEnd("character", text.Length);
            range.select();
        }

        static void Menu(EditorForm editor, string item)
        {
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
            Assert.NotNull(TestSettings.Folder);
            using (MainForm main = new MainForm())
            {
                EditorForm editor = Open(main, "EDA", true, "MAT 2:1");
                Assert.Contains("wise men from the east", Text(editor));
                Select(editor, "Now ", false);
                Type(editor, "then ");
                Assert.Contains("Now then when", Text(editor));

                TestSettings.AnswerMessageBoxes("Yes", () => editor.Editor.Reference = new VerseRef("MAT 3:1"));
                Assert.Contains("Repent", Text(editor));
                Assert.Equal("MAT 3:1", main.Reference.ToString());
                editor.Editor.Reference = new VerseRef("MAT 2:1");
                Assert.Contains("Now then when", Text(editor));

                string book = editor.Editor.ScriptureText.FileName(40);
                Assert.Contains("\\v 1 Now then when Jesus", File.ReadAllText(book));
                Assert.DoesNotContain("then", File.ReadAllText(Path.ChangeExtension(book, ".BAK")));
                editor.Close();
            }
        }
    }
}
