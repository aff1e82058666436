/*
 * Stand-in for the MSHTML type library (Internet Explorer's document model, which this machine
 * lacks): the document's style sheets.
 */
namespace mshtml
{
    public interface IHTMLStyleSheetsCollection
    {
        object item(ref object pvarIndex);
    }
}
