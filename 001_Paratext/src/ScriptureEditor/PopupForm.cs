/*
 * Hosts a single control in a borderless form placed at an offset from a parent and shifted to
 * stay inside the parent's screen working area. The form closes when it loses activation or the
 * hosted control hides itself, and then calls the caller's callback once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Paratext.ScriptureEditor
{
	public class PopupForm : System.Windows.Forms.Form
	{
		Control control;
		EventHandler formClosed;

		public static void Display (Control control, Control parent, int x, int y, EventHandler formClosed)
		{
			// The x and y offsets are added to the screen point computed from the parent.
			int newX = parent .PointToScreen (Point.Empty).X + x;
			int newY = parent .PointToScreen (Point.Empty).Y + y;
			PopupForm form = new PopupForm (control);
			form.Location = new Point (newX, newY);
			// Location is set before the checks so Right and Bottom reflect the form's size; for
			// example, a right edge of 2000 against a working area ending at 1920 shifts newX left
			// by 80.
			if (form .Right > Screen.GetWorkingArea (parent).Right)
			{
				newX -= form .Right - Screen.GetWorkingArea (parent).Right;
			}
			if (form .Bottom > Screen.GetWorkingArea (parent).Bottom)
			{
				newY -= form .Bottom - Screen.GetWorkingArea (parent).Bottom;
			}
			form .Location = new Point (newX, newY);
			form .formClosed = formClosed;
			form.Show();
			form .BringToFront ();
		}

		public PopupForm (Control control)
		{
			InitializeComponent ();
			this.control = control;
			// The form takes the control's size before the control is docked to fill it.
			this .Size = control .Size;
			control .Dock = DockStyle .Fill;
			this .Controls .Add (control);
			control .VisibleChanged += new EventHandler (control_VisibleChanged);
		}

		void control_VisibleChanged (object sender, EventArgs e)
		{
			// Lets the hosted control close the popup by hiding itself.
			if (this.control.Visible == false)
			{
				this.Close ();
			}
		}

		private void PopupForm_Deactivate (object sender, EventArgs e)
		{
			this.Close ();
		}

		private IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose (bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose ();
			}
			base.Dispose (disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent ()
		{
			this.SuspendLayout ();
			// 
			// PopupForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF (6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size (184, 176);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Margin = new System.Windows.Forms.Padding (2, 2, 2, 2);
			this.Name = "PopupForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "PopupForm";
			this.Deactivate += new System.EventHandler (this.PopupForm_Deactivate);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler (this.PopupForm_FormClosed);
			this.ResumeLayout (false);

		}

		private void PopupForm_FormClosed (object sender, FormClosedEventArgs e)
		{
			// The callback is cleared after one call so it cannot fire twice.
			if (this.formClosed != null)
			{
				this.formClosed (sender, e);
				this.formClosed = null;
			}
		}

		#endregion
	}
}
