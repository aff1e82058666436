/*
 * Confines the caret and key edits of the HTML editor to elements whose class is "editabletext". A
 * selectionchange handler checks each new selection and, if it lies outside such an element or
 * spans two, moves the caret to the nearest one in the direction the caret was travelling. Key
 * events go through PreHandleEvent and TranslateAccelerator into HandleEvent, which reads the
 * editable flag that the selection logic keeps current.
 */
using System;
using onlyconnect;
using System.Windows.Forms;
using Paratext.FormattedEditor;

namespace Paratext.ScriptureEditor
{
	public class PartiallyEditableEditHandler : BasicEditHandler
	{
		/// <summary>
		/// True when the caret was last placed inside an editable element; HandleEvent lets keys
		/// through only while it is set.
		/// </summary>
		bool editable;
		/// <summary>
		/// Guards against reentry, since calling select() on a range raises another
		/// selectionchange.
		/// </summary>
		bool changing = false;
		/// <summary>
		/// Caret offset from the document start after the last handled change, compared with the
		/// new offset to tell forward from backward movement.
		/// </summary>
		int oldSelStart;

		public PartiallyEditableEditHandler (UsfmEditorControl editorControl) :
			base (editorControl)
		{
		}

		public override void Bind ()
		{
			base.Bind ();
			editorControl.HtmlEditor .HtmlEvent += new HtmlEventHandler (HtmlEditor_HtmlEvent);
		}

		void HtmlEditor_HtmlEvent (object s, onlyconnect.HtmlEventArgs e)
		{
			if (e.Event .EventType == "selectionchange")
			{
				if (this.changing)
				{
					return;
				}
				IHTMLTxtRange range = HtmlUtilities.GetSelection (editorControl .HtmlEditor .HtmlDocument2 );
				if (range == null)
				{
					return;
				}
				IHTMLTxtRange focus = range.duplicate ();
				// Moving back as far as possible returns minus the characters passed, so a caret
				// 12 characters in gives prevStart 12.
				int prevStart = -focus .move ("character", -int.MaxValue);
				try
				{
					this.changing = true;
					IHTMLElement startParent;
					IHTMLElement endParent;
					if (!IsRangeEditable (range, out startParent, out endParent))
					{
						range.collapse (true);
						// A caret just at the start of an editable element is nudged one character
						// in rather than moved elsewhere.
						if (startParent != null && startParent .className == "editabletext")
						{
							editable = true;
							range.move ("character", 1);
							range.select ();
						}
						else
						{
							// An offset that did not decrease means forward movement, so search
							// ahead first and fall back to behind; otherwise the reverse.
							if (this.oldSelStart <= prevStart)
							{
								if (!MoveToNextEditableRange (range))
								{
									MoveToPrevEditableRange (range);
								}
							}
							else
							{
								if (!MoveToPrevEditableRange (range))
								{
									MoveToNextEditableRange (range);
								}
							}
						}
					}
					else
					{
						focus = range.duplicate ();
						focus .moveToElementText (startParent);
						// An element holding only spaces counts as empty: the caret goes after its
						// first character, or, if it just advanced by exactly one (say 40 to 41),
						// on to the next editable element.
						if (focus .text .Replace (" ", "").Length == 0)
						{
							if (prevStart == this.oldSelStart + 1)
							{
								MoveToNextEditableRange (range);
							}
							else
							{
								focus .collapse (true);
								focus .move ("character", 1);
								focus .select ();
							}
						}
						editable = true;
					}
				}
				finally
				{
					range = HtmlUtilities.GetSelection (editorControl.HtmlEditor.HtmlDocument2);
					if (range != null)
					{
						oldSelStart = -range.move("character", -int.MaxValue);
					}
					this.changing = false;
				}
			}
		}

		private bool MoveToPrevEditableRange (IHTMLTxtRange range)
		{
			IHTMLElement currentParent = HtmlUtilities.GetPreviousElement (range);
			// Every non-matching element passed clears editable, so it stays false when no
			// editable element is found.
			foreach (IHTMLElement element in HtmlUtilities.Reverse (currentParent, false))
			{
				if (element .className == "editabletext")
				{
					range .moveToElementText (element);
					if (range .text .Replace (" ", "").Length == 0)
					{
						range .collapse (true);
						range .move ("character", 1);
					}
					else
					{
						range .collapse (false);
					}
					editable = true;
					range .select ();
					return true;
				}
				else
				{
					editable = false;
				}
			}
			return false;
		}

