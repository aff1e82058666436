/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): a position on the displayed lines. Moving to the previous line
 * from the first one throws COMException, as the engine does.
 */
using System.Runtime.InteropServices;

namespace onlyconnect
{
    internal class HtmlDisplayPointer : mshtml.IDisplayPointer
    {
        private readonly HtmlDomDocument document;
        internal DomPoint Point;

        internal HtmlDisplayPointer(HtmlDomDocument document)
        {
            this.document = document;
            Point = new DomPoint(document.Body, 0);
        }

        public void MoveToMarkupPointer(mshtml.IMarkupPointer pPointer, mshtml.IDisplayPointer pDispLineContext)
        {
            Point = ((HtmlMarkupPointer)pPointer).Point;
        }

        public void MoveUnit(mshtml._DISPLAY_MOVEUNIT eMoveUnit, int lXPos)
        {
            DomPoint previous;
            if (document.Editor == null || !document.Editor.PreviousLineStart(Point, out previous))
                throw new COMException("No line above", unchecked((int)0x80004005));
            Point = previous;
        }

        public void PositionMarkupPointer(mshtml.IMarkupPointer pMarkupPointer)
        {
            ((HtmlMarkupPointer)pMarkupPointer).Point = Point;
        }
    }
}
