/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): a document event.
 */
using System;

namespace onlyconnect
{
    public class HtmlEventArgs : EventArgs
    {
        public HtmlEventArgs(IHTMLEventObj e)
        {
            Event = e;
        }

        public IHTMLEventObj Event { get; private set; }
    }
}
