/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the document's new ready state, "complete" once loaded.
 */
using System;

namespace onlyconnect
{
    public class ReadyStateChangedEventArgs : EventArgs
    {
        public ReadyStateChangedEventArgs(string readyState)
        {
            ReadyState = readyState;
        }

        public string ReadyState { get; private set; }
    }
}
