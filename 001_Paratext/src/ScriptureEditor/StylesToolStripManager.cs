/*
 * StylesToolStripManager keeps a toolbar in step with the editor. Each time the selection changes,
 * it rebuilds one button for each basic marker item the source reports. Clicking a button puts
 * that marker in front of the selected text. The manager subscribes to editor events in its
 * constructor and tracks only its own buttons, so other toolbar items stay where they are.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Paratext.FormattedEditor;
using onlyconnect;

namespace Paratext.ScriptureEditor
{
	class StylesToolStripManager
	{
		ToolStrip toolStrip;
		MarkerItemSource markerItemSource;
		UsfmEditorControl editorControl;
		List<ToolStripItem> addedItems = new List<ToolStripItem>();


		public StylesToolStripManager(ToolStrip toolStrip, UsfmEditorControl editorControl, MarkerItemSource markerItemSource)
		{
			this.toolStrip = toolStrip;
			this.editorControl = editorControl;
			this.markerItemSource = markerItemSource;
			editorControl.HtmlEditor.HtmlEvent += HtmlEditor_HtmlEvent;
		}

		private void HtmlEditor_HtmlEvent(object s, onlyconnect.HtmlEventArgs e)
		{
			if (e.Event.EventType == "selectionchange")
			{
				UpdateToolStrip();
			}
		}

		public void UpdateToolStrip()
		{
			toolStrip.SuspendLayout();

			foreach (ToolStripItem item in addedItems)
			{
				toolStrip.Items.Remove(item);
			}
			addedItems.Clear();

			foreach (MarkerItem item in markerItemSource.GetMarkerItems(editorControl))
			{
				if (item.Basic)
					AddMarkerButton(item);
			}

			toolStrip.ResumeLayout();
		}

		void AddMarkerButton(MarkerItem markerItem)
		{
			ToolStripButton button = new ToolStripButton("\\" + markerItem.Marker);
			button.ToolTipText = markerItem.Name;
			button.Tag = markerItem;
			button.Click += new EventHandler(button_Click);
			toolStrip.Items.Add(button);
			addedItems.Add(button);
		}

		void button_Click(object sender, EventArgs e)
		{
			// The marker item is carried in the button's Tag, which was set when the button was
			// made.
			MarkerItem markerItem = (sender as ToolStripButton).Tag as MarkerItem;
			IHTMLTxtRange range = editorControl.HtmlEditor.HtmlDocument2.GetSelection().createRange() as IHTMLTxtRange;
			// With marker bd and selected text God, the selection becomes \bd God. Reformat then
			// re-renders the edited text.
			range.text = string.Format(@"\{0} {1}", markerItem.Marker, range.text);
			editorControl.Reformat();
		}
	}
}
