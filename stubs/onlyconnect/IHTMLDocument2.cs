/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the document the editor holds.
 */
namespace onlyconnect
{
    public interface IHTMLDocument2
    {
        IHTMLSelectionObject GetSelection();
        IHTMLElement GetBody();
        object GetStyleSheets();
    }
}
