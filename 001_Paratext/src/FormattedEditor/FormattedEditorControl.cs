/*
 * An editor of a source (such as USFM text) shown as formatted XHTML in an HTML editor. A
 * subclass converts the source to XHTML and back. The source is taken back from the document
 * after each edit; a change that counts goes on the undo stack. Reformat shows the current source
 * formatted anew (so that markers typed as text take effect) and keeps the selection by marking
 * it in the text before the round trip. Edit handlers see the editor's events in order; returning
 * 0 from one stops the event.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using onlyconnect;

namespace Paratext.FormattedEditor
{
	public abstract class FormattedEditorControl : UserControl, IHTMLEditDesigner
	{
		private const int S_OK = 0;
		private const int S_FALSE = 1;
		/// <summary>Private-use characters that mark the selection's end and start during a reformat.</summary>
		private const char caretMark = '\uE000';
		private const char anchorMark = '\uE001';
		private static readonly Regex markerTyped = new Regex(@"\\[A-Za-z0-9]+\*?[ *]$");

		private readonly HtmlEditor htmlEditor = new HtmlEditor();
		private readonly ContextMenuEditHandler contextMenuEditHandler;
		private List<EditHandler> editHandlers = new List<EditHandler>();
		private object source;
		private bool canConvertBack;
		private bool editable;
		private bool rendering;
		private double zoom = 1.0;
		private int reformatDisabled;
		private readonly Stack<KeyValuePair<object, int>> undoStack = new Stack<KeyValuePair<object, int>>();
		private readonly Stack<KeyValuePair<object, int>> redoStack = new Stack<KeyValuePair<object, int>>();

		protected FormattedEditorControl()
		{
			htmlEditor.Dock = DockStyle.Fill;
			Controls.Add(htmlEditor);
			htmlEditor.SetEditDesigner(this);
			contextMenuEditHandler = new ContextMenuEditHandler(this);
			AutomaticReformating = true;
		}

		/// <summary>An HTML page whose style element holds {$CSS}; the formatted source goes in its body.</summary>
		protected static string EditorBaseHtml
		{
			get { return "<html><head><style type=\"text/css\">{$CSS}</style></head><body></body></html>"; }
		}

		public HtmlEditor HtmlEditor
		{
			get { return htmlEditor; }
		}

		public ContextMenuEditHandler ContextMenuEditHandler
		{
			get { return contextMenuEditHandler; }
		}

		public event EventHandler AfterReformat;

		public bool AutomaticReformating { get; set; }

		public bool PerformLateActivation { get; set; }

		public bool KeyboardZoomEnabled { get; set; }

		/// <summary>
		/// Replaces the edit handlers and the page; the source shown before, if any, is shown again.
		/// </summary>
		protected void Setup(List<EditHandler> handlers, string baseHtml, bool canConvertBackToSource)
		{
			foreach (EditHandler handler in editHandlers)
				handler.Unbind();
			editHandlers = new List<EditHandler>(handlers);
			editHandlers.Add(contextMenuEditHandler);
			foreach (EditHandler handler in editHandlers)
				handler.Bind();
			canConvertBack = canConvertBackToSource;
			htmlEditor.LoadDocument(baseHtml);
			htmlEditor.IsDesignMode = editable;
			if (source != null)
				Render(source);
		}

		public double Zoom
		{
			get { return zoom; }
			set
			{
				zoom = value;
				if (htmlEditor.HtmlDocument2 != null)
					ApplyZoom();
			}
		}

		protected virtual void ApplyZoom()
		{
		}

		protected abstract object ConvertXhtmlToSource(string xhtml);

		protected abstract string ConvertSourceToXhtml(object source);

		protected virtual bool IsChangeUndoSignificant(object before, object after)
		{
			return !Equals(before, after);
		}

		protected virtual void CheckRoundtripIntegrity(object source, object roundTrippedSource)
		{
		}

		protected virtual bool AutoReformatable
		{
			get { return true; }
		}

		/// <summary>The source, as the document now shows it; setting it shows a new source and clears undo.</summary>
		public object Source
		{
			get
			{
				TakeSource();
				return source;
			}
			set
			{
				undoStack.Clear();
				redoStack.Clear();
				source = value;
				Render(value);
			}
		}

		/// <summary>Shows a changed source as one step that can be undone, keeping the caret where it was.</summary>
		public void ChangeSource(object newSource)
		{
			TakeSource();
			int caret = CaretOffset();
			if (IsChangeUndoSignificant(source, newSource))
			{
				undoStack.Push(new KeyValuePair<object, int>(source, caret));
				redoStack.Clear();
			}
			source = newSource;
			Render(newSource);
			MoveCaret(caret);
		}

		/// <summary>Runs a change of the document or the selection as one step of the source.</summary>
		public void Perform(ThreadStart action)
		{
			TakeSource();
			action();
			TakeSource();
		}

		public bool Editable
		{
			get { return editable; }
			set
			{
				editable = value;
				htmlEditor.IsDesignMode = value;
			}
		}

		public void DisableReformat()
		{
			reformatDisabled++;
		}

		public void EnableReformat()
		{
			reformatDisabled--;
		}

		/// <summary>Shows the source formatted anew, keeping the selection.</summary>
		public void Reformat()
		{
			if (reformatDisabled > 0 || htmlEditor.HtmlDocument2 == null)
				return;
			object marked = source;
			if (canConvertBack)
			{
				IHTMLTxtRange selection = Selection();
				if (selection != null)
				{
					IHTMLTxtRange end = selection.duplicate();
					end.collapse(false);
					bool collapsed = end.compareEndPoints("StartToStart", selection) == 0;
					end.text = caretMark.ToString();
					if (!collapsed)
					{
						selection.collapse(true);
						selection.text = anchorMark.ToString();
					}
				}
				marked = ConvertXhtmlToSource(BodyXhtml());
				object unmarked = ConvertXhtmlToSource(BodyXhtml().Replace(caretMark.ToString(), "").Replace(anchorMark.ToString(), ""));
				Record(unmarked);
			}
			int caret = CaretOffset();
			Render(marked);
			if (!RestoreMarks())
				MoveCaret(caret);
			if (AfterReformat != null)
				AfterReformat(this, EventArgs.Empty);
		}

		public bool CanUndo
		{
			get
			{
				TakeSource();
				return undoStack.Count > 0;
			}
		}

		public bool CanRedo
		{
			get { return redoStack.Count > 0; }
		}

		public void Undo()
		{
			TakeSource();
			Step(undoStack, redoStack);
		}

		public void Redo()
		{
			TakeSource();
			Step(redoStack, undoStack);
		}

		private void Step(Stack<KeyValuePair<object, int>> from, Stack<KeyValuePair<object, int>> to)
		{
			if (from.Count == 0)
				return;
			to.Push(new KeyValuePair<object, int>(source, CaretOffset()));
			KeyValuePair<object, int> state = from.Pop();
			source = state.Key;
			Render(source);
			MoveCaret(state.Value);
		}

		public void Cut()
		{
			Copy();
			if (editable)
				Perform(delegate
				{
					IHTMLTxtRange selection = Selection();
					if (selection != null)
						selection.text = "";
				});
		}

		public void Copy()
		{
			IHTMLTxtRange selection = Selection();
			if (selection != null && !string.IsNullOrEmpty(selection.text))
				Clipboard.SetText(selection.text);
		}

		public void Paste()
		{
			if (!editable || !Clipboard.ContainsText())
				return;
			Perform(delegate
			{
				IHTMLTxtRange selection = Selection();
				if (selection != null)
				{
					selection.text = Clipboard.GetText();
					selection.select();
				}
			});
			if (AutomaticReformating)
				Reformat();
		}

		public void SetFocus()
		{
			htmlEditor.Focus();
		}

		#region Document and source

		private IHTMLTxtRange Selection()
		{
			if (htmlEditor.HtmlDocument2 == null)
				return null;
			return htmlEditor.HtmlDocument2.GetSelection().createRange() as IHTMLTxtRange;
		}

		private string BodyXhtml()
		{
			return htmlEditor.HtmlDocument2.GetBody().innerHTML;
		}

		/// <summary>Takes the source back from the document, recording a change that counts for undo.</summary>
		private void TakeSource()
		{
			if (!canConvertBack || rendering || htmlEditor.HtmlDocument2 == null || source == null)
				return;
			Record(ConvertXhtmlToSource(BodyXhtml()));
		}

		private void Record(object now)
		{
			if (IsChangeUndoSignificant(source, now))
			{
				undoStack.Push(new KeyValuePair<object, int>(source, CaretOffset()));
				redoStack.Clear();
			}
			source = now;
		}

		private void Render(object shown)
		{
			if (htmlEditor.HtmlDocument2 == null)
				return;
			rendering = true;
			try
			{
				htmlEditor.HtmlDocument2.GetBody().innerHTML = ConvertSourceToXhtml(shown);
			}
			finally
			{
				rendering = false;
			}
			if (!canConvertBack)
				return;
			object back = ConvertXhtmlToSource(BodyXhtml());
			CheckRoundtripIntegrity(shown, back);
			// The source shown is kept as the document gives it back, which is no step of its own to undo.
			if (ReferenceEquals(shown, source))
				source = back;
		}

		/// <summary>How many characters of the text come before the caret.</summary>
		private int CaretOffset()
		{
			IHTMLTxtRange selection = Selection();
			if (selection == null)
				return 0;
			selection.collapse(false);
			return -selection.move("character", -int.MaxValue);
		}

		private void MoveCaret(int offset)
		{
			IHTMLTxtRange range = ((IHTMLBodyElement)htmlEditor.HtmlDocument2.GetBody()).createTextRange();
			range.collapse(true);
			range.move("character", offset);
			range.select();
		}

		/// <summary>
		/// Finds the selection marks in the text shown and where they are, shows the source again
		/// without them (so that the last text converted is the source, as a subclass that keeps
		/// what it converted needs) and selects between those places.
		/// </summary>
		private bool RestoreMarks()
		{
			int anchor = RemoveMark(anchorMark);
			int caret = RemoveMark(caretMark);
			// The source is shown again without the marks, even where a mark fell inside a marker.
			Render(source);
			if (caret < 0)
				return false;
			IHTMLTxtRange range = ((IHTMLBodyElement)htmlEditor.HtmlDocument2.GetBody()).createTextRange();
			range.collapse(true);
			if (anchor >= 0 && anchor < caret)
			{
				range.move("character", anchor);
				range.moveEnd("character", caret - anchor);
			}
			else
				range.move("character", caret);
			range.select();
			return true;
		}

		/// <summary>Removes the mark from the text and gives its character offset, or -1.</summary>
		private int RemoveMark(char mark)
		{
			IHTMLTxtRange all = ((IHTMLBodyElement)htmlEditor.HtmlDocument2.GetBody()).createTextRange();
			string text = all.text ?? "";
			int index = text.IndexOf(mark);
			if (index < 0)
				return -1;
			RemoveFromText((IHTMLDOMNode)htmlEditor.HtmlDocument2.GetBody(), mark);
			// A line break reads as two characters but moves as one.
			return index - Regex.Matches(text.Substring(0, index), "\r\n").Count;
		}

		private static bool RemoveFromText(IHTMLDOMNode node, char mark)
		{
			if (node.nodeType == 3 && node.nodeValue.ToString().IndexOf(mark) >= 0)
			{
				node.nodeValue = node.nodeValue.ToString().Replace(mark.ToString(), "");
				return true;
			}
			for (int i = 0; i < node.childNodes.length; i++)
				if (RemoveFromText((IHTMLDOMNode)node.childNodes.item(i), mark))
					return true;
			return false;
		}

		#endregion

		#region Event handling

		/// <summary>A change a handler makes from a click (such as a note's or a figure's dialog) is taken back and shown formatted.</summary>
		int IHTMLEditDesigner.PreHandleEvent(int inEvtDispId, IHTMLEventObj e)
		{
			string before = e.EventType == "mouseup" && editable ? BodyXhtml() : null;
			int result = S_FALSE;
			foreach (EditHandler handler in editHandlers.ToArray())
				if (handler.PreHandleEvent(inEvtDispId, e) == S_OK)
				{
					result = S_OK;
					break;
				}
			if (before != null && BodyXhtml() != before)
			{
				TakeSource();
				Reformat();
			}
			return result;
		}

		int IHTMLEditDesigner.TranslateAccelerator(int inEvtDispId, IHTMLEventObj e)
		{
			foreach (EditHandler handler in editHandlers.ToArray())
				if (handler.TranslateAccelerator(inEvtDispId, e) == S_OK)
					return S_OK;
			if (e.EventType == "keydown" && e.CtrlKey && (e.keyCode == (int)Keys.Z || e.keyCode == (int)Keys.Y))
			{
				if (e.keyCode == (int)Keys.Z)
					Undo();
				else
					Redo();
				return S_OK;
			}
			return S_FALSE;
		}

		int IHTMLEditDesigner.PostHandleEvent(int inEvtDispId, IHTMLEventObj e)
		{
			foreach (EditHandler handler in editHandlers.ToArray())
				handler.PostHandleEvent(inEvtDispId, e);
			return S_FALSE;
		}

		/// <summary>After an edit the source is taken back; a marker just typed is formatted at once.</summary>
		int IHTMLEditDesigner.PostEditorEventNotify(int inEvtDispId, IHTMLEventObj e)
		{
			foreach (EditHandler handler in editHandlers.ToArray())
				handler.PostEditorEventNotify(inEvtDispId, e);
			bool edit = e.EventType == "keypress" || (e.EventType == "keydown"
				&& (e.keyCode == (int)Keys.Back || e.keyCode == (int)Keys.Delete || e.keyCode == (int)Keys.Enter || (e.CtrlKey && (e.keyCode == (int)Keys.V || e.keyCode == (int)Keys.X))));
			if (!edit || !editable)
				return S_FALSE;
			TakeSource();
			if (AutomaticReformating && e.EventType == "keypress" && (e.keyCode == ' ' || e.keyCode == '*'))
			{
				IHTMLTxtRange before = Selection();
				if (before != null)
				{
					before.collapse(false);
					before.moveStart("character", -20);
					if (before.text != null && markerTyped.IsMatch(before.text) && AutoReformatable)
						Reformat();
				}
			}
			return S_FALSE;
		}

		#endregion
	}
}
