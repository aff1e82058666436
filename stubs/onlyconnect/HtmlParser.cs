/*
 * Stand-in for the onlyconnect HTML editing component (a wrapper of Internet Explorer's MSHTML
 * engine, which this machine lacks): turns HTML text into the document's nodes, with
 * HtmlAgilityPack doing the parsing.
 */
using System.Collections.Generic;
using HtmlAgilityPack;

namespace onlyconnect
{
    /// <summary>
    /// Converts HtmlAgilityPack's top-level nodes into unattached HtmlDomNode trees, leaving Parent
    /// unset on each top-level node. Comments keep only their inner text, other declarations are
    /// dropped, and entities are decoded except inside style and script.
    /// </summary>
    internal static class HtmlParser
    {
        internal static List<HtmlDomNode> Parse(HtmlDomDocument document, string html)
        {
            HtmlDocument parsed = new HtmlDocument();
            parsed.OptionAutoCloseOnEnd = true;
            parsed.LoadHtml(html ?? "");
            List<HtmlDomNode> nodes = new List<HtmlDomNode>();
            foreach (HtmlNode node in parsed.DocumentNode.ChildNodes)
            {
                HtmlDomNode converted = Convert(document, node);
                if (converted != null)
                    nodes.Add(converted);
            }
            return nodes;
        }

        private static HtmlDomNode Convert(HtmlDomDocument document, HtmlNode node)
        {
            switch (node.NodeType)
            {
                case HtmlAgilityPack.HtmlNodeType.Text:
                    string text = ((HtmlTextNode)node).Text;
                    bool raw = node.ParentNode != null && (node.ParentNode.Name == "style" || node.ParentNode.Name == "script");
                    return new HtmlDomNode(document, 3, "#text", raw ? text : HtmlEntity.DeEntitize(text));
                case HtmlAgilityPack.HtmlNodeType.Comment:
                    string comment = ((HtmlCommentNode)node).Comment;
                    if (comment.StartsWith("<!--") && comment.EndsWith("-->"))
                        return new HtmlDomNode(document, 8, "#comment", comment.Substring(4, comment.Length - 7));
                    // Doctypes and other declarations are not kept.
                    return null;
                case HtmlAgilityPack.HtmlNodeType.Element:
                    HtmlDomNode element = new HtmlDomNode(document, 1, node.OriginalName, null);
                    foreach (HtmlAttribute a in node.Attributes)
                        element.Attributes.Add(new KeyValuePair<string, string>(a.OriginalName, HtmlEntity.DeEntitize(a.Value)));
                    foreach (HtmlNode child in node.ChildNodes)
                    {
                        HtmlDomNode converted = Convert(document, child);
                        if (converted != null)
                        {
                            converted.Parent = element;
                            element.Children.Add(converted);
                        }
                    }
                    return element;
            }
            return null;
        }
    }
}
