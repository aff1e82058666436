/*
 * Shows a borderless list of choices with one highlighted, moves the highlight on each press of
 * the switch key, and closes once the modifier key is released. The designer timer checks the
 * modifier every 50 ms; under Mono, whose X11 driver forgets a modifier held when focus moves to
 * the popup, the modifier's key-up closes it instead. The caller reads SelectedIndex after the
 * form closes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ElleTro.Library;
using System.Collections.Generic;

namespace Library
{
    public partial class SwitcherPopup : Form
    {
        private DisplayValueList displayValues;
        private List<Label> labels = new List<Label>();
        private int selectedIndex;
        private Keys switchKey;
        private Keys modifierKey;

        /// <summary>
        /// displayValues must hold at least one item and initialIndex must lie within it, because
        /// SelectItem indexes labels directly.
        /// </summary>
        public SwitcherPopup(string title, DisplayValueList displayValues, int initialIndex, Keys switchKey, Keys modifierKey)
        {
            InitializeComponent();

            this.displayValues = displayValues;
            this.switchKey = switchKey;
            this.modifierKey = modifierKey;
            uiTitle.Text = title;
            
            foreach (DisplayValue v in displayValues)
            {
                Label l = new Label();
                l.Text = v.Display.ToString();
                l.AutoSize = true;
                uiFlowPanel.Controls.Add(l);
                labels.Add(l);
            }

            SelectItem(initialIndex);
            uiTimer.Enabled = Type.GetType("Mono.Runtime") == null;
        }

        public int SelectedIndex
        {
            get { return this.selectedIndex; }
        }

        /// <summary>
        /// Clears the old highlight before setting the new one, so only one label is dark blue; the
        /// first call clears index 0, the field's default.
        /// </summary>
        private void SelectItem(int index)
        {
            labels[selectedIndex].BackColor = Color.White;
            labels[selectedIndex].ForeColor = Color.Black;
            selectedIndex = index;
            labels[selectedIndex].BackColor = Color.DarkBlue;
            labels[selectedIndex].ForeColor = Color.White;
        }

        private void uiTimer_Tick(object sender, System.EventArgs e)
        {
            if ((ModifierKeys & modifierKey) == Keys.None) Close();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            Keys modifierKeyCode = modifierKey == Keys.Control ? Keys.ControlKey : modifierKey == Keys.Shift ? Keys.ShiftKey : Keys.Menu;
            if (!uiTimer.Enabled && e.KeyCode == modifierKeyCode) Close();
        }

        private void SwitcherPopup_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == switchKey)
            {
                // Wraps around: with three labels, index 2 goes back to 0.
                SelectItem((selectedIndex + 1) % this.labels.Count);
            }
        }
    }
}
