/*
 * Drives SimpleGrid on a real, shown form. Each test binds a two-row table with a string column,
 * an int column and an enum column, then checks four things: which columns show and in what
 * display order, how an enum column becomes a drop-down that writes the chosen value back to the
 * table, when a column's class may be swapped, and how a per-cell visibility filter blanks cells
 * in the drawn image and blocks clicks and edits on them. Shown and Colours read the grid back as
 * column names and as pixel colour counts, so the assertions rely only on what a user sees.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Paratext;
using Xunit;

namespace Tests.Paratext
{
    public class SimpleGridTests
    {
        public enum Status { Draft, Checked, Published }

        /// <summary>Clicks cells as the user's mouse would.</summary>
        class ClickedGrid : SimpleGrid
        {
            /// <summary>
            /// OnCellClick is protected, so the subclass exposes it. The event args take the column
            /// first and the row second, the reverse of Click's parameters.
            /// </summary>
            public void Click(int rowIndex, int columnIndex) { OnCellClick(new DataGridViewCellEventArgs(columnIndex, rowIndex)); }
        }

        static DataTable NewTable()
        {
            DataTable table = new DataTable();
            table.Columns.Add("a", typeof(string));
            table.Columns.Add("b", typeof(int));
            // The enum-typed column c is the one the grid turns into a SimpleGridEnumComboColumn
            // when reclassing is allowed, and leaves as text when it is not.
            table.Columns.Add("c", typeof(Status));
            table.Rows.Add("first", 1, Status.Draft);
            table.Rows.Add("second", 2, Status.Checked);
            return table;
        }

        static Form Show(SimpleGrid grid, DataTable table)
        {
            Form form = new Form();
            form.Size = new Size(500, 300);
            grid.Dock = DockStyle.Fill;
            form.Controls.Add(grid);
            form.Show();
            // The table is bound only after the form is shown, and DoEvents then pumps messages,
            // so the columns exist on a visible, laid-out control before any cell rectangle is
            // read or any edit begins.
            grid.DataTable = table;
            Application.DoEvents();
            return form;
        }

        /// <summary>The names of the columns the grid shows, left to right.</summary>
        static List<string> Shown(SimpleGrid grid)
        {
            List<DataGridViewColumn> shown = new List<DataGridViewColumn>();
            foreach (DataGridViewColumn col in grid.Columns)
                if (col.Visible)
                    shown.Add(col);
            // Columns are sorted by DisplayIndex, not by collection order, because ColumnOrder
            // moves columns on screen without changing their Index; after "b,a", b comes first
            // although a has the lower index.
            shown.Sort((x, y) => x.DisplayIndex.CompareTo(y.DisplayIndex));
            return shown.ConvertAll(col => col.Name);
        }

        [Fact]
        public void ColumnOrderShowsOnlyTheNamedColumnsInThatOrderUnderTheirHeaders()
        {
            SimpleGrid grid = new SimpleGrid();
            using (Form form = Show(grid, NewTable()))
            {
                Assert.Equal(new[] { "a", "b", "c" }, Shown(grid));
                // Naming two of the three columns hides the third, c. Reading ColumnOrder back
                // gives the same string, and the localized header applies to b in its new place.
                grid.ColumnOrder = "b,a";
                grid.LocalizeColumnHeader("b", "Number");
                Assert.Equal(new[] { "b", "a" }, Shown(grid));
                Assert.Equal("Number", grid.ColumnByVisibleIndex(0).HeaderText);
                Assert.Equal("b,a", grid.ColumnOrder);
                // LastVisibleColumn follows the display order: a is last although c has a higher
                // index.
                Assert.Same(grid.Columns["a"], grid.LastVisibleColumn);
                form.Close();
            }
        }

        [Fact]
        public void ColumnOrderDropsEmptyNamesKeepsTheOrderWhenEmptyAndRejectsUnknownNames()
        {
            SimpleGrid grid = new SimpleGrid();
            using (Form form = Show(grid, NewTable()))
            {
                // Empty names between and after commas are skipped, so only c and then a are
                // shown.
                grid.ColumnOrder = "c,,a,";
                Assert.Equal(new[] { "c", "a" }, Shown(grid));
                // An empty string leaves the previous order as it was rather than hiding every
                // column.
                grid.ColumnOrder = "";
                Assert.Equal(new[] { "c", "a" }, Shown(grid));
                // Any name that is not a column of the table makes the whole assignment throw.
                Assert.Throws<ApplicationException>(() => grid.ColumnOrder = "a,x");
                form.Close();
            }
        }

        [Fact]
        public void AnEnumColumnDropsDownItsLabelsAndWritesTheChosenValueBack()
        {
            DataTable table = NewTable();
            SimpleGrid grid = new SimpleGrid();
            using (Form form = Show(grid, table))
            {
                // AllowReclassingColumns is left at its default, so the enum column is already a
                // combo column when the table is bound.
                Assert.IsType<SimpleGridEnumComboColumn>(grid.Columns["c"]);
                grid.ColumnOrder = "c,a";
                // Row 1 holds Status.Checked, so the editor should open showing that label.
                grid.CurrentCell = grid.Rows[1].Cells["c"];
                Assert.True(grid.BeginEdit(false));
                ComboBox box = (ComboBox)grid.EditingControl;
                List<string> labels = new List<string>();
                foreach (object item in box.Items)
                    labels.Add(box.GetItemText(item));
                // The items are labelled with the enum names in declaration order.
                Assert.Equal(new[] { "Draft", "Checked", "Published" }, labels);
                Assert.Equal("Checked", box.Text);
                using (Graphics g = grid.CreateGraphics())
                    Assert.True(grid.Columns["c"].Width >= g.MeasureString("Published", grid.Font).Width + 30);
                // Index 2 is Published. EndEdit commits it, so the table holds the enum value
                // itself while the cell still formats as the label.
                box.SelectedIndex = 2;
                Assert.True(grid.EndEdit());
                Assert.Equal(Status.Published, (Status)table.Rows[1]["c"]);
                Assert.Equal("Published", grid.Rows[1].Cells["c"].FormattedValue);
                form.Close();
            }
        }

        [Fact]
        public void ReclassingCanBeTurnedOffAndTakesOnlyAColumnClassThatFitsTheColumn()
        {
            SimpleGrid grid = new SimpleGrid();
            // Set before binding, so the enum column c stays a plain text box column.
            grid.AllowReclassingColumns = false;
            using (Form form = Show(grid, NewTable()))
            {
                Assert.IsType<DataGridViewTextBoxColumn>(grid.Columns["c"]);
                // ComboBox is not a column type, and the enum combo column does not fit the int
                // column b, so both are refused.
                Assert.Throws<ApplicationException>(() => grid.ChangeColumnClass("c", typeof(ComboBox)));
                Assert.Throws<ApplicationException>(() => grid.ChangeColumnClass("b", typeof(SimpleGridEnumComboColumn)));
                // An explicit change that fits still succeeds even though automatic reclassing is
                // off.
                grid.ChangeColumnClass("c", typeof(SimpleGridEnumComboColumn));
                Assert.IsType<SimpleGridEnumComboColumn>(grid.Columns["c"]);
                form.Close();
            }
        }

        [Fact]
        public void CellIsVisibleFilterBlanksTheCellsItRejectsAndKeepsClicksAndEditsOffThem()
        {
            ClickedGrid grid = new ClickedGrid();
            using (Form form = Show(grid, NewTable()))
            {
                int a = grid.Columns["a"].Index;
                // The filter hides only the cell at row 0 of column a.
                grid.CellIsVisibleFilter = (row, col) => !(row == 0 && col == a);
                List<int> clicked = new List<int>();
                grid.CellClick += (sender, e) => clicked.Add(e.RowIndex);

                // Both rectangles are in grid coordinates, matching the bitmap, which is drawn
                // from the grid's top-left corner.
                Rectangle hidden = grid.GetCellDisplayRectangle(a, 0, false);
                Rectangle shown = grid.GetCellDisplayRectangle(a, 1, false);
                using (Bitmap bitmap = new Bitmap(grid.Width, grid.Height))
                {
                    grid.DrawToBitmap(bitmap, new Rectangle(Point.Empty, grid.Size));
                    // A blanked cell is one flat colour; a shown cell has text drawn in it, so it
                    // has more than one colour.
                    Assert.Equal(1, Colours(bitmap, hidden));
                    Assert.True(Colours(bitmap, shown) > 1);
                }

                // The click on the hidden cell raises no CellClick, so only row 1 is recorded.
                grid.Click(0, a);
                grid.Click(1, a);
                Assert.Equal(new[] { 1 }, clicked);
                grid.CurrentCell = grid.Rows[0].Cells[a];
                // BeginEdit returns false on the filtered cell and true on the visible cell below
                // it in the same column.
                Assert.False(grid.BeginEdit(false));
                grid.CurrentCell = grid.Rows[1].Cells[a];
                Assert.True(grid.BeginEdit(false));
                form.Close();
            }
        }

        /// <summary>The number of colours inside the cell, its bottom and right grid lines left out.</summary>
        static int Colours(Bitmap bitmap, Rectangle cell)
        {
            // Stopping one pixel short of Right and Bottom keeps the grid lines out. For example,
            // a cell 100 wide and 22 high is sampled over 99 columns and 21 rows.
            HashSet<Color> colours = new HashSet<Color>();
            for (int x = cell.Left; x < cell.Right - 1; x++)
                for (int y = cell.Top; y < cell.Bottom - 1; y++)
                    colours.Add(bitmap.GetPixel(x, y));
            return colours.Count;
        }
    }
}
