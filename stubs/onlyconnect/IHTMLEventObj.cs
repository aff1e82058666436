/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): a key, mouse or document event.
 */
namespace onlyconnect
{
    public interface IHTMLEventObj
    {
        string EventType { get; }
        int keyCode { get; }
        IHTMLElement SrcElement { get; }
        bool CtrlKey { get; }
        bool ShiftKey { get; }
        bool AltKey { get; }
        int Button { get; }
        int ClientX { get; }
        int ClientY { get; }
    }
}
