/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the document an editor holds. It keeps the node tree, the
 * selection, the style sheet and the editing primitives the text ranges use: the characters of
 * the visible text in document order, deleting a range and inserting text or nodes at a point.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace onlyconnect
{
    internal class HtmlDomDocument : IHTMLDocument2, IHTMLDocument3, IMarkupServices2, mshtml.IMarkupServices2,
        mshtml.IDisplayServices, mshtml.IHTMLDocument2, mshtml.IHTMLWindow2
    {
        internal readonly HtmlEditor Editor;
        internal readonly HtmlDomNode Root;
        /// <summary>The selected text, or the caret when it is collapsed.</summary>
        internal HtmlTextRange Selection;
        /// <summary>The element selected as a whole (a picture), or null.</summary>
        internal HtmlDomNode ControlElement;

        internal HtmlDomDocument(HtmlEditor editor, string html)
        {
            Editor = editor;
            Root = new HtmlDomNode(this, 9, "#document", null);
            Root.InsertChildren(0, HtmlParser.Parse(this, html));
            if (Body == null)
            {
                HtmlDomNode htmlElement = Find("html");
                if (htmlElement == null)
                {
                    htmlElement = new HtmlDomNode(this, 1, "html", null);
                    htmlElement.InsertChildren(0, Root.Children.ToList());
                    Root.ReplaceChildren(new[] { htmlElement });
                }
                HtmlDomNode body = new HtmlDomNode(this, 1, "body", null);
                body.InsertChildren(0, htmlElement.Children.Where(n => n.LowerName != "head").ToList());
                htmlElement.ReplaceChildren(htmlElement.Children.Where(n => n.LowerName == "head").Concat(new[] { body }).ToList());
            }
            Selection = new HtmlTextRange(this);
            Selection.moveToElementText(Body);
            Selection.collapse(true);
        }

        internal HtmlDomNode Body
        {
            get { return Find("body"); }
        }

        private HtmlDomNode Find(string name)
        {
            return Root.Descendants().FirstOrDefault(n => n.IsElement && n.LowerName == name);
        }

        internal void Changed()
        {
            if (Editor != null)
                Editor.DocumentChanged();
        }

        internal string Source()
        {
            StringBuilder sb = new StringBuilder();
            Root.WriteChildren(sb);
            return sb.ToString();
        }

        /// <summary>The text nodes shown, in document order: those of the body.</summary>
        internal List<HtmlDomNode> TextNodes()
        {
            HtmlDomNode body = Body;
            return body == null ? new List<HtmlDomNode>() : body.Descendants().Where(n => n.IsText).ToList();
        }

        /// <summary>The first character at or after the point, as its text node and index.</summary>
        internal bool NextChar(DomPoint p, out HtmlDomNode node, out int index)
        {
            foreach (HtmlDomNode t in TextNodes())
            {
                if (new DomPoint(t, t.Value.Length).CompareTo(p) <= 0)
                    continue;
                index = t == p.Node ? p.Offset : 0;
                if (index < t.Value.Length)
                {
                    node = t;
                    return true;
                }
            }
            node = null;
            index = 0;
            return false;
        }

        /// <summary>The last character at or before the point, as its text node and index.</summary>
        internal bool PrevChar(DomPoint p, out HtmlDomNode node, out int index)
        {
            List<HtmlDomNode> texts = TextNodes();
            for (int i = texts.Count - 1; i >= 0; i--)
            {
                HtmlDomNode t = texts[i];
                if (new DomPoint(t, 0).CompareTo(p) >= 0)
                    continue;
                index = t == p.Node ? p.Offset - 1 : t.Value.Length - 1;
                if (index >= 0)
                {
                    node = t;
                    return true;
                }
            }
            node = null;
            index = 0;
            return false;
        }

        /// <summary>The characters between two points.</summary>
        internal string Text(DomPoint start, DomPoint end)
        {
            StringBuilder sb = new StringBuilder();
            foreach (HtmlDomNode t in TextNodes())
            {
                int from, to;
                if (Overlap(t, start, end, out from, out to))
                    sb.Append(t.Value, from, to - from);
            }
            return sb.ToString();
        }

        /// <summary>The part of a text node between two points, as character indexes.</summary>
        private static bool Overlap(HtmlDomNode t, DomPoint start, DomPoint end, out int from, out int to)
        {
            from = new DomPoint(t, 0).CompareTo(start) >= 0 ? 0 : (start.Node == t ? start.Offset : t.Value.Length);
            to = new DomPoint(t, t.Value.Length).CompareTo(end) <= 0 ? t.Value.Length : (end.Node == t ? end.Offset : 0);
            return from < to;
        }

        /// <summary>
        /// Removes the characters between the points, and the elements that lie wholly between them;
        /// the start point stays valid and is where the text was.
        /// </summary>
        internal DomPoint Delete(DomPoint start, DomPoint end)
        {
            if (start.CompareTo(end) >= 0)
                return start;
            List<HtmlDomNode> whole = new List<HtmlDomNode>();
            foreach (HtmlDomNode n in Body.Descendants().ToList())
            {
                if (whole.Any(w => w.IsAncestorOf(n)))
                    continue;
                // A comment between the characters stays: it holds markup, not text.
                if (n.NodeType != 8 && DomPoint.Before(n).CompareTo(start) >= 0 && DomPoint.After(n).CompareTo(end) <= 0
                    && n != start.Node && n != end.Node && !n.IsAncestorOf(start.Node) && !n.IsAncestorOf(end.Node))
                    whole.Add(n);
            }
            foreach (HtmlDomNode t in TextNodes())
            {
                int from, to;
                if (!whole.Contains(t) && Overlap(t, start, end, out from, out to))
                    t.Value = t.Value.Remove(from, to - from);
            }
            foreach (HtmlDomNode n in whole)
                n.Remove();
            Changed();
            return start;
        }

        /// <summary>Inserts text at the point and gives the point after it.</summary>
        internal DomPoint InsertText(DomPoint p, string text)
        {
            HtmlDomNode t = p.Node;
            int offset = p.Offset;
            if (!t.IsText)
            {
                if (offset > 0 && t.Children[offset - 1].IsText)
                {
                    t = t.Children[offset - 1];
                    offset = t.Value.Length;
                }
                else if (offset < t.Children.Count && t.Children[offset].IsText)
                {
                    t = t.Children[offset];
                    offset = 0;
                }
                else
                {
                    HtmlDomNode node = new HtmlDomNode(this, 3, "#text", "");
                    p.Node.InsertChildren(offset, new[] { node });
                    t = node;
                    offset = 0;
                }
            }
            t.Value = t.Value.Insert(offset, text);
            Changed();
            return new DomPoint(t, offset + text.Length);
        }

        /// <summary>Inserts nodes at the point, splitting a text node there, and gives the point after them.</summary>
        internal DomPoint InsertNodes(DomPoint p, List<HtmlDomNode> nodes)
        {
            HtmlDomNode parent = p.Node;
            int index = p.Offset;
            if (parent.IsText)
            {
                HtmlDomNode t = parent;
                HtmlDomNode rest = new HtmlDomNode(this, 3, "#text", t.Value.Substring(p.Offset));
                t.Value = t.Value.Substring(0, p.Offset);
                parent = t.Parent;
                index = t.Index + 1;
                parent.InsertChildren(index, new[] { rest });
            }
            parent.InsertChildren(index, nodes);
            return new DomPoint(parent, index + nodes.Count);
        }

        internal HtmlDomNode ElementAt(DomPoint p)
        {
            HtmlDomNode n = p.Node;
            while (n != null && !n.IsElement)
                n = n.Parent;
            return n;
        }

        internal void SetSelection(HtmlTextRange range)
        {
            ControlElement = null;
            Selection = range;
            Changed();
            if (Editor != null)
                Editor.RaiseDocumentEvent("selectionchange", null);
        }

        internal HtmlDomNode GetElementByID(string id)
        {
            return Root.Descendants().FirstOrDefault(n => n.IsElement && n.GetAttr("id") == id);
        }

        #region IHTMLDocument2, IHTMLDocument3

        public IHTMLSelectionObject GetSelection()
        {
            return new HtmlSelection(this);
        }

        public IHTMLElement GetBody()
        {
            return Body;
        }

        public object GetStyleSheets()
        {
            return new HtmlStyleSheets(this);
        }

        public IHTMLElement getElementById(string id)
        {
            return GetElementByID(id);
        }

        #endregion

        #region Markup and display services

        public void CreateMarkupPointer(out IMarkupPointer ppPointer)
        {
            ppPointer = new HtmlMarkupPointer(this);
        }

        void mshtml.IMarkupServices2.CreateMarkupPointer(out mshtml.IMarkupPointer ppPointer)
        {
            ppPointer = new HtmlMarkupPointer(this);
        }

        public void MovePointersToRange(IHTMLTxtRange pIRange, IMarkupPointer pPointerStart, IMarkupPointer pPointerFinish)
        {
            HtmlTextRange range = (HtmlTextRange)pIRange;
            ((HtmlMarkupPointer)pPointerStart).Point = range.Start;
            ((HtmlMarkupPointer)pPointerFinish).Point = range.End;
        }

        void mshtml.IMarkupServices2.MovePointersToRange(mshtml.IHTMLTxtRange pIRange, mshtml.IMarkupPointer pPointerStart, mshtml.IMarkupPointer pPointerFinish)
        {
            MovePointersToRange((IHTMLTxtRange)pIRange, (IMarkupPointer)pPointerStart, (IMarkupPointer)pPointerFinish);
        }

        public void MoveRangeToPointers(mshtml.IMarkupPointer pPointerStart, mshtml.IMarkupPointer pPointerFinish, mshtml.IHTMLTxtRange pIRange)
        {
            HtmlTextRange range = (HtmlTextRange)pIRange;
            range.Start = ((HtmlMarkupPointer)pPointerStart).Point;
            range.End = ((HtmlMarkupPointer)pPointerFinish).Point;
        }

        public void GetCaret(out mshtml.IHTMLCaret ppCaret)
        {
            ppCaret = new HtmlCaret(this);
        }

        public void CreateDisplayPointer(out mshtml.IDisplayPointer ppDispPointer)
        {
            ppDispPointer = new HtmlDisplayPointer(this);
        }

        public mshtml.IHTMLWindow2 parentWindow
        {
            get { return this; }
        }

        public void scrollBy(int x, int y)
        {
            if (Editor != null)
                Editor.ScrollBy(y);
        }

        #endregion
    }
}
