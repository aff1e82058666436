/*
 * Stand-in for the MSHTML type library (Internet Explorer's document model, which this machine
 * lacks): an element, as the program casts to it.
 */
namespace mshtml
{
    public interface IHTMLElement
    {
    }
}
