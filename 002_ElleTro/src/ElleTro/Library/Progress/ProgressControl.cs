/*
 * Shows a manager's progress in a plain Windows Forms ProgressBar and updates only when called.
 * RegisterManager enables the bar and SetProgressValue turns a fraction into a percent.
 * UnregisterManager drops the manager, disables the bar and empties it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ElleTro.Library.Progress
{
	/// <summary>Summary description for ProgressControl.</summary>
	public class ProgressControl : UserControl, ProgressDisplay
	{
		#region VariableS
		/// <summary>Required designer variable.</summary>
		private System.ComponentModel.Container components;
		private ProgressManager manager;
		private ProgressBar uiProgressBar;
		#endregion
		#region Constructor and Destructor
		/// <summary>Constructor</summary>
		public ProgressControl()
		{
			InitializeComponent();
		}


		/// <summary>Clean up any resources being used</summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				manager = null;
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion Constructor and Destructor

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.uiProgressBar = new ProgressBar();
			this.SuspendLayout();
			// 
			// uiProgressBar
			// 
			this.uiProgressBar.Dock = DockStyle.Fill;
			this.uiProgressBar.Location = new Point(0, 0);
			this.uiProgressBar.Name = "uiProgressBar";
			this.uiProgressBar.Size = new Size(432, 24);
			this.uiProgressBar.TabIndex = 0;
			// 
			// ProgressControl
			// 
			this.Controls.Add(this.uiProgressBar);
			this.Name = "ProgressControl";
			this.Size = new Size(432, 24);
			this.ResumeLayout(false);
		}
		#endregion
		#region ProgressDisplay members

		public void RegisterManager(ProgressManager mgr)
		{
			this.manager = mgr;
			this.uiProgressBar.Enabled = true;
		}

		public void UnregisterManager(ProgressManager mgr)
		{
			this.manager = null;
			this.uiProgressBar.Enabled = false;
			// Reset to zero so the next registration starts from an empty bar.
			this.uiProgressBar.Value = 0;
		}

		public void SetProgressText(string text)
		{
		}

		public void SetProgressValue(double val)
		{
			// A value of 0.37 becomes 37 on the bar's 0–100 scale, and any negative value shows as
			// an empty bar.
			if (val >= 0)
				this.uiProgressBar.Value = (int)(val * 100.0);
			else
				this.uiProgressBar.Value = 0;
		}
		#endregion
	}
}
