/*
 * Static helpers for the MSHTML document inside an onlyconnect HtmlEditor. The selection helpers
 * read the current selection as a text range and trim whitespace off its ends, and an HtmlEvent
 * handler turns any control selection back into a caret. The element walkers step a markup pointer
 * left or right and report elements as their tags are crossed, while the DOM walkers and
 * descendant enumerators move by parent, child and sibling links. Other helpers map a text node
 * onto a range, put the caret at an element's start, and scroll a range into view with lines of
 * context above it. The enumerators are lazy iterators, so no pointer is created until the first
 * MoveNext.
 */
using System;
using System.Collections.Generic;
using onlyconnect;
using System.Runtime.InteropServices;

namespace Paratext.ScriptureEditor
{
	public class HtmlUtilities
	{
		/// <summary>Get the selection as an IHTMLTxtRange</summary>
		public static IHTMLTxtRange GetSelection(IHTMLDocument2 doc)
		{
			// createRange gives a control range when an element such as an img is selected, and
			// the "as" cast then returns null.
			return doc.GetSelection().createRange() as IHTMLTxtRange;
		}

		/// <summary>
		/// Prevent the user from selecting a control range (such as an img tag).
		/// Once selection has happened, switch back to a text range.
		/// </summary>
		public static void PreventControlSelection(HtmlEditor htmlEditor)
		{
			// Each call adds another subscription, so calling this twice on one editor runs the
			// handler twice per event.
			htmlEditor.HtmlEvent += new HtmlEventHandler(PreventControlSelectionHandler);
		}

		public static void MoveCaretToElementStart(IHTMLElement elem)
		{
			mshtml.IMarkupServices2 svc = (elem.document as mshtml.IMarkupServices2);
			mshtml.IDisplayServices dispSvc = (elem.document as mshtml.IDisplayServices);
			mshtml.IHTMLCaret caret;
			dispSvc.GetCaret(out caret);

			mshtml.IMarkupPointer beforeStart;
			svc.CreateMarkupPointer(out beforeStart);
			// AfterBegin puts the pointer just after the element's start tag, so the caret lands
			// before its first content.
			beforeStart.MoveAdjacentToElement(elem as mshtml.IHTMLElement, mshtml._ELEMENT_ADJACENCY.ELEM_ADJ_AfterBegin);

			mshtml.IDisplayPointer dispPtrStart;
			dispSvc.CreateDisplayPointer(out dispPtrStart);
			// The caret is positioned by display pointers, so the markup position has to be
			// converted first.
			dispPtrStart.MoveToMarkupPointer(beforeStart, null);
			caret.MoveCaretToPointer(dispPtrStart, 1, mshtml._CARET_DIRECTION.CARET_DIRECTION_SAME);
		}

		private static void PreventControlSelectionHandler(object s, HtmlEventArgs e)
		{
			HtmlEditor htmlEditor = s as HtmlEditor;
			if (e.Event.EventType == "selectionchange")
			{
				IHTMLSelectionObject selectionObj = htmlEditor.HtmlDocument2.GetSelection();
				// Only control selections are rewritten; text selections pass through untouched.
				if (selectionObj.SelectionType == "Control")
				{
					IHTMLControlRange ctrlRange = selectionObj.createRange() as IHTMLControlRange;
					if (ctrlRange != null)
					{
						IHTMLBodyElement body = htmlEditor.HtmlDocument2.GetBody() as IHTMLBodyElement;
						IHTMLTxtRange textRange = body.createTextRange();
						// Only the first selected control is used, and the range covers that
						// element's text.
						textRange.moveToElementText(ctrlRange.Item(0));
						// Collapsing leaves an empty range, so selecting it shows a caret instead
						// of a highlighted element.
						textRange.collapse(true);	// Collapse the selection to move to the start.
						textRange.select();
					}
				}
			}
		}

		/// <summary>
		/// Get the next element before the start of a selection range.
		/// </summary>
		/// <param name="range">Text range.</param>
		/// <returns>
		/// First element element before the start of the encompassing bracketed
		/// element, if any.
		/// </returns>
		public static IHTMLElement GetPreviousElement(IHTMLTxtRange range)
		{
			IMarkupServices2 svc = (range.parentElement().document as IMarkupServices2);
			IMarkupPointer before;
			svc.CreateMarkupPointer(out before);
			IMarkupPointer after;
			svc.CreateMarkupPointer(out after);
			// Puts before at the range start and after at its end.
			svc.MovePointersToRange(range, before, after);
			MARKUP_CONTEXT_TYPE mctype;

			do
			{
				IHTMLElement elem;
				// A count of -1 lets a single step pass a whole run of text instead of a limited
				// number of characters.
				int pcch = -1;
				string pchText;
				if (before.Left(true, out mctype, out elem, ref pcch, out pchText) != (int)HRESULT.S_OK)
					throw new InvalidOperationException();
				// Moving left, ExitScope means a start tag was crossed and NoScope means an
				// element without content, such as img, was crossed; end tags and text are stepped
				// over. For <p>x<b>y</b>|z</p> the walk enters b, passes y, leaves b and returns
				// b, and it can return an enclosing element such as p.
				if (mctype == MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_ExitScope
					|| mctype == MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_NoScope)
				{
					return elem;
				}
			} while (mctype != MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_None);

			// The walk reached the start of the document without crossing an element.
			return null;
		}

