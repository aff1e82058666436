/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the caret, which is the collapsed selection.
 */
namespace onlyconnect
{
    internal class HtmlCaret : mshtml.IHTMLCaret
    {
        private readonly HtmlDomDocument document;

        internal HtmlCaret(HtmlDomDocument document)
        {
            this.document = document;
        }

        public void MoveCaretToPointer(mshtml.IDisplayPointer pDispPointer, int fScrollIntoView, mshtml._CARET_DIRECTION eDir)
        {
            HtmlTextRange range = new HtmlTextRange(document);
            range.Start = range.End = ((HtmlDisplayPointer)pDispPointer).Point;
            range.select();
            if (fScrollIntoView != 0)
                range.scrollIntoView(true);
        }
    }
}
