/*
 * Captures a form's window state and its normal-state bounds, and later reapplies them after
 * checks. The saved size is kept only for sizable forms larger than 40 pixels each way. The
 * location is kept only if a top corner lies inside a screen's working area. Minimized or
 * maximized is restored only if the form allows it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Utilities
{
    public class DialogState
    {
        /// <summary>
        /// Only the Form constructor sets this, so an instance made with the parameterless
        /// constructor does nothing in ApplyTo.
        /// </summary>
        public bool isSetup;
        public FormWindowState State;
        public Rectangle Bounds;

        public DialogState(Form form)
        {
            State = form.WindowState;
            if (State == FormWindowState.Normal)
            {
                Bounds = new Rectangle(form.Location, form.Size);
            }
            else
            {
                // When minimized or maximized, Location and Size describe that state, so
                // RestoreBounds is used to keep the normal-window bounds.
                Bounds = form.RestoreBounds;
            }
            isSetup = true;
        }

        public DialogState()
        {
        }

        public void ApplyTo(Form form)
        {
            if (!isSetup)
            {
                return;
            }
            // Size is applied before location because SaneLocation uses form.Width. State is
            // applied last, so a maximized window restores onto the normal bounds set just before.
            form.Size = SaneSize(form, Bounds.Size);
            form.Location = SaneLocation(form, Bounds.Location);
            form.WindowState = SaneState(form, State);
        }

        private Size SaneSize(Form form, Size size)
        {
            int minsize = 40;
            bool sizeable = form.FormBorderStyle == FormBorderStyle.Sizable
                || form.FormBorderStyle == FormBorderStyle.SizableToolWindow;
            bool sizeOk = size.Height > minsize && size.Width > minsize;
            if (sizeOk && sizeable)
            {
                return size;
            }
            return form.Size;
        }

        private Point SaneLocation(Form form, Point location)
        {
            int inset = 20;
            Point p = new Point(location.X, location.Y);
            // The inset moves the left edge in by 20, the right edge in by 20 and the bottom up by
            // 20, and leaves the top as it is. For a working area of 1920×1040 at 0,0, x must lie
            // in 20–1879 and y in 0–1019.
            Rectangle inner = Screen.GetWorkingArea(p);
            inner.Height -= inset;
            inner.Width -= inset * 2;
            inner.X += inset;
            bool leftOk = inner.Contains(p);

            p = new Point(location.X + form.Width, location.Y);
            inner = Screen.GetWorkingArea(p);
            inner.Height -= inset;
            inner.Width -= inset * 2;
            inner.X += inset;
            bool rightOk = inner.Contains(p);

            if (leftOk || rightOk)
            {
                // One top corner on screen is enough. For example, location (10,100) fails the
                // left test, but an 800-wide form's right corner at 810 passes, so the location is
                // kept.
                return location;
            }

            // invalid window position
            return new Point(0, 0);
        }

        private FormWindowState SaneState(Form form, FormWindowState state)
        {
            // Minimized is restored only if the form has a minimize box and appears in the
            // taskbar; otherwise it opens normal.
            bool okMinimized = state == FormWindowState.Minimized
                                && form.MinimizeBox
                                && form.ShowInTaskbar;
            bool okMaximized = state == FormWindowState.Maximized && form.MaximizeBox;
            if (okMinimized || okMaximized)
            {
                return state;
            }
            return FormWindowState.Normal;
        }
    }
}
