/*
 * The dialog that chooses texts, in order: the texts given are listed with those chosen before
 * first, in their order, and checked; the user checks the texts wanted. The choice can be saved
 * as a named list and chosen again through the bar at the top; the lists are kept in the user's
 * settings (SavedScrTextLists).
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Paratext.Properties;

namespace Paratext
{
	public class ScrTextListSelectionForm : Form
	{
		private readonly SettingSaverControl uiSaved = new SettingSaverControl();
		private readonly CheckedListBox uiTexts = new CheckedListBox();
		private readonly List<ScrText> allTexts;

		public ScrTextListSelectionForm(List<ScrText> allTexts, List<ScrText> preselected)
		{
			this.allTexts = allTexts;
			Name = "ScrTextListSelectionForm";
			Text = "Select Texts";
			ClientSize = new Size(320, 360);
			StartPosition = FormStartPosition.CenterParent;

			uiTexts.Dock = DockStyle.Fill;
			uiTexts.CheckOnClick = true;
			uiTexts.IntegralHeight = false;
			Controls.Add(uiTexts);
			StandardDialog.AddButtons(this, "ok", "OK");
			uiSaved.Dock = DockStyle.Top;
			Controls.Add(uiSaved);

			ShowTexts(preselected);
			uiSaved.Setup(Settings.Default.SavedScrTextLists);
			uiSaved.ItemSave += uiSaved_ItemSave;
			uiSaved.ItemSelected += uiSaved_ItemSelected;
		}

		/// <summary>
		/// The texts checked, in the order listed.
		/// </summary>
		public List<ScrText> Selections
		{
			get
			{
				List<ScrText> selections = new List<ScrText>();
				foreach (ScrText scrText in uiTexts.CheckedItems)
					selections.Add(scrText);
				return selections;
			}
		}

		/// <summary>
		/// Lists the chosen texts first, checked and in their order, then the others.
		/// </summary>
		private void ShowTexts(List<ScrText> chosen)
		{
			uiTexts.Items.Clear();
			foreach (ScrText scrText in chosen)
				uiTexts.Items.Add(scrText, true);
			foreach (ScrText scrText in allTexts)
				if (!chosen.Contains(scrText))
					uiTexts.Items.Add(scrText, false);
			// Mono does not draw again a row checked as it is added to the list shown, so all is drawn again.
			uiTexts.Invalidate();
		}

		/// <summary>
		/// Saves the texts checked under the name typed, replacing a list of that name.
		/// </summary>
		private void uiSaved_ItemSave(object sender, EventArgs e)
		{
			SavedScrTextLists lists = Settings.Default.SavedScrTextLists;
			lists.RemoveAll(list => list.Name == uiSaved.CurrentItemName);
			SavedScrTextList saved = new SavedScrTextList();
			saved.Name = uiSaved.CurrentItemName;
			foreach (ScrText scrText in Selections)
				saved.ScrTextNames.Add(scrText.Name);
			lists.Add(saved);
		}

		/// <summary>
		/// Checks the texts of the list chosen, in its order; its texts no longer present are left out.
		/// </summary>
		private void uiSaved_ItemSelected(object sender, EventArgs e)
		{
			SavedScrTextList saved = uiSaved.CurrentItem as SavedScrTextList;
			if (saved == null)
				return;
			List<ScrText> chosen = new List<ScrText>();
			foreach (string name in saved.ScrTextNames)
				foreach (ScrText scrText in allTexts)
					if (scrText.Name == name)
						chosen.Add(scrText);
			ShowTexts(chosen);
		}

		/// <summary>
		/// The saved lists, as the user left them, are kept for the next time.
		/// </summary>
		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			Settings.Default.Save();
			base.OnFormClosed(e);
		}
	}
}
