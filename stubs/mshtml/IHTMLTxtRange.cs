/*
 * Stand-in for the MSHTML type library (Internet Explorer's document model, which this machine
 * lacks): a range of the document's text.
 */
namespace mshtml
{
    public interface IHTMLTxtRange
    {
        void moveToElementText(IHTMLElement element);
        void collapse(bool start);
        void scrollIntoView(bool start);
    }
}
