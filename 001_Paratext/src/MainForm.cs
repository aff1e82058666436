/*
 * The main window. Its menu opens the program's tools. Ctrl+Tab in any of the program's windows
 * shows a SwitcherPopup over the open windows and activates the one chosen when Ctrl is released.
 * The window keeps its place through DialogRestorer.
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

		public MainForm()
		{
			Name = "MainForm";
			Text = "Scripture Projects";
			ClientSize = new Size(640, 420);

			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem tools = new ToolStripMenuItem("&Tools");
			tools.DropDownItems.Add("&Debug Console", null, delegate { new DebugConsole().Show(); });
			menu.Items.Add(tools);
			MainMenuStrip = menu;
			Controls.Add(menu);

			DialogRestorer.Register(this);
			Application.AddMessageFilter(this);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			Application.RemoveMessageFilter(this);
			base.OnFormClosed(e);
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
