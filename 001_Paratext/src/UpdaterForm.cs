/*
 * Shows the updates chosen by UpdateInfo.GetUpdates in a fixed dialog. The constructor joins each
 * update's description into a read-only box, and the link opens every update's web address.
 * CheckForUpdateAsync checks on a new thread, shows the dialog through
 * ProgressUtils.InvokeOnUIThread only when something applies, and ignores failures.
 * CheckForUpdateSync checks on the caller's thread and also reports when nothing is found.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using System.Linq;
using ElleTro.Library.Progress;


namespace Paratext
{
	public class UpdaterForm : Form
	{
		List<UpdateInfo.Update> updates;
		private System.ComponentModel.IContainer components;
		private TableLayoutPanel tableLayoutPanel1;
		private Button uiClose;
		private TextBox uiDesc;
		private LinkLabel uiLink;
		private Label label1;

		public UpdaterForm(List<UpdateInfo.Update> updates)
		{
			InitializeComponent();

			NetLoc.Localizer.Ctrl(this);

			this.updates = updates;
			foreach (var update in updates)
			{
				// Uses the description in the current UI language, otherwise the English one.
				// First throws if there is no English one either, so the form cannot be built for
				// such an update.
				if (update.Descriptions.Exists(u => u.LangId == NetLoc.Localizer.Default.LanguageId))
					uiDesc.Text += update.Descriptions.First(u => u.LangId == NetLoc.Localizer.Default.LanguageId).Text;
				else
					uiDesc.Text += update.Descriptions.First(u => u.LangId == "en").Text;
				uiDesc.Text += "\r\n\r\n";
			}
		}

		public static void CheckForUpdateAsync(UpdateInfo.Priorities minPriority)
		{
			// The download runs off the calling thread; the form is created only inside the
			// UI-thread callback, since Windows Forms controls belong to the thread that creates
			// them.
			Thread t = new Thread(() =>
			{
				try
				{
					var updates = UpdateInfo.GetUpdates(minPriority);
					if (updates.Count == 0)
						return;

					ProgressUtils.InvokeOnUIThread(() =>
					{
						using (UpdaterForm form = new UpdaterForm(updates))
							form.ShowDialog();
					});
				}
				catch(Exception)
				{
					//if this thread fails, it's no big deal, so ignore it.
				}
			});
			t.Start();
		}

		public static bool CheckForUpdateSync(UpdateInfo.Priorities minPriority)
		{
			try
			{
				// Blocks the calling thread for the whole download.
				var updates = UpdateInfo.GetUpdates(minPriority);
				if (updates.Count == 0)
				{
					MessageBox.Show(NetLoc.Localizer.Str("Application is up-to-date."), NetLoc.Localizer.Str("Software Updates"),
						MessageBoxButtons.OK, MessageBoxIcon.Information);
					// True means the check finished, whether or not updates were found; the catch
					// below returns false after tracing only the message.
					return true;
				}

				using (UpdaterForm form = new UpdaterForm(updates))
					form.ShowDialog();
				return true;
			}
			catch (Exception e)
			{
				Trace.WriteLine(e.Message);
			}
			return false;
		}

		private void uiLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			foreach (var update in updates)
				foreach (string website in update.Website)
				{
					Uri uri;
					// Only absolute http and https addresses are opened; other entries are skipped
					// without notice, and every valid link of every update is launched.
					if (website != null && Uri.TryCreate(website.Trim(), UriKind.Absolute, out uri) &&
						(uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
						Process.Start(uri.AbsoluteUri);
				}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdaterForm));
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.uiClose = new System.Windows.Forms.Button();
			this.uiDesc = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.uiLink = new System.Windows.Forms.LinkLabel();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right));
			this.tableLayoutPanel1.ColumnCount = 2;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.uiClose, 1, 3);
			this.tableLayoutPanel1.Controls.Add(this.uiDesc, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.uiLink, 0, 1);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(12, 12);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 4;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(387, 220);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// uiClose
			// 
			this.uiClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.uiClose.Location = new System.Drawing.Point(294, 194);
			this.uiClose.Name = "uiClose";
			this.uiClose.Size = new System.Drawing.Size(90, 23);
			this.uiClose.TabIndex = 0;
			this.uiClose.Text = "Close";
			this.uiClose.UseVisualStyleBackColor = true;
			// 
			// uiDesc
			// 
			this.uiDesc.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.tableLayoutPanel1.SetColumnSpan(this.uiDesc, 2);
			this.uiDesc.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.uiDesc.Location = new System.Drawing.Point(3, 29);
			this.uiDesc.Multiline = true;
			this.uiDesc.Name = "uiDesc";
			this.uiDesc.ReadOnly = true;
			this.uiDesc.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.uiDesc.Size = new System.Drawing.Size(381, 159);
			this.uiDesc.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.label1.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.label1, 2);
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.Location = new System.Drawing.Point(3, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(381, 13);
			this.label1.TabIndex = 3;
			this.label1.Text = "A software update is available. Click on the link below to download it.";
			// 
			// uiLink
			// 
			this.uiLink.AutoSize = true;
			this.tableLayoutPanel1.SetColumnSpan(this.uiLink, 2);
			this.uiLink.Location = new System.Drawing.Point(3, 13);
			this.uiLink.Name = "uiLink";
			this.uiLink.Size = new System.Drawing.Size(104, 13);
			this.uiLink.TabIndex = 2;
			this.uiLink.TabStop = true;
			this.uiLink.Text = "Download Update(s)";
			this.uiLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.uiLink_LinkClicked);
			// 
			// UpdaterForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.uiClose;
			this.ClientSize = new System.Drawing.Size(411, 244);
			this.Controls.Add(this.tableLayoutPanel1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "UpdaterForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Update Available";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}
