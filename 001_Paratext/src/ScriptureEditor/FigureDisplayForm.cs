/*
 * Shows one figure file from the "figures" folder under a project's directory. When the form loads
 * it checks that the file exists; if it does not, it shows a localized error and closes. Otherwise
 * a .jpg is drawn in a picture box with the window sized to the bitmap, and any other file is
 * loaded into the HTML editor as a file URL. Both controls fill the form, so the one brought to
 * front is the one the user sees.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using System.IO;
using NetLoc;
using onlyconnect;

namespace Paratext.ScriptureEditor
{
	/// <summary>
	/// A form for displaying figures (ie, .jpg and .htm files).
	/// </summary>
	public class FigureDisplayForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox uiPictureBox;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set by the public constructor and read only when the form loads, so they must be
		/// supplied before the form is shown.
		/// </summary>
		private ScrText scrText;
		private string fileName;
		private HtmlEditor uiHtmlEditor;

		public FigureDisplayForm(ScrText scrText, string fileName)
		{
			InitializeComponent();
			Localizer.Ctrl(this);

			this.scrText = scrText;
			this.fileName = fileName;
		}

		/// <summary>
		/// Sets no project or file name; only the public constructor supplies the values that the
		/// Load handler reads.
		/// </summary>
		private FigureDisplayForm()
		{
			InitializeComponent();
			Localizer.Ctrl(this);
		}

		private void FigureDisplayForm_Load(object sender, System.EventArgs e)
		{
			Text = fileName;

			// A project directory of C:\Proj and a file a.jpg give C:\Proj\figures\a.jpg.
			string imagePath = Path.Combine(Path.Combine(scrText.Directory, "figures"), fileName);

			if (!File.Exists(imagePath))
			{
				MessageBox.Show(Localizer.Str("Figure image not found"), "",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				Close();
				// Returning here keeps the rest of the handler from touching a file that is not
				// there after Close has been requested.
				return;
			}
			// ToLower makes the test case-insensitive, so "A.JPG" takes this branch, while ".jpeg"
			// or any other extension goes to the HTML editor.
			if (fileName.ToLower().EndsWith(".jpg"))
			{
				// Have to load the picture ourselves because Windows.Forms doesn't support jpeg
				// in MouseDown event handler.  Unfortunately that means that we have to size
				// the window ourselves too.
				Bitmap bitmap = new Bitmap(imagePath);
				// The picture box fills the client area, so matching the client size to the bitmap
				// shows the image at its own size.
				ClientSize = bitmap.Size;
				uiPictureBox.Image = bitmap;
				uiPictureBox.BringToFront();
			}
			else
			{
				// Uri turns the local path into an escaped file URL string that the editor can
				// load.
				uiHtmlEditor.LoadUrl(new Uri("file:///" + imagePath).ToString());
				uiHtmlEditor.BringToFront();
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (uiPictureBox.Image != null) uiPictureBox.Image.Dispose();
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Forms Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.uiPictureBox = new System.Windows.Forms.PictureBox();
			this.uiHtmlEditor = new onlyconnect.HtmlEditor();
			((System.ComponentModel.ISupportInitialize)(this.uiPictureBox)).BeginInit();
			this.SuspendLayout();
			// 
			// uiPictureBox
			// 
			this.uiPictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.uiPictureBox.Location = new System.Drawing.Point(0, 0);
			this.uiPictureBox.Name = "uiPictureBox";
			this.uiPictureBox.Size = new System.Drawing.Size(412, 421);
			this.uiPictureBox.TabIndex = 0;
			this.uiPictureBox.TabStop = false;
			// 
			// uiHtmlEditor
			// 
			this.uiHtmlEditor.DefaultComposeSettings.BackColor = System.Drawing.Color.White;
			this.uiHtmlEditor.DefaultComposeSettings.DefaultFont = new System.Drawing.Font("Arial", 10F);
			this.uiHtmlEditor.DefaultComposeSettings.Enabled = false;
			this.uiHtmlEditor.DefaultComposeSettings.ForeColor = System.Drawing.Color.Black;
			this.uiHtmlEditor.DefaultPreamble = onlyconnect.EncodingType.UTF16;
			this.uiHtmlEditor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.uiHtmlEditor.DocumentEncoding = onlyconnect.EncodingType.UTF8;
			this.uiHtmlEditor.Location = new System.Drawing.Point(0, 0);
			this.uiHtmlEditor.Name = "uiHtmlEditor";
			this.uiHtmlEditor.SelectionAlignment = System.Windows.Forms.HorizontalAlignment.Left;
			this.uiHtmlEditor.SelectionBackColor = System.Drawing.Color.Empty;
			this.uiHtmlEditor.SelectionBullets = false;
			this.uiHtmlEditor.SelectionFont = null;
			this.uiHtmlEditor.SelectionForeColor = System.Drawing.Color.Empty;
			this.uiHtmlEditor.SelectionNumbering = false;
			this.uiHtmlEditor.Size = new System.Drawing.Size(412, 421);
			this.uiHtmlEditor.TabIndex = 1;
			// 
			// FigureDisplayForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(412, 421);
			this.Controls.Add(this.uiHtmlEditor);
			this.Controls.Add(this.uiPictureBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "FigureDisplayForm";
			this.Text = "FigureDisplayForm";
			this.Load += new System.EventHandler(this.FigureDisplayForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.uiPictureBox)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
