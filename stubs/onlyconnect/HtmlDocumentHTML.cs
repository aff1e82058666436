/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the editor's helper over its document.
 */
namespace onlyconnect
{
    public class HtmlDocumentHTML
    {
        private readonly HtmlDomDocument document;

        internal HtmlDocumentHTML(HtmlDomDocument document)
        {
            this.document = document;
        }

        /// <summary>The element with the id, or null.</summary>
        public IHTMLElement GetElementByID(string id)
        {
            return document == null ? null : document.GetElementByID(id);
        }
    }
}