		/// <summary>
		/// Get the next element after the end of a selection range.
		/// </summary>
		/// <param name="range">Text range.</param>
		/// <returns>
		/// First element element after the end of the encompassing bracketed
		/// element, if any.
		/// </returns>
		public static IHTMLElement GetNextElement(IHTMLTxtRange range)
		{
			IMarkupServices2 svc = (range.parentElement().document as IMarkupServices2);
			IMarkupPointer before;
			svc.CreateMarkupPointer(out before);
			IMarkupPointer after;
			svc.CreateMarkupPointer(out after);
			svc.MovePointersToRange(range, before, after);
			MARKUP_CONTEXT_TYPE mctype;

			do
			{
				IHTMLElement elem;
				int pcch = -1;
				string pchText;
				if (after.Right(true, out mctype, out elem, ref pcch, out pchText) != (int)HRESULT.S_OK)
					throw new InvalidOperationException();
				// Moving right, EnterScope means a start tag was crossed, so for
				// <p>a<b>y|</b></p><q> the walk leaves b and p and returns q.
				if (mctype == MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_EnterScope
					|| mctype == MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_NoScope)
				{
					return elem;
				}
			} while (mctype != MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_None);

			return null;
		}

		/// <summary>
		/// Enumerate element's ancestors all the way up to the root,
		/// optionally include element itself.
		/// </summary>
		public static IEnumerable<IHTMLElement> Ancestors(IHTMLElement elem, bool includeSelf)
		{
			if (includeSelf)
				yield return elem;
			// The walk ends at the element whose parentElement is null, so the root is the last
			// element yielded.
			IHTMLElement parent = elem.parentElement;
			while (parent != null)
			{
				yield return parent;
				parent = parent.parentElement;
			}
		}

		/// <summary>
		/// Enumerate the elements before start until the start of the document,
		/// optionally including start itself.
		/// </summary>
		public static IEnumerable<IHTMLElement> Reverse(IHTMLElement start, bool includeSelf)
		{
			IMarkupServices2 markupServices = start.document as IMarkupServices2;
			IMarkupPointer mptr;
			markupServices.CreateMarkupPointer(out mptr);
			// start is yielded before any pointer step, so it comes first even though the walk
			// runs from beside it.
			mptr.MoveAdjacentToElement(start, 0);
			if (includeSelf)
				yield return start;
			MARKUP_CONTEXT_TYPE mctype;
			do
			{
				int pcch = -1;
				IHTMLElement elem;
				string pchText;
				if (mptr.Left(true, out mctype, out elem, ref pcch, out pchText) != (int)HRESULT.S_OK)
					throw new InvalidOperationException();
				// These are the same crossing rules as GetPreviousElement, so enclosing elements
				// appear in the sequence along with earlier siblings.
				if (mctype == MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_ExitScope
					|| mctype == MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_NoScope)
				{
					yield return elem;
				}
			} while (mctype != MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_None);
		}

		/// <summary>
		/// Enumerate the elements after start until the end of the document,
		/// optionally including start itself.
		/// </summary>
		public static IEnumerable<IHTMLElement> Forward(IHTMLElement start, bool includeSelf)
		{
			IMarkupServices2 markupServices = start.document as IMarkupServices2;
			IMarkupPointer mptr;
			markupServices.CreateMarkupPointer(out mptr);
			mptr.MoveAdjacentToElement(start, 1);
			if (includeSelf)
				yield return start;
			MARKUP_CONTEXT_TYPE mctype;
			do
			{
				int pcch = -1;
				IHTMLElement elem;
				string pchText;
				if (mptr.Right(true, out mctype, out elem, ref pcch, out pchText) != (int)HRESULT.S_OK)
					throw new InvalidOperationException();
				// These are the same crossing rules as GetNextElement, and the walk continues past
				// start's own subtree to the end of the document.
				if (mctype == MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_EnterScope
					|| mctype == MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_NoScope)
				{
					yield return elem;
				}
			} while (mctype != MARKUP_CONTEXT_TYPE.CONTEXT_TYPE_None);
		}

