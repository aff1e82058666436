/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): handler of a key pressed in the document.
 */
namespace onlyconnect
{
    public delegate void HtmlKeyPressHandler(object sender, HtmlKeyPressEventArgs e);
}
