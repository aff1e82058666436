/*
 * Stand-in for the MSHTML type library (Internet Explorer's document model, which this machine
 * lacks): the window showing the document.
 */
namespace mshtml
{
    public interface IHTMLWindow2
    {
        void scrollBy(int x, int y);
    }
}
