using System.Windows.Forms;
using ElleTro.Library;
using Library;
using Xunit;

namespace Tests.Library
{
    public class SwitcherPopupTests
    {
        /// <summary>Presses keys on the popup as the user's keyboard would.</summary>
        class KeyedSwitcher : SwitcherPopup
        {
            public KeyedSwitcher(DisplayValueList list, int initial) : base("Windows", list, initial, Keys.Tab, Keys.Control) { }
            public void Press(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
        }

        [Fact]
        public void SwitchKeyMovesTheSelectionAndWrapsAround()
        {
            DisplayValueList list = new DisplayValueList();
            list.Add("one", 1);
            list.Add("two", 2);
            list.Add("three", 3);
            using (KeyedSwitcher popup = new KeyedSwitcher(list, 1))
            {
                popup.Press(Keys.Tab);
                Assert.Equal(2, popup.SelectedIndex);
                popup.Press(Keys.A);
                Assert.Equal(2, popup.SelectedIndex);
                popup.Press(Keys.Tab);
                Assert.Equal(0, popup.SelectedIndex);
                // With no modifier held the popup closes on its first timer tick.
                popup.ShowDialog();
                Assert.Equal(0, popup.SelectedIndex);
            }
        }
    }
}
