/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the target of a link clicked; Cancel keeps the document.
 */
using System;

namespace onlyconnect
{
    public class BeforeNavigateEventArgs : EventArgs
    {
        public BeforeNavigateEventArgs(string target)
        {
            Target = target;
        }

        public string Target { get; private set; }

        public bool Cancel { get; set; }
    }
}
