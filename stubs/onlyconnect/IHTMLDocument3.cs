/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the document's lookup by id.
 */
namespace onlyconnect
{
    public interface IHTMLDocument3
    {
        IHTMLElement getElementById(string id);
    }
}
