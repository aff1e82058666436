/*
 * Decides whether a SimpleGrid cell is shown: false blanks the cell and blocks clicks and edits on
 * it. Header cells come with -1 as their row or column index.
 */
namespace Paratext
{
    /// <summary>
    /// True when the cell at rowIndex, columnIndex is shown.
    /// </summary>
    public delegate bool CellFilterDelegate(int rowIndex, int columnIndex);
}
