/*
 * A window showing the verse of the main window's reference in several texts, and one of them in
 * full beside them (TextCollectionControl); it starts with the project chosen in the main window.
 * The window and the main window follow each other's reference.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Paratext.TextCollection;
using Utilities;

namespace Paratext
{
	public class TextCollectionForm : Form
	{
		private readonly MainForm mainForm;
		private readonly TextCollectionControl collection = new TextCollectionControl();

		public TextCollectionForm(MainForm mainForm, ScrText scrText)
		{
			this.mainForm = mainForm;
			Name = "TextCollectionForm";
			Text = "Text Collection";
			ClientSize = new Size(640, 480);

			collection.Dock = DockStyle.Fill;
			Controls.Add(collection);
			collection.Items.Add(new TextCollectionItem(scrText, 1.0));
			collection.CurItem = 0;
			collection.Reference = mainForm.Reference;
			collection.Setup(MainForm.ViewSource);
			collection.ReferenceChanged += delegate { mainForm.Reference = collection.Reference; };
			mainForm.ReferenceChanged += mainForm_ReferenceChanged;
			DialogRestorer.Register(this);
		}

		public TextCollectionControl Collection
		{
			get { return collection; }
		}

		private void mainForm_ReferenceChanged(object sender, EventArgs e)
		{
			collection.Reference = mainForm.Reference;
			collection.Reload();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			mainForm.ReferenceChanged -= mainForm_ReferenceChanged;
			base.OnFormClosed(e);
		}
	}
}
