/*
 * Stand-in for the MSHTML type library (Internet Explorer's document model, which this machine
 * lacks): the document and its window.
 */
namespace mshtml
{
    public interface IHTMLDocument2
    {
        IHTMLWindow2 parentWindow { get; }
    }
}
