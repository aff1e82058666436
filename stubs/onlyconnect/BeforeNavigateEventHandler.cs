/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): handler of a link about to be followed.
 */
namespace onlyconnect
{
    public delegate void BeforeNavigateEventHandler(object s, BeforeNavigateEventArgs e);
}
