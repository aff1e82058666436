/*
 * Runs a delegate on the calling thread while the shared Progress.Mgr reports to a given display,
 * and records whether the run ended in cancellation. The finally block detaches the display, and a
 * dialog reacts to that by closing.
 */
using System;
using System.Threading;

namespace ElleTro.Library.Progress
{
    /// <summary>
	/// This class is used to handle wrapping up a threaded task that
	/// uses a progress dialog.
	/// </summary>
     [Obsolete()]
	public class ProgressInvoker
	{
		private ThreadStart action;
		private ProgressDisplay display;
		private volatile bool cancelled;

        public ProgressInvoker(ProgressDisplay display, ThreadStart action)
		{
            this.display = display;
			this.action = action;
			this.cancelled = false;
		}

		public bool Cancelled
		{
			get { return this.cancelled; }
		}

		public void Run()
		{
			try
			{
                Progress.Mgr.Reset();
                Progress.Mgr.SetDisplay(this.display);
				action();
			}
			catch(ThreadAbortException)
			{
				// An abort raised by the manager's Cancel lands here and counts as cancellation; the
				// reset keeps it from being raised again, so Run returns to its caller.
				this.cancelled = true;
				Thread.ResetAbort();
			}
			finally
			{
                // Also covers cooperative cancellation, where the delegate returned normally.
                if (Progress.Mgr.Cancelled)
					this.cancelled = true;

                Progress.Mgr.SetDisplay(null);
			}
		}
    }
}
