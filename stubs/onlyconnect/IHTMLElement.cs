/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): an element of the document.
 */
namespace onlyconnect
{
    public interface IHTMLElement
    {
        object document { get; }
        IHTMLElement parentElement { get; }
        string id { get; set; }
        string className { get; set; }
        string tagName { get; }
        string innerHTML { get; set; }
        string innerText { get; set; }
        void insertAdjacentHTML(string where, string html);
        object getAttribute(string strAttributeName, int lFlags);
    }
}