		private bool MoveToNextEditableRange (IHTMLTxtRange range)
		{
			IHTMLElement currentParent = HtmlUtilities.GetPreviousElement (range);
			foreach (IHTMLElement element in HtmlUtilities.Forward (currentParent, false))
			{
				if (element.className == "editabletext")
				{
					range .moveToElementText (element);
					range .collapse (true);
					range .move ("character", 1);
					editable = true;
					range .select ();
					return true;
				}
				else
				{
					editable = false;
				}
			}
			return false;
		}

		private bool IsRangeEditable (IHTMLTxtRange range)
		{
			IHTMLElement startParent;
			IHTMLElement endParent;
			return IsRangeEditable (range, out startParent, out endParent);
		}

		/// <summary>
		/// Each end is stepped back one character so its parent is the element holding the
		/// character before it; both ends must climb to the same editabletext ancestor.
		/// </summary>
		private bool IsRangeEditable (IHTMLTxtRange range, out IHTMLElement startParent, out IHTMLElement endParent)
		{
			IHTMLTxtRange focus = range.duplicate();
			focus .collapse (true);
			focus .move ("character", -1);
			startParent = focus .parentElement();
			focus = range .duplicate ();
			focus .collapse (false);
			focus .move ("character", -1);
			endParent = focus .parentElement ();
			while (startParent != null)
			{
				if (startParent .className == "editabletext")
				{
					break;
				}
				startParent = startParent .parentElement;
			}
			while (endParent != null)
			{
				if (endParent .className == "editabletext")
				{
					break;
				}
				endParent = endParent .parentElement;
			}
			return startParent != null && endParent == startParent;
		}

		public override int PreHandleEvent (int inEvtDispId, IHTMLEventObj e)
		{
			// A Tab keypress jumps to the next editable element, or the previous one with
			// Shift, and returns S_OK so the key goes no further.
			if (e.EventType == "keypress" && e.keyCode == (int)Keys.Tab)
			{
				IHTMLTxtRange range = HtmlUtilities.GetSelection (editorControl .HtmlEditor .HtmlDocument2 );
				if (range == null)
				{
					return S_OK;
				}
				if (e.ShiftKey)
				{
					MoveToPrevEditableRange (range);
				}
				else
				{
					MoveToNextEditableRange (range);
				}
				return S_OK;
			}
			return HandleEvent (e);
		}

		public override int TranslateAccelerator (int inEvtDispId, IHTMLEventObj e)
		{
			return HandleEvent (e);
		}

		int HandleEvent (IHTMLEventObj e)
		{
			// S_OK consumes a key and S_FALSE lets it proceed; Tab keydown is consumed so only
			// the keypress path handles it.
			if (e .EventType == "keydown" && e.keyCode == (int)Keys.Tab)
			{
				return S_OK;
			}

			if (e.EventType == "keydown" && e.keyCode == (int)Keys.Delete && editable)
			{
				IHTMLTxtRange range = HtmlUtilities.GetSelection (editorControl .HtmlEditor .HtmlDocument2 );
				if (range == null)
				{
					return S_FALSE;
				}
				// A non-empty selection is let through unchecked; only a collapsed caret is
				// tested.
				if (range .text != null)
				{
					return S_FALSE;
				}
				IHTMLTxtRange end = range .duplicate ();
				// Extending one character forward checks whether Delete would cross out of the
				// current editable element; Backspace below does the same one character backward.
				end .moveEnd ("character", 1);
				if (!IsRangeEditable (end))
				{
					return S_OK;
				}
			}
			if (e.EventType == "keydown" && e.keyCode == (int)Keys.Back && editable)
			{
				IHTMLTxtRange range = HtmlUtilities.GetSelection (editorControl .HtmlEditor .HtmlDocument2	);
				if (range == null)
				{
					return S_FALSE;
				}
				if (range .text != null)
				{
					return S_FALSE;
				}
				IHTMLTxtRange start = range .duplicate ();
				start .moveStart ("character", -1);
				if (!IsRangeEditable (start))
				{
					return S_OK;
				}
			}
			if (editable)
			{
				return S_FALSE;
			}
			// Outside editable text only arrow keys pass, so the user can still
			// navigate; other keydowns and keypresses are consumed.
			if (e.EventType == "keydown")
			{
				if ((e.keyCode >= (int)Keys.Left) && (e.keyCode <= (int)Keys.Down))
				{
					return S_FALSE;
				}
				return S_OK;
			}
			else if (e.EventType == "keypress")
			{
				return S_OK;
			}
			return S_FALSE;
		}

		public override void Unbind ()
		{
			base.Unbind ();
			editorControl.HtmlEditor .HtmlEvent -= new HtmlEventHandler (HtmlEditor_HtmlEvent);
		}
	}
}
