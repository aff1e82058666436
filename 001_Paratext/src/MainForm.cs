/*
 * The main window: the projects of the settings folder, kept current as the collection changes,
 * with the projects that failed to load reported below them, and a box for the scripture
 * reference that the windows work on. Its menu opens the program's tools. Ctrl+Tab in any of the
 * program's windows shows a SwitcherPopup over the open windows and activates the one chosen
 * when Ctrl is released. The window keeps its place through DialogRestorer. The reference is shared
 * with other programs through FocusSharer, and a reference they share moves the window to it. At
 * its first showing the window offers to upgrade the projects kept one file a chapter. Safe mode
 * (FunctionalityLimiter) hides the items its data file marks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ElleTro.Library;
using Library;
using Paratext.ScriptureEditor;
using Utilities;

namespace Paratext
{
	public class MainForm : Form, IMessageFilter
	{
		private const int WM_KEYDOWN = 0x100;
		private readonly ListBox uiProjects = new ListBox();
		private readonly TextBox uiReference = new TextBox();
		private readonly Label uiErrors = new Label();
		private VerseRef reference = new VerseRef("MAT 1:1");
		private static ScriptureViewSource viewSource;

		public MainForm()
		{
			Name = "MainForm";
			Text = "Scripture Projects";
			ClientSize = new Size(640, 420);

			uiProjects.Dock = DockStyle.Fill;
			uiProjects.IntegralHeight = false;
			Controls.Add(uiProjects);
			uiErrors.Dock = DockStyle.Bottom;
			uiErrors.AutoSize = true;
			uiErrors.ForeColor = Color.DarkRed;
			uiErrors.Text = ScrTextCollection.ErrorMessages.Trim();
			Controls.Add(uiErrors);
			uiReference.Dock = DockStyle.Top;
			uiReference.Text = reference.ToString();
			uiReference.Leave += delegate { ParseReference(); };
			uiReference.KeyDown += uiReference_KeyDown;
			Controls.Add(uiReference);

			MenuStrip menu = new MenuStrip();
			menu.Name = "menu";
			ToolStripMenuItem project = new ToolStripMenuItem("&Project");
			project.Name = "project";
			project.DropDownItems.Add("&Open", null, delegate { OpenEditor(); }).Name = "open";
			project.DropDownItems.Add("&Text Collection", null, delegate { OpenTextCollection(); }).Name = "textCollection";
			project.DropDownItems.Add("Compare &With...", null, delegate { CompareWith(); }).Name = "compareWith";
			project.DropDownItems.Add("Delete &Books...", null, delegate { DeleteBooks(); }).Name = "deleteBooks";
			project.DropDownItems.Add("Delete Pro&ject", null, delegate { DeleteProject(); }).Name = "deleteProject";
			menu.Items.Add(project);
			ToolStripMenuItem tools = new ToolStripMenuItem("&Tools");
			tools.Name = "tools";
			tools.DropDownItems.Add("&Debug Console", null, delegate { new DebugConsole().Show(); });
			ToolStripMenuItem safeMode = new ToolStripMenuItem("&Safe Mode");
			safeMode.Name = "safeMode";
			safeMode.CheckOnClick = true;
			safeMode.Checked = FunctionalityLimiter.Default.SafeMode;
			safeMode.CheckedChanged += delegate { FunctionalityLimiter.Default.SafeMode = safeMode.Checked; };
			tools.DropDownItems.Add(safeMode);
			menu.Items.Add(tools);
			ToolStripMenuItem help = new ToolStripMenuItem("&Help");
			// The updates the feed offers, or that there are none; a feed that cannot be read is reported.
			help.DropDownItems.Add("Check for &Updates", null, delegate
			{
				if (!UpdaterForm.CheckForUpdateSync(UpdateInfo.Priorities.Optional))
					MessageBox.Show("The update feed \"" + UpdateInfo.UpdateUrl + "\" could not be read.", "Check for Updates",
						MessageBoxButtons.OK, MessageBoxIcon.Warning);
			});
			menu.Items.Add(help);
			MainMenuStrip = menu;
			Controls.Add(menu);

			DialogRestorer.Register(this);
			Application.AddMessageFilter(this);
			ScrTextCollection.ScrTextCollectionChanged += ScrTextCollection_Changed;
			FocusSharer.Instance.ReferenceReceived += FocusSharer_ReferenceReceived;
			ListProjects();
			FunctionalityLimiter.Default.SetupForm(this);
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			UpgradeByChapterProjects();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			ScrTextCollection.ScrTextCollectionChanged -= ScrTextCollection_Changed;
			FocusSharer.Instance.ReferenceReceived -= FocusSharer_ReferenceReceived;
			Application.RemoveMessageFilter(this);
			base.OnFormClosed(e);
		}

		/// <summary>
		/// The reference in the box; text that does not parse leaves the last good reference. A
		/// reference set is shared with other programs.
		/// </summary>
		public VerseRef Reference
		{
			get { return reference; }
			set
			{
				reference = value;
				uiReference.Text = value.ToString();
				FocusSharer.Instance.Reference = value;
			}
		}

		/// <summary>
		/// Moves to the reference another program shared, without sharing it back.
		/// </summary>
		private void FocusSharer_ReferenceReceived(object sender, EventArgs e)
		{
			VerseRef received = FocusSharer.Instance.Reference;
			if (received == null)
				return;
			reference = received;
			uiReference.Text = received.ToString();
			if (ReferenceChanged != null)
				ReferenceChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raised when the user types a reference in the box or another program shares one.
		/// </summary>
		public event EventHandler ReferenceChanged;

		/// <summary>
		/// The views of scripture the program's editors show.
		/// </summary>
		public static ScriptureViewSource ViewSource
		{
			get
			{
				if (viewSource == null)
				{
					viewSource = new ScriptureViewSource(true);
					viewSource.DefaultView = viewSource.GetViewByName("Standard");
				}
				return viewSource;
			}
		}

		/// <summary>
		/// Opens the selected project in an editor window at the reference.
		/// </summary>
		public EditorForm OpenEditor()
		{
			if (SelectedProject == null)
				return null;
			EditorForm editor = new EditorForm(this, SelectedProject);
			editor.Show();
			return editor;
		}

		/// <summary>
		/// Opens a text collection window, starting with the selected project, at the reference.
		/// </summary>
		public TextCollectionForm OpenTextCollection()
		{
			if (SelectedProject == null)
				return null;
			TextCollectionForm collection = new TextCollectionForm(this, SelectedProject);
			collection.Show();
			return collection;
		}

		/// <summary>
		/// Asks for a second project and opens a window comparing the selected project with it.
		/// </summary>
		public CompareForm CompareWith()
		{
			if (SelectedProject == null)
				return null;
			using (ChooseProjectForm form = new ChooseProjectForm(SelectedProject))
			{
				if (form.ShowDialog(this) != DialogResult.OK || form.SelectedProject == null)
					return null;
				CompareForm compare = new CompareForm(this, SelectedProject, form.SelectedProject);
				compare.Show();
				return compare;
			}
		}

		/// <summary>
		/// The project chosen in the list, or null.
		/// </summary>
		public ScrText SelectedProject
		{
			get { return uiProjects.SelectedItem as ScrText; }
		}

		private void ListProjects()
		{
			uiProjects.Items.Clear();
			foreach (ScrText scrText in ScrTextCollection.ScrTexts)
				uiProjects.Items.Add(scrText);
			if (uiProjects.Items.Count > 0)
				uiProjects.SelectedIndex = 0;
		}

		/// <summary>
		/// Asks whether to upgrade the projects kept one file a chapter, if there are any, and
		/// upgrades them one by one; a project that fails is reported and stays as it was.
		/// </summary>
		private void UpgradeByChapterProjects()
		{
			List<string> names = ScrTextCollection.GetByChapterProjects();
			if (names.Count == 0 || MessageBox.Show(this, "These projects keep one file a chapter: " + string.Join(", ", names)
				+ ".\nUpgrade them to one file a book? A copy of each project folder is kept as a backup.",
				"Upgrade projects", MessageBoxButtons.YesNo) != DialogResult.Yes)
				return;
			foreach (string name in names)
			{
				try
				{
					ScrTextCollection.UpgradeByChapterProject(name);
				}
				catch (Exception e)
				{
					MessageBox.Show(this, name + ": " + e.Message, "Upgrade projects");
				}
			}
		}

		/// <summary>
		/// Deletes the books chosen of the selected project; their files go to the trash.
		/// </summary>
		private void DeleteBooks()
		{
			ScrText scrText = SelectedProject;
			if (scrText == null)
				return;
			using (DeleteBooksForm form = new DeleteBooksForm(scrText))
			{
				if (form.ShowDialog(this) == DialogResult.OK)
					scrText.DeleteBooks(form.SelectedBooks);
			}
		}

		/// <summary>
		/// Deletes the selected project, once the user confirms; its files go to the trash.
		/// </summary>
		private void DeleteProject()
		{
			ScrText scrText = SelectedProject;
			if (scrText != null && MessageBox.Show(this, "Delete the project " + scrText + "? Its files go to the trash.",
				"Delete Project", MessageBoxButtons.YesNo) == DialogResult.Yes)
				scrText.DeleteProject();
		}

		private void ScrTextCollection_Changed(object sender, ScrTextCollectionChangedEventArgs e)
		{
			ListProjects();
		}

		private void uiReference_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
				ParseReference();
		}

		private void ParseReference()
		{
			try
			{
				VerseRef typed = new VerseRef(uiReference.Text);
				if (!typed.Equals(reference))
				{
					Reference = typed;
					if (ReferenceChanged != null)
						ReferenceChanged(this, EventArgs.Empty);
				}
			}
			catch (VerseRefException)
			{
				uiReference.Text = reference.ToString();
			}
		}

		public bool PreFilterMessage(ref Message m)
		{
			if (m.Msg != WM_KEYDOWN || (Keys)(int)m.WParam != Keys.Tab || (ModifierKeys & Keys.Control) == 0
				|| ActiveForm is SwitcherPopup)
				return false;
			Control target = FromHandle(m.HWnd);
			SwitchWindows(target == null ? ActiveForm : target.FindForm());
			return true;
		}

		/// <summary>
		/// Lists the open windows, starting on the one after the current window, and activates the
		/// one chosen.
		/// </summary>
		public void SwitchWindows(Form current)
		{
			DisplayValueList windows = new DisplayValueList();
			foreach (Form form in Application.OpenForms)
				windows.Add(form.Text, form);
			int next = (windows.LookupValueIndex(current, 0) + 1) % windows.Count;
			using (SwitcherPopup popup = new SwitcherPopup("Windows", windows, next, Keys.Tab, Keys.Control))
			{
				popup.ShowDialog(current);
				((Form)windows[popup.SelectedIndex].Value).Activate();
			}
		}
	}
}
