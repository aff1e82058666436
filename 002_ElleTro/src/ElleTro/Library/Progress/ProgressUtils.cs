/*
 * Runs work on a worker thread behind a busy popup, and runs calls on the UI thread. Execute
 * starts a ProgressLauncher and shows a ProgressPopupForm only if the work is still running after
 * 200 ms. It returns when the work ends, rethrows the work's exception, and reports a cancel as
 * ProgressCancelledException.
 */
using System.Threading;

namespace ElleTro.Library.Progress
{
    public static class ProgressUtils
    {
        /// <summary>Executes the delegate on a new thread and blocks until it is done</summary>
        public static void Execute(string title, CancelModes cancelMode, ThreadStart action)
        {
            ProgressLauncher launcher = new ProgressLauncher(action, cancelMode);
            launcher.Start();
            if (launcher.Wait(200))
                return;
            // The popup polls the launcher and closes once the work has ended; Wait then rethrows.
            using (ProgressPopupForm popup = new ProgressPopupForm(launcher, cancelMode, title))
                popup.ShowDialog();
            while (!launcher.Wait(100))
            {
            }
        }

        /// <summary>Executes the delegate on the UI thread. If it's the current thread, the action is executed directly.</summary>
        public static void InvokeOnUIThread(ThreadStart action)
        {
            ProgressPopup.InvokeOnUIThread(action);
        }
    }
}
