/*
 * Tests the HTML-drawn list control inside a real, shown form. Rows are read back from the
 * document body's first child, whose TR elements carry the class "selected" or "unselected" and
 * the item text. The document loads through the message loop, so the tests pump it until
 * HtmlDocument2 is set and pump again after changes before reading rows. Keys, clicks and
 * double-clicks are driven by calling the editor's On… methods through TestSettings.Raise. The
 * last test covers the HTMLBuilder template filler.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using onlyconnect;
using Paratext;
using Xunit;

namespace Tests.Paratext
{
    public class HtmlListControlTests
    {
        /// <summary>A list in a shown window, its document loaded, with three items.</summary>
        static HtmlListControl ShowList(Form form)
        {
            HtmlListControl list = new HtmlListControl();
            list.Dock = DockStyle.Fill;
            form.Controls.Add(list);
            form.Show();
            // The message loop gets up to 100 passes for the document to appear; after that, the
            // loop simply ends.
            for (int i = 0; i < 100 && list.HtmlEditor.HtmlDocument2 == null; i++)
                Application.DoEvents();
            list.Items.AddRange(new[] { "Genesis", "Exodus", "Leviticus" });
            // One more pass lets the rows for the added items be drawn before the caller reads
            // them.
            Application.DoEvents();
            return list;
        }

        static string[] Rows(HtmlListControl list)
        {
            // The body's first child is read as the list's table, and any children that are not TR
            // elements are skipped.
            IHTMLDOMNode table = (IHTMLDOMNode)((IHTMLDOMNode)list.HtmlEditor.HtmlDocument2.GetBody()).childNodes.item(0);
            return Enumerable.Range(0, table.childNodes.length)
                .Select(i => table.childNodes.item(i) as IHTMLElement)
                .Where(e => e != null && e.tagName == "TR")
                .Select(e => e.className + ":" + e.innerText)
                .ToArray();
        }

        [Fact]
        public void ItemsShowAsRowsAndTheSelectedOneIsMarked()
        {
            using (Form form = new Form())
            {
                HtmlListControl list = ShowList(form);
                list.SelectedIndex = 1;
                Assert.Equal(new[] { "unselected:Genesis", "selected:Exodus", "unselected:Leviticus" }, Rows(list));
                // The inserted item's angle brackets come back as text, so item text is escaped
                // into the row HTML rather than parsed as a tag.
                list.Items.Insert(0, "Prologue <1>");
                Assert.Equal("unselected:Prologue <1>", Rows(list)[0]);
            }
        }

        [Fact]
        public void SelectedItemSetBeforeTheDocumentIsReadyIsMarkedOnceItIs()
        {
            using (Form form = new Form())
            {
                HtmlListControl list = new HtmlListControl();
                list.Items.AddRange(new[] { "Genesis", "Exodus" });
                // The selection is set before the control has a document. It is marked once the
                // document loads, which the extra pass of the loop allows for.
                list.SelectedItem = "Exodus";
                form.Controls.Add(list);
                form.Show();
                for (int i = 0; i < 100 && list.HtmlEditor.HtmlDocument2 == null; i++)
                    Application.DoEvents();
                Application.DoEvents();
                Assert.Equal(new[] { "unselected:Genesis", "selected:Exodus" }, Rows(list));
            }
        }

        [Fact]
        public void KeysAndClicksMoveTheSelection()
        {
            using (Form form = new Form())
            {
                HtmlListControl list = ShowList(form);
                int changes = 0;
                list.SelectedIndexChanged += delegate { changes++; };
                HtmlEditor editor = list.HtmlEditor;

                // Down gives 0, Next (Page Down) jumps to the last item, Up moves back one, PageUp
                // goes to the first item, and Up at the top stays at 0. Only the four presses that
                // change the index raise SelectedIndexChanged, so five presses give 4 changes.
                TestSettings.Raise(editor, "OnKeyDown", new KeyEventArgs(Keys.Down));
                Assert.Equal(0, list.SelectedIndex);
                TestSettings.Raise(editor, "OnKeyDown", new KeyEventArgs(Keys.Next));
                Assert.Equal(2, list.SelectedIndex);
                TestSettings.Raise(editor, "OnKeyDown", new KeyEventArgs(Keys.Up));
                Assert.Equal(1, list.SelectedIndex);
                TestSettings.Raise(editor, "OnKeyDown", new KeyEventArgs(Keys.PageUp));
                Assert.Equal(0, list.SelectedIndex);
                TestSettings.Raise(editor, "OnKeyDown", new KeyEventArgs(Keys.Up));
                Assert.Equal(0, list.SelectedIndex);
                Assert.Equal(4, changes);

                // Rows are taken to be the font height plus 2 pixels tall. A y of 2.5 line heights
                // falls in the middle of the third row, so the click selects index 2 and raises
                // the fifth change.
                int lineHeight = editor.Font.Height + 2;
                TestSettings.Raise(editor, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 2 * lineHeight + lineHeight / 2, 0));
                Assert.Equal(2, list.SelectedIndex);
                Assert.Equal("Leviticus", list.SelectedItem);
                Assert.Equal(5, changes);
            }
        }

        [Fact]
        public void ADoubleClickRaisesItemDoubleClick()
        {
            using (Form form = new Form())
            {
                HtmlListControl list = ShowList(form);
                bool doubleClicked = false;
                list.ItemDoubleClick += delegate { doubleClicked = true; };
                TestSettings.Raise(list.HtmlEditor, "OnDoubleClick", EventArgs.Empty);
                Assert.True(doubleClicked);
            }
        }

        [Fact]
        public void RemovingTheSelectedLastItemWorks()
        {
            using (Form form = new Form())
            {
                HtmlListControl list = ShowList(form);
                list.SelectedIndex = 2;
                list.Items.RemoveAt(2);
                // Removing the selected last item clears the selection to -1 instead of moving it
                // to the new last item.
                Assert.Equal(-1, list.SelectedIndex);
                Assert.Equal(new[] { "unselected:Genesis", "unselected:Exodus" }, Rows(list));
                list.Items.Clear();
                Assert.Empty(Rows(list));
                // With no items left, selecting index 0 is out of range and throws
                // ArgumentException.
                Assert.Throws<ArgumentException>(() => list.SelectedIndex = 0);
            }
        }

        [Fact]
        public void OverrideRenderItemHtmlIsShown()
        {
            using (Form form = new Form())
            {
                HtmlListControl list = new HtmlListControl();
                // The handler supplies the row's cells: e.Index (0), then the item with "&"
                // appended and passed through EscapeHtml. The row text therefore reads "0Ruth&"
                // while the document source holds "&amp;".
                list.OverrideRenderItem += (s, e) => e.Html = "<td><b>" + e.Index + "</b></td><td>" + e.EscapeHtml(e.Item + "&") + "</td>";
                form.Controls.Add(list);
                form.Show();
                for (int i = 0; i < 100 && list.HtmlEditor.HtmlDocument2 == null; i++)
                    Application.DoEvents();
                list.Items.Add("Ruth");
                Application.DoEvents();
                Assert.Equal(new[] { "unselected:0Ruth&" }, Rows(list));
                Assert.Contains("<td><b>0</b></td><td>Ruth&amp;</td>", list.HtmlEditor.GetDocumentSource());
            }
        }

        [Fact]
        public void HtmlBuilderFillsTheChunksOfItsTemplate()
        {
            // Each chunk begins after its =name= marker and the space that follows it, and keeps
            // its trailing line break. {name} placeholders are filled from the variables set
            // before each Output call.
            HTMLBuilder builder = new HTMLBuilder("=h= <h1>{title}</h1>\n=r= <p>{text}</p>\n=e= end");
            builder.SetVar("title", "Books");
            builder.Output("h");
            // SetVarAsHTML escapes the value, so "a<b>&c" becomes "a&lt;b&gt;&amp;c". An unknown
            // chunk name such as "x" writes a MISSING CHUNK line instead of throwing.
            builder.SetVarAsHTML("text", "a<b>&c");
            builder.Output("r");
            builder.Output("x");
            builder.Output("e");
            Assert.Equal("<h1>Books</h1>\n<p>a&lt;b&gt;&amp;c</p>\nMISSING CHUNK =x=!!!!\nend", builder.ToString());
        }
    }
}
