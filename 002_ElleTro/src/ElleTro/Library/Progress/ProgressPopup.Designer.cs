namespace ElleTro.Library.Progress
{
    partial class ProgressPopup
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.uiTimer = new System.Windows.Forms.Timer(this.components);
            this.uiMainPanel = new System.Windows.Forms.Panel();
            this.uiDefinitePanel = new System.Windows.Forms.Panel();
            this.uiIndefinitePanel = new System.Windows.Forms.TableLayoutPanel();
            this.uiSquare5 = new System.Windows.Forms.Panel();
            this.uiSquare4 = new System.Windows.Forms.Panel();
            this.uiSquare3 = new System.Windows.Forms.Panel();
            this.uiSquare2 = new System.Windows.Forms.Panel();
            this.uiSquare1 = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.uiStatus = new System.Windows.Forms.Label();
            this.uiCancel = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.uiMainPanel.SuspendLayout();
            this.uiIndefinitePanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // uiTimer
            // 
            this.uiTimer.Tick += new System.EventHandler(this.uiTimer_Tick);
            // 
            // uiMainPanel
            // 
            this.uiMainPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.uiMainPanel.Controls.Add(this.uiDefinitePanel);
            this.uiMainPanel.Controls.Add(this.uiIndefinitePanel);
            this.uiMainPanel.Location = new System.Drawing.Point(2, 15);
            this.uiMainPanel.Margin = new System.Windows.Forms.Padding(2);
            this.uiMainPanel.Name = "uiMainPanel";
            this.uiMainPanel.Size = new System.Drawing.Size(116, 26);
            this.uiMainPanel.TabIndex = 0;
            // 
            // uiDefinitePanel
            // 
            this.uiDefinitePanel.BackColor = System.Drawing.Color.Silver;
            this.uiDefinitePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uiDefinitePanel.Location = new System.Drawing.Point(5, 6);
            this.uiDefinitePanel.Margin = new System.Windows.Forms.Padding(0);
            this.uiDefinitePanel.Name = "uiDefinitePanel";
            this.uiDefinitePanel.Size = new System.Drawing.Size(107, 13);
            this.uiDefinitePanel.TabIndex = 2;
            this.uiDefinitePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.uiDefinitePanel_Paint);
            // 
            // uiIndefinitePanel
            // 
            this.uiIndefinitePanel.BackColor = System.Drawing.Color.Transparent;
            this.uiIndefinitePanel.ColumnCount = 5;
            this.uiIndefinitePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.uiIndefinitePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.uiIndefinitePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.uiIndefinitePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.uiIndefinitePanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.uiIndefinitePanel.Controls.Add(this.uiSquare5, 4, 0);
            this.uiIndefinitePanel.Controls.Add(this.uiSquare4, 3, 0);
            this.uiIndefinitePanel.Controls.Add(this.uiSquare3, 2, 0);
            this.uiIndefinitePanel.Controls.Add(this.uiSquare2, 1, 0);
            this.uiIndefinitePanel.Controls.Add(this.uiSquare1, 0, 0);
            this.uiIndefinitePanel.Location = new System.Drawing.Point(0, 0);
            this.uiIndefinitePanel.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.uiIndefinitePanel.Name = "uiIndefinitePanel";
            this.uiIndefinitePanel.RowCount = 1;
            this.uiIndefinitePanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.uiIndefinitePanel.Size = new System.Drawing.Size(117, 24);
            this.uiIndefinitePanel.TabIndex = 0;
            this.uiIndefinitePanel.UseWaitCursor = true;
            // 
            // uiSquare5
            // 
            this.uiSquare5.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.uiSquare5.BackColor = System.Drawing.Color.DarkGray;
            this.uiSquare5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uiSquare5.Location = new System.Drawing.Point(98, 5);
            this.uiSquare5.Margin = new System.Windows.Forms.Padding(2);
            this.uiSquare5.Name = "uiSquare5";
            this.uiSquare5.Size = new System.Drawing.Size(12, 13);
            this.uiSquare5.TabIndex = 4;
            this.uiSquare5.UseWaitCursor = true;
            // 
            // uiSquare4
            // 
            this.uiSquare4.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.uiSquare4.BackColor = System.Drawing.Color.DarkGray;
            this.uiSquare4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uiSquare4.Location = new System.Drawing.Point(74, 5);
            this.uiSquare4.Margin = new System.Windows.Forms.Padding(2);
            this.uiSquare4.Name = "uiSquare4";
            this.uiSquare4.Size = new System.Drawing.Size(12, 13);
            this.uiSquare4.TabIndex = 3;
            this.uiSquare4.UseWaitCursor = true;
            // 
            // uiSquare3
            // 
            this.uiSquare3.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.uiSquare3.BackColor = System.Drawing.Color.DarkGray;
            this.uiSquare3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uiSquare3.Location = new System.Drawing.Point(51, 5);
            this.uiSquare3.Margin = new System.Windows.Forms.Padding(2);
            this.uiSquare3.Name = "uiSquare3";
            this.uiSquare3.Size = new System.Drawing.Size(12, 13);
            this.uiSquare3.TabIndex = 2;
            this.uiSquare3.UseWaitCursor = true;
            // 
            // uiSquare2
            // 
            this.uiSquare2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.uiSquare2.BackColor = System.Drawing.Color.DarkGray;
            this.uiSquare2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uiSquare2.Location = new System.Drawing.Point(28, 5);
            this.uiSquare2.Margin = new System.Windows.Forms.Padding(2);
            this.uiSquare2.Name = "uiSquare2";
            this.uiSquare2.Size = new System.Drawing.Size(12, 13);
            this.uiSquare2.TabIndex = 1;
            this.uiSquare2.UseWaitCursor = true;
            // 
            // uiSquare1
            // 
            this.uiSquare1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.uiSquare1.BackColor = System.Drawing.Color.DarkGray;
            this.uiSquare1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.uiSquare1.Location = new System.Drawing.Point(5, 5);
            this.uiSquare1.Margin = new System.Windows.Forms.Padding(2);
            this.uiSquare1.Name = "uiSquare1";
            this.uiSquare1.Size = new System.Drawing.Size(12, 13);
            this.uiSquare1.TabIndex = 0;
            this.uiSquare1.UseWaitCursor = true;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.BackColor = System.Drawing.Color.Transparent;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.uiMainPanel, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.uiStatus, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.uiCancel, 1, 1);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(2, 3);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(176, 43);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // uiStatus
            // 
            this.uiStatus.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.uiStatus.AutoSize = true;
            this.tableLayoutPanel1.SetColumnSpan(this.uiStatus, 2);
            this.uiStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.uiStatus.ForeColor = System.Drawing.Color.Black;
            this.uiStatus.Location = new System.Drawing.Point(2, 0);
            this.uiStatus.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.uiStatus.Name = "uiStatus";
            this.uiStatus.Size = new System.Drawing.Size(172, 13);
            this.uiStatus.TabIndex = 0;
            // 
            // uiCancel
            // 
            this.uiCancel.Anchor = System.Windows.Forms.AnchorStyles.Right;
            this.uiCancel.AutoSize = true;
            this.uiCancel.BackColor = System.Drawing.Color.Silver;
            this.uiCancel.FlatAppearance.BorderColor = System.Drawing.Color.Black;
            this.uiCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.uiCancel.Location = new System.Drawing.Point(122, 15);
            this.uiCancel.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.uiCancel.Name = "uiCancel";
            this.uiCancel.Size = new System.Drawing.Size(52, 25);
            this.uiCancel.TabIndex = 1;
            this.uiCancel.Text = "Cancel";
            this.uiCancel.UseVisualStyleBackColor = false;
            this.uiCancel.Click += new System.EventHandler(this.uiCancel_Click);
            // 
            // panel1
            // 
            this.panel1.AutoSize = true;
            this.panel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.tableLayoutPanel1);
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(180, 48);
            this.panel1.TabIndex = 2;
            // 
            // ProgressPopup
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.Silver;
            this.ClientSize = new System.Drawing.Size(182, 47);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "ProgressPopup";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "BusyForm";
            this.Shown += new System.EventHandler(this.ProgressPopup_Shown);
            this.uiMainPanel.ResumeLayout(false);
            this.uiIndefinitePanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Timer uiTimer;
        private System.Windows.Forms.Panel uiMainPanel;
        private System.Windows.Forms.TableLayoutPanel uiIndefinitePanel;
        private System.Windows.Forms.Panel uiSquare5;
        private System.Windows.Forms.Panel uiSquare4;
        private System.Windows.Forms.Panel uiSquare3;
        private System.Windows.Forms.Panel uiSquare2;
        private System.Windows.Forms.Panel uiSquare1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label uiStatus;
        private System.Windows.Forms.Button uiCancel;
        private System.Windows.Forms.Panel uiDefinitePanel;
        private System.Windows.Forms.Panel panel1;
    }
}
