/*
 * What the program's small dialogs share: a fixed size in the middle of their owner, and the row
 * of buttons at the bottom, Cancel at the right and beside it the button that accepts the dialog
 * (DialogResult.OK).
 */
using System.Drawing;
using System.Windows.Forms;

namespace Paratext
{
	public static class StandardDialog
	{
		/// <summary>
		/// Gives the dialog a fixed size, without minimize and maximize boxes, in the middle of its owner.
		/// </summary>
		public static void Fix(Form dialog)
		{
			dialog.ClientSize = new Size(300, 320);
			dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
			dialog.StartPosition = FormStartPosition.CenterParent;
			dialog.MinimizeBox = false;
			dialog.MaximizeBox = false;
		}

		/// <summary>
		/// Adds the row of buttons to the dialog, the accepting button with the name and text given.
		/// </summary>
		public static void AddButtons(Form dialog, string acceptName, string acceptText)
		{
			FlowLayoutPanel buttons = new FlowLayoutPanel();
			buttons.Name = "buttons";
			buttons.Dock = DockStyle.Bottom;
			buttons.FlowDirection = FlowDirection.RightToLeft;
			buttons.AutoSize = true;
			Button accept = new Button();
			Button cancel = new Button();
			cancel.Name = "cancel";
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			accept.Name = acceptName;
			accept.Text = acceptText;
			accept.DialogResult = DialogResult.OK;
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(accept);
			dialog.Controls.Add(buttons);
			dialog.AcceptButton = accept;
			dialog.CancelButton = cancel;
		}
	}
}