		/// <summary>
		/// Enumerate the children of an element in reverse order, including
		/// any elements within those children in depth-first order.
		/// </summary>
		/// <param name="parent">Parent element.</param>
		/// <returns>Children descendant elements.</returns>
		public static IEnumerable<IHTMLElement> ReverseDescendants(IHTMLElement parent)
		{
			IHTMLDOMNode parentNode = parent as IHTMLDOMNode;
			IHTMLDOMChildrenCollection children = parentNode.childNodes;
			// Going from the last child to the first, with each child's descendants before the
			// child itself, gives exactly the reverse of Descendants. For children A(a1, a2) and B
			// this yields B, a2, a1, A.
			for (int i = children.length - 1; i >= 0; --i)
			{
				// Text and comment nodes fail the cast and are skipped along with their (empty)
				// subtrees.
				IHTMLElement child = children.item(i) as IHTMLElement;
				if (child != null)
				{
					foreach (IHTMLElement desc in ReverseDescendants(child))
						yield return desc;
					yield return child;
				}
			}
		}

		/// <summary>
		/// Enumerate the children of an element in order, including
		/// any elements within those children in depth-first order.
		/// </summary>
		/// <param name="parent">Parent element.</param>
		/// <returns>Children descendant elements.</returns>
		public static IEnumerable<IHTMLElement> Descendants(IHTMLElement parent)
		{
			IHTMLDOMNode parentNode = parent as IHTMLDOMNode;
			IHTMLDOMChildrenCollection children = parentNode.childNodes;
			for (int i = 0; i < children.length; ++i)
			{
				IHTMLElement child = children.item(i) as IHTMLElement;
				if (child != null)
				{
					// Pre-order: for children A(a1, a2) and B this yields A, a1, a2, B.
					yield return child;
					foreach (IHTMLElement desc in Descendants(child))
						yield return desc;
				}
			}
		}

		/// <summary>
		/// The simple expand seems to include all whitespace adjacent to the selection.
		/// This attempts to trim that off.
		/// </summary>
		/// <param name="sel"></param>
		public static void TrimSelection(IHTMLTxtRange sel)
		{
			// Each pass moves an end by one character and reads the text again, so an
			// all-whitespace selection shrinks to empty and both loops stop.
			if (sel.text == null) return;
			while (sel.text.Length > 0 && Char.IsWhiteSpace(sel.text[0]))
			{
				sel.moveStart("character", 1);
			}
			while (sel.text.Length > 0 && Char.IsWhiteSpace(sel.text[sel.text.Length-1]))
			{
				sel.moveEnd("character", -1);
			}
		}

		/// <summary>
		/// A pre-order walk over every node, including text nodes, from start to the end of the
		/// document. When a node has no children it climbs to the nearest ancestor that has a next
		/// sibling, so the walk does not stop at the end of start's subtree.
		/// </summary>
		public static IEnumerable<IHTMLDOMNode> ForwardDOM(IHTMLDOMNode start, bool includeSelf)
		{
			IHTMLDOMNode node = start;
			do
			{
				if (includeSelf || node != start)
					yield return node;
				if (node.childNodes.length > 0)
				{
					node = node.childNodes.item(0) as IHTMLDOMNode;
				}
				else
				{
					while (node != null && node.nextSibling == null)
					{
						node = node.parentNode;
					}
					if (node != null)
						node = node.nextSibling;
				}
			} while (node != null); // end of document
		}

		/// <summary>
		/// A walk in reverse document order: step to the previous sibling's deepest last
		/// descendant, or else up to the parent. In &lt;p&gt;&lt;b&gt;x&lt;/b&gt;y&lt;/p&gt;,
		/// starting from y gives x, b, p and then whatever precedes p.
		/// </summary>
		public static IEnumerable<IHTMLDOMNode> ReverseDOM(IHTMLDOMNode start, bool includeSelf)
		{
			IHTMLDOMNode node = start;
			do
			{
				if (includeSelf || node != start)
					yield return node;
				if (node.previousSibling != null)
				{
					node = node.previousSibling as IHTMLDOMNode;
					while (node.lastChild != null)
					{
						node = node.lastChild as IHTMLDOMNode;
					}
				}
				else
				{
					node = node.parentNode;
				}
			} while (node != null); // end of document
		}

