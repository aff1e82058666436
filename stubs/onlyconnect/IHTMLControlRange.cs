/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): a selection of whole elements, such as a picture.
 */
namespace onlyconnect
{
    public interface IHTMLControlRange
    {
        IHTMLElement Item(int index);
    }
}
