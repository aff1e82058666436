/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): handler of the document's ready state.
 */
namespace onlyconnect
{
    public delegate void ReadyStateChangedHandler(object sender, ReadyStateChangedEventArgs e);
}
