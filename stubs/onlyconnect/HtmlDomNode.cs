/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): one node of the document, an element, a text or a comment.
 * The node is its own wrapper, so the same node always answers as the same object to every
 * interface the program casts it to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace onlyconnect
{
    internal class HtmlDomNode : IHTMLElement, IHTMLDOMNode, IHTMLBodyElement, mshtml.IHTMLElement, mshtml.IHTMLBodyElement
    {
        /// <summary>Elements written without an end tag.</summary>
        internal static readonly string[] VoidElements = { "br", "img", "hr", "meta", "link", "input", "col" };

        internal readonly HtmlDomDocument Document;
        internal readonly int NodeType;
        /// <summary>The tag name as written for elements; "#text" or "#comment" otherwise.</summary>
        internal readonly string Name;
        /// <summary>The text of a text or comment node, entities decoded.</summary>
        internal string Value;
        internal readonly List<KeyValuePair<string, string>> Attributes = new List<KeyValuePair<string, string>>();
        internal readonly List<HtmlDomNode> Children = new List<HtmlDomNode>();
        internal HtmlDomNode Parent;

        internal HtmlDomNode(HtmlDomDocument document, int nodeType, string name, string value)
        {
            Document = document;
            NodeType = nodeType;
            Name = name;
            Value = value;
        }

        internal string LowerName
        {
            get { return Name.ToLowerInvariant(); }
        }

        internal int Index
        {
            get { return Parent == null ? 0 : Parent.Children.IndexOf(this); }
        }

        internal bool IsElement
        {
            get { return NodeType == 1; }
        }

        internal bool IsText
        {
            get { return NodeType == 3; }
        }

        internal string GetAttr(string name)
        {
            foreach (KeyValuePair<string, string> a in Attributes)
                if (string.Equals(a.Key, name, StringComparison.OrdinalIgnoreCase))
                    return a.Value;
            return null;
        }

        internal void SetAttr(string name, string value)
        {
            for (int i = 0; i < Attributes.Count; i++)
                if (string.Equals(Attributes[i].Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    Attributes[i] = new KeyValuePair<string, string>(Attributes[i].Key, value);
                    Document.Changed();
                    return;
                }
            Attributes.Add(new KeyValuePair<string, string>(name, value));
            Document.Changed();
        }

        internal bool IsAncestorOf(HtmlDomNode node)
        {
            for (HtmlDomNode n = node; n != null; n = n.Parent)
                if (n == this)
                    return true;
            return false;
        }

        /// <summary>The nodes below this one in document order.</summary>
        internal IEnumerable<HtmlDomNode> Descendants()
        {
            foreach (HtmlDomNode child in Children)
            {
                yield return child;
                foreach (HtmlDomNode d in child.Descendants())
                    yield return d;
            }
        }

        internal void InsertChildren(int index, IEnumerable<HtmlDomNode> nodes)
        {
            foreach (HtmlDomNode node in nodes.ToList())
            {
                node.Parent = this;
                Children.Insert(index++, node);
            }
            Document.Changed();
        }

        internal void Remove()
        {
            if (Parent == null)
                return;
            Parent.Children.Remove(this);
            Parent = null;
            Document.Changed();
        }

        internal void Write(StringBuilder sb)
        {
            if (NodeType == 3)
            {
                bool raw = Parent != null && (Parent.LowerName == "style" || Parent.LowerName == "script");
                sb.Append(raw ? Value : Escape(Value, false));
            }
            else if (NodeType == 8)
                sb.Append("<!--").Append(Value).Append("-->");
            else if (Children.Count == 0 && VoidElements.Contains(LowerName))
            {
                WriteStartTag(sb);
                sb.Insert(sb.Length - 1, " /");
            }
            else
            {
                WriteStartTag(sb);
                WriteChildren(sb);
                sb.Append("</").Append(Name).Append('>');
            }
        }

        internal void WriteStartTag(StringBuilder sb)
        {
            sb.Append('<').Append(Name);
            foreach (KeyValuePair<string, string> a in Attributes)
                sb.Append(' ').Append(a.Key).Append("=\"").Append(Escape(a.Value, true)).Append('"');
            sb.Append('>');
        }

        internal void WriteChildren(StringBuilder sb)
        {
            foreach (HtmlDomNode child in Children)
                child.Write(sb);
        }

        internal static string Escape(string s, bool attribute)
        {
            s = s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
            return attribute ? s.Replace("\"", "&quot;") : s;
        }

        internal string TextContent()
        {
            if (NodeType == 3)
                return Value;
            StringBuilder sb = new StringBuilder();
            foreach (HtmlDomNode d in Descendants())
                if (d.IsText)
                    sb.Append(d.Value);
            return sb.ToString();
        }

        internal void ReplaceChildren(IEnumerable<HtmlDomNode> nodes)
        {
            foreach (HtmlDomNode child in Children)
                child.Parent = null;
            Children.Clear();
            InsertChildren(0, nodes);
        }

        #region IHTMLElement

        public object document
        {
            get { return Document; }
        }

        public IHTMLElement parentElement
        {
            get { return Parent != null && Parent.IsElement ? Parent : null; }
        }

        /// <summary>"" when the element has no id, as MSHTML gives it.</summary>
        public string id
        {
            get { return GetAttr("id") ?? ""; }
            set { SetAttr("id", value); }
        }

        public string className
        {
            get { return GetAttr("class") ?? ""; }
            set { SetAttr("class", value); }
        }

        /// <summary>"!" for a comment, as the engine gives it.</summary>
        public string tagName
        {
            get { return NodeType == 8 ? "!" : Name.ToUpperInvariant(); }
        }

        public string innerHTML
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                WriteChildren(sb);
                return sb.ToString();
            }
            set { ReplaceChildren(HtmlParser.Parse(Document, value)); }
        }

        public string innerText
        {
            get { return TextContent(); }
            set { ReplaceChildren(new[] { new HtmlDomNode(Document, 3, "#text", value) }); }
        }

        /// <summary>where is beforeBegin, afterBegin, beforeEnd or afterEnd.</summary>
        public void insertAdjacentHTML(string where, string html)
        {
            List<HtmlDomNode> nodes = HtmlParser.Parse(Document, html);
            switch (where.ToLowerInvariant())
            {
                case "beforebegin": Parent.InsertChildren(Index, nodes); break;
                case "afterbegin": InsertChildren(0, nodes); break;
                case "beforeend": InsertChildren(Children.Count, nodes); break;
                default: Parent.InsertChildren(Index + 1, nodes); break;
            }
        }

        public object getAttribute(string strAttributeName, int lFlags)
        {
            return GetAttr(strAttributeName);
        }

        #endregion

        #region IHTMLDOMNode

        public int nodeType
        {
            get { return NodeType; }
        }

        public object nodeValue
        {
            get { return NodeType == 1 ? null : Value; }
            set
            {
                if (NodeType != 1)
                {
                    Value = Convert.ToString(value);
                    Document.Changed();
                }
            }
        }

        public string nodeName
        {
            get { return NodeType == 1 ? tagName : Name; }
        }

        public IHTMLDOMNode parentNode
        {
            get { return Parent; }
        }

        public IHTMLDOMChildrenCollection childNodes
        {
            get { return new HtmlChildren(Children); }
        }

        public IHTMLDOMNode lastChild
        {
            get { return Children.Count > 0 ? Children[Children.Count - 1] : null; }
        }

        public IHTMLDOMNode nextSibling
        {
            get { return Parent != null && Index + 1 < Parent.Children.Count ? Parent.Children[Index + 1] : null; }
        }

        public IHTMLDOMNode previousSibling
        {
            get { return Parent != null && Index > 0 ? Parent.Children[Index - 1] : null; }
        }

        #endregion

        #region IHTMLBodyElement

        public IHTMLTxtRange createTextRange()
        {
            HtmlTextRange range = new HtmlTextRange(Document);
            range.moveToElementText(this);
            return range;
        }

        mshtml.IHTMLTxtRange mshtml.IHTMLBodyElement.createTextRange()
        {
            return (mshtml.IHTMLTxtRange)createTextRange();
        }

        #endregion
    }
}
