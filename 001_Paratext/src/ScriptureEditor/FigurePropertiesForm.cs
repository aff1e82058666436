/*
 * Edits the parts of a \fig marker: description, picture file, size, location, copyright,
 * caption and reference, kept as the marker's seven fields separated by '|'. The picture is
 * chosen from the project's figures folder, and shown from there.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NetLoc;

namespace Paratext.ScriptureEditor
{
	public class FigurePropertiesForm : Form
	{
		private static readonly string[] labels = { "Description", "Picture file", "Size (col or span)", "Location", "Copyright", "Caption", "Reference" };
		private readonly TextBox[] fields = new TextBox[labels.Length];
		private readonly ScrText scrText;

		public FigurePropertiesForm(ScrText scrText)
		{
			this.scrText = scrText;
			Text = Localizer.Str("Figure Properties");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(420, 24 * labels.Length + 50);
			for (int i = 0; i < labels.Length; i++)
			{
				Controls.Add(new Label { Text = Localizer.Str(labels[i]), Location = new Point(8, 10 + 24 * i), Size = new Size(120, 20) });
				fields[i] = new TextBox { Location = new Point(130, 8 + 24 * i), Size = new Size(i == 1 ? 210 : 280, 20) };
				Controls.Add(fields[i]);
			}
			Button browse = new Button { Text = "...", Location = new Point(344, 7 + 24), Size = new Size(26, 22) };
			browse.Click += browse_Click;
			Controls.Add(browse);
			Button show = new Button { Text = Localizer.Str("Show"), Location = new Point(372, 7 + 24), Size = new Size(40, 22) };
			show.Click += delegate { using (FigureDisplayForm form = new FigureDisplayForm(scrText, fields[1].Text)) form.ShowDialog(this); };
			Controls.Add(show);
			Button ok = new Button { Text = Localizer.Str("OK"), DialogResult = DialogResult.OK, Location = new Point(250, ClientSize.Height - 34) };
			Button cancel = new Button { Text = Localizer.Str("Cancel"), DialogResult = DialogResult.Cancel, Location = new Point(335, ClientSize.Height - 34) };
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>Takes the seven fields of a \fig marker, such as "||col||||JHN 3.16".</summary>
		public void LoadData(string data)
		{
			string[] parts = data.Split('|');
			for (int i = 0; i < fields.Length; i++)
				fields[i].Text = i < parts.Length ? parts[i] : "";
		}

		/// <summary>Gives the seven fields joined by '|'; a '|' typed in a field is dropped.</summary>
		public string SaveData()
		{
			return string.Join("|", Array.ConvertAll(fields, f => f.Text.Replace("|", "")));
		}

		private void browse_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				string figures = Path.Combine(scrText.Directory, "figures");
				if (Directory.Exists(figures))
					dialog.InitialDirectory = figures;
				if (dialog.ShowDialog(this) == DialogResult.OK)
					fields[1].Text = Path.GetFileName(dialog.FileName);
			}
		}
	}
}
