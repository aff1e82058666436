/*
 * Renders a comparison of two USFM texts as read-only HTML in an embedded HTML editor. Setup
 * builds a stylesheet from the project's default font, size and direction. It then gets token
 * diffs from DiffToken.DiffUsfm and writes them through an XmlWriter, which escapes markup
 * characters in the text. Unchanged tokens always appear; forward decides which kind of changed
 * token appears, highlighted.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using NetLoc;

namespace Paratext.UsfmDiff
{
	public class UsfmDiffControl : UserControl
	{
		private ScrText scrText;
		private System.ComponentModel.IContainer components;
		private onlyconnect.HtmlEditor uiHtmlEditor;

		public UsfmDiffControl()
		{
			InitializeComponent();

			NetLoc.Localizer.Ctrl(this);

			// In the forms designer the editor is hidden and a white background is shown instead.
			if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
			{
				uiHtmlEditor.Visible = false;
				BackColor = Color.White;
			}
		}

		#region Public Methods
		public void Setup(ScrText scrText, string usfm1, string usfm2, bool forward)
		{
			this.scrText = scrText;

			StringBuilder sbCss = new StringBuilder();
			sbCss.AppendLine(".usfm {");
			sbCss.AppendFormat(" font-family:\"{0}\";\n", scrText.DefaultFont);
			sbCss.AppendFormat(" font-size:{0}pt;\n", scrText.DefaultFontSize);
			if (scrText.RightToLeft)
				sbCss.AppendLine("direction: rtl;");
			sbCss.AppendLine("}");
			sbCss.AppendLine(".highlight { background:yellow; font-weight: bold; }");

			// The texts are passed as usfm2 then usfm1, and the Add and Remove ops below are
			// relative to that order.
			List<DiffToken> tokens = DiffToken.DiffUsfm(scrText, usfm2, usfm1);

			StringBuilder sb = new StringBuilder();
			XmlWriter xw = XmlWriter.Create(sb);
			xw.WriteStartElement("html");
			xw.WriteStartElement("head");
			xw.WriteStartElement("style");
			xw.WriteAttributeString("type", "text/css");
			// The stylesheet is placed inside an XML comment within the style element, so the
			// writer leaves its braces and quotes unescaped while the CSS still applies.
			xw.WriteComment(sbCss.ToString());
			xw.WriteEndElement(); // style
			xw.WriteStartElement("body");
			xw.WriteAttributeString("contentEditable", "false");
			xw.WriteStartElement("div");
			xw.WriteAttributeString("class", "usfm");
			foreach (DiffToken t in tokens)
			{
				switch (t.Op)
				{
					case DiffTokenOps.None:
						xw.WriteString(t.Token.ToUsfm());
						break;
					// With forward set, added tokens are shown highlighted and removed ones are
					// dropped; otherwise the reverse. Each setting shows one side of the
					// comparison with its own changes marked.
					case DiffTokenOps.Add:
						if (forward)
						{
							xw.WriteStartElement("span");
							xw.WriteAttributeString("class", "highlight");
							xw.WriteString(t.Token.ToUsfm());
							xw.WriteEndElement();
						}
						break;
					case DiffTokenOps.Remove:
						if (!forward)
						{
							xw.WriteStartElement("span");
							xw.WriteAttributeString("class", "highlight");
							xw.WriteString(t.Token.ToUsfm());
							xw.WriteEndElement();
						}
						break;
				}
			}
			xw.WriteEndElement(); // div
			xw.WriteEndElement(); // body
			xw.WriteEndElement(); // head
			xw.WriteEndElement(); // html
			// Flush moves buffered output into sb before it is read.
			xw.Flush();

			uiHtmlEditor.IsDesignMode = true;
			uiHtmlEditor.LoadDocument(sb.ToString());
		}
		#endregion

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
			this.uiHtmlEditor = new onlyconnect.HtmlEditor();
			this.SuspendLayout();
			// 
			// uiHtmlEditor
			// 
			this.uiHtmlEditor.DefaultComposeSettings.BackColor = System.Drawing.Color.White;
			this.uiHtmlEditor.DefaultComposeSettings.DefaultFont = new System.Drawing.Font("Arial", 10F);
			this.uiHtmlEditor.DefaultComposeSettings.Enabled = false;
			this.uiHtmlEditor.DefaultComposeSettings.ForeColor = System.Drawing.Color.Black;
			this.uiHtmlEditor.DefaultPreamble = onlyconnect.EncodingType.UTF8;
			this.uiHtmlEditor.Dock = System.Windows.Forms.DockStyle.Fill;
			this.uiHtmlEditor.DocumentEncoding = onlyconnect.EncodingType.WindowsCurrent;
			this.uiHtmlEditor.Location = new System.Drawing.Point(0, 0);
			this.uiHtmlEditor.Name = "uiHtmlEditor";
			this.uiHtmlEditor.SelectionAlignment = System.Windows.Forms.HorizontalAlignment.Left;
			this.uiHtmlEditor.SelectionBackColor = System.Drawing.Color.Empty;
			this.uiHtmlEditor.SelectionBullets = false;
			this.uiHtmlEditor.SelectionFont = null;
			this.uiHtmlEditor.SelectionForeColor = System.Drawing.Color.Empty;
			this.uiHtmlEditor.SelectionNumbering = false;
			this.uiHtmlEditor.Size = new System.Drawing.Size(340, 238);
			this.uiHtmlEditor.TabIndex = 0;
			// 
			// UsfmDiffControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.uiHtmlEditor);
			this.Name = "UsfmDiffControl";
			this.Size = new System.Drawing.Size(340, 238);
			this.ResumeLayout(false);

		}
	}
}
