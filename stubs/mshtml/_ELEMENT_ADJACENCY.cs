/*
 * Stand-in for the MSHTML type library (Internet Explorer's document model, which this machine
 * lacks): where a pointer goes next to an element.
 */
namespace mshtml
{
    public enum _ELEMENT_ADJACENCY
    {
        ELEM_ADJ_BeforeBegin = 0,
        ELEM_ADJ_AfterBegin = 1,
        ELEM_ADJ_BeforeEnd = 2,
        ELEM_ADJ_AfterEnd = 3
    }
}
