/*
 * A window working on a project at the reference of the main window: it follows the main
 * window's reference, answers its menu's shortcut keys itself, and asks to save the changes on
 * closing, as on moving to another chapter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Paratext
{
	public abstract class ProjectForm : Form
	{
		protected readonly MainForm mainForm;
		private readonly Dictionary<Keys, Action> shortcuts = new Dictionary<Keys, Action>();

		protected ProjectForm(MainForm mainForm)
		{
			this.mainForm = mainForm;
			mainForm.ReferenceChanged += mainForm_ReferenceChanged;
		}

		/// <summary>Shows the reference the main window moved to.</summary>
		protected abstract void FollowReference(VerseRef reference);

		/// <summary>Asks to save the changes; true when the user cancels.</summary>
		protected abstract bool PromptAndSave();

		/// <summary>A menu item with its shortcut, which the window answers itself.</summary>
		protected ToolStripMenuItem Item(string text, Keys shortcut, Action command)
		{
			shortcuts[shortcut] = command;
			return new ToolStripMenuItem(text, null, delegate { command(); }, shortcut);
		}

		/// <summary>
		/// The menu's shortcut keys; Mono finds them only in menus that have been opened.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			Action command;
			if (shortcuts.TryGetValue(keyData, out command))
			{
				command();
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void mainForm_ReferenceChanged(object sender, EventArgs e)
		{
			FollowReference(mainForm.Reference);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (!e.Cancel && PromptAndSave())
				e.Cancel = true;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			mainForm.ReferenceChanged -= mainForm_ReferenceChanged;
			base.OnFormClosed(e);
		}
	}
}
