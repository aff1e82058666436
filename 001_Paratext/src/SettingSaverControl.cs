/*
 * A small bar with a combo box plus save and delete buttons for named settings. The caller passes
 * its own list to Setup. The control sorts a copy of that list into the combo box but deletes
 * straight from the caller's list, and it relies on the ItemSave handler to add new entries before
 * it rebuilds. While the box is empty and unfocused it shows a gray placeholder, tracked by
 * textEmpty. Save and delete are re-enabled from the current name after every text or selection
 * change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using NetLoc;

namespace Paratext
{
	public class SettingSaverControl : UserControl
	{
		private TableLayoutPanel tableLayoutPanel1;
		private ComboBox uiComboBox;
		private Button uiDelete;
		private Button uiSave;
		private ToolTip uiToolTip;
		private IContainer components;

		public event CancelEventHandler ConfirmDelete;
		public event EventHandler ItemSelected;
		public event EventHandler ItemSave;

		/// <summary>
		/// Placeholder shown in gray while no name has been typed.
		/// </summary>
		private string defaultText = Localizer.Str("Saved selections");
		/// <summary>
		/// True while the box holds the placeholder rather than a typed name; it is updated only
		/// when focus leaves the box and after a delete.
		/// </summary>
		private bool textEmpty = true;

		private IList items = new List<object>();

		public SettingSaverControl()
		{
			InitializeComponent();
			Localizer.Ctrl(this);
		}

		/// <summary>
		/// The list is kept by reference, so later changes to it show up on the next rebuild.
		/// </summary>
		public void Setup(IList items)
		{
			this.items = items;
			UpdateItems();
		}
		//===============================================================================================================
		//	List Management
		//===============================================================================================================
		#region List Management

		public string CurrentItemName
		{
			get
			{
				// Unfocused and empty means the box is showing the placeholder, which must not
				// count as a name.
				if(!uiComboBox.Focused && textEmpty)
				{
					return "";
				}
				else
				{
					return uiComboBox.Text;
				}
			}
		}

		public object CurrentItem
		{
			get
			{
				return this.uiComboBox.SelectedItem;
			}
		}

		private void UpdateItems()
		{
			List<object> list = new List<object>();
			foreach(object item in items)
			{
				list.Add(item);
			}
			// Sorting a copy leaves the caller's list order alone; entries are ordered by their
			// ToString text using culture-aware string comparison.
			list.Sort(new Comparison<object>(delegate(object a, object b) { return a.ToString().CompareTo(b.ToString()); }));

			uiComboBox.Items.Clear();
			foreach(object item in list)
			{
				uiComboBox.Items.Add(item);
			}
			UpdateUI();
		}

		#endregion
		//===============================================================================================================
		//	UI
		//===============================================================================================================
		#region UI

		private void UpdateUI()
		{
			// Save is allowed for any non-empty name, new or existing.
			uiSave.Enabled = CurrentItemName != "";

			bool deleteEnabled = false;
			// Delete is enabled only when the name matches an item's text exactly, case included.
			foreach(object item in items)
			{
				if(item.ToString() == CurrentItemName)
				{
					deleteEnabled = true;
				}
			}
			uiDelete.Enabled = deleteEnabled;
		}
		
		#endregion
		//===============================================================================================================
		//	Events
		//===============================================================================================================
		#region Events

		private void uiComboBox_Enter(object sender, EventArgs e)
		{
			if(textEmpty)
			{
				uiComboBox.Text = "";
				uiComboBox.ForeColor = System.Drawing.Color.Black;
			}
		}

		private void uiComboBox_Leave(object sender, EventArgs e)
		{
			textEmpty = (uiComboBox.Text == "");
			if(textEmpty)
			{
				uiComboBox.Text = defaultText;
				uiComboBox.ForeColor = System.Drawing.Color.Gray;
			}
		}

		private void SettingSaverControl_Load(object sender, EventArgs e)
		{
			uiComboBox.Text = defaultText;
			uiComboBox.ForeColor = System.Drawing.Color.Gray;
		}

		/// <summary>
		/// Any ConfirmDelete handler can set Cancel to keep the item.
		/// </summary>
		private void uiDelete_Click(object sender, EventArgs e)
		{
			CancelEventArgs ceArgs = new CancelEventArgs();
			if(ConfirmDelete != null)
			{
				ConfirmDelete(this, ceArgs);
			}
			if(ceArgs.Cancel)
			{
				return;
			}

			// Only the first item whose text equals the box text is removed; the loop stops right
			// after removing, before the enumerator moves on.
			foreach(object item in items)
			{
				if(item.ToString() == uiComboBox.Text)
				{
					items.Remove(item);
					break;
				}
			}
			uiComboBox.Text = "";
			// Marks the box empty so the placeholder logic and CurrentItemName treat it as having
			// no name.
			textEmpty = true;
			UpdateItems();
		}

		private void uiComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(ItemSelected != null)
			{
				ItemSelected(this, EventArgs.Empty);
			}
			UpdateUI();
		}

		private void uiComboBox_TextUpdate(object sender, EventArgs e)
		{
			UpdateUI();
		}

		private void uiSave_Click(object sender, EventArgs e)
		{
			if(ItemSave != null)
			{
				ItemSave(this, EventArgs.Empty);
			}
			// Rebuilds from the shared list so an entry added by the ItemSave handler appears,
			// sorted.
			UpdateItems();
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing && (components!=null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingSaverControl));
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.uiComboBox = new System.Windows.Forms.ComboBox();
			this.uiDelete = new System.Windows.Forms.Button();
			this.uiSave = new System.Windows.Forms.Button();
			this.uiToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSize = true;
			this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
			this.tableLayoutPanel1.ColumnCount = 3;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
			this.tableLayoutPanel1.Controls.Add(this.uiComboBox, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.uiDelete, 2, 0);
			this.tableLayoutPanel1.Controls.Add(this.uiSave, 1, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 1;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
			this.tableLayoutPanel1.Size = new System.Drawing.Size(176, 28);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// uiComboBox
			// 
			this.uiComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
			this.uiComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.uiComboBox.FormattingEnabled = true;
			this.uiComboBox.Location = new System.Drawing.Point(3, 4);
			this.uiComboBox.Name = "uiComboBox";
			this.uiComboBox.Size = new System.Drawing.Size(122, 20);
			this.uiComboBox.TabIndex = 0;
			this.uiComboBox.SelectedIndexChanged += new System.EventHandler(this.uiComboBox_SelectedIndexChanged);
			this.uiComboBox.Leave += new System.EventHandler(this.uiComboBox_Leave);
			this.uiComboBox.Enter += new System.EventHandler(this.uiComboBox_Enter);
			this.uiComboBox.TextUpdate += new System.EventHandler(this.uiComboBox_TextUpdate);
			// 
			// uiDelete
			// 
			this.uiDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.uiDelete.AutoSize = true;
			this.uiDelete.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
			this.uiDelete.Image = ((System.Drawing.Image)(resources.GetObject("uiDelete.Image")));
			this.uiDelete.Location = new System.Drawing.Point(153, 3);
			this.uiDelete.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
			this.uiDelete.Name = "uiDelete";
			this.uiDelete.Size = new System.Drawing.Size(22, 22);
			this.uiDelete.TabIndex = 1;
			this.uiToolTip.SetToolTip(this.uiDelete, "Delete selected settings");
			this.uiDelete.UseVisualStyleBackColor = true;
			this.uiDelete.Click += new System.EventHandler(this.uiDelete_Click);
			// 
			// uiSave
			// 
			this.uiSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.uiSave.AutoSize = true;
			this.uiSave.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
			this.uiSave.Image = ((System.Drawing.Image)(resources.GetObject("uiSave.Image")));
			this.uiSave.Location = new System.Drawing.Point(129, 3);
			this.uiSave.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
			this.uiSave.Name = "uiSave";
			this.uiSave.Size = new System.Drawing.Size(22, 22);
			this.uiSave.TabIndex = 2;
			this.uiToolTip.SetToolTip(this.uiSave, "Save current settings as name in dropdown box");
			this.uiSave.UseVisualStyleBackColor = true;
			this.uiSave.Click += new System.EventHandler(this.uiSave_Click);
			// 
			// SettingSaverControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowOnly;
			this.Controls.Add(this.tableLayoutPanel1);
			this.Name = "SettingSaverControl";
			this.Size = new System.Drawing.Size(176, 28);
			this.Load += new System.EventHandler(this.SettingSaverControl_Load);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
