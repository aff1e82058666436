/*
 * Cuts USFX into the text fragments of a verse: from a verse or chapter element, the text that
 * follows it up to the next verse, chapter or book; from any other node, the text inside it. Each
 * fragment's tag is a navigator on its text node, and its offset counts the characters before it.
 */
using System.Collections.Generic;
using System.Xml.XPath;

namespace Paratext.ScriptureEditor
{
	public static class UsfxFragmenter
	{
		/// <summary>
		/// offset is the character offset the first fragment starts at; with combineAdjacent, text
		/// nodes that follow one another directly become one fragment.
		/// </summary>
		public static List<TextFragment> FindFragments(XPathNavigator nav, int offset, bool combineAdjacent)
		{
			List<TextFragment> fragments = new List<TextFragment>();
			bool milestone = nav.Name == "verse" || nav.Name == "chapter" || nav.Name == "book";
			XPathNodeIterator nodes = milestone ? nav.Select("following::node()") : nav.Select("descendant::text()");
			foreach (XPathNavigator node in nodes)
			{
				if (milestone && (node.Name == "verse" || node.Name == "chapter" || node.Name == "book"))
					break;
				if (node.NodeType != XPathNodeType.Text && node.NodeType != XPathNodeType.Whitespace && node.NodeType != XPathNodeType.SignificantWhitespace)
					continue;
				if (combineAdjacent && fragments.Count > 0 && (fragments[fragments.Count - 1].Tag as XPathNavigator).IsSamePosition(PreviousSibling(node)))
					fragments[fragments.Count - 1].Text += node.Value;
				else
					fragments.Add(new TextFragment(node.Value, offset, node.Clone()));
				offset += node.Value.Length;
			}
			return fragments;
		}

		private static XPathNavigator PreviousSibling(XPathNavigator node)
		{
			XPathNavigator previous = node.Clone();
			return previous.MoveToPrevious() ? previous : node.Clone();
		}
	}
}
