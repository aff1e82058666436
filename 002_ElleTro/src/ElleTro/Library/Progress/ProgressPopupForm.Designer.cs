namespace ElleTro.Library.Progress
{
    partial class ProgressPopupForm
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
            this.uiMiniProgressControl = new ElleTro.Library.Progress.MiniProgressControl();
            this.SuspendLayout();
            // 
            // uiTimer
            // 
            this.uiTimer.Interval = 50;
            this.uiTimer.Tick += new System.EventHandler(this.uiTimer_Tick);
            // 
            // uiMiniProgressControl
            // 
            this.uiMiniProgressControl.AutoSize = true;
            this.uiMiniProgressControl.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.uiMiniProgressControl.BackColor = System.Drawing.Color.Silver;
            this.uiMiniProgressControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiMiniProgressControl.Location = new System.Drawing.Point(0, 0);
            this.uiMiniProgressControl.Margin = new System.Windows.Forms.Padding(0);
            this.uiMiniProgressControl.Name = "uiMiniProgressControl";
            this.uiMiniProgressControl.Size = new System.Drawing.Size(215, 81);
            this.uiMiniProgressControl.TabIndex = 0;
            this.uiMiniProgressControl.Title = null;
            this.uiMiniProgressControl.UseWaitCursor = true;
            // 
            // ProgressPopupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(215, 81);
            this.ControlBox = false;
            this.Controls.Add(this.uiMiniProgressControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ProgressPopupForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ProgressPopup2";
            this.UseWaitCursor = true;
            this.Load += new System.EventHandler(this.ProgressPopupForm_Load);
            this.Shown += new System.EventHandler(this.ProgressPopupForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Timer uiTimer;
        private MiniProgressControl uiMiniProgressControl;




    }
}
