/*
 * The dialog of Project > Compare With...: it lists the projects other than the one being
 * compared, and gives the one chosen when the user presses Compare (DialogResult.OK).
 */
using System.Windows.Forms;

namespace Paratext
{
	public class ChooseProjectForm : Form
	{
		private readonly ListBox uiProjects = new ListBox();

		public ChooseProjectForm(ScrText scrText)
		{
			Name = "ChooseProjectForm";
			Text = "Compare " + scrText.Name + " with";
			StandardDialog.Fix(this);

			uiProjects.Dock = DockStyle.Fill;
			uiProjects.IntegralHeight = false;
			foreach (ScrText other in ScrTextCollection.ScrTexts)
				if (other != scrText)
					uiProjects.Items.Add(other);
			if (uiProjects.Items.Count > 0)
				uiProjects.SelectedIndex = 0;
			Controls.Add(uiProjects);

			StandardDialog.AddButtons(this, "compare", "Compare");
		}

		/// <summary>
		/// The project chosen, or null.
		/// </summary>
		public ScrText SelectedProject
		{
			get { return uiProjects.SelectedItem as ScrText; }
		}
	}
}
