/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the document's first style element; setting its CSS text
 * replaces what it holds, and makes one in the head when there is none.
 */
using System.Linq;

namespace onlyconnect
{
    internal class HtmlStyleSheet : IHTMLStyleSheet
    {
        private readonly HtmlDomDocument document;

        internal HtmlStyleSheet(HtmlDomDocument document)
        {
            this.document = document;
        }

        public void SetCssText(string cssText)
        {
            HtmlDomNode style = document.Root.Descendants().FirstOrDefault(n => n.IsElement && n.LowerName == "style");
            if (style == null)
            {
                HtmlDomNode head = document.Root.Descendants().FirstOrDefault(n => n.IsElement && n.LowerName == "head")
                    ?? document.Body.Parent;
                style = new HtmlDomNode(document, 1, "style", null);
                style.Attributes.Add(new System.Collections.Generic.KeyValuePair<string, string>("type", "text/css"));
                head.InsertChildren(0, new[] { style });
            }
            style.ReplaceChildren(new[] { new HtmlDomNode(document, 3, "#text", cssText) });
        }
    }
}
