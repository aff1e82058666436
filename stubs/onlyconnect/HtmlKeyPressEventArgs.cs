/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): a key pressed in the document.
 */
using System;

namespace onlyconnect
{
    public class HtmlKeyPressEventArgs : EventArgs
    {
        public HtmlKeyPressEventArgs(IHTMLEventObj e)
        {
            HtmlEventObject = e;
        }

        public IHTMLEventObj HtmlEventObject { get; private set; }
    }
}
