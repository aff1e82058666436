/*
 * Shows a filterable grid of marker items under the caret and turns the user's choice into text in
 * the editor. ShowDropdown turns reformatting off, builds the control and places it below the
 * selection through PopupForm. The callback passed to PopupForm turns reformatting back on when
 * the popup goes away. Setup records the selection range and whether a space follows it. Keys and
 * clicks in the grid then grow, shrink or fix the typed prefix in markerText, and each change
 * refilters displayedMarkerItems, which the virtual-mode grid reads row by row. Close inserts a
 * note, a figure, or backslash marker text, wrapping any selected text, and then reformats once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using NetLoc;

namespace Paratext.ScriptureEditor
{
    public class MarkerDropdownControl : UserControl
    {
        private UsfmEditorControl usfmEditorControl;
        /// <summary>
        /// May be null; Close inserts notes and figures only when it is set, and otherwise falls
        /// through to plain marker text.
        /// </summary>
        private ScriptureEditorControl scriptureEditorControl;
        /// <summary>
        /// Selection range captured in Setup; Close writes into it, so the inserted text replaces
        /// whatever was selected when the dropdown opened.
        /// </summary>
        private onlyconnect.IHTMLTxtRange markerRange;
        /// <summary>
        /// True when the character right after the selection is a space; Close then adds no
        /// trailing space and steps the caret over the existing one.
        /// </summary>
        private bool nextCharSpace;
        /// <summary>
        /// The items from allMarkerItems whose Marker starts with markerText; grid row indexes
        /// index straight into this list.
        /// </summary>
        private List<MarkerItem> displayedMarkerItems;
        private List<MarkerItem> allMarkerItems;
        /// <summary>
        /// Typed marker name without the leading backslash; it starts empty.
        /// </summary>
        private string markerText;

        public MarkerDropdownControl()
        {
            InitializeComponent();
            Localizer.Ctrl(this);
        }

        public static bool ShowDropdown(UsfmEditorControl usfmEditorControl,
            ScriptureEditorControl scriptureEditorControl, List<MarkerItem> markerItems)
        {
            usfmEditorControl.DisableReformat();
            MarkerDropdownControl markerDropdownControl = new MarkerDropdownControl();
            markerDropdownControl.Setup(usfmEditorControl, scriptureEditorControl, markerItems);
            // The selection is cast to the mshtml metrics interface to read its
            // pixel offsets. The popup's top is the range's top plus its bounding height, which
            // puts it just below the line.
            mshtml.IHTMLTextRangeMetrics range =
                GetSelectionRange(usfmEditorControl) as mshtml.IHTMLTextRangeMetrics;
            PopupForm.Display(markerDropdownControl, usfmEditorControl.HtmlEditor, range.offsetLeft,
                range.offsetTop + range.boundingHeight, delegate { usfmEditorControl.EnableReformat(); });
            return true;
        }

        public void Setup(UsfmEditorControl usfmEditorControl, ScriptureEditorControl scriptureEditorControl,
            List<MarkerItem> markerItems)
        {
            this.usfmEditorControl = usfmEditorControl;
            this.scriptureEditorControl = scriptureEditorControl;
            markerText = "";
            // A duplicate is collapsed to its end and extended by one character, so its text is
            // the single character after the selection and the selection itself is left alone.
            onlyconnect.IHTMLTxtRange nextChar = GetSelectionRange(usfmEditorControl).duplicate();
            nextChar.collapse(false);
            nextChar.moveEnd("character", 1);
            nextCharSpace = " ".Equals(nextChar.text);
            // Taken as a separate range so that the moves made on nextChar do not shift it.
            markerRange = GetSelectionRange(usfmEditorControl);
            allMarkerItems = markerItems;
            displayedMarkerItems = new List<MarkerItem>();
            // With markerText still empty, this first pass lists every item except those starting
            // with "zpa".
            UpdateMarkerList();
        }

        private void UpdateMarkerList()
        {
            displayedMarkerItems.Clear();
            foreach (MarkerItem markerItem in allMarkerItems)
            {
                // This is a prefix filter: after typing "q", every marker beginning with "q"
                // stays. Markers starting with "zpa" are never shown, whatever has been typed.
                if (markerItem.Marker.StartsWith(markerText) && !markerItem.Marker.StartsWith("zpa"))
                {
                    displayedMarkerItems.Add(markerItem);
                }
            }

            // In virtual mode RowCount alone sets the number of rows, and Refresh makes the grid
            // ask CellValueNeeded again for the new list.
            uiMarkerGrid.RowCount = displayedMarkerItems.Count;
            uiMarkerGrid.Refresh();
        }

        private void UpdateMarkerText(string markerText)
        {
            this.markerText = markerText;
            uiMarkerText.Text = "\\" + markerText;
            UpdateMarkerList();
        }

        private static onlyconnect.IHTMLTxtRange GetSelectionRange(UsfmEditorControl editorControl)
        {
            // Each call builds a new range from the current selection, so callers can move it
            // without moving the caret until they call select().
            return editorControl.HtmlEditor.HtmlDocument2.GetSelection().createRange() as onlyconnect.IHTMLTxtRange;
        }

        private void uiMarkerGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape hides the popup without inserting anything.
            if (e.KeyCode == Keys.Escape)
            {
                Hide();
                e.Handled = true;
                return;
            }

            // Backspace drops the last typed character; when nothing has been typed yet, it hides
            // the popup like Escape.
            if (e.KeyCode == Keys.Back)
            {
                if (markerText.Length > 0)
                {
                    UpdateMarkerText(markerText.Substring(0, markerText.Length - 1));
                }
                else
                {
                    Hide();
                    e.Handled = true;
                    return;
                }
            }

            // Enter takes the full marker of the highlighted row, not the typed prefix, and
            // inserts it; with no row selected nothing happens.
            if (e.KeyCode == Keys.Enter)
            {
                if (uiMarkerGrid.SelectedRows.Count == 1)
                {
                    UpdateMarkerText(displayedMarkerItems[uiMarkerGrid.SelectedRows[0].Index].Marker);
                    Close();
                }
            }

            // Letters are appended in lowercase whatever the Shift state, so Keys.Q gives "q".
            if (e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z)
            {
                UpdateMarkerText(markerText + e.KeyCode.ToString().ToLowerInvariant());
            }

            // Keys.D3.ToString() is "D3", and Substring(1) yields "3". Shifted digit keys are
            // ignored.
            if (!e.Shift && (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9))
            {
                UpdateMarkerText(markerText + e.KeyCode.ToString().Substring(1));
            }

            // Keys.NumPad7.ToString() is "NumPad7", and Substring(6) yields "7".
            if (!e.Shift && (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9))
            {
                UpdateMarkerText(markerText + e.KeyCode.ToString().Substring(6));
            }
        }

        private void uiMarkerGrid_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Space accepts the typed text as it stands, even when no listed marker matches it.
            if (e.KeyChar == ' ')
            {
                UpdateMarkerText(markerText);
                Close();
            }

            // The star is appended before inserting, so markerText ends in "*", and Close then
            // adds no trailing space.
            if (e.KeyChar == '*')
            {
                UpdateMarkerText(markerText + "*");
                Close();
            }
        }

        private void uiMarkerGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Row index -1 is the header row and is ignored.
            if (e.RowIndex >= 0)
            {
                UpdateMarkerText(displayedMarkerItems[e.RowIndex].Marker);
                Close();
                return;
            }
        }

        private void uiMarkerGrid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            // Rows outside the current list get no value.
            if (e.RowIndex < 0 || e.RowIndex >= displayedMarkerItems.Count)
                return;
            // Column 0 shows the marker and column 1 shows its Name.
            if (e.ColumnIndex == 0)
                e.Value = displayedMarkerItems[e.RowIndex].Marker;
            if (e.ColumnIndex == 1)
                e.Value = displayedMarkerItems[e.RowIndex].Name;
        }

        private void Close()
        {
            // Reformatting stays off while the text is written; the finally block turns it on and
            // runs Reformat once, even after an early return or an exception.
            usfmEditorControl.DisableReformat();
            try
            {
                Hide();

                // The marker is trimmed before lookup, and the tag decides between a note, a
                // figure and plain text.
                ScrTag scrTag = ParatextUtils.MarkerToTag(markerText.Trim(), usfmEditorControl.ScriptureText);
                // For a note tag the selection is cleared first, and NoteUtils inserts the note
                // using the typed marker.
                if (scrTag.StyleType == ScrStyleType.scNoteStyle && scriptureEditorControl != null)
                {
                    markerRange.text = "";
                    NoteUtils.InsertNote(scriptureEditorControl, markerRange, markerText);
                    return;
                }

                // For "fig" the selection is cleared and scriptureEditorControl.InsertFigure takes
                // over; no marker text is written.
                if (scrTag.Marker == "fig" && scriptureEditorControl != null)
                {
                    markerRange.text = "";
                    scriptureEditorControl.InsertFigure();
                    return;
                }

                // A duplicate is used so that markerRange keeps its own position while this copy
                // is written and collapsed.
                onlyconnect.IHTMLTxtRange range = markerRange.duplicate();

                // Selected text is wrapped only when the tag has an end marker. With marker "k",
                // selection "word" and an end marker "k*", the text becomes "\k word\k*".
                if (range.text != null && range.text.Length > 0 && scrTag.Endmarker.Length > 0)
                {
                    string text = @"\" + markerText + " " + range.text + @"\" + scrTag.Endmarker;
                    // Collapses double spaces, for example when the selection began with a space.
                    // Replace acts on the whole string, so double spaces inside the selected text
                    // are collapsed too.
                    text = text.Replace("  ", " ");
                    range.text = text;
                }
                else if (!nextCharSpace && !markerText.EndsWith("*"))
                {
                    // A space is added to separate the marker from the text that follows, but only
                    // when no space is already there and the marker does not end in "*".
                    range.text = @"\" + markerText + " ";
                }
                else
                {
                    range.text = @"\" + markerText;
                }

                // Collapsing to the end puts the caret just after the inserted text.
                range.collapse(false);
                range.select();

                if (nextCharSpace)
                {
                    // Moves the caret one character on, past the space that was already there.
                    onlyconnect.IHTMLTxtRange caret = GetSelectionRange(usfmEditorControl);
                    caret.move("character", 1);
                    caret.select();
                }
            }
            finally
            {
                usfmEditorControl.EnableReformat();
                usfmEditorControl.Reformat();
            }
        }

        private void uiMarkerGrid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // The same bounds check as in CellValueNeeded.
            if (e.RowIndex < 0 || e.RowIndex >= displayedMarkerItems.Count)
                return;
            // The description column is drawn in the marker's own color, and in its font when
            // MarkerItem built one.
            if (e.ColumnIndex == 1)
            {
                e.CellStyle.ForeColor = displayedMarkerItems[e.RowIndex].ForeColor;
                if (displayedMarkerItems[e.RowIndex].Font != null)
                    e.CellStyle.Font = displayedMarkerItems[e.RowIndex].Font;
            }

            // Non-basic items get a light grey background, so the basic ones, which the comparer
            // sorts first, stand out.
            if (!displayedMarkerItems[e.RowIndex].Basic)
                e.CellStyle.BackColor = Color.FromArgb(235, 235, 235);
        }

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
            uiMarkerGrid = new DataGridView();
            uiMarkerColumn = new DataGridViewTextBoxColumn();
            uiDescriptionColumn = new DataGridViewTextBoxColumn();
            tableLayoutPanel1 = new TableLayoutPanel();
            uiMarkerText = new Label();
            ((System.ComponentModel.ISupportInitialize) (uiMarkerGrid)).BeginInit();
            tableLayoutPanel1.SuspendLayout();
            SuspendLayout();
            //
            // uiMarkerGrid
            //
            uiMarkerGrid.AllowUserToAddRows = false;
            uiMarkerGrid.AllowUserToDeleteRows = false;
            uiMarkerGrid.AllowUserToResizeRows = false;
            uiMarkerGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            uiMarkerGrid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            uiMarkerGrid.BackgroundColor = Color.White;
            uiMarkerGrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            uiMarkerGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            uiMarkerGrid.ColumnHeadersVisible = false;
            uiMarkerGrid.Columns.AddRange(new DataGridViewColumn[] {uiMarkerColumn, uiDescriptionColumn});
            uiMarkerGrid.Location = new Point(2, 26);
            uiMarkerGrid.Margin = new Padding(2);
            uiMarkerGrid.MultiSelect = false;
            uiMarkerGrid.Name = "uiMarkerGrid";
            uiMarkerGrid.ReadOnly = true;
            uiMarkerGrid.RowHeadersVisible = false;
            uiMarkerGrid.RowTemplate.Height = 24;
            uiMarkerGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            uiMarkerGrid.Size = new Size(450, 297);
            uiMarkerGrid.TabIndex = 0;
            uiMarkerGrid.VirtualMode = true;
            uiMarkerGrid.CellValueNeeded += uiMarkerGrid_CellValueNeeded;
            uiMarkerGrid.CellFormatting += uiMarkerGrid_CellFormatting;
            uiMarkerGrid.CellClick += uiMarkerGrid_CellClick;
            uiMarkerGrid.KeyDown += uiMarkerGrid_KeyDown;
            uiMarkerGrid.KeyPress += uiMarkerGrid_KeyPress;
            //
            // uiMarkerColumn
            //
            uiMarkerColumn.HeaderText = "Column1";
            uiMarkerColumn.Name = "uiMarkerColumn";
            uiMarkerColumn.ReadOnly = true;
            uiMarkerColumn.Width = 80;
            //
            // uiDescriptionColumn
            //
            uiDescriptionColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            uiDescriptionColumn.HeaderText = "Column1";
            uiDescriptionColumn.Name = "uiDescriptionColumn";
            uiDescriptionColumn.ReadOnly = true;
            //
            // tableLayoutPanel1
            //
            tableLayoutPanel1.ColumnCount = 1;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Controls.Add(uiMarkerGrid, 0, 1);
            tableLayoutPanel1.Controls.Add(uiMarkerText, 0, 0);
            tableLayoutPanel1.Location = new Point(2, 2);
            tableLayoutPanel1.Margin = new Padding(2);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 2;
            tableLayoutPanel1.RowStyles.Add(new RowStyle());
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new Size(454, 325);
            tableLayoutPanel1.TabIndex = 1;
            //
            // uiMarkerText
            //
            uiMarkerText.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            uiMarkerText.AutoSize = true;
            uiMarkerText.BackColor = Color.White;
            uiMarkerText.BorderStyle = BorderStyle.Fixed3D;
            uiMarkerText.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            uiMarkerText.Location = new Point(2, 0);
            uiMarkerText.Margin = new Padding(2, 0, 2, 0);
            uiMarkerText.Name = "uiMarkerText";
            uiMarkerText.Size = new Size(450, 24);
            uiMarkerText.TabIndex = 1;
            uiMarkerText.Text = @"\";
            //
            // MarkerDropdownControl
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Controls.Add(tableLayoutPanel1);
            Margin = new Padding(2);
            Name = "MarkerDropdownControl";
            Size = new Size(458, 329);
            ((System.ComponentModel.ISupportInitialize) (uiMarkerGrid)).EndInit();
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel1.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private System.ComponentModel.IContainer components;
        private DataGridView uiMarkerGrid;
        private DataGridViewTextBoxColumn uiMarkerColumn;
        private DataGridViewTextBoxColumn uiDescriptionColumn;
        private TableLayoutPanel tableLayoutPanel1;
        private Label uiMarkerText;
    }
}
