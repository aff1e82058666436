/*
 * Stand-in for the MSHTML type library (Internet Explorer's document model, which this machine
 * lacks): a position in the markup.
 */
namespace mshtml
{
    public interface IMarkupPointer
    {
        void MoveAdjacentToElement(IHTMLElement pElement, _ELEMENT_ADJACENCY eAdj);
    }
}
