/*
 * Shows a borderless modal popup while a task runs, in one of two modes. Execute builds a
 * PopupLauncher, which starts the task on a worker and waits briefly. It opens the popup only if
 * the task is still running, and the popup then polls the launcher on each timer tick and closes
 * once Completed is set. ExecuteOnSameThread instead runs the task inside the popup's Shown
 * handler on the UI thread, with the popup registered as the progress display so each update pumps
 * messages and can raise cancellation. Both modes report a cancelled task to the caller as
 * ProgressCancelledException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

// ReSharper disable once CheckNamespace
namespace ElleTro.Library.Progress
{
    /// <summary>PopupProgressWhiz displays a little modal message box that goes away as soon as the operation has finished. Typical usage:
    /// <code>
    ///   UtilitiesOld.PopupProgressIndicator.Execute(
    ///     <example>
    ///     "Action to be performed:",
    ///     CancelModes.Abortable, /* Is this operation abortable, or NonCancelable, or Cancelable (which means cancellation waits until the opration has finished) */
    ///     delegate ()
    ///     {
    ///        /* Your operation goes here - You may query PopupProgressIndicator.Mgr.Cancelled and throw ProgressCancelledException as you wish
    ///           Also, set other features of the progress manager, which are all static/shared, such PopupProgressIndicator.Mgr.SetText()
    ///        */
    ///     }
    ///     </example>);
    ///  </code><para /></summary>
    [Obsolete]
    public partial class ProgressPopup : Form, ProgressDisplay
    {
        /// <summary>
        /// The five indefinite-mode squares in left-to-right order; RedrawPopup lights the one at
        /// index n modulo the count.
        /// </summary>
        readonly List<Panel> squares = new List<Panel>();
        /// <summary>
        /// Set only by the background-mode constructor; when null the popup is in same-thread mode
        /// and reads Progress.Mgr instead.
        /// </summary>
        private PopupLauncher launcher;
        /// <summary>
        /// Same-thread mode only: the task run from the Shown handler. It is null in background
        /// mode, where the launcher runs the task.
        /// </summary>
        readonly ThreadStart action;
        readonly CancelModes cancelMode;
        readonly string title;
        /// <summary>
        /// Timer tick counter that drives both the cycling square and the pulsing bar colour.
        /// </summary>
        private int n;

        /// <summary>
        /// Background-mode constructor. launcher.Mgr may still be null here because the worker sets
        /// it only once it starts, so the initial panel choice treats null as indefinite.
        /// </summary>
        private ProgressPopup(PopupLauncher launcher, string title)
        {
            InitializeComponent();
            Cursor = Cursors.WaitCursor;
            this.launcher = launcher;
            this.title = title;
            uiStatus.Text = title;
            uiDefinitePanel.Visible = launcher.Mgr != null && launcher.Mgr.AbsValue >= 0;
            uiIndefinitePanel.Visible = launcher.Mgr == null || launcher.Mgr.AbsValue < 0;
            uiCancel.Visible = launcher.CancelMode != CancelModes.NonCancelable;

            squares.Add(uiSquare1);
            squares.Add(uiSquare2);
            squares.Add(uiSquare3);
            squares.Add(uiSquare4);
            squares.Add(uiSquare5);
        }
        
        /// <summary>
        /// Same-thread-mode constructor: it resets the shared manager and disables abort before the
        /// task runs, and starts on the squares because nothing has reported a value yet.
        /// </summary>
        private ProgressPopup(ThreadStart action, CancelModes cancelMode, string title)
        {
            InitializeComponent();

            Cursor = Cursors.WaitCursor;
            this.title = title;
            this.cancelMode = cancelMode;
            this.action = action;

            Progress.Mgr.Reset();
            Progress.Mgr.AllowAbort = false;

            uiStatus.Text = title;
            uiDefinitePanel.Visible = false;
            uiIndefinitePanel.Visible = true;
            uiCancel.Visible = cancelMode != CancelModes.NonCancelable;

            squares.Add(uiSquare1);
            squares.Add(uiSquare2);
            squares.Add(uiSquare3);
            squares.Add(uiSquare4);
            squares.Add(uiSquare5);
        }

        //
        // Here follow several versions of Execute, some of which invoke the action on a separate thread,
        // while others reuse the current thread, to avoid messy apartment-state problems.
        //

        /// <summary>Displays a busyform, and then executes the action on the same thread as the calling code.
        /// It is up to the action to invoke the UI every so often, and to respond to to Progress.Cancelled by
        /// throwing a ProgressCanceledException</summary>
        public static void ExecuteOnSameThread(string title, CancelModes cancelMode, ThreadStart action)
        {
            // ShowDialog returns only after the Shown handler has run the action and closed the
            // popup, so the cancel check below sees the final state.
            using (var popup = new ProgressPopup(action, cancelMode, title))
                popup.ShowDialog();
            if (Progress.Mgr.Cancelled)
                throw new ProgressCancelledException();
        }

        /// <summary>Executes the delegate on the UI thread. If it's the current thread, the action is executed directly.</summary>
        public static void InvokeOnUIThread(ThreadStart action)
        {
            // The active form, or else the first open form, stands for the UI thread; with no
            // forms open the action runs directly on the calling thread.
            var owner = Form.ActiveForm;
            if (owner == null && Application.OpenForms.Count > 0)
                owner = Application.OpenForms[0];
            if (owner != null && owner.InvokeRequired)
                owner.Invoke(action);
            else
                action();
        }

        /// <summary>Executes the delegate on a new thread, disabling main controls until execution is complete</summary>
        public static void Execute(string title, CancelModes cancelMode, ThreadStart action)
        {
            // The launcher does all its work in its constructor, blocking until the task ends and
            // rethrowing its exceptions, so the instance is not kept.
            new PopupLauncher(title, cancelMode, action);
        }

        /// <summary>Executes the delegate on a new thread, disabling main controls until execution is complete</summary>
        public static void Execute(string title, ThreadStart action)
        {
            new PopupLauncher(title, CancelModes.NonCancelable, action);
        }

        /// <summary>Executes the delegate on a new thread, disabling main controls until execution is complete</summary>
        public static void Execute(ThreadStart action)
        {
            new PopupLauncher("", CancelModes.NonCancelable, action);
        }

        private void ProgressPopup_Shown(object sender, EventArgs e)
        {
            // In same-thread mode the timer's ticks are processed only when the action pumps
            // messages through SetProgressText or SetProgressValue.
            uiTimer.Enabled = true;

            if (action != null)
            {
                // Routing progress updates to this form makes each update call
                // Application.DoEvents; Refresh paints the popup once before the action takes over
                // the UI thread.
                Progress.Mgr.SetDisplay(this);
                Refresh();
                // Cancellation is swallowed here because ExecuteOnSameThread checks
                // Progress.Mgr.Cancelled after ShowDialog returns; Close in finally ends the modal
                // loop whether the action returns or throws.
                try
                {
                    action();
                }
                catch (ProgressCancelledException)
                {
                }
                finally
                {
                    Close();
                }
            }
        }

        private void uiTimer_Tick(object sender, EventArgs e)
        {
            if (launcher != null)
            {
                // Completed is set in RunAction's finally, so this also closes the popup when the
                // task threw.
                if (launcher.Completed)
                    Close();
                // Also closes when the manager's Thread is no longer alive while Completed is
                // still false.
                if (launcher.Mgr != null && !launcher.Mgr.Thread.IsAlive && !launcher.Completed)
                    Close();
            }
            RedrawPopup();
            n++;
        }

        private void RedrawPopup()
        {
            // Title "Saving" with manager text "file 3" gives "Saving: file 3"; an empty title
            // shows the text alone and an empty text shows the title alone.
            var managerText = Mgr != null ? Mgr.Text : "";
            if (managerText != "" && title != "")
                uiStatus.Text = title + ": " + managerText;
            else if (title != "")
                uiStatus.Text = title;
            else
                uiStatus.Text = managerText;

            // A negative AbsValue means no fraction is known. With n at 7 and five squares, 7 % 5
            // is 2, so only the third square is dark blue. When Mgr is null neither branch runs
            // and the panels keep their current visibility.
            if (Mgr != null && Mgr.AbsValue < 0) // Indefinite
            {
                uiDefinitePanel.Visible = false;
                uiIndefinitePanel.Visible = true;
                for (var i = 0; i < squares.Count; i++)
                    squares[i].BackColor = (n % squares.Count) == i ? Color.DarkBlue : Color.Silver;
            }
            else if (Mgr != null)
            {
                uiDefinitePanel.Visible = true;
                uiIndefinitePanel.Visible = false;
                // Forces the Paint handler to redraw the bar with the current value and colour on
                // every tick.
                uiDefinitePanel.Refresh();
            }
        }

        private void uiCancel_Click(object sender, EventArgs e)
        {
            if (Mgr == null) return;
            // Disabled so the manager is cancelled once per popup. Whether the task stops early
            // depends on the task checking cancellation, or on Abortable mode throwing from
            // SetProgressText and SetProgressValue.
            uiCancel.Enabled = false;
            Mgr.Cancel();
        }

        private void uiDefinitePanel_Paint(object sender, PaintEventArgs e)
        {
            // The filled width is the panel width times AbsValue, so 0.5 on a 107-pixel panel
            // fills 53 pixels. The blue channel is 140 plus 16 times the distance of n % 12 from
            // 6, pulsing from 236 at n 0 down to 140 at n 6 and back.
            if (Mgr != null)
                using (var brush = new SolidBrush(Color.FromArgb(0, 0, 140 + (Math.Abs(n % 12 - 6) * 16))))
                    e.Graphics.FillRectangle(brush, 0, 0, (int)(uiDefinitePanel.Width * Mgr.AbsValue), uiDefinitePanel.Height);
        }

        /// <summary>
        /// Background mode reads the launcher's manager, which is null until the worker starts;
        /// same-thread mode reads the shared Progress.Mgr.
        /// </summary>
        private ProgressManager Mgr => launcher != null ? launcher.Mgr : Progress.Mgr;

        #region ProgressDisplay implementation

        /// <summary>
        /// Nothing to record: the popup reads manager state through Mgr on each tick.
        /// </summary>
        public void RegisterManager(ProgressManager mgr)
        {
        }

        public void UnregisterManager(ProgressManager mgr)
        {
        }

        /// <remarks>At the moment we do not implemenet subactions</remarks>
        public void SetProgressText(string text)
        {
            // The text is not shown from here; RedrawPopup reads it from the manager. Pumping
            // messages lets the timer, painting and the Cancel click run while the action holds
            // the UI thread, and in Abortable mode a pending cancel is raised inside the action.
            Application.DoEvents();
            if (Progress.Mgr.Cancelled && cancelMode == CancelModes.Abortable)
                throw new ProgressCancelledException();
        }

        /// <remarks>At the moment we do not implemenet subactions</remarks>
        public void SetProgressValue(double val)
        {
            // Same message pump and cancellation check as SetProgressText; the paint handler reads
            // the value from the manager.
            Application.DoEvents();
            if (Progress.Mgr.Cancelled && cancelMode == CancelModes.Abortable)
                throw new ProgressCancelledException();
        }

        #endregion

        /// <summary>Runs the action in the background and shows the popup only if the action does not finish quickly</summary>
        private class PopupLauncher
        {
            /// <summary>
            /// Written by the worker and read by the popup on the UI thread, hence volatile; null
            /// until RunAction has reset the shared manager.
            /// </summary>
            public volatile ProgressManager Mgr;
            public readonly CancelModes CancelMode;
            /// <summary>
            /// Set in RunAction's finally whether the action returned or threw; both the initial
            /// wait and the popup's timer rely on it.
            /// </summary>
            public volatile bool Completed;
            private readonly ThreadStart action;
            /// <summary>
            /// Holds the action's exception in thread mode, where it is rethrown after Join; in
            /// delegate mode EndInvoke rethrows it instead.
            /// </summary>
            private Exception exception;
            private readonly ManualResetEvent actionCompletedEvent = new ManualResetEvent(false);
            /// <summary>
            /// With a debugger attached, the action runs on a plain Thread rather than through
            /// BeginInvoke.
            /// </summary>
            private readonly bool useAsyncDelegates = !Debugger.IsAttached;

            public PopupLauncher(string title, CancelModes cancelMode, ThreadStart action)
            {
                this.action = action;
                CancelMode = cancelMode;
                var owner = Form.ActiveForm;
                // The owner's cursor is restored in the finally block on every exit path.
                var oldCursor = owner != null ? owner.Cursor : null;
                try
                {
                    if (owner != null)
                        owner.Cursor = Cursors.WaitCursor;

                    IAsyncResult asyncResult = null;
                    Thread thread = null;
                    ThreadStart runner = RunAction;
                    if (useAsyncDelegates)
                        asyncResult = runner.BeginInvoke(null, null);
                    else
                    {
                        thread = new Thread(runner);
                        thread.Start();
                    }

                    // Give short operations a chance to finish before any popup appears
                    actionCompletedEvent.WaitOne(200, false);
                    // A task that finished within 200 ms ends here with no popup: the worker is
                    // joined and any exception rethrown to the caller.
                    if (Completed)
                    {
                        if (useAsyncDelegates)
                            runner.EndInvoke(asyncResult);
                        else
                        {
                            thread.Join();
                            if (exception != null)
                                throw exception;
                        }
                        return;
                    }

                    // ShowDialog blocks until the popup's timer sees Completed, or sees the
                    // manager's thread no longer alive, and closes it.
                    using (var popup = new ProgressPopup(this, title))
                        popup.ShowDialog();
                    // A ThreadAbortException surfacing from the worker is reported to the caller
                    // as cancellation.
                    try
                    {
                        if (useAsyncDelegates)
                            runner.EndInvoke(asyncResult);
                        else
                        {
                            thread.Join();
                            if (exception != null)
                                throw exception;
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        throw new ProgressCancelledException();
                    }
                    // A cancel that the action finished without throwing is still turned into
                    // ProgressCancelledException.
                    if (Mgr != null && Mgr.Cancelled)
                        throw new ProgressCancelledException();
                }
                finally
                {
                    if (owner != null)
                        owner.Cursor = oldCursor;
                    actionCompletedEvent.Close();
                }
            }

            /// <summary>
            /// Runs on the worker. Mgr is published only after Reset and AllowAbort are applied, so
            /// the popup never reads a half-prepared manager; AllowAbort is true only in Abortable
            /// mode.
            /// </summary>
            private void RunAction()
            {
                try
                {
                    Progress.Mgr.Reset();
                    Progress.Mgr.AllowAbort = CancelMode == CancelModes.Abortable;
                    Mgr = Progress.Mgr;
                    action();
                }
                catch (Exception ex)
                {
                    exception = ex;
                    // In delegate mode the rethrow lets EndInvoke raise the exception on the
                    // calling thread; in thread mode it is only stored and rethrown after Join.
                    if (useAsyncDelegates)
                        throw;
                }
                finally
                {
                    // Completed is set before the event, so a caller woken by the event sees it
                    // true.
                    Completed = true;
                    actionCompletedEvent.Set();
                }
            }
        }
    }
}
