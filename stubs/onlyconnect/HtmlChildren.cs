/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the child nodes of a node.
 */
using System.Collections.Generic;

namespace onlyconnect
{
    internal class HtmlChildren : IHTMLDOMChildrenCollection
    {
        private readonly List<HtmlDomNode> nodes;

        internal HtmlChildren(List<HtmlDomNode> nodes)
        {
            this.nodes = nodes;
        }

        public int length
        {
            get { return nodes.Count; }
        }

        public object item(int index)
        {
            return nodes[index];
        }
    }
}
