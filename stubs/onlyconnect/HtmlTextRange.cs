/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): a range of the document between two points, moved in
 * characters of the visible text. Moves return how far they went, stopping at the ends of the
 * document; an empty range's text is null; setting the text or pasting HTML replaces the range
 * and leaves it collapsed after the new content.
 */
using System;
using System.Linq;
using System.Text;

namespace onlyconnect
{
    internal class HtmlTextRange : IHTMLTxtRange, mshtml.IHTMLTxtRange, mshtml.IHTMLTextRangeMetrics
    {
        private readonly HtmlDomDocument document;
        internal DomPoint Start;
        internal DomPoint End;

        internal HtmlTextRange(HtmlDomDocument document)
        {
            this.document = document;
            Start = End = new DomPoint(document.Body, 0);
        }

        internal bool IsEmpty
        {
            get { return Start.CompareTo(End) >= 0; }
        }

        public string text
        {
            get
            {
                string s = document.Text(Start, End);
                return s.Length == 0 ? null : s;
            }
            set
            {
                // The selection shown, when inside the text replaced, goes after the new text.
                HtmlTextRange shown = document.Selection;
                bool within = shown != null && shown != this && shown.Start.CompareTo(Start) >= 0 && shown.End.CompareTo(End) <= 0;
                Start = End = document.InsertText(document.Delete(Start, End), value ?? "");
                if (within)
                    shown.Start = shown.End = End;
            }
        }

        public string htmlText
        {
            get
            {
                HtmlDomNode common = Start.Node;
                while (!common.IsAncestorOf(End.Node))
                    common = common.Parent;
                StringBuilder sb = new StringBuilder();
                if (common.IsText)
                    sb.Append(HtmlDomNode.Escape(document.Text(Start, End), false));
                else
                    foreach (HtmlDomNode child in common.Children)
                        WriteOverlap(child, sb);
                return sb.ToString();
            }
        }

        /// <summary>Writes the part of the node that lies in the range, with the tags of elements it enters.</summary>
        private void WriteOverlap(HtmlDomNode node, StringBuilder sb)
        {
            if (DomPoint.After(node).CompareTo(Start) <= 0 || DomPoint.Before(node).CompareTo(End) >= 0)
                return;
            if (node.IsText)
            {
                int from = node == Start.Node ? Start.Offset : 0;
                int to = node == End.Node ? End.Offset : node.Value.Length;
                sb.Append(HtmlDomNode.Escape(node.Value.Substring(from, to - from), false));
            }
            else if (node.IsElement)
            {
                node.WriteStartTag(sb);
                foreach (HtmlDomNode child in node.Children)
                    WriteOverlap(child, sb);
                sb.Append("</").Append(node.Name).Append('>');
            }
            else
                node.Write(sb);
        }

        /// <summary>The element that holds the whole range.</summary>
        public IHTMLElement parentElement()
        {
            HtmlDomNode common = Start.Node;
            while (!common.IsAncestorOf(End.Node))
                common = common.Parent;
            return document.ElementAt(new DomPoint(common, 0)) ?? document.Body;
        }

        public IHTMLTxtRange duplicate()
        {
            HtmlTextRange copy = new HtmlTextRange(document);
            copy.Start = Start;
            copy.End = End;
            return copy;
        }

        public void collapse(bool start)
        {
            if (start)
                End = Start;
            else
                Start = End;
        }

        public void moveToElementText(IHTMLElement element)
        {
            HtmlDomNode node = (HtmlDomNode)element;
            Start = new DomPoint(node, 0);
            End = new DomPoint(node, node.Children.Count);
        }

        void mshtml.IHTMLTxtRange.moveToElementText(mshtml.IHTMLElement element)
        {
            moveToElementText((IHTMLElement)element);
        }

        public int move(string unit, int count)
        {
            collapse(true);
            int moved = Move(ref Start, count);
            End = Start;
            return moved;
        }

        public int moveStart(string unit, int count)
        {
            int moved = Move(ref Start, count);
            if (Start.CompareTo(End) > 0)
                End = Start;
            return moved;
        }

        public int moveEnd(string unit, int count)
        {
            int moved = Move(ref End, count);
            if (End.CompareTo(Start) < 0)
                Start = End;
            return moved;
        }

        /// <summary>Moves the point over count characters, forward or back, and gives the signed distance moved.</summary>
        private int Move(ref DomPoint p, int count)
        {
            int moved = 0;
            HtmlDomNode node;
            int index;
            while (moved < count && document.NextChar(p, out node, out index))
            {
                p = new DomPoint(node, index + 1);
                moved++;
            }
            if (moved < count && document.Body != null)
            {
                // Past the last character is the end of the innermost element that ends the document.
                HtmlDomNode last = document.Body.Descendants().LastOrDefault(n => n.IsElement && !new[] { "br", "img", "hr" }.Contains(n.LowerName));
                if (last != null && new DomPoint(last, last.Children.Count).CompareTo(p) > 0)
                    p = new DomPoint(last, last.Children.Count);
            }
            while (moved > count && document.PrevChar(p, out node, out index))
            {
                p = new DomPoint(node, index);
                moved--;
            }
            return moved;
        }

        /// <summary>how is StartToStart, StartToEnd, EndToStart or EndToEnd: this range's end, then the other's.</summary>
        public void setEndPoint(string how, IHTMLTxtRange sourceRange)
        {
            HtmlTextRange other = (HtmlTextRange)sourceRange;
            DomPoint p = how.EndsWith("ToStart", StringComparison.OrdinalIgnoreCase) ? other.Start : other.End;
            if (how.StartsWith("Start", StringComparison.OrdinalIgnoreCase))
            {
                Start = p;
                if (Start.CompareTo(End) > 0)
                    End = Start;
            }
            else
            {
                End = p;
                if (End.CompareTo(Start) < 0)
                    Start = End;
            }
        }

        public int compareEndPoints(string how, IHTMLTxtRange sourceRange)
        {
            HtmlTextRange other = (HtmlTextRange)sourceRange;
            DomPoint mine = how.StartsWith("Start", StringComparison.OrdinalIgnoreCase) ? Start : End;
            DomPoint theirs = how.EndsWith("ToStart", StringComparison.OrdinalIgnoreCase) ? other.Start : other.End;
            return mine.CompareTo(theirs);
        }

        public void select()
        {
            document.SetSelection((HtmlTextRange)duplicate());
        }

        public void pasteHTML(string html)
        {
            Start = End = document.InsertNodes(document.Delete(Start, End), HtmlParser.Parse(document, html));
        }

        public void scrollIntoView(bool start)
        {
            if (document.Editor != null)
                document.Editor.ScrollIntoView(start ? Start : End, start);
        }

        void mshtml.IHTMLTxtRange.collapse(bool start)
        {
            collapse(start);
        }

        public int offsetTop
        {
            get { return Metrics().Top; }
        }

        public int offsetLeft
        {
            get { return Metrics().Left; }
        }

        public int boundingWidth
        {
            get { return Metrics().Width; }
        }

        public int boundingHeight
        {
            get { return Metrics().Height; }
        }

        /// <summary>Where the range is shown, relative to the editor's visible area.</summary>
        private System.Drawing.Rectangle Metrics()
        {
            return document.Editor != null ? document.Editor.Bounds(Start, End) : System.Drawing.Rectangle.Empty;
        }
    }
}
