/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the child nodes of a node.
 */
namespace onlyconnect
{
    public interface IHTMLDOMChildrenCollection
    {
        int length { get; }
        object item(int index);
    }
}
