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
	public class EditorForm : Form
	{
		private readonly MainForm mainForm;
		private readonly ScriptureEditorControl editor = new ScriptureEditorControl();

		public EditorForm(MainForm mainForm, ScrText scrText)
		{
			this.mainForm = mainForm;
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
			edit.DropDownItems.Add(new ToolStripMenuItem("&Undo", null, delegate { editor.Undo(); }, Keys.Control | Keys.Z));
			edit.DropDownItems.Add(new ToolStripMenuItem("&Redo", null, delegate { editor.Redo(); }, Keys.Control | Keys.Y));
			edit.DropDownItems.Add(new ToolStripSeparator());
			edit.DropDownItems.Add(new ToolStripMenuItem("Cu&t", null, delegate { editor.Cut(); }, Keys.Control | Keys.X));
			edit.DropDownItems.Add(new ToolStripMenuItem("&Copy", null, delegate { editor.Copy(); }, Keys.Control | Keys.C));
			edit.DropDownItems.Add(new ToolStripMenuItem("&Paste", null, delegate { editor.Paste(); }, Keys.Control | Keys.V));
			edit.DropDownOpening += delegate
			{
				edit.DropDownItems[0].Enabled = editor.CanUndo;
				edit.DropDownItems[1].Enabled = editor.CanRedo;
				edit.DropDownItems[3].Enabled = editor.CanCut;
				edit.DropDownItems[5].Enabled = editor.CanPaste;
			};
			menu.Items.Add(edit);
			ToolStripMenuItem insert = new ToolStripMenuItem("&Insert");
			insert.DropDownItems.Add(new ToolStripMenuItem("&Verse Number", null, delegate { editor.InsertVerseNumber(); }, Keys.Control | Keys.K));
			menu.Items.Add(insert);
			ToolStripMenuItem view = new ToolStripMenuItem("&View");
			view.DropDownItems.Add(new ToolStripMenuItem("Zoom &In", null, delegate { editor.Zoom *= 1.25; }, Keys.Control | Keys.Oemplus));
			view.DropDownItems.Add(new ToolStripMenuItem("Zoom &Out", null, delegate { editor.Zoom /= 1.25; }, Keys.Control | Keys.OemMinus));
			menu.Items.Add(view);
			MainMenuStrip = menu;
			Controls.Add(menu);

			editor.LoadText(scrText, MainForm.ViewSource.GetViewByName("Standard"), mainForm.Reference, true);
			editor.ReferenceChanged += delegate { mainForm.Reference = editor.Reference; };
			mainForm.ReferenceChanged += mainForm_ReferenceChanged;
			DialogRestorer.Register(this);
		}

		public ScriptureEditorControl Editor
		{
			get { return editor; }
		}

		private void mainForm_ReferenceChanged(object sender, EventArgs e)
		{
			editor.Reference = mainForm.Reference;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (!e.Cancel && editor.PromptAndSave())
				e.Cancel = true;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			mainForm.ReferenceChanged -= mainForm_ReferenceChanged;
			base.OnFormClosed(e);
		}
	}
}
