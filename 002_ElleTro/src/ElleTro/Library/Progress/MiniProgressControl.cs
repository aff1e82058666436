/*
 * Shows a task's status and progress in a small bordered box by polling a ProgressManager on a
 * Windows Forms timer. Setup attaches the manager and decides whether Cancel is shown; until it is
 * called, ticks only refresh the title. Each tick rebuilds the status line from the title and the
 * manager text. It then shows either the filled bar, repainted from the manager's value, or five
 * squares lit one at a time. A tick counter drives both the lit square and the bar's pulsing
 * colour.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ElleTro.Library.Progress
{
	public class MiniProgressControl: UserControl
	{
		#region Constructor
		public MiniProgressControl()
		{
			InitializeComponent();
			//Use a list so we can cycle the lights easily
			squares.Add(uiSquare1);
			squares.Add(uiSquare2);
			squares.Add(uiSquare3);
			squares.Add(uiSquare4);
			squares.Add(uiSquare5);
		}
		#endregion

		#region Public properties
		public String Title
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
				// Shown at once so the label is right before the next tick merges in the manager
				// text.
				uiStatus.Text = title;
			}
		}
		#endregion

		#region Public method: Setup
		public void Setup(ProgressManager mgr, CancelModes cancelMode)
		{
			this.mgr = mgr;
			uiCancel.Visible = cancelMode != CancelModes.NonCancelable;
			// Re-enabled because a click disables the button, so calling Setup again re-arms
			// Cancel.
			uiCancel.Enabled = true;
		}
		#endregion

		#region Display timer
		private void uiTimer_Tick(object sender, EventArgs e)
		{
			RedrawPopup();
			n++;
		}

		private void RedrawPopup()
		{
			//First do the text
			String txt = (mgr != null) ? mgr.Text : "";
			// Title and manager text are joined with a colon only when both are non-empty.
			if (txt != "" && !String.IsNullOrEmpty(title))
			{
				uiStatus.Text = title + ": " + txt;
			}
			else if (!String.IsNullOrEmpty(title))
			{
				uiStatus.Text = title;
			}
			else
			{
				uiStatus.Text = txt;
			}

			//Now do the progress
			if (mgr != null && mgr.AbsValue < 0)
			{
				//Show marquee
				uiDefinitePanel.Visible = false;
				uiIndefinitePanel.Visible = true;
				// With n=7, n % 5 is 2, so only uiSquare3 turns dark blue and the rest turn
				// silver.
				for (Int32 i = 0; i < squares.Count; i++)
					squares[i].BackColor = ((n % squares.Count) == i) ? System.Drawing.Color.DarkBlue : System.Drawing.Color.Silver;
			}
			else if (mgr != null)
			{
				//Show progress bar
				uiDefinitePanel.Visible = true;
				uiIndefinitePanel.Visible = false;
				// Refresh forces the Paint handler to redraw the bar with the manager's current
				// value.
				uiDefinitePanel.Refresh();
			}
		}

		private void uiDefinitePanel_Paint(object sender, PaintEventArgs e)
		{
			if (mgr != null)
			{
				// Width scales by AbsValue, so 0.5 fills half the panel; blue is 140 + |n%12 −
				// 6|·16, giving 236 at n=0, 140 at n=6 and 236 again at n=12.
				using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(0, 0, 140 + Math.Abs((n % 12) - 6) * 16)))
					e.Graphics.FillRectangle(brush, 0, 0, (Int32)(uiDefinitePanel.Width * mgr.AbsValue), uiDefinitePanel.Height);
			}
		}

		private void uiCancel_Click(object sender, EventArgs e)
		{
			if (mgr != null)
			{
				mgr.Cancel();
				// Disabled after one click so Cancel reaches the manager once per Setup.
				uiCancel.Enabled = false;
			}
		}
		#endregion

		#region Component Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tableLayoutPanel1 = new TableLayoutPanel();
			this.uiMainPanel = new Panel();
			this.uiDefinitePanel = new Panel();
			this.uiIndefinitePanel = new TableLayoutPanel();
			this.uiSquare5 = new Panel();
			this.uiSquare4 = new Panel();
			this.uiSquare3 = new Panel();
			this.uiSquare2 = new Panel();
			this.uiSquare1 = new Panel();
			this.uiStatus = new Label();
			this.uiCancel = new Button();
			this.tableLayoutPanel2 = new TableLayoutPanel();
			this.uiBorder = new Panel();
			this.uiTimer = new Timer(this.components);
			this.tableLayoutPanel1.SuspendLayout();
			this.uiMainPanel.SuspendLayout();
			this.uiIndefinitePanel.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.uiBorder.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel1.BackColor = Color.Transparent;
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120F));
			this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.uiMainPanel, 1, 1);
			this.tableLayoutPanel1.Controls.Add(this.uiStatus, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.uiCancel, 0, 1);
			this.tableLayoutPanel1.Dock = DockStyle.Fill;
			this.tableLayoutPanel1.Location = new Point(0, 0);
			this.tableLayoutPanel1.Margin = new Padding(0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel1.Size = new Size(176, 43);
			this.tableLayoutPanel1.TabIndex = 2;
			// 
			// uiMainPanel
			// 
			this.uiMainPanel.Anchor = AnchorStyles.None;
			this.uiMainPanel.Controls.Add(this.uiDefinitePanel);
			this.uiMainPanel.Controls.Add(this.uiIndefinitePanel);
			this.uiMainPanel.Location = new Point(58, 15);
			this.uiMainPanel.Margin = new Padding(2);
			this.uiMainPanel.Name = "uiMainPanel";
			this.uiMainPanel.Size = new Size(116, 26);
			this.uiMainPanel.TabIndex = 0;
			// 
			// uiDefinitePanel
			// 
			this.uiDefinitePanel.BackColor = Color.Silver;
			this.uiDefinitePanel.BorderStyle = BorderStyle.FixedSingle;
			this.uiDefinitePanel.Location = new Point(5, 6);
			this.uiDefinitePanel.Margin = new Padding(0);
			this.uiDefinitePanel.Name = "uiDefinitePanel";
			this.uiDefinitePanel.Size = new Size(107, 13);
			this.uiDefinitePanel.TabIndex = 2;
			this.uiDefinitePanel.Visible = false;
			this.uiDefinitePanel.Paint += new PaintEventHandler(this.uiDefinitePanel_Paint);
			// 
			// uiIndefinitePanel
			// 
			this.uiIndefinitePanel.BackColor = Color.Transparent;
			this.uiIndefinitePanel.ColumnCount = 5;
			this.uiIndefinitePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
			this.uiIndefinitePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
			this.uiIndefinitePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
			this.uiIndefinitePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
			this.uiIndefinitePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
			this.uiIndefinitePanel.Controls.Add(this.uiSquare5, 4, 0);
			this.uiIndefinitePanel.Controls.Add(this.uiSquare4, 3, 0);
			this.uiIndefinitePanel.Controls.Add(this.uiSquare3, 2, 0);
			this.uiIndefinitePanel.Controls.Add(this.uiSquare2, 1, 0);
			this.uiIndefinitePanel.Controls.Add(this.uiSquare1, 0, 0);
			this.uiIndefinitePanel.Location = new Point(0, 0);
			this.uiIndefinitePanel.Margin = new Padding(2);
			this.uiIndefinitePanel.Name = "uiIndefinitePanel";
			this.uiIndefinitePanel.RowCount = 1;
			this.uiIndefinitePanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
			this.uiIndefinitePanel.Size = new Size(117, 24);
			this.uiIndefinitePanel.TabIndex = 0;
			this.uiIndefinitePanel.UseWaitCursor = true;
			// 
			// uiSquare5
			// 
			this.uiSquare5.Anchor = AnchorStyles.None;
			this.uiSquare5.BackColor = Color.DarkGray;
			this.uiSquare5.BorderStyle = BorderStyle.FixedSingle;
			this.uiSquare5.Location = new Point(98, 5);
			this.uiSquare5.Margin = new Padding(2);
			this.uiSquare5.Name = "uiSquare5";
			this.uiSquare5.Size = new Size(12, 13);
			this.uiSquare5.TabIndex = 4;
			this.uiSquare5.UseWaitCursor = true;
			// 
			// uiSquare4
			// 
			this.uiSquare4.Anchor = AnchorStyles.None;
			this.uiSquare4.BackColor = Color.DarkGray;
			this.uiSquare4.BorderStyle = BorderStyle.FixedSingle;
			this.uiSquare4.Location = new Point(74, 5);
			this.uiSquare4.Margin = new Padding(2);
			this.uiSquare4.Name = "uiSquare4";
			this.uiSquare4.Size = new Size(12, 13);
			this.uiSquare4.TabIndex = 3;
			this.uiSquare4.UseWaitCursor = true;
			// 
			// uiSquare3
			// 
			this.uiSquare3.Anchor = AnchorStyles.None;
			this.uiSquare3.BackColor = Color.DarkGray;
			this.uiSquare3.BorderStyle = BorderStyle.FixedSingle;
			this.uiSquare3.Location = new Point(51, 5);
			this.uiSquare3.Margin = new Padding(2);
			this.uiSquare3.Name = "uiSquare3";
			this.uiSquare3.Size = new Size(12, 13);
			this.uiSquare3.TabIndex = 2;
			this.uiSquare3.UseWaitCursor = true;
			// 
			// uiSquare2
			// 
			this.uiSquare2.Anchor = AnchorStyles.None;
			this.uiSquare2.BackColor = Color.DarkGray;
			this.uiSquare2.BorderStyle = BorderStyle.FixedSingle;
			this.uiSquare2.Location = new Point(28, 5);
			this.uiSquare2.Margin = new Padding(2);
			this.uiSquare2.Name = "uiSquare2";
			this.uiSquare2.Size = new Size(12, 13);
			this.uiSquare2.TabIndex = 1;
			this.uiSquare2.UseWaitCursor = true;
			// 
			// uiSquare1
			// 
			this.uiSquare1.Anchor = AnchorStyles.None;
			this.uiSquare1.BackColor = Color.DarkGray;
			this.uiSquare1.BorderStyle = BorderStyle.FixedSingle;
			this.uiSquare1.Location = new Point(5, 5);
			this.uiSquare1.Margin = new Padding(2);
			this.uiSquare1.Name = "uiSquare1";
			this.uiSquare1.Size = new Size(12, 13);
			this.uiSquare1.TabIndex = 0;
			this.uiSquare1.UseWaitCursor = true;
			// 
			// uiStatus
			// 
			this.uiStatus.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.uiStatus.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.uiStatus, 3);
			this.uiStatus.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.uiStatus.ForeColor = Color.Black;
			this.uiStatus.Location = new Point(2, 0);
			this.uiStatus.Margin = new Padding(2, 0, 2, 0);
			this.uiStatus.Name = "uiStatus";
			this.uiStatus.Size = new Size(172, 13);
			this.uiStatus.TabIndex = 0;
			// 
			// uiCancel
			// 
			this.uiCancel.Anchor = AnchorStyles.Left;
			this.uiCancel.AutoSize = true;
			this.uiCancel.BackColor = Color.Silver;
			this.uiCancel.Enabled = false;
			this.uiCancel.FlatAppearance.BorderColor = Color.Black;
			this.uiCancel.FlatStyle = FlatStyle.Flat;
			this.uiCancel.Location = new Point(2, 15);
			this.uiCancel.Margin = new Padding(2);
			this.uiCancel.Name = "uiCancel";
			this.uiCancel.Size = new Size(52, 25);
			this.uiCancel.TabIndex = 1;
			this.uiCancel.Text = "Cancel";
			this.uiCancel.UseVisualStyleBackColor = false;
			this.uiCancel.Click += new EventHandler(this.uiCancel_Click);
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.AutoSize = true;
			this.tableLayoutPanel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel2.BackColor = SystemColors.Control;
			this.tableLayoutPanel2.ColumnCount = 1;
			this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
			this.tableLayoutPanel2.Controls.Add(this.uiBorder, 0, 0);
			this.tableLayoutPanel2.Dock = DockStyle.Fill;
			this.tableLayoutPanel2.Location = new Point(0, 0);
			this.tableLayoutPanel2.Margin = new Padding(0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 1;
			this.tableLayoutPanel2.RowStyles.Add(new RowStyle());
			this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 162F));
			this.tableLayoutPanel2.Size = new Size(396, 162);
			this.tableLayoutPanel2.TabIndex = 3;
			// 
			// uiBorder
			// 
			this.uiBorder.Anchor = AnchorStyles.None;
			this.uiBorder.AutoSize = true;
			this.uiBorder.AutoSizeMode = AutoSizeMode.GrowAndShrink;
			this.uiBorder.BackColor = Color.Silver;
			this.uiBorder.BorderStyle = BorderStyle.FixedSingle;
			this.uiBorder.Controls.Add(this.tableLayoutPanel1);
			this.uiBorder.Location = new Point(109, 58);
			this.uiBorder.Margin = new Padding(0);
			this.uiBorder.Name = "uiBorder";
			this.uiBorder.Size = new Size(178, 45);
			this.uiBorder.TabIndex = 3;
			// 
			// uiTimer
			// 
			this.uiTimer.Enabled = true;
			this.uiTimer.Tick += new EventHandler(this.uiTimer_Tick);
			// 
			// MiniProgressControl
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.Control;
			this.Controls.Add(this.tableLayoutPanel2);
			this.Name = "MiniProgressControl";
			this.Size = new Size(396, 162);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.uiMainPanel.ResumeLayout(false);
			this.uiIndefinitePanel.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			this.tableLayoutPanel2.PerformLayout();
			this.uiBorder.ResumeLayout(false);
			this.uiBorder.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Private variables
		/// <summary>
		/// Tick counter shared by the marquee and the bar's pulse; it is never reset.
		/// </summary>
		private Int32 n = 0;
		private List<Panel> squares = new List<Panel>();
		private ProgressManager mgr;
		private String title;
		private System.ComponentModel.IContainer components;
		private TableLayoutPanel tableLayoutPanel1;
		private Panel uiMainPanel;
		private Panel uiDefinitePanel;
		private TableLayoutPanel uiIndefinitePanel;
		private Panel uiSquare5;
		private Panel uiSquare4;
		private Panel uiSquare3;
		private Panel uiSquare2;
		private Panel uiSquare1;
		private Label uiStatus;
		private Button uiCancel;
		private TableLayoutPanel tableLayoutPanel2;
		private Timer uiTimer;
		private Panel uiBorder;
		#endregion
	}
}
