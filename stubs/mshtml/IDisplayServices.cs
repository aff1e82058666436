/*
 * Stand-in for the MSHTML type library (Internet Explorer's document model, which this machine
 * lacks): the caret and display pointers.
 */
namespace mshtml
{
    public interface IDisplayServices
    {
        void GetCaret(out IHTMLCaret ppCaret);
        void CreateDisplayPointer(out IDisplayPointer ppDispPointer);
    }
}
