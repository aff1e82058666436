/*
 * Starts an action on a worker and lets the caller poll for its end. The worker is a delegate run
 * through BeginInvoke, or a dedicated Thread when a debugger is attached. Start blocks until the
 * worker has reset the shared Progress.Mgr and published it, so Manager can be used once Start
 * returns. Wait reports completion, rethrows the worker's exception, or turns cancellation into
 * ProgressCancelledException. The cleanedup flag makes every call after the first final one return
 * true at once.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace ElleTro.Library.Progress
{
    class ProgressLauncher
    {
        private volatile ProgressManager mgr;
        private CancelModes CancelMode;
        private ThreadStart runner;
        private ThreadStart action;
        private ManualResetEvent actionStartedEvent = new ManualResetEvent(false);
        private ManualResetEvent actionCompletedEvent = new ManualResetEvent(false);
        private Thread thread;
        private IAsyncResult ar;
        /// <summary>
        /// Checked once, when the object is created.
        /// </summary>
        private bool useAsyncDelegates = !Debugger.IsAttached;
        public ProgressLauncher(ThreadStart action, CancelModes cancelMode)
        {
            this.action = action;
            this.CancelMode = cancelMode;
        }

        public ProgressManager Manager
        {
            get { return mgr; }
        }

        public void Start()
        {
            this.runner = new ThreadStart(this.RunAction);

            if (useAsyncDelegates)
            {
                this.ar = runner.BeginInvoke(null, null);
            }
            else
            {
                thread = new Thread(runner);
                thread.Start();
            }
            
            // Waits for RunAction to publish the manager, or to end without doing so.
            WaitHandle.WaitAny(new WaitHandle[] { this.actionStartedEvent, this.actionCompletedEvent });

            // A null here means the worker ended before its mgr assignment.
            if (mgr == null)
                throw new InvalidOperationException("Worker thread died unexpectedly");
        }

        private volatile Exception exception;

        /// <summary>
        /// Waits for the specified duration for runner to finish.  Returns true if the
        /// delegate completed.  Returns false if it is still running.  Throws
        /// ProgressCancelledException if the operation was cancelled.
        /// Other exceptions are rethrown.
        /// </summary>
        public bool Wait(int milliseconds)
        {
            // Once cleanup has happened, further calls return true without waiting.
            if (cleanedup)
                return true;

            // The wait's result is ignored; the completed flag decides instead.
            this.actionCompletedEvent.WaitOne(milliseconds, false);
            try
            {
                if (this.completed)
                {
                    this.cleanedup = true;
                    if (useAsyncDelegates)
                    {
                        // In this mode RunAction rethrows, so EndInvoke delivers the worker's
                        // exception to the caller.
                        runner.EndInvoke(ar);
                    }
                    else
                    {
                        // Join makes sure the thread has left RunAction before the stored
                        // exception is examined.
                        thread.Join();
                        if (exception != null)
                        {
                            // Throwing the stored exception again replaces its StackTrace with
                            // this thread's, so the worker's trace is appended to
                            // Data["Stacktrace"] first.
                            if (!exception.Data.Contains("Stacktrace"))
                                exception.Data["Stacktrace"] = "";
                            exception.Data["Stacktrace"] = exception.Data["Stacktrace"].ToString() + exception.StackTrace;
                            throw exception;
                        }
                    }
                    if (mgr.Cancelled)
                        throw new ProgressCancelledException();
                    return true;
                }
                // Covers a dedicated thread that is no longer alive although completed was not
                // seen set.
                if (thread != null && !thread.IsAlive)
                {
                    this.cleanedup = true;
                    if (exception != null)
                        throw exception;
                    if (mgr.Cancelled)
                        throw new ProgressCancelledException();
                    return true;
                }
            }
            catch (ThreadAbortException)
            {
                // An abort caught here is reported to the caller as cancellation.
                this.cleanedup = true;
                throw new ProgressCancelledException();
			}
            // Work is still running, but a cancel request makes the caller get the exception
            // without waiting for the worker to stop.
            if (this.mgr.Cancelled)
            {
                this.cleanedup = true;
                throw new ProgressCancelledException();
            }
            return false;
        }

        /// <summary>
        /// Makes the same checks as Wait, but never throws and never marks cleanup.
        /// </summary>
        public bool Completed
        {
            get 
            {
                if (completed || cleanedup)
                    return true;
                if (thread != null && !thread.IsAlive)
                    return true;
                return false;
            }
        }

		private volatile bool completed;
        private bool cleanedup;
        
        private void RunAction()
        {
            try
            {
                Progress.Mgr.Reset();
                // Only Abortable mode lets Cancel abort the worker thread; other modes leave
                // cancellation to the action polling Cancelled.
                Progress.Mgr.AllowAbort = (this.CancelMode == CancelModes.Abortable);

                // The manager is published before the event is set, so Start sees a non-null mgr.
                mgr = Progress.Mgr;
                actionStartedEvent.Set();
                this.action();
            }
            catch (Exception e)
            {
                exception = e;
                // In thread mode the exception is only stored, and Wait rethrows it on the
                // caller's thread.
                if (useAsyncDelegates)
                    throw;
            }
            finally
            {
                // Set before the event so a waiter woken by it sees completed as true.
                this.completed = true;
                actionCompletedEvent.Set();
            }
        }
    }
}
