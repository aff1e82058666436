/*
 * Stand-in for the MSHTML type library (Internet Explorer's document model, which this machine
 * lacks): where a range is on the screen.
 */
namespace mshtml
{
    public interface IHTMLTextRangeMetrics
    {
        int offsetTop { get; }
        int offsetLeft { get; }
        int boundingWidth { get; }
        int boundingHeight { get; }
    }
}
