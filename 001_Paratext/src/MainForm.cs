/*
 * The main window: the projects of the settings folder, kept current as the collection changes,
 * with the projects that failed to load reported below them, and a box for the scripture
 * reference that the windows work on. Its menu opens the program's tools. Ctrl+Tab in any of the
 * program's windows shows a SwitcherPopup over the open windows and activates the one chosen
 * when Ctrl is released. The window keeps its place through DialogRestorer.
 */
using System.Drawing;
using System.Windows.Forms;
using ElleTro.Library;
using Library;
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
			ToolStripMenuItem tools = new ToolStripMenuItem("&Tools");
			tools.DropDownItems.Add("&Debug Console", null, delegate { new DebugConsole().Show(); });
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
			ListProjects();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			ScrTextCollection.ScrTextCollectionChanged -= ScrTextCollection_Changed;
			Application.RemoveMessageFilter(this);
			base.OnFormClosed(e);
		}

		/// <summary>
		/// The reference in the box; text that does not parse leaves the last good reference.
		/// </summary>
		public VerseRef Reference
		{
			get { return reference; }
			set
			{
				reference = value;
				uiReference.Text = value.ToString();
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
				Reference = new VerseRef(uiReference.Text);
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
