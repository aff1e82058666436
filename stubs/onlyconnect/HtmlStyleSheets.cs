/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the document's style sheets; item 0 is its first style element.
 */
namespace onlyconnect
{
    internal class HtmlStyleSheets : mshtml.IHTMLStyleSheetsCollection
    {
        private readonly HtmlDomDocument document;

        internal HtmlStyleSheets(HtmlDomDocument document)
        {
            this.document = document;
        }

        public object item(ref object pvarIndex)
        {
            return new HtmlStyleSheet(document);
        }
    }
}
