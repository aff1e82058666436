/*
 * Stand-in for the MSHTML type library (Internet Explorer's document model, which this machine
 * lacks): where a pointer goes next to an element.
 */
namespace mshtml
{
    public enum _ELEMENT_ADJACENCY
    {
        ELEM_ADJ_AfterBegin = 1
    }
}