		/// <summary>
		/// Text ranges cannot be placed on a DOM text node directly, so the range is anchored on
		/// the nearest preceding element sibling, or on the parent if there is none. It then moves
		/// forward past the text of the sibling text nodes between, and finally extends over node's
		/// own length. For &lt;p&gt;ab&lt;i&gt;c&lt;/i&gt;de fg&lt;/p&gt; with node "fg", the text
		/// "de " adds 3, the range goes to the end of i's text, moves 3 and spans 2.
		/// </summary>
		public static void MoveRangeToTextNode(IHTMLTxtRange range, IHTMLDOMNode node)
		{
			if (node.nodeType != (int)HtmlNodeType.TEXT_NODE)
				throw new System.ArgumentException("Not a text node");

			IHTMLDOMNode sibling = node.previousSibling;
			int move = 0;
			while (sibling != null)
			{
				if (sibling.nodeType == (int)HtmlNodeType.ELEMENT_NODE)
				{
					IHTMLElement elem = sibling as IHTMLElement;
					range.moveToElementText(elem);
					range.collapse(false);
					range.move("character", move);
					range.moveEnd("character", node.nodeValue.ToString().Length);
					return;
				}
				if (sibling.nodeType == (int)HtmlNodeType.TEXT_NODE)
				{
					// Siblings that are neither text nor elements, such as comments, add nothing
					// to the offset.
					move += sibling.nodeValue.ToString().Length;
				}
				sibling = sibling.previousSibling;
			}
			// No element precedes node, so the offset is counted from the start of the parent's
			// text.
			IHTMLElement container = node.parentNode as IHTMLElement;
			range.moveToElementText(container);
			range.collapse(true);
			range.move("character", move);
			range.moveEnd("character", node.nodeValue.ToString().Length);
		}

		/// <summary>
		/// Scroll the start of the search result into view, but show a number of document lines
		/// of preceding context.  (Normally scrolling the selected text into view puts the selection
		/// basically at the top of the screen, which is not so good.) This version assumes the
		/// ScriptureText phrases are in separate paragraphs. We may want a more general solution
		/// later.
		/// </summary>
		public static void ScrollIntoViewWithContext(IHTMLTxtRange range, int contextLines)
		{
			mshtml.IMarkupServices2 svc = (range.parentElement().document as mshtml.IMarkupServices2);
			mshtml.IDisplayServices dispSvc = range.parentElement().document as mshtml.IDisplayServices;
			mshtml.IMarkupPointer start;
			svc.CreateMarkupPointer(out start);
			mshtml.IMarkupPointer end;
			svc.CreateMarkupPointer(out end);
			svc.MovePointersToRange(range as mshtml.IHTMLTxtRange, start, end);

			mshtml.IDisplayPointer scrollStart;
			dispSvc.CreateDisplayPointer(out scrollStart);
			scrollStart.MoveToMarkupPointer(start, null);

			try
			{
				// A contextLines of zero or less skips the loop, and the scroll then targets the
				// range start itself.
				for (int i = 0; i < contextLines; i++)
				{
					scrollStart.MoveUnit(mshtml._DISPLAY_MOVEUNIT.DISPLAY_MOVEUNIT_PreviousLine, -1);
				}
			}
			catch (COMException)
			{
				// Means that there are no more lines above.
			}

			// Both markup pointers are set to the backed-up display position, so copyRange becomes
			// an empty range at the first context line.
			scrollStart.PositionMarkupPointer(start);
			scrollStart.PositionMarkupPointer(end);
			// A duplicate is moved so that the caller's range keeps its position.
			mshtml.IHTMLTxtRange copyRange = range.duplicate() as mshtml.IHTMLTxtRange;
			
			svc.MoveRangeToPointers(start, end, copyRange);

			mshtml.IHTMLTextRangeMetrics met = copyRange as mshtml.IHTMLTextRangeMetrics;
			mshtml.IHTMLWindow2 window = (range.parentElement().document as mshtml.IHTMLDocument2).parentWindow;
			// Scrolls vertically by the collapsed range's offsetTop, bringing the context line up
			// to the top of the view.
			window.scrollBy(0, met.offsetTop);
		}

		/// <summary>
		/// Dump the DOM beginning at node.
		/// </summary>
		/// <param name="node"></param>
		public static void DumpDOM(IHTMLDOMNode node)
		{
			// The loop climbs to the topmost node first, so the whole tree containing node is
			// printed, not just node's subtree.
			while (node.parentNode != null)
				node = node.parentNode;
			DumpDOMNode(node, 0);
		}

		private static void DumpDOMNode(IHTMLDOMNode node, int indent)
		{
			for (int i = 0; i < indent; ++i)
				Console.Write("    ");
			// Indentation is four spaces per level of depth, and each line is "+type:name:value",
			// printed depth-first.
			Console.WriteLine("+{0}:{1}:{2}", node.nodeType, node.nodeName, node.nodeValue);
			IHTMLDOMChildrenCollection children = node.childNodes;
			for (int i = 0; i < children.length; ++i)
			{
				DumpDOMNode(children.item(i) as IHTMLDOMNode, indent + 1);
			}
		}
	}
}
