/*
 * A window editing one project in the scripture editor, a chapter at a time, at the reference of
 * the main window; the two follow each other's reference. Its menu offers the editor's commands.
 * Closing the window, like moving to another chapter, asks to save the changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Paratext.ScriptureEditor;
using Utilities;

namespace Paratext
{
	/// <summary>
	/// An editor window: the menu commands and the reference overrides below all forward to the one
	/// ScriptureEditorControl it holds.
	/// </summary>
	public class EditorForm : ProjectForm
	{
		private readonly ScriptureEditorControl editor = new ScriptureEditorControl();

		public EditorForm(MainForm mainForm, ScrText scrText) : base(mainForm)
		{
			Name = "EditorForm";
			Text = scrText.ToString();
			ClientSize = new Size(640, 480);

			editor.Dock = DockStyle.Fill;
			Controls.Add(editor);
			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem file = new ToolStripMenuItem("&File");
			file.DropDownItems.Add("&Print", null, delegate { editor.DoPrint(false); });
			menu.Items.Add(file);
			ToolStripMenuItem edit = new ToolStripMenuItem("&Edit");
			edit.DropDownItems.Add(Item("&Undo", Keys.Control | Keys.Z, editor.Undo));
			edit.DropDownItems.Add(Item("&Redo", Keys.Control | Keys.Y, editor.Redo));
			edit.DropDownItems.Add(new ToolStripSeparator());
			edit.DropDownItems.Add(Item("Cu&t", Keys.Control | Keys.X, editor.Cut));
			edit.DropDownItems.Add(Item("&Copy", Keys.Control | Keys.C, editor.Copy));
			edit.DropDownItems.Add(Item("&Paste", Keys.Control | Keys.V, editor.Paste));
			// These lines find items by position, which counts the separator: 0 Undo, 1 Redo, 3
			// Cut, 5 Paste; Copy at 4 is never disabled. Adding or moving an item in the Edit menu
			// shifts these indexes, so they must be changed with it.
			edit.DropDownOpening += delegate
			{
				edit.DropDownItems[0].Enabled = editor.CanUndo;
				edit.DropDownItems[1].Enabled = editor.CanRedo;
				edit.DropDownItems[3].Enabled = editor.CanCut;
				edit.DropDownItems[5].Enabled = editor.CanPaste;
			};
			menu.Items.Add(edit);
			ToolStripMenuItem insert = new ToolStripMenuItem("&Insert");
			insert.DropDownItems.Add(Item("&Verse Number", Keys.Control | Keys.K, delegate { editor.InsertVerseNumber(); }));
			insert.DropDownItems.Add(new ToolStripMenuItem("&Footnote", null, delegate { editor.InsertNote(); }));
			// Index 1 is Footnote, checked each time the menu opens so it stays greyed out
			// wherever the editor says a note cannot go.
			insert.DropDownOpening += delegate { insert.DropDownItems[1].Enabled = editor.CanInsertNote; };
			menu.Items.Add(insert);
			ToolStripMenuItem view = new ToolStripMenuItem("&View");
			// Each step scales the zoom by 1.25, so In then Out returns to the same factor: 1.0
			// becomes 1.25, then 1.0 again.
			view.DropDownItems.Add(Item("Zoom &In", Keys.Control | Keys.Oemplus, delegate { editor.Zoom *= 1.25; }));
			view.DropDownItems.Add(Item("Zoom &Out", Keys.Control | Keys.OemMinus, delegate { editor.Zoom /= 1.25; }));
			menu.Items.Add(view);
			MainMenuStrip = menu;
			Controls.Add(menu);

			// The text opens at the main window's current reference.
			editor.LoadText(scrText, MainForm.ViewSource.GetViewByName("Standard"), mainForm.Reference, true);
			// Moving in the editor pushes its reference to the main window.
			editor.ReferenceChanged += delegate { mainForm.Reference = editor.Reference; };
			DialogRestorer.Register(this);
		}

		public ScriptureEditorControl Editor
		{
			get { return editor; }
		}

		/// <summary>
		/// The reference is handed to the editor unchanged.
		/// </summary>
		protected override void FollowReference(VerseRef reference)
		{
			editor.Reference = reference;
		}

		/// <summary>
		/// The editor's own result is returned as it is.
		/// </summary>
		protected override bool PromptAndSave()
		{
			return editor.PromptAndSave();
		}
	}
}
