/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): a position in the markup that steps over tags and text.
 * Left and Right return an HRESULT.
 */
namespace onlyconnect
{
    public interface IMarkupPointer
    {
        int Left(bool fMove, out MARKUP_CONTEXT_TYPE pContext, out IHTMLElement ppElemCurrent, ref int pcch, out string pchText);
        int Right(bool fMove, out MARKUP_CONTEXT_TYPE pContext, out IHTMLElement ppElemCurrent, ref int pcch, out string pchText);
        void MoveAdjacentToElement(IHTMLElement pElement, int eAdj);
    }
}
