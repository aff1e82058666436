namespace Paratext.TextCollection
{
	partial class TextCollectionControl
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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.uiMultiResource = new Paratext.FormattedEditor.XmlEditorControl();
			this.uiSingleResource = new Paratext.ScriptureEditor.ScriptureEditorControl();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// splitContainer1
			// 
			this.splitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.uiMultiResource);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.uiSingleResource);
			this.splitContainer1.Size = new System.Drawing.Size(481, 427);
			this.splitContainer1.SplitterDistance = 222;
			this.splitContainer1.TabIndex = 6;
			// 
			// uiMultiResource
			// 
			this.uiMultiResource.BackColor = System.Drawing.Color.White;
			this.uiMultiResource.Dock = System.Windows.Forms.DockStyle.Fill;
			this.uiMultiResource.Location = new System.Drawing.Point(0, 0);
			this.uiMultiResource.Margin = new System.Windows.Forms.Padding(0);
			this.uiMultiResource.Name = "uiMultiResource";
			this.uiMultiResource.Size = new System.Drawing.Size(220, 425);
			this.uiMultiResource.TabIndex = 2;
			// 
			// uiSingleResource
			// 
			this.uiSingleResource.Dock = System.Windows.Forms.DockStyle.Fill;
			this.uiSingleResource.Location = new System.Drawing.Point(0, 0);
			this.uiSingleResource.Margin = new System.Windows.Forms.Padding(4);
			this.uiSingleResource.Name = "uiSingleResource";
			this.uiSingleResource.Size = new System.Drawing.Size(253, 425);
			this.uiSingleResource.TabIndex = 1;
			this.uiSingleResource.UseMarkerPopup = true;
			// 
			// TextCollectionControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer1);
			this.Name = "TextCollectionControl";
			this.Size = new System.Drawing.Size(481, 427);
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.SplitContainer splitContainer1;
		private FormattedEditor.XmlEditorControl uiMultiResource;
		private ScriptureEditor.ScriptureEditorControl uiSingleResource;
	}
}
