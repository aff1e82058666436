/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): handler of the editor's document events.
 */
namespace onlyconnect
{
    public delegate void HtmlEventHandler(object s, HtmlEventArgs e);
}
