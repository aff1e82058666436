/*
 * Maps progress reported at nested levels onto one overall fraction from 0 to 1 and forwards
 * values and text to an attached display. Each Begin pushes a Context that spans one unit of its
 * parent's range, starting at the parent's current position; End moves the value to Max and pops
 * the context. All context state is guarded by lockObject, and Begin must precede Value, Incr and
 * End. Cancel sets a flag and, when the top context allows it, aborts the thread given at
 * construction.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace ElleTro.Library.Progress
{
	/// <summary>
	/// Handles the details of managing progress across potentially multiple nested levels of 
	/// progress.
	/// </summary>
	public class ProgressManager
	{
		private ProgressDisplay display;
		private Stack<Context> contexts;
		private object lockObject = new object();
		private volatile bool cancelled;
		private Thread thread;
		private bool allowAbort;
		private string text;

        public ProgressManager(Thread thread)
        {
            this.thread = thread;
            contexts = new Stack<Context>();
        }

        public void Begin(int min, int max, string text)
        {
            Begin(min, max);
            this.Text = text;
        }

        public void Begin(int min, int max)
		{
            lock (this.lockObject)
            {
                Context newCtx = new Context();
                newCtx.Min = min;
                newCtx.Max = max;
                newCtx.Value = min;

                if (contexts.Count > 0)
                {
                    Context ctx = contexts.Peek();
                    // Example: the parent has range 0..4, Scale 1 and Value 1, so the child gets
                    // Start 0.25 and Scale 0.25. A child at 5 of 0..10 then reports 0.25*0.5+0.25
                    // = 0.375.
                    newCtx.Start = ctx.AbsVal();
                    newCtx.Scale = ctx.Scale / (ctx.Max - ctx.Min);
                    newCtx.Text = ctx.Text;
                    // ParentAllowAbort caps later AllowAbort sets, so a nested stage cannot
                    // re-enable abort that an outer stage turned off.
                    newCtx.AllowAbort = ctx.AllowAbort;
                    newCtx.ParentAllowAbort = ctx.AllowAbort;
                }
                else
                {
                    // The outermost context spans the whole 0..1 range and takes the manager-level
                    // text and abort setting.
                    newCtx.Start = 0;
                    newCtx.Scale = 1;
                    newCtx.Text = this.text;
                    newCtx.AllowAbort = this.allowAbort;
                    newCtx.ParentAllowAbort = this.allowAbort;
                }

                contexts.Push(newCtx);
                // Goes through the Value setter so the display receives the starting fraction.
                this.Value = newCtx.Min;
            }
		}

		public void End()
        {
            lock (this.lockObject)
            {
                Context ctx = contexts.Peek();
                // Setting Max before the pop shows the end of this slice; in the example that is
                // 0.5, the start of the parent's next unit.
                this.Value = ctx.Max;
                contexts.Pop();
                // Sending Text back to itself after the pop pushes the parent's text, or the
                // manager-level text, to the display again.
                this.Text = this.Text;
            }
		}

        public void Reset()
        {
            lock (this.lockObject)
            {
                // Reset clears stages, the cancel flag and the text and re-enables abort, but it
                // does not detach the display.
                contexts.Clear();
                this.allowAbort = true;
                this.cancelled = false;
                this.Text = "";
            }
        }

        /// <summary>
        /// Increments the value at the top (current) context
        /// </summary>
        public void Incr(int val)
        {
            lock (this.lockObject)
            {
                Context ctx = contexts.Peek();
                if (ctx == null)
                    throw new ArgumentException("Must call Begin first");
                // No range check is made: a value past Max runs into the parent's next slice, and
                // AbsVal only clamps the total to 0..1.
                ctx.Value += val;
                if (display != null)
                    display.SetProgressValue(this.AbsValue);
            }
        }
        
        /// <summary>
        /// Re-sends the current fraction without changing it; the nested lock in AbsValue is
        /// allowed because Monitor locks are reentrant.
        /// </summary>
        public void Incr()
        {
            lock (this.lockObject)
            {
                if (display != null)
                    display.SetProgressValue(this.AbsValue);
            }
        }

        public int Value
        {
            get
            {
                lock (this.lockObject)
                {
                    if (contexts.Count == 0)
                        throw new InvalidOperationException("Call Begin before setting value");

                    Context ctx = contexts.Peek();
                    return ctx.Value;
                }
            }
			set
            {
                lock (this.lockObject)
                {
                    if (contexts.Count == 0)
                        throw new InvalidOperationException("Call Begin before setting value");

                    Context ctx = contexts.Peek();
                    ctx.Value = value;
                    if (display != null)
                        display.SetProgressValue(ctx.AbsVal());
                }
            }
		}

        /// <summary>
        /// Get the value at the absolute level.
        /// </summary>
        public double AbsValue
        {
            get
            {
                lock (this.lockObject)
                {
                    // With no stage active this returns -1 instead of throwing.
                    if (contexts.Count == 0)
                        return -1;

                    Context ctx = contexts.Peek();
                    return ctx.AbsVal();
                }
            }
        }

		public string Text
		{
            get
            {
                lock (this.lockObject)
                {
                    // While a stage is active the text belongs to the top context; otherwise it is
                    // the manager-level text that the next outermost Begin inherits.
                    if (contexts.Count > 0)
                    {
                        Context ctx = contexts.Peek();
                        return ctx.Text;
                    }
                    else
                    {
                        return text;
                    }
                }
            }
			set
            {
                lock (this.lockObject)
                {
                    if (contexts.Count > 0)
                    {
                        Context ctx = contexts.Peek();
                        ctx.Text = value;
                    }
                    else
                    {
                        text = value;
                    }
					
					// The display is notified on every set, even when the text is unchanged.
					if(display != null)
                        display.SetProgressText(value);
				}
            }
		}

		public void SetDisplay(ProgressDisplay display)
        {
            lock (this.lockObject)
            {
                // The old display is told to unregister first, and a ProgressDialog closes in
                // response; passing the same display again unregisters it and then registers it
                // again.
                if (this.display != null)
                {
                    this.display.UnregisterManager(this);
                }
                this.display = display;
                if (this.display != null)
                {
                    this.display.RegisterManager(this);
                }
            }
		}

        public void Cancel()
        {
            // The flag stays true after an abort, which is how ProgressInvoker and
            // ProgressLauncher detect cancellation. Without abort permission, the work must poll
            // Cancelled.
            cancelled = true;
            if (this.AllowAbort)
                this.thread.Abort();
        }

        public bool Cancelled
        {
            get { return cancelled; }
        }

        public bool AllowAbort
        {
            get
            {
                lock (this.lockObject)
                {
                    if (contexts.Count == 0)
                        return this.allowAbort;
                    Context ctx = contexts.Peek();
                    return ctx.AllowAbort;
                }
            }
            set
            {
                lock (this.lockObject)
                {
                    if (contexts.Count == 0)
                    {
                        this.allowAbort = value;
                    }
                    else
                    {
                        Context ctx = contexts.Peek();
                        // Can only narrow: if the parent disallowed abort, setting true leaves it
                        // false.
                        ctx.AllowAbort = ctx.ParentAllowAbort && value;
                    }
                }
            }
        }

        public Thread Thread
        {
            get { return thread; }
        }

        private class Context
        {
            /// <summary>
            /// Start is the absolute position of this context's Min; Scale is the width of its
            /// range within 0..1.
            /// </summary>
            public double Start;
            public double Scale;
            public int Min;
            public int Max;
            public int Value;
            public string Text;
            public bool AllowAbort;
            public bool ParentAllowAbort;
            public double AbsVal()
            {
                double val;
                // An empty or reversed range counts as 0, so such a context reports its Start.
                if (Max > Min)
                    val = (double)(Value - Min) / (double)(Max - Min);
                else
                    val = 0.0;

                val = Scale * val + Start;
                // Clamps the total so the display never sees a value outside 0..1.
                if (val > 1.0)
                    val = 1.0;
                if (val < 0.0)
                    val = 0.0;
                return val;
            }
        }
    }
}
