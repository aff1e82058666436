/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): a position in the markup. Moving right over an element's start
 * tag enters its scope and over its end tag exits it; moving left is the mirror image. An element
 * without content (an img) and a comment are passed as no scope, text as text, and the ends of
 * the document give none.
 */
using System.Linq;

namespace onlyconnect
{
    internal class HtmlMarkupPointer : IMarkupPointer, mshtml.IMarkupPointer
    {
        private readonly HtmlDomDocument document;
        internal DomPoint Point;

        internal HtmlMarkupPointer(HtmlDomDocument document)
        {
            this.document = document;
            Point = new DomPoint(document.Body, 0);
        }

        public int Right(bool fMove, out MARKUP_CONTEXT_TYPE pContext, out IHTMLElement ppElemCurrent, ref int pcch, out string pchText)
        {
            DomPoint p = Point;
            pchText = null;
            ppElemCurrent = null;
            if (p.Node.IsText && p.Offset >= p.Node.Value.Length)
                p = DomPoint.After(p.Node);
            if (!p.Node.IsText && p.Offset < p.Node.Children.Count && p.Node.Children[p.Offset].IsText)
                p = new DomPoint(p.Node.Children[p.Offset], 0);
            HtmlDomNode node = p.Node;
            if (node.IsText)
            {
                int count = pcch < 0 ? node.Value.Length - p.Offset : System.Math.Min(pcch, node.Value.Length - p.Offset);
                pchText = node.Value.Substring(p.Offset, count);
                pcch = count;
                pContext = MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_Text;
                p = p.Offset + count == node.Value.Length ? DomPoint.After(node) : new DomPoint(node, p.Offset + count);
            }
            else if (p.Offset < node.Children.Count)
            {
                HtmlDomNode next = node.Children[p.Offset];
                ppElemCurrent = next;
                pContext = Scoped(next) ? MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_EnterScope : MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_NoScope;
                p = Scoped(next) ? new DomPoint(next, 0) : DomPoint.After(next);
            }
            else if (node.Parent != null && node.IsElement)
            {
                ppElemCurrent = node;
                pContext = MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_ExitScope;
                p = DomPoint.After(node);
            }
            else
                pContext = MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_None;
            if (fMove)
                Point = p;
            return (int)HRESULT.S_OK;
        }

        public int Left(bool fMove, out MARKUP_CONTEXT_TYPE pContext, out IHTMLElement ppElemCurrent, ref int pcch, out string pchText)
        {
            DomPoint p = Point;
            pchText = null;
            ppElemCurrent = null;
            if (p.Node.IsText && p.Offset <= 0)
                p = DomPoint.Before(p.Node);
            if (!p.Node.IsText && p.Offset > 0 && p.Node.Children[p.Offset - 1].IsText)
                p = new DomPoint(p.Node.Children[p.Offset - 1], p.Node.Children[p.Offset - 1].Value.Length);
            HtmlDomNode node = p.Node;
            if (node.IsText)
            {
                int count = pcch < 0 ? p.Offset : System.Math.Min(pcch, p.Offset);
                pchText = node.Value.Substring(p.Offset - count, count);
                pcch = count;
                pContext = MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_Text;
                p = p.Offset == count ? DomPoint.Before(node) : new DomPoint(node, p.Offset - count);
            }
            else if (p.Offset > 0)
            {
                HtmlDomNode previous = node.Children[p.Offset - 1];
                ppElemCurrent = previous;
                pContext = Scoped(previous) ? MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_EnterScope : MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_NoScope;
                p = Scoped(previous) ? new DomPoint(previous, previous.Children.Count) : DomPoint.Before(previous);
            }
            else if (node.Parent != null && node.IsElement)
            {
                ppElemCurrent = node;
                pContext = MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_ExitScope;
                p = DomPoint.Before(node);
            }
            else
                pContext = MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_None;
            if (fMove)
                Point = p;
            return (int)HRESULT.S_OK;
        }

        /// <summary>An element with a scope to enter: not a comment, nor an empty element such as img.</summary>
        private static bool Scoped(HtmlDomNode node)
        {
            return node.IsElement && (node.Children.Count > 0 || !HtmlDomNode.VoidElements.Contains(node.LowerName));
        }

        /// <summary>eAdj: 0 before the start tag, 1 after it, 2 before the end tag, 3 after it.</summary>
        public void MoveAdjacentToElement(IHTMLElement pElement, int eAdj)
        {
            HtmlDomNode element = (HtmlDomNode)pElement;
            // 0: before the element's start tag; 1: after it.
            Point = eAdj == 0 ? DomPoint.Before(element) : new DomPoint(element, 0);
        }

        void mshtml.IMarkupPointer.MoveAdjacentToElement(mshtml.IHTMLElement pElement, mshtml._ELEMENT_ADJACENCY eAdj)
        {
            MoveAdjacentToElement((IHTMLElement)pElement, (int)eAdj);
        }
    }
}
