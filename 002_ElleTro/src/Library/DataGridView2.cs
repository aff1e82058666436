/*
 * A DataGridView subclass that adds no behaviour; its constructor is empty.
 */
using System.Windows.Forms;

namespace Library
{
    public class DataGridView2 : DataGridView
    {
        public DataGridView2()
        {
        }
    }
}
