/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): a range of the document's text, moved in characters.
 */
namespace onlyconnect
{
    public interface IHTMLTxtRange
    {
        string text { get; set; }
        string htmlText { get; }
        IHTMLElement parentElement();
        IHTMLTxtRange duplicate();
        void collapse(bool start);
        void moveToElementText(IHTMLElement element);
        int move(string unit, int count);
        int moveStart(string unit, int count);
        int moveEnd(string unit, int count);
        void setEndPoint(string how, IHTMLTxtRange sourceRange);
        int compareEndPoints(string how, IHTMLTxtRange sourceRange);
        void select();
        void pasteHTML(string html);
        void scrollIntoView(bool start);
    }
}
