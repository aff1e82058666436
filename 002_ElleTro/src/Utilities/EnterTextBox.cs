/*
 * A TextBox that treats Enter as an input key, so Enter reaches the box's own key handling rather
 * than being handled by the form.
 */
using System.Windows.Forms;

namespace Utilities
{
    public class EnterTextBox : TextBox
    {
        public EnterTextBox()
        {}

        protected override bool IsInputKey(Keys key)
        {
            if (key == Keys.Enter)
            {
                return true;
            }
            return base.IsInputKey(key);
        }
    }
}
