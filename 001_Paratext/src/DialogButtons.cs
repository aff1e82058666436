/*
 * The row of buttons at the bottom of a dialog: Cancel at the right, and beside it the button
 * that accepts the dialog (DialogResult.OK).
 */
using System.Windows.Forms;

namespace Paratext
{
	public static class DialogButtons
	{
		/// <summary>
		/// Adds the row to the dialog, the accepting button with the name and text given.
		/// </summary>
		public static void Add(Form dialog, string acceptName, string acceptText)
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
