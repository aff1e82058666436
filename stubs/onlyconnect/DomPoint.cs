/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): a position in the document between two nodes of an
 * element, or between two characters of a text node.
 */
using System.Collections.Generic;

namespace onlyconnect
{
    internal struct DomPoint
    {
        internal readonly HtmlDomNode Node;
        internal readonly int Offset;

        internal DomPoint(HtmlDomNode node, int offset)
        {
            Node = node;
            Offset = offset;
        }

        internal static DomPoint Before(HtmlDomNode node)
        {
            return new DomPoint(node.Parent, node.Index);
        }

        internal static DomPoint After(HtmlDomNode node)
        {
            return new DomPoint(node.Parent, node.Index + 1);
        }

        /// <summary>-1, 0 or 1 as this point comes before, at or after the other in the document.</summary>
        internal int CompareTo(DomPoint other)
        {
            List<int> a = Path(), b = other.Path();
            for (int i = 0; i < a.Count && i < b.Count; i++)
                if (a[i] != b[i])
                    return a[i] < b[i] ? -1 : 1;
            return a.Count == b.Count ? 0 : (a.Count < b.Count ? -1 : 1);
        }

        private List<int> Path()
        {
            List<int> path = new List<int> { Offset };
            for (HtmlDomNode n = Node; n.Parent != null; n = n.Parent)
                path.Insert(0, n.Index);
            return path;
        }
    }
}
