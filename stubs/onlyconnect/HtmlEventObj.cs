/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): one key, mouse or document event.
 */
namespace onlyconnect
{
    internal class HtmlEventObj : IHTMLEventObj
    {
        internal HtmlEventObj(string eventType, IHTMLElement srcElement)
        {
            EventType = eventType;
            SrcElement = srcElement;
        }

        public string EventType { get; private set; }
        public int keyCode { get; internal set; }
        public IHTMLElement SrcElement { get; private set; }
        public bool CtrlKey { get; internal set; }
        public bool ShiftKey { get; internal set; }
        public bool AltKey { get; internal set; }
        public int Button { get; internal set; }
        public int ClientX { get; internal set; }
        public int ClientY { get; internal set; }
    }
}
