/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): a node of the document: element (1), text (3) or comment (8).
 */
namespace onlyconnect
{
    public interface IHTMLDOMNode
    {
        int nodeType { get; }
        object nodeValue { get; set; }
        string nodeName { get; }
        IHTMLDOMNode parentNode { get; }
        IHTMLDOMChildrenCollection childNodes { get; }
        IHTMLDOMNode lastChild { get; }
        IHTMLDOMNode nextSibling { get; }
        IHTMLDOMNode previousSibling { get; }
    }
}
