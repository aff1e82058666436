/*
 * Stand-in for the MSHTML type library (Internet Explorer's document model, which this machine
 * lacks): the direction the caret faces.
 */
namespace mshtml
{
    public enum _CARET_DIRECTION
    {
        CARET_DIRECTION_SAME = 1
    }
}
