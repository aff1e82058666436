/*
 * A small Windows Forms dialog shows a progress value and status text that arrive from a worker
 * thread. The setter methods only store the new values in volatile fields and raise flags. A 200
 * ms timer on the UI thread then copies those values into the label, the bar and the window title,
 * and it closes the dialog once the manager has unregistered. The Cancel button and closing the
 * window both call Cancel on the registered manager. InvokeProgressDelegate hands the title and
 * delegate to ProgressUtils.Execute in Abortable mode.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System;

namespace ElleTro.Library.Progress
{
    /// <summary>
    /// Dialog for showing progress during operation.
    /// </summary>
    [Obsolete()]
	public class ProgressDialog : Form, ProgressDisplay
	{
        private ProgressBar uiProgressBar;
        private Label uiText;
        /// <summary>
        /// Set by RegisterManager and cleared by UnregisterManager and Dispose; it is volatile
        /// because those calls can run on the worker thread while UI handlers read it.
        /// </summary>
        private volatile ProgressManager manager;
        private Button uiCancel;
        private System.Windows.Forms.Timer uiTimer;
        private IContainer components;
        private string title;

        // Because the progress dialog can be updated from a different thread than
        // the thread used to process window messages, we need to ensure that we
        // don't try to update controls from the wrong thread.  All updates can come
        // through SetProgressText and SetProgressValue.  We'll store these values in
        // instance variables, and also have a timer with a short interval so that we
        // can pick up the new values and update the controls.  Note that we have to
        // ensure that we don't try to access the controls in those methods, since
        // they can be called from the wrong thread.  Setting the instance variables
        // is safe since all the methods in this class are intended to be called from
        // the same thread that started this dialog.
        private volatile string newText;
        /// <summary>
        /// Each flag marks a value the next timer tick still has to apply.
        /// </summary>
        private volatile bool textUpdated;
        private volatile int newValue;
        private volatile bool valueUpdated;
        /// <summary>
        /// Set when the manager detaches; the next timer tick closes the dialog.
        /// </summary>
        private volatile bool managerUnregistered;
        private TableLayoutPanel tableLayoutPanel1;

        /// <summary>
        /// Construct a dialog with the specified title.
        /// </summary>
        public ProgressDialog(string title)
		{
			InitializeComponent();
            this.title = title;
            this.Text = title;
        }

        /// <summary>
        /// Show a progress dialog, and invoke the specified delegate from another thread.  This function
        /// will return when the specified delegate has completed.
        /// </summary>
        public static void InvokeProgressDelegate(
            string title,
            IWin32Window win,
            ThreadPriority priority,
            ThreadStart action)
        {
            // Only the title and the delegate are passed on; win and priority are not used here.
            ProgressUtils.Execute(title, CancelModes.Abortable, action);
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            // Drops the manager reference so the disposed form no longer holds it.
            this.manager = null;

			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.uiProgressBar = new System.Windows.Forms.ProgressBar();
            this.uiText = new System.Windows.Forms.Label();
            this.uiCancel = new System.Windows.Forms.Button();
            this.uiTimer = new System.Windows.Forms.Timer(this.components);
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // uiProgressBar
            // 
            this.uiProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.uiProgressBar.Location = new System.Drawing.Point(3, 31);
            this.uiProgressBar.Name = "uiProgressBar";
            this.uiProgressBar.Size = new System.Drawing.Size(261, 20);
            this.uiProgressBar.Step = 1;
            this.uiProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.uiProgressBar.TabIndex = 0;
            // 
            // uiText
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.uiText, 2);
            this.uiText.Location = new System.Drawing.Point(3, 0);
            this.uiText.Name = "uiText";
            this.uiText.Size = new System.Drawing.Size(313, 28);
            this.uiText.TabIndex = 1;
            // 
            // uiCancel
            // 
            this.uiCancel.AutoSize = true;
            this.uiCancel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.uiCancel.Location = new System.Drawing.Point(270, 31);
            this.uiCancel.Name = "uiCancel";
            this.uiCancel.Size = new System.Drawing.Size(50, 23);
            this.uiCancel.TabIndex = 2;
            this.uiCancel.Text = "Cancel";
            this.uiCancel.Click += new System.EventHandler(this.uiCancel_Click);
            // 
            // uiTimer
            // 
            this.uiTimer.Interval = 200;
            this.uiTimer.Tick += new System.EventHandler(this.uiTimer_Tick);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.uiText, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.uiCancel, 1, 1);
            this.tableLayoutPanel1.Controls.Add(this.uiProgressBar, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(323, 63);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // ProgressDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(323, 63);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ProgressDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Load += new System.EventHandler(this.ProgressDialog_Load);
            this.Closed += new System.EventHandler(this.ProgressDialog_Closed);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#endregion

		private void uiCancel_Click(object sender, EventArgs e)
		{
			// The manager may already have unregistered, in which case the click does nothing.
			if(manager != null)
			{
				manager.Cancel();
				// Disabling the button limits the user to a single cancel request.
				uiCancel.Enabled = false;
			}
		}

		#region ProgressDisplay Members

		/// <summary>
		/// Called from ProgressManager.SetDisplay when this dialog becomes its display.
		/// </summary>
		public void RegisterManager(ProgressManager mgr)
		{
			this.manager = mgr;
		}

		public void UnregisterManager(ProgressManager mgr)
		{
            // The close is left to the timer because this may run on the worker thread; the flag
            // is raised before the manager is cleared.
            this.managerUnregistered = true;
			this.manager = null;
		}

		public void SetProgressText(string text)
        {
            this.newText = text;
            this.textUpdated = true;
		}

		public void SetProgressValue(double val)
        {
            // Clamps and truncates to a whole percent: 0.456 becomes 45, -1 (the manager's value
            // when no context exists) becomes 0, and 1.2 becomes 100.
            if (val < 0.0)
			    newValue = 0;
            else if (val > 1.0)
                newValue = 100;
            else
                newValue = (int)(val * 100);
            // Raised after newValue is written, so a tick that sees the flag also reads the new
            // value.
            this.valueUpdated = true;
        }

		#endregion

        /// <summary>
        /// This is called on the same thread as other routines in this dialog, and it's
        /// where we can safely update the controls.
        /// </summary>
        private void uiTimer_Tick(object sender, EventArgs e)
        {
            if (this.valueUpdated)
            {
                // The flag is cleared before the value is read, so an update that arrives during
                // the tick raises it again and is shown on the next tick.
                this.valueUpdated = false;
                this.uiProgressBar.Value = this.newValue;
                // For a title of "Copy" at 45 the window shows "Copy - 45%".
                this.Text = String.Format("{0} - {1}%", this.title, this.newValue);
            }

            if (this.textUpdated)
            {
                this.textUpdated = false;
                this.uiText.Text = newText;
            }

            // The close comes after the last values have been applied.
            if (this.managerUnregistered)
                this.Close();
        }

        private void ProgressDialog_Closed(object sender, EventArgs e)
        {
            // Takes a local copy because another thread can null the volatile field between the
            // check and the call. Closing while work is running cancels it; after unregistering,
            // the field is null and nothing is cancelled.
            ProgressManager mgr = manager;
            if(mgr != null)
                mgr.Cancel();

            // Stops the timer so it no longer ticks on the closed form.
            this.uiTimer.Enabled = false;
        }

        private void ProgressDialog_Load(object sender, EventArgs e)
        {
            // Starting the timer here means ticks only begin once the form has loaded.
            this.uiTimer.Enabled = true;
        }
    }
}
