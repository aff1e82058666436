/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): markup pointers over the document.
 */
namespace onlyconnect
{
    public interface IMarkupServices2
    {
        void CreateMarkupPointer(out IMarkupPointer ppPointer);
        void MovePointersToRange(IHTMLTxtRange pIRange, IMarkupPointer pPointerStart, IMarkupPointer pPointerFinish);
    }
}
