/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): a position in the markup. Moving right over an element's start
 * tag enters its scope and over its end tag exits it; moving left is the mirror image. An element
 * without content (an img) is passed as no scope, text as text, and the ends of the document give
 * none.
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
            HtmlDomNode node = p.Node;
            pchText = null;
            ppElemCurrent = null;
            if (node.IsText && p.Offset < node.Value.Length)
            {
                int count = pcch < 0 ? node.Value.Length - p.Offset : System.Math.Min(pcch, node.Value.Length - p.Offset);
                pchText = node.Value.Substring(p.Offset, count);
                pcch = count;
                pContext = MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_Text;
                p = new DomPoint(node, p.Offset + count);
            }
            else if (node.IsText)
            {
                p = DomPoint.After(node);
                return Right(fMove, out pContext, out ppElemCurrent, ref pcch, out pchText);
            }
            else if (p.Offset < node.Children.Count)
            {
                HtmlDomNode next = node.Children[p.Offset];
                if (next.IsText)
                {
                    Point = new DomPoint(next, 0);
                    int result = Right(fMove, out pContext, out ppElemCurrent, ref pcch, out pchText);
                    if (!fMove)
                        Point = p;
                    return result;
                }
                ppElemCurrent = next.IsElement ? next : null;
                pContext = next.IsElement && (next.Children.Count > 0 || !HtmlDomNode.VoidElements.Contains(next.LowerName))
                    ? MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_EnterScope : MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_NoScope;
                p = pContext == MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_EnterScope ? new DomPoint(next, 0) : DomPoint.After(next);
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
            HtmlDomNode node = p.Node;
            pchText = null;
            ppElemCurrent = null;
            if (node.IsText && p.Offset > 0)
            {
                int count = pcch < 0 ? p.Offset : System.Math.Min(pcch, p.Offset);
                pchText = node.Value.Substring(p.Offset - count, count);
                pcch = count;
                pContext = MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_Text;
                p = new DomPoint(node, p.Offset - count);
            }
            else if (node.IsText)
            {
                p = DomPoint.Before(node);
                return Left(fMove, out pContext, out ppElemCurrent, ref pcch, out pchText);
            }
            else if (p.Offset > 0)
            {
                HtmlDomNode previous = node.Children[p.Offset - 1];
                if (previous.IsText)
                {
                    Point = new DomPoint(previous, previous.Value.Length);
                    int result = Left(fMove, out pContext, out ppElemCurrent, ref pcch, out pchText);
                    if (!fMove)
                        Point = p;
                    return result;
                }
                ppElemCurrent = previous.IsElement ? previous : null;
                pContext = previous.IsElement && (previous.Children.Count > 0 || !HtmlDomNode.VoidElements.Contains(previous.LowerName))
                    ? MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_EnterScope : MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_NoScope;
                p = pContext == MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_EnterScope ? new DomPoint(previous, previous.Children.Count) : DomPoint.Before(previous);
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

        /// <summary>eAdj: 0 before the start tag, 1 after it, 2 before the end tag, 3 after it.</summary>
        public void MoveAdjacentToElement(IHTMLElement pElement, int eAdj)
        {
            HtmlDomNode element = (HtmlDomNode)pElement;
            switch (eAdj)
            {
                case 0: Point = DomPoint.Before(element); break;
                case 1: Point = new DomPoint(element, 0); break;
                case 2: Point = new DomPoint(element, element.Children.Count); break;
                default: Point = DomPoint.After(element); break;
            }
        }

        void mshtml.IMarkupPointer.MoveAdjacentToElement(mshtml.IHTMLElement pElement, mshtml._ELEMENT_ADJACENCY eAdj)
        {
            MoveAdjacentToElement((IHTMLElement)pElement, (int)eAdj);
        }
    }
}
