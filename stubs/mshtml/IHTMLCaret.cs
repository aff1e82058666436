/*
 * Stand-in for the MSHTML type library (Internet Explorer's document model, which this machine
 * lacks): the caret.
 */
namespace mshtml
{
    public interface IHTMLCaret
    {
        void MoveCaretToPointer(IDisplayPointer pDispPointer, int fScrollIntoView, _CARET_DIRECTION eDir);
    }
}
