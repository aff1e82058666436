/*
 * Edits one footnote or cross-reference in a dialog and writes the result back into the formatted
 * scripture view. The constructor fills the note-type box from the project's note-style tags, sets
 * up the editor control with its edit handlers and two XSLT transforms from embedded resources,
 * then loads the note's USFM. Pressing OK copies the caller and the trimmed USFM into fields that
 * callers read once ShowDialog returns OK. NoteUtils opens the dialog in two ways: for an existing
 * caller span, whose child nodes it reads and later rewrites, and for a new note, whose assembled
 * USFM replaces the range text. The two edit handlers open the dialog on a click, or show the
 * note's USFM as a tooltip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Xsl;
using IO = System.IO;

using ElleTro.Library;

using Paratext.FormattedEditor;
using onlyconnect;
using Paratext.Properties;

namespace Paratext.ScriptureEditor
{
	/// <summary>
	/// Provides a rich text display for an individual footnote or xref.
	/// </summary>
	public class NoteEditForm : Form
	{
		/// <summary>
		/// Project text that supplies the note-style tags, the marker items for the toolbar and
		/// dropdown, and the name used to filter annotation changes.
		/// </summary>
		private ScrText scrText;

		/// <summary>
		/// When false, the type and caller boxes are disabled and Setup gets no XHTML-to-USFM
		/// transform, so the editor only displays the note.
		/// </summary>
		bool editable;
		/// <summary>
		/// Replaced whenever the user picks another type, even if the dialog is later cancelled;
		/// callers read it only after OK.
		/// </summary>
		private string noteMarker;
		private string caller;
		/// <summary>
		/// Replaced only by Save, with the editor's USFM trimmed.
		/// </summary>
		private string contents;

		/// <summary>
		/// Each source added here is subscribed to AnnotationsChanged and unsubscribed again when
		/// the form closes.
		/// </summary>
		private List<AnnotationSource> annotationSources = new List<AnnotationSource>();

		/// <summary>
		/// Holds one entry per note-style tag in the same order as the combo items, so
		/// uiNoteType.SelectedIndex indexes it directly.
		/// </summary>
		private DisplayValueList noteTypes;

		/// <summary>
		/// True for the whole constructor, so setting SelectedIndex there does not run the change
		/// handler, which would overwrite the caller passed in with "+" or "-".
		/// </summary>
		private bool initializing;

		/// <summary>
		/// Reference and USFM offset of the note within its verse; the offset is added to positions
		/// inside the note to make them relative to the verse.
		/// </summary>
		VerseRef verseRef;
		int offset;
		AnnotationClickEditHandler annotationClickEditHandler;
		AnnotationToolTipEditHandler annotationToolTipEditHandler;
		private XslCompiledTransform xslXhtmlToUsfm;
		private XslCompiledTransform xslUsfxToXhtml;
		StylesToolStripManager stylesToolStripManager;
		private System.ComponentModel.IContainer components;

		public NoteEditForm(ScrText scrText, bool editable, string noteMarker, string caller, string contents,
			VerseRef verseRef, int offset, ScriptureSelection initialSelection)
		{
			InitializeComponent();
			NetLoc.Localizer.Ctrl(this);
			this.scrText = scrText;
			this.editable = editable;
			this.noteMarker = noteMarker;
			this.caller = caller;
			this.contents = contents;
			this.verseRef = verseRef;
			this.offset = offset;

			initializing = true;

			noteTypes = new DisplayValueList();
			foreach (ScrTag tag in ParatextUtils.GetTags(scrText))
			{
				if (tag.StyleType == ScrStyleType.scNoteStyle)
				{
					noteTypes.Add(tag.Name, tag.Marker);
				}
			}
			noteTypes.AddToComboBox(uiNoteType);
			uiNoteType.SelectedIndex = noteTypes.LookupValueIndex(noteMarker);
			uiNoteType.Enabled = editable;

			uiCaller.Text = caller;
			uiCaller.Enabled = editable;
			uiCaller.Select(0, 0);

			stylesToolStripManager = new StylesToolStripManager(uiToolStrip, uiUsfmEditorControl,
				new MarkerItemSource(scrText, MarkerItemSource.Modes.NoteCharacter));

			// Prevent control selection during typing
			HtmlUtilities.PreventControlSelection(uiUsfmEditorControl.HtmlEditor);

			// Passed to the transform so the note is styled by its marker; it is set before Usfm
			// is assigned so the first rendering already uses it.
			uiUsfmEditorControl.XslParams["noteStyle"] = noteMarker;

			Modules.FormCreated(this);	// Notify modules of this form instance

			// Setup the editor control
			List<EditHandler> handlers = new List<EditHandler>();
			handlers.Add(new MarkerDropdownEditHandler(uiUsfmEditorControl, null,
				new MarkerItemSource(scrText, MarkerItemSource.Modes.NoteCharacter), null, true));

			handlers.Add(new KeyPressEditHandler(uiUsfmEditorControl, false, true));

			annotationToolTipEditHandler = new AnnotationToolTipEditHandler(uiUsfmEditorControl);
			handlers.Add(annotationToolTipEditHandler);
			annotationClickEditHandler = new AnnotationClickEditHandler(uiUsfmEditorControl);
			handlers.Add(annotationClickEditHandler);

			handlers.Add(new AutoCorrectEditHandler(uiUsfmEditorControl, scrText));

			// The XHTML-to-USFM transform is passed to Setup only when editable; the USFX-to-XHTML
			// transform is always used for display.
			using IO.StreamReader xhtmlToUsfmReader = new IO.StreamReader(
				Assembly.GetExecutingAssembly().GetManifestResourceStream("Paratext.ScriptureEditor.NoteFormattedXHtmlToUsfm.xslt"));
			xslXhtmlToUsfm = UsfmEditorControl.LoadXsltFromString(xhtmlToUsfmReader.ReadToEnd());
			using IO.StreamReader usfxToXhtmlReader = new IO.StreamReader(
				Assembly.GetExecutingAssembly().GetManifestResourceStream("Paratext.ScriptureEditor.NoteUsfxToFormattedXHtml.xslt"));
			xslUsfxToXhtml = UsfmEditorControl.LoadXsltFromString(usfxToXhtmlReader.ReadToEnd());

			// Base scripture CSS followed by the CSS of every annotation source in the list at
			// this point, one per line.
			string css = ScriptureView.ScriptureBaseCSS + "\r\n";
			foreach (AnnotationSource source in annotationSources)
				css += source.Css + "\r\n";
			uiUsfmEditorControl.Setup(scrText, css, xslUsfxToXhtml, editable ? xslXhtmlToUsfm : null, null, handlers);

			this.uiUsfmEditorControl.ContextMenuEditHandler.CreateContextMenu += new EventHandler<CreateContextMenuEventArgs>(ContextMenuEditHandler_CreateContextMenu);

			uiUsfmEditorControl.Editable = editable;
			// Assigned after Setup and Editable, because the transforms and handlers must be in
			// place before the content is rendered.
			uiUsfmEditorControl.Usfm = contents;

			// With no initial selection the caret goes to the end of the note text.
			if (initialSelection != null)
			{
				// Select text not formatting
				uiUsfmEditorControl.Perform(delegate { Selection = initialSelection; });
			}
			else
			{
				// Clear the selection
				uiUsfmEditorControl.Perform(MoveSelectionToEnd);

			}

			initializing = false;
		}

		/// <summary>
		/// Private, fake constructor to keep the designer happy.
		/// </summary>
		private NoteEditForm()
		{
			InitializeComponent();
			NetLoc.Localizer.Ctrl(this);
		}

		/// <summary>
		/// This handler is required to make UsfmEditorControl supply our standard context menu items.
		/// </summary>
		void ContextMenuEditHandler_CreateContextMenu(object sender, CreateContextMenuEventArgs e)
		{
			uiUsfmEditorControl.AddStandardContextMenuItems(e.ContextMenuStrip);
		}

		/// <summary>
		/// Call after construction; later changes to annotations for this project's text reformat
		/// the note.
		/// </summary>
		public void AddAnnotationSource(AnnotationSource annotationSource)
		{
			annotationSources.Add(annotationSource);
			annotationSource.AnnotationsChanged += new EventHandler<AnnotationsChangedEventArgs>(annotationSource_AnnotationsChanged);
		}

		private void annotationSource_AnnotationsChanged(object sender, AnnotationsChangedEventArgs e)
		{
			// Changes for other projects' texts are ignored.
			if (e.ScrTextName == scrText.Name)
				Reformat();
		}

		/// <summary>
		/// The ScrText of this Scipture text.
		/// </summary>
		public ScrText ScriptureText
		{
			get
			{
				return scrText;
			}
		}

		/// <summary>
		/// Get the main ToolStrip, used for composing menus in scripture views.
		/// </summary>
		public ToolStrip MainToolStrip
		{
			get
			{
				return uiToolStrip;
			}
		}

		/// <summary>
		/// Becomes effective when OK is pressed.
		/// </summary>
		private void Save()
		{
			// Trimming keeps surrounding whitespace out of the note, since InsertNote places
			// Contents directly between the caller and the closing marker.
			caller = uiCaller.Text;
			contents = uiUsfmEditorControl.Usfm.Trim();
		}

		/// <summary>
		/// The tag representing this note (e.g. "f" or "x")
		/// </summary>
		public string NoteMarker
		{
			get
			{
				return noteMarker;
			}
		}

		/// <summary>
		/// The string to replace the footnote or xref caller (usually "*")
		/// </summary>
		public string Caller
		{
			get
			{
				return caller;
			}
		}

		/// <summary>
		/// The contents of the \f or \x, e.g. reference and footnote text.
		/// </summary>
		public string Contents
		{
			get
			{
				return contents;
			}
		}

		private UsfmEditorControl uiUsfmEditorControl;
		private TableLayoutPanel tableLayoutPanel1;
		private Button uiCancel;
		private Button uiOK;

		public UsfmEditorControl EditorControl
		{
			get
			{
				return uiUsfmEditorControl;
			}
		}

		public int Offset
		{
			get
			{
				return offset;
			}
		}

		/// <summary>
		/// The selection.
		/// </summary>
		public ScriptureSelection Selection
		{
			get
			{
				// With no selection, or with missing text, the result holds only the verse
				// reference.
				IHTMLTxtRange range = HtmlUtilities.GetSelection(uiUsfmEditorControl.HtmlEditor.HtmlDocument2);
				if (range == null || range.text == null || range.htmlText == null)
				{
					return new ScriptureSelection(verseRef);
				}

				HtmlUtilities.TrimSelection(range);
				// A selection whose HTML contains a backslash or a "<!--usfm:" comment spans
				// markup, and a SelectionComplexException is thrown instead of returning a
				// position.
				if (range.htmlText != null)
				{
					// this may not be entirely foolproof, there may be other backslashes allowed in set to begin with
					if (range.htmlText.Contains("\\") || range.htmlText.Contains("<!--usfm:"))
						throw new SelectionComplexException();
				}

				ScriptureSelection result = new ScriptureSelection();
				result.VerseRef = verseRef;
				result.SelectedText = range.text;
				// Example: the selection starts at USFM position 5 inside the note and offset is
				// 40, so StartPosition is 45 within the verse.
				result.StartPosition = uiUsfmEditorControl.FindUsfmPosition(range, null) + offset;
				return result;
			}
			set
			{
				// The setter subtracts the same offset through SelectUsfmSelection, mapping a
				// verse position back into the note body.
				uiUsfmEditorControl.SelectUsfmSelection(value, uiUsfmEditorControl.HtmlEditor.HtmlDocument2.GetBody(), offset, null, null);
			}
		}

		/// <summary>
		/// Some of the contents may have changed, e.g. due to an annotation being edited. Ensure display is up to date.
		/// </summary>
		public void Reformat()
		{
			uiUsfmEditorControl.Reformat();
		}

		private void uiOK_Click(object sender, EventArgs e)
		{
			Save();
		}

		private void uiNoteType_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (initializing)
				return;

			noteMarker = noteTypes[uiNoteType.SelectedIndex].Value.ToString();

			uiUsfmEditorControl.XslParams["noteStyle"] = noteMarker;

			// The display is reformatted and the toolbar updated only when the form is visible;
			// during setup the first rendering picks up the parameter.
			if (Visible)
			{
				uiUsfmEditorControl.Reformat();
				stylesToolStripManager.UpdateToolStrip();
			}

			// Changing the type always resets the caller: markers starting with "x" get "-", all
			// others get "+", discarding any custom caller.
			uiCaller.Text = noteMarker.StartsWith("x") ? "-" : "+";
		}

		private void uiCaller_TextUpdate(object sender, EventArgs e)
		{
			// Removes spaces that reach the text without a key press, so a pasted "a b" becomes
			// "ab"; uiCaller_KeyPress blocks typed whitespace.
			if (uiCaller.Text.Contains(" "))
				uiCaller.Text = uiCaller.Text.Replace(" ", ""); // no spaces in callers
		}

		private ToolStripComboBox uiNoteType;
		private ToolStripContainer toolStripContainer1;
		private ToolStrip uiToolStrip;
		private ToolStripComboBox uiCaller;
		private ToolStripSeparator toolStripSeparator1;
		private ToolTip uiToolTip;

		private void uiCaller_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (Char.IsWhiteSpace(e.KeyChar))
				e.Handled = true;
		}

		/// <summary>
		/// The note's annotations are marked in its USFX, and the annotation handlers get their map,
		/// as the scripture editor's do.
		/// </summary>
		private void uiUsfmEditorControl_ProcessUsfx(object sender, ProcessXmlEventArgs args)
		{
			Annotator annotator = new Annotator();
			annotator.AnnotationSources.AddRange(annotationSources);
			var aMap = annotator.AnnotateUsfxFragment(args.XmlDocument.CreateNavigator(), scrText.Name, verseRef, offset);
			annotationClickEditHandler.AnnotationMap = aMap;
			annotationToolTipEditHandler.AnnotationMap = aMap;
		}

		private void NoteEditForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			// A new delegate with the same target and method removes the earlier subscription, so
			// the sources stop holding this closed form.
			foreach (AnnotationSource source in annotationSources)
				source.AnnotationsChanged -= new EventHandler<AnnotationsChangedEventArgs>(annotationSource_AnnotationsChanged);
		}

		private void NoteEditForm_Deactivate(object sender, EventArgs e)
		{
			// Hides the tooltip so it does not stay on screen after the dialog loses focus.
			uiToolTip.Hide(uiUsfmEditorControl);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NoteEditForm));
			this.uiToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.uiOK = new System.Windows.Forms.Button();
			this.uiCancel = new System.Windows.Forms.Button();
			this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.uiUsfmEditorControl = new Paratext.ScriptureEditor.UsfmEditorControl();
			this.uiToolStrip = new System.Windows.Forms.ToolStrip();
			this.uiNoteType = new System.Windows.Forms.ToolStripComboBox();
			this.uiCaller = new System.Windows.Forms.ToolStripComboBox();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripContainer1.ContentPanel.SuspendLayout();
			this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
			this.toolStripContainer1.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.uiToolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// uiOK
			// 
			this.uiOK.AutoSize = true;
			this.uiOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.uiOK.Location = new System.Drawing.Point(287, 261);
			this.uiOK.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.uiOK.Name = "uiOK";
			this.uiOK.Size = new System.Drawing.Size(91, 23);
			this.uiOK.TabIndex = 1;
			this.uiOK.Text = "OK";
			this.uiOK.UseVisualStyleBackColor = true;
			this.uiOK.Click += new System.EventHandler(this.uiOK_Click);
			// 
			// uiCancel
			// 
			this.uiCancel.AutoSize = true;
			this.uiCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.uiCancel.Location = new System.Drawing.Point(382, 261);
			this.uiCancel.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.uiCancel.Name = "uiCancel";
			this.uiCancel.Size = new System.Drawing.Size(91, 23);
			this.uiCancel.TabIndex = 2;
			this.uiCancel.Text = "Cancel";
			this.uiCancel.UseVisualStyleBackColor = true;
			// 
			// toolStripContainer1
			// 
			// 
			// toolStripContainer1.ContentPanel
			// 
			this.toolStripContainer1.ContentPanel.Controls.Add(this.tableLayoutPanel1);
			this.toolStripContainer1.ContentPanel.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(475, 286);
			this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
			this.toolStripContainer1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.toolStripContainer1.Name = "toolStripContainer1";
			this.toolStripContainer1.Size = new System.Drawing.Size(475, 311);
			this.toolStripContainer1.TabIndex = 3;
			this.toolStripContainer1.Text = "toolStripContainer1";
			// 
			// toolStripContainer1.TopToolStripPanel
			// 
			this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.uiToolStrip);
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.uiCancel, 2, 1);
			this.tableLayoutPanel1.Controls.Add(this.uiOK, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.uiUsfmEditorControl, 0, 0);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 16F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(475, 286);
			this.tableLayoutPanel1.TabIndex = 2;
			// 
			// uiUsfmEditorControl
			// 
			this.uiUsfmEditorControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.uiUsfmEditorControl.AutomaticReformating = true;
			this.uiUsfmEditorControl.BackColor = System.Drawing.Color.White;
			this.tableLayoutPanel1.SetColumnSpan(this.uiUsfmEditorControl, 3);
			this.uiUsfmEditorControl.KeyboardZoomEnabled = true;
			this.uiUsfmEditorControl.Location = new System.Drawing.Point(2, 2);
			this.uiUsfmEditorControl.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.uiUsfmEditorControl.Name = "uiUsfmEditorControl";
			this.uiUsfmEditorControl.PerformLateActivation = true;
			this.uiUsfmEditorControl.Size = new System.Drawing.Size(471, 255);
			this.uiUsfmEditorControl.TabIndex = 0;
			this.uiUsfmEditorControl.ProcessUsfx += new Paratext.ScriptureEditor.UsfmEditorControl.ProcessUsfxHandler(this.uiUsfmEditorControl_ProcessUsfx);
			// 
			// uiToolStrip
			// 
			this.uiToolStrip.Dock = System.Windows.Forms.DockStyle.None;
			this.uiToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.uiNoteType,
            this.uiCaller,
            this.toolStripSeparator1});
			this.uiToolStrip.Location = new System.Drawing.Point(3, 0);
			this.uiToolStrip.Name = "uiToolStrip";
			this.uiToolStrip.Size = new System.Drawing.Size(330, 25);
			this.uiToolStrip.TabIndex = 8;
			// 
			// uiNoteType
			// 
			this.uiNoteType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.uiNoteType.Name = "uiNoteType";
			this.uiNoteType.Size = new System.Drawing.Size(200, 25);
			this.uiNoteType.SelectedIndexChanged += new System.EventHandler(this.uiNoteType_SelectedIndexChanged);
			// 
			// uiCaller
			// 
			this.uiCaller.Items.AddRange(new object[] {
            "+",
            "-"});
			this.uiCaller.Name = "uiCaller";
			this.uiCaller.Size = new System.Drawing.Size(75, 25);
			this.uiCaller.TextUpdate += new System.EventHandler(this.uiCaller_TextUpdate);
			this.uiCaller.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.uiCaller_KeyPress);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// NoteEditForm
			// 
			this.AcceptButton = this.uiOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.uiCancel;
			this.ClientSize = new System.Drawing.Size(475, 311);
			this.Controls.Add(this.toolStripContainer1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
			this.Name = "NoteEditForm";
			this.ShowInTaskbar = false;
			this.Text = "Note Editor";
			this.Deactivate += new System.EventHandler(this.NoteEditForm_Deactivate);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.NoteEditForm_FormClosed);
			this.toolStripContainer1.ContentPanel.ResumeLayout(false);
			this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
			this.toolStripContainer1.TopToolStripPanel.PerformLayout();
			this.toolStripContainer1.ResumeLayout(false);
			this.toolStripContainer1.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.uiToolStrip.ResumeLayout(false);
			this.uiToolStrip.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Moves the selection to the end of the text.
		/// </summary>
		private void MoveSelectionToEnd()
		{
			IHTMLTxtRange range = HtmlUtilities.GetSelection(uiUsfmEditorControl.HtmlEditor.HtmlDocument2);
			if (range != null)
			{
				// Moving 100000 characters forward stops at the end of the text, so any shorter
				// note leaves a collapsed caret at its end.
				range.move("character", 100000);
				range.select();
			}
		}
	}

	/// <summary>
	/// Handler for revealing the note edit dialog.
	/// </summary>
	class NoteEditorEditHandler : BasicEditHandler
	{
		ScriptureEditorControl scriptureEditor;

		public NoteEditorEditHandler(ScriptureEditorControl scriptureEditor)
			: base(scriptureEditor.EditorControl)
		{
			this.scriptureEditor = scriptureEditor;
		}

		public override int PreHandleEvent(int inEvtDispId, IHTMLEventObj e)
		{
			// Only a mouseup on a caller span opens the editor; every other event passes through
			// with the same return value.
			if (e.EventType.Equals("mouseup") && NoteUtils.IsElementCaller(e.SrcElement))
			{
				NoteUtils.ShowNoteEditForm(e.SrcElement, scriptureEditor);
			}

			return S_FALSE;
		}
	}

	class NoteToolTipEditHandler : ToolTipEditHandler
	{
		UsfmEditorControl usfmEditorControl;

		public NoteToolTipEditHandler(UsfmEditorControl editorControl)
			: base(editorControl)
		{
			usfmEditorControl = editorControl;
		}

		protected override bool IsMatch(IHTMLElement elem)
		{
			return NoteUtils.IsElementCaller(elem);
		}

		protected override string GetTipText(IHTMLElement elem)
		{
			string noteUsfm = NoteUtils.GetNoteUsfm(elem);
			// In right-to-left texts each space is preceded by U+200F, the right-to-left mark, so
			// the markup reads in the right direction in the tooltip.
			if (usfmEditorControl.ScriptureText.RightToLeft)
			{
				noteUsfm = noteUsfm.Replace(" ", "\u200F ");
			}
			return noteUsfm;
		}
	}


	internal class NoteUtils
	{
		public static bool IsElementCaller(IHTMLElement elem)
		{
			// Any SPAN whose class name begins with "caller" counts; a null class name is rejected
			// before StartsWith is called.
			return elem.tagName == "SPAN" && elem.className != null && elem.className.StartsWith("caller");
		}

		public static void ShowNoteEditForm(IHTMLElement elem, ScriptureEditorControl scriptureEditor)
		{
			// Get the node elements of interest.
			IHTMLDOMNode span = elem as IHTMLDOMNode;
			// Child nodes 1, 2 and 3 are taken as the marker, the caller and the escaped content,
			// in that order.
			IHTMLDOMNode noteStyle = span.childNodes.item(1) as IHTMLDOMNode;
			IHTMLDOMNode callerNode = span.childNodes.item(2) as IHTMLDOMNode;
			IHTMLDOMNode content = span.childNodes.item(3) as IHTMLDOMNode;

			// Determine where this note is in terms of verse and offset from start
			IHTMLBodyElement body = scriptureEditor.EditorControl.HtmlEditor.HtmlDocument2.GetBody() as IHTMLBodyElement;
			IHTMLTxtRange range = body.createTextRange();
			range.moveToElementText(elem);
			range.moveStart("character", 1);
			range.moveStart("character", -1);
			IHTMLElement verseRefElement = scriptureEditor.FindVerseRefElement(range);
			VerseRef verseRef = scriptureEditor.GetReferenceForElement(verseRefElement);
			// Offset of the note from the verse start, handed to the dialog so its Selection
			// positions are relative to the verse.
			int offset = scriptureEditor.EditorControl.FindUsfmPosition(range, verseRefElement);

			// Edit the footnote
			NoteEditForm f = new NoteEditForm(scriptureEditor.ScriptureText,
				scriptureEditor.EditorControl.Editable, noteStyle.nodeValue.ToString().Trim(),
				callerNode.nodeValue.ToString().Trim(), Paratext.FormattedEditor.XsltExtensions.UnescapeComment(content.nodeValue.ToString()), verseRef, offset, null);
			// Only OK writes back; the content is escaped again the same way CreateNoteHtml
			// escapes it, and Cancel leaves the nodes unchanged.
			if (f.ShowDialog() == DialogResult.OK)
			{
				noteStyle.nodeValue = f.NoteMarker;
				callerNode.nodeValue = f.Caller;
				content.nodeValue = Paratext.FormattedEditor.XsltExtensions.EscapeComment(f.Contents);
			}
			f.Dispose();
		}

		public static void InsertNote(ScriptureEditorControl scriptureEditor, IHTMLTxtRange range, string marker)
		{
			// Determine where this note is in terms of verse and offset from start
			IHTMLElement verseRefElement = scriptureEditor.FindVerseRefElement(range);
			VerseRef verseRef = scriptureEditor.GetReferenceForElement(verseRefElement);
			int offset = scriptureEditor.EditorControl.FindUsfmPosition(range, verseRefElement);
			// Decide a default caller and contents
			string caller = marker.StartsWith("x") ? "-" : "+";
			string noteContent = "";
			// trashing any selected text - not a big deal since it can be undone
			string referenceSeparator = Settings.Default.NoteUtils_ReferenceSeparator;
			// Example: chapter 3, verse 16 and separator ":" give "\fr 3:16 \ft" for an "f" marker
			// and "\xo 3:16 \xt" for an "x" marker; any other marker starts empty.
			if (marker.StartsWith("f"))
				noteContent = String.Format("\\fr {0}{1}{2} \\ft", verseRef.Chapter, referenceSeparator, verseRef.Verse);
			else if (marker.StartsWith("x"))
				noteContent = String.Format(@"\xo {0}{1}{2} \xt", verseRef.Chapter, referenceSeparator, verseRef.Verse);

			// Edit the footnote
			NoteEditForm noteEditForm = new NoteEditForm(scriptureEditor.EditorControl.ScriptureText,
				scriptureEditor.Editable, marker.Trim(), caller, noteContent, verseRef, offset, null);
			if (noteEditForm.ShowDialog() == DialogResult.OK)
			{
				// Get the raw XML corresponding to the content, and put it after the selected text and before the end.
				string formattedFootnoteText = String.Format(@"\{0} {1} {2}\{0}*", noteEditForm.NoteMarker, noteEditForm.Caller, noteEditForm.Contents);
				// This replaces the selected text. The range then collapses to its end and moves
				// back one less than the inserted length, leaving the caret one character after
				// the start of the note.
				range.text = formattedFootnoteText;
				range.collapse(false);
				range.move("character", -formattedFootnoteText.Length + 1);
				range.select();

				// remember the reference separator
				Match m = Regex.Match(noteEditForm.Contents, @"^\\(?:fr|xo) \d+(?<sep>.)\d+", RegexOptions.Singleline);
				if (m.Groups["sep"].Captures.Count > 0)
					Settings.Default.NoteUtils_ReferenceSeparator = m.Groups["sep"].Captures[0].Value;
			}
			noteEditForm.Dispose();
		}

		public static string GetNoteUsfm(IHTMLElement elem)
		{
			// Get the node elements of interest.
			IHTMLDOMNode span = elem as IHTMLDOMNode;
			IHTMLDOMNode noteStyle = span.childNodes.item(1) as IHTMLDOMNode;
			IHTMLDOMNode callerNode = span.childNodes.item(2) as IHTMLDOMNode;
			IHTMLDOMNode content = span.childNodes.item(3) as IHTMLDOMNode;

			// Null node values become empty strings, so a partial span still gives well-formed
			// "\marker caller content\marker*" text.
			return string.Format(@"\{0} {1} {2}\{0}*", noteStyle.nodeValue == null ? "" : noteStyle.nodeValue.ToString(),
				callerNode.nodeValue == null ? "" : callerNode.nodeValue.ToString(),
				content.nodeValue == null ? "" : Paratext.FormattedEditor.XsltExtensions.UnescapeComment(content.nodeValue.ToString()));
		}

		public static string CreateNoteHtml(string noteMarker, string caller, string contents)
		{
			// Builds the same USFM shape as InsertNote, so "f", "+" and "text" give "\f +
			// text\f*".
			string usfm = string.Format(@"\{0} {1} {2}\{0}*", noteMarker, caller, contents);

			// The span shows "*" and stores the parts in comments; contents and full USFM are
			// escaped, and the "usfm:" prefix is the one the Selection getter rejects.
			return string.Format(@"<span class=""caller"">*<!--{0}--><!--{1}--><!--{2}--><!--usfm:1:{3}--></span>",
					noteMarker, caller, Paratext.FormattedEditor.XsltExtensions.EscapeComment(contents), Paratext.FormattedEditor.XsltExtensions.EscapeComment(usfm));
		}
	}
}
