/*
 * Checks the progress library: the nested-range arithmetic of ProgressManager, and how
 * ProgressUtils, ProgressInvoker and ProgressPopup run work behind a progress popup. The Execute
 * tests check that the work runs on another thread, that an exception thrown there reaches the
 * caller, and that a cancel becomes ProgressCancelledException. The popup tests check that the
 * popup is disposed once the work ends.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ElleTro.Library.Progress;
using Xunit;

namespace Tests.ProgressTests
{
    public class ProgressTests
    {
        [Fact]
        public void ManagerMapsNestedRangesOntoOneFraction()
        {
            ProgressManager mgr = new ProgressManager(Thread.CurrentThread);
            // Before any Begin, the manager reports -1.
            Assert.Equal(-1, mgr.AbsValue);
            mgr.Begin(0, 4, "Books");
            mgr.Value = 1;
            // A nested Begin maps its whole range onto the current outer step, and keeps the outer
            // text when it is given none.
            mgr.Begin(0, 10);
            Assert.Equal("Books", mgr.Text);
            mgr.Value = 5;
            // Worked: outer step 1 of 4 starts at 0.25 and spans 0.25. Inner 5 of 10 is half of
            // that span, so 0.25 + 0.125 = 0.375.
            Assert.Equal(0.375, mgr.AbsValue, 6);
            mgr.End();
            // After End, Incr moves the outer value to 2 of 4, giving 0.5.
            mgr.Incr(1);
            Assert.Equal(0.5, mgr.AbsValue, 6);
            mgr.Cancel();
            Assert.True(mgr.Cancelled);
            mgr.Reset();
            Assert.False(mgr.Cancelled);
            // Reset clears the cancel flag, and setting Value after it is expected to throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => mgr.Value = 1);
        }

        [Fact]
        public void ExecuteRunsTheWorkOnAWorkerBehindThePopupAndWaits()
        {
            int caller = Thread.CurrentThread.ManagedThreadId;
            int worker = caller;
            ProgressUtils.Execute("Working", CancelModes.NonCancelable, () =>
            {
                worker = Thread.CurrentThread.ManagedThreadId;
                Thread.Sleep(600);
            });
            // The body records its own thread id, so a different id shows it did not run on the
            // calling thread.
            Assert.NotEqual(caller, worker);
        }

        [Fact]
        public void ExecuteRethrowsTheWorkersException()
        {
            InvalidOperationException e = Assert.Throws<InvalidOperationException>(() =>
                ProgressUtils.Execute("Failing", CancelModes.NonCancelable, () => { throw new InvalidOperationException("no file"); }));
            Assert.Equal("no file", e.Message);
        }

        [Fact]
        public void ExecuteReportsACancelAsProgressCancelledException()
        {
            Assert.Throws<ProgressCancelledException>(() =>
                ProgressUtils.Execute("Cancelled", CancelModes.Cancelable, () => { Progress.Mgr.Cancel(); }));
        }

        [Fact]
        public void InvokerReportsACancelThatAbortedTheWork()
        {
            bool? cancelled = null;
            // Run happens on a thread of its own. Cancelled reads back true after the work itself
            // called Cancel.
            Thread caller = new Thread(() =>
            {
                ProgressInvoker invoker = new ProgressInvoker(null, () => Progress.Mgr.Cancel());
                invoker.Run();
                cancelled = invoker.Cancelled;
            });
            caller.Start();
            caller.Join();
            Assert.True(cancelled);
        }

        [Fact]
        public void PopupIsDisposedOnceTheWorkEndsInBothModes()
        {
            Form onSameThread = null;
            ProgressPopup.ExecuteOnSameThread("Counting", CancelModes.NonCancelable, () => onSameThread = Application.OpenForms.OfType<ProgressPopup>().Single());
            Assert.True(onSameThread.IsDisposed);

            Form behindWorker = null;
            // A Windows Forms timer ticks only while its thread pumps messages. Catching the popup
            // therefore shows that Execute keeps the message loop running while it waits. The ??
            // keeps the first popup found.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) => behindWorker = behindWorker ?? Application.OpenForms.OfType<ProgressPopup>().FirstOrDefault();
                timer.Start();
                ProgressPopup.Execute("Working", CancelModes.NonCancelable, () => Thread.Sleep(600));
            }
            Assert.True(behindWorker.IsDisposed);
        }

        [Fact]
        public void InvokeOnUIThreadRunsTheCallOnTheWindowsThread()
        {
            using (Form form = new Form())
            {
                form.Show();
                int ui = Thread.CurrentThread.ManagedThreadId;
                int ran = 0;
                Thread worker = new Thread(() => ProgressUtils.InvokeOnUIThread(() => ran = Thread.CurrentThread.ManagedThreadId));
                worker.Start();
                // DoEvents keeps the UI thread processing messages so the marshalled call can run
                // there; a plain Join would block that thread instead.
                while (worker.IsAlive)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                Assert.Equal(ui, ran);
                form.Close();
            }
        }
    }
}
