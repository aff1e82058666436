/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): a style sheet of the document.
 */
namespace onlyconnect
{
    public interface IHTMLStyleSheet
    {
        void SetCssText(string cssText);
    }
}
