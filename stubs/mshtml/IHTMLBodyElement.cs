/*
 * Stand-in for the MSHTML type library (Internet Explorer's document model, which this machine
 * lacks): the document's body.
 */
namespace mshtml
{
    public interface IHTMLBodyElement
    {
        IHTMLTxtRange createTextRange();
    }
}
