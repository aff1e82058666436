/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the document's selection: "None", "Text" or "Control".
 */
namespace onlyconnect
{
    public interface IHTMLSelectionObject
    {
        object createRange();
        string SelectionType { get; }
    }
}
