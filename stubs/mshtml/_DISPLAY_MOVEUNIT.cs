/*
 * Stand-in for the MSHTML type library (Internet Explorer's document model, which this machine
 * lacks): how a display pointer moves.
 */
namespace mshtml
{
    public enum _DISPLAY_MOVEUNIT
    {
        DISPLAY_MOVEUNIT_PreviousLine = 0
    }
}
