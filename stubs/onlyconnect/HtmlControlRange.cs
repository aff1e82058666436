/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): a selected element, such as a picture.
 */
namespace onlyconnect
{
    internal class HtmlControlRange : IHTMLControlRange
    {
        private readonly HtmlDomNode element;

        internal HtmlControlRange(HtmlDomNode element)
        {
            this.element = element;
        }

        public IHTMLElement Item(int index)
        {
            return element;
        }
    }
}
