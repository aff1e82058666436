/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the kinds of node, as IHTMLDOMNode.nodeType gives them.
 */
namespace onlyconnect
{
    public enum HtmlNodeType
    {
        ELEMENT_NODE = 1,
        TEXT_NODE = 3
    }
}
