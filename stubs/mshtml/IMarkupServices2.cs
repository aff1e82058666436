/*
 * Stand-in for the MSHTML type library (Internet Explorer's document model, which this machine
 * lacks): markup pointers over the document.
 */
namespace mshtml
{
    public interface IMarkupServices2
    {
        void CreateMarkupPointer(out IMarkupPointer ppPointer);
        void MovePointersToRange(IHTMLTxtRange pIRange, IMarkupPointer pPointerStart, IMarkupPointer pPointerFinish);
        void MoveRangeToPointers(IMarkupPointer pPointerStart, IMarkupPointer pPointerFinish, IHTMLTxtRange pIRange);
    }
}
