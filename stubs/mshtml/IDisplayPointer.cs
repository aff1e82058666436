/*
 * Stand-in for the MSHTML type library (Internet Explorer's document model, which this machine
 * lacks): a position on the displayed lines; moving above the first line
 * throws COMException.
 */
namespace mshtml
{
    public interface IDisplayPointer
    {
        void MoveToMarkupPointer(IMarkupPointer pPointer, IDisplayPointer pDispLineContext);
        void MoveUnit(_DISPLAY_MOVEUNIT eMoveUnit, int lXPos);
        void PositionMarkupPointer(IMarkupPointer pMarkupPointer);
    }
}
