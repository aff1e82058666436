/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): the document's selection, a text range or, when a
 * picture was clicked, that element.
 */
namespace onlyconnect
{
    internal class HtmlSelection : IHTMLSelectionObject
    {
        private readonly HtmlDomDocument document;

        internal HtmlSelection(HtmlDomDocument document)
        {
            this.document = document;
        }

        public object createRange()
        {
            if (document.ControlElement != null)
                return new HtmlControlRange(document.ControlElement);
            return document.Selection.duplicate();
        }

        public string SelectionType
        {
            get { return document.ControlElement != null ? "Control" : (document.Selection.IsEmpty ? "None" : "Text"); }
        }
    }
}
