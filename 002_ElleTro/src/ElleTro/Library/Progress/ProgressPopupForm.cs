/*
 * Shows the same kind of busy popup, with its drawing handed to a MiniProgressControl. Built with
 * a ProgressLauncher, the form only polls the launcher's Completed flag on a timer and closes when
 * it turns true. Built with an action, it runs the action in its Shown handler on the UI thread
 * and acts as the progress display, so updates pump messages and can raise cancellation. Any other
 * exception is kept in Exception for the caller to inspect after ShowDialog.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace ElleTro.Library.Progress
{
    /// <summary>A extremely simple mechanism for prepending a busy popup to any operation</summary>
    partial class ProgressPopupForm : Form, ProgressDisplay
    {
        private readonly ThreadStart action;
        private readonly CancelModes cancelMode;
        private Exception exception;
        private readonly ProgressLauncher launcher;

        public ProgressPopupForm(ProgressLauncher launcher, CancelModes cancelMode, string title)
        {
            InitializeComponent();
            this.launcher = launcher;
            uiMiniProgressControl.Title = title;
            uiMiniProgressControl.Setup(launcher.Manager, cancelMode);
        }

        /// <summary>
        /// Resets the shared manager and disables abort before the Shown handler runs the action.
        /// </summary>
        public ProgressPopupForm(ThreadStart action, CancelModes cancelMode, string title)
        {
            InitializeComponent();
            uiMiniProgressControl.Title = title;
            uiMiniProgressControl.Setup(Progress.Mgr, cancelMode);
            this.cancelMode = cancelMode;
            this.action = action;

            Progress.Mgr.Reset();
            Progress.Mgr.AllowAbort = false;
        }

        /// <summary>If non-null, this is the exception that will throw after we return from ShowDialog</summary>
        public Exception Exception { get { return exception; } }

        #region ProgressDisplay implementation

        public void RegisterManager(ProgressManager mgr)
        {
        }

        public void UnregisterManager(ProgressManager mgr)
        {
        }

        /// <remarks>At the moment we do not implemenet subactions</remarks>
        public void SetProgressText(string text)
        {
            // Pumps messages so the popup repaints while the action holds the UI thread; in
            // Abortable mode a pending cancel is raised inside the action.
            Application.DoEvents();
            if (Progress.Mgr.Cancelled && cancelMode == CancelModes.Abortable)
                throw new ProgressCancelledException();
        }

        /// <remarks>At the moment we do not implemenet subactions</remarks>
        public void SetProgressValue(double val)
        {
            Application.DoEvents();
            if (Progress.Mgr.Cancelled && cancelMode == CancelModes.Abortable)
                throw new ProgressCancelledException();
        }

        #endregion

        private void ProgressPopupForm_Shown(object sender, EventArgs e)
        {
            if (action != null)
            {
                Progress.Mgr.SetDisplay(this);
                Refresh();
                // Cancellation is swallowed and other exceptions are stored rather than thrown out
                // of the event handler; Close in finally ends ShowDialog either way.
                try
                {
                    action();
                }
                catch (ProgressCancelledException)
                {
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                finally
                {
                    Close();
                }
            }
            else
                uiTimer.Enabled = true;
        }

        /// <summary>
        /// Runs only in launcher mode, every 50 ms as set in the designer; the timer is stopped
        /// before Close so a later tick does not close the form again.
        /// </summary>
        private void uiTimer_Tick(object sender, EventArgs e)
        {
            if (launcher != null && launcher.Completed)
            {
                uiTimer.Enabled = false;
                Close();
            }
        }

        /// <summary>
        /// CenterParent has no parent to center on when no form is active, so the popup is centered
        /// on the screen instead.
        /// </summary>
        private void ProgressPopupForm_Load(object sender, EventArgs e)
        {
            if (ActiveForm == null)
                CenterToScreen();
        }
    }
}
