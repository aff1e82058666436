/*
 * A window comparing two projects a chapter at a time, at the reference of the main window; the
 * two follow each other's reference. The left pane holds the new text (the selected project,
 * editable when the project is) with its added text marked, the right pane the old text (the
 * other project) with its removed text marked. Its menu offers the comparison's commands, and
 * View > Highlighted Differences shows the current chapter's USFM of both with the changes
 * highlighted. Closing the window, like moving to another chapter, asks to save the changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Paratext.ScriptureEditor;
using Paratext.UsfmDiff;
using Utilities;

namespace Paratext
{
	public class CompareForm : ProjectForm
	{
		private readonly ScrText newText;
		private readonly ScrText oldText;
		private readonly ScrDiffControl diff = new ScrDiffControl();

		public CompareForm(MainForm mainForm, ScrText newText, ScrText oldText) : base(mainForm)
		{
			this.newText = newText;
			this.oldText = oldText;
			Name = "CompareForm";
			Text = newText.Name + " compared with " + oldText.Name;
			ClientSize = new Size(900, 560);

			diff.Dock = DockStyle.Fill;
			Controls.Add(diff);
			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem file = new ToolStripMenuItem("&File");
			file.DropDownItems.Add(Item("&Save", Keys.Control | Keys.S, delegate { diff.Save(); }));
			file.DropDownItems.Add("&Export HTML...", null, delegate { ExportHtml(); });
			file.DropDownItems.Add("&Print", null, delegate { diff.Print(); });
			menu.Items.Add(file);
			ToolStripMenuItem go = new ToolStripMenuItem("&Go");
			go.DropDownItems.Add(Item("&First Difference", Keys.Control | Keys.F8, diff.GotoFirstDiff));
			go.DropDownItems.Add(Item("&Next Difference", Keys.F8, delegate { Found(diff.NextDiff(false)); }));
			go.DropDownItems.Add(Item("&Previous Difference", Keys.Shift | Keys.F8, delegate { Found(diff.PrevDiff()); }));
			menu.Items.Add(go);
			ToolStripMenuItem view = new ToolStripMenuItem("&View");
			view.DropDownItems.Add(Check("Hide &Unchanged Paragraphs", delegate(bool on) { diff.HideUnchangedPara = on; }));
			view.DropDownItems.Add(Check("Hide &Removed Text", delegate(bool on) { diff.HideRemovedText = on; }));
			view.DropDownItems.Add(Check("&Double Spaced", delegate(bool on) { diff.DoubleSpaced = on; }));
			view.DropDownItems.Add(new ToolStripSeparator());
			view.DropDownItems.Add(Item("Zoom &In", Keys.Control | Keys.Oemplus, delegate { diff.Zoom *= 1.25; }));
			view.DropDownItems.Add(Item("Zoom &Out", Keys.Control | Keys.OemMinus, delegate { diff.Zoom /= 1.25; }));
			view.DropDownItems.Add(new ToolStripSeparator());
			view.DropDownItems.Add("&Highlighted Differences", null, delegate { ShowHighlightedDifferences(); });
			menu.Items.Add(view);
			MainMenuStrip = menu;
			Controls.Add(menu);

			diff.Setup(newText, oldText, newText, newText.Editable ? newText : null, mainForm.Reference, true, true, false,
				MainForm.ViewSource.GetViewByName("Diff"));
			diff.ReferenceChanged += delegate { mainForm.Reference = diff.Reference; };
			DialogRestorer.Register(this);
		}

		public ScrDiffControl Diff
		{
			get { return diff; }
		}

		/// <summary>A menu item that is checked and unchecked by clicking it.</summary>
		private static ToolStripMenuItem Check(string text, Action<bool> changed)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(text);
			item.CheckOnClick = true;
			item.CheckedChanged += delegate { changed(item.Checked); };
			return item;
		}

		private void Found(bool found)
		{
			if (!found)
				MessageBox.Show(this, "There are no more differences.", Text);
		}

		private void ExportHtml()
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Filter = "HTML files (*.htm)|*.htm;*.html";
				dialog.FileName = newText.Name + " " + oldText.Name + ".htm";
				if (dialog.ShowDialog(this) == DialogResult.OK)
					diff.ExportHtml(dialog.FileName);
			}
		}

		/// <summary>
		/// A window with the USFM of the current chapter of both texts: the new text with its added
		/// parts highlighted, beside the old text with its removed parts highlighted.
		/// </summary>
		public Form ShowHighlightedDifferences()
		{
			VerseRef reference = diff.Reference;
			string newUsfm = diff.LeftEditorControl.EditorControl.Usfm;
			string oldUsfm = UsfmEditorControl.NormalizeUsfm(oldText.GetText(reference, true, true));
			Form form = new Form();
			form.Name = "HighlightedDifferences";
			form.Text = "Highlighted differences: " + reference.Book + " " + reference.Chapter + ", " + newText.Name
				+ " (left) and " + oldText.Name + " (right)";
			form.ClientSize = new Size(900, 560);
			SplitContainer split = new SplitContainer();
			split.Dock = DockStyle.Fill;
			UsfmDiffControl added = new UsfmDiffControl();
			added.Dock = DockStyle.Fill;
			split.Panel1.Controls.Add(added);
			UsfmDiffControl removed = new UsfmDiffControl();
			removed.Dock = DockStyle.Fill;
			split.Panel2.Controls.Add(removed);
			form.Controls.Add(split);
			form.Show(this);
			split.SplitterDistance = split.Width / 2;
			added.Setup(newText, newUsfm, oldUsfm, true);
			removed.Setup(newText, newUsfm, oldUsfm, false);
			return form;
		}

		/// <summary>The two panes share the window equally.</summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			SplitContainer panes = (SplitContainer)diff.Controls[0];
			panes.SplitterDistance = panes.Width / 2;
		}

		protected override void FollowReference(VerseRef reference)
		{
			diff.Reference = reference;
		}

		protected override bool PromptAndSave()
		{
			return diff.PromptAndSave();
		}
	}
}
