/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the document's body.
 */
namespace onlyconnect
{
    public interface IHTMLBodyElement
    {
        IHTMLTxtRange createTextRange();
    }
}
