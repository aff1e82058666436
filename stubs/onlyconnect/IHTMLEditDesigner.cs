/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): a party that sees each event before and after the editor
 * handles it; returning S_OK (0) from PreHandleEvent or TranslateAccelerator consumes it.
 */
namespace onlyconnect
{
    public interface IHTMLEditDesigner
    {
        int PreHandleEvent(int inEvtDispId, IHTMLEventObj pIEventObj);
        int PostHandleEvent(int inEvtDispId, IHTMLEventObj pIEventObj);
        int TranslateAccelerator(int inEvtDispId, IHTMLEventObj pIEventObj);
        int PostEditorEventNotify(int inEvtDispId, IHTMLEventObj pIEventObj);
    }
}
