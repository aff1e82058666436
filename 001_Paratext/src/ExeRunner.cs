/*
 * Runs an external program located through the inherited executable search, feeds it optional
 * standard input, and collects its standard output and error on two background reader threads. It
 * also enforces an inactivity timeout. Run drives the sequence: SetupRun builds a fresh Process
 * with its environment and redirected streams, StartRun launches it, the readers start before
 * input is written so a child that fills its output pipes cannot stall, and WaitWhileRunning then
 * polls for exit. The readers append to shared builders and set a volatile flag, which the polling
 * loop uses to tell whether the child is still active. After exit, WasError judges the result from
 * the exit code and captured error text, according to two flags set by the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using ElleTro.Library.Progress;
using System.Threading;
using System.Text;

namespace Paratext
{
    /// <summary>This is event data for the ExeRunner.ProgressChanged event.</summary>
    public class IndefiniteProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Every event raised by the runner carries 1 here, one tick per line read.
        /// </summary>
        public readonly int Ticks;
        public readonly string Message;
        public IndefiniteProgressEventArgs(int ticks,string message)
        {
            Ticks = ticks; Message = message;
        }
        public override string ToString()
        {
            return Message;
        }
    }

    /// <summary>Utility routines for running external executables or scripts, and (optionally) capturing output, or looking for wait states</summary>
    public class ExeRunner:ShellFinder
    {
        public event EventHandler<IndefiniteProgressEventArgs> ProgressChanged;
        public string WorkingDirectory;

        /// <summary>
        /// Inactivity limit for WaitWhileRunning, in milliseconds; zero or a negative value means
        /// wait without limit.
        /// </summary>
        public int WaitMilliseconds;

        protected System.Diagnostics.Process process;

        /// <summary>this member is initialized at the same thread as main, but read and written by separate threads</summary>
        private volatile bool gotOutput;

        /// <summary>
        /// SetupIOCapture replaces both builders on every run, so StandardOutput and StandardError
        /// hold only the latest run's text.
        /// </summary>
        private StringBuilder buildStderr;
        private StringBuilder buildStdout;
        private Encoding outputEncoding;

        private Thread stdoutThread;
        private Thread stderrThread;

        /// <summary>Initially set this to false, then decide when the process completes whether you want to recognize any output on error as
        /// being an exception or not. (set this->WasError to query)</summary>
        public bool StderrIsException;

        /// <summary>Initially set this to false, then decide when the process completes whether a non-zero exit code means an
        /// exception or not. (set this->WasError to query)</summary>
        public bool ExitCodeIsException;

        /// <summary>
        /// The order matters. The process must exist before StartRun, the readers must run before
        /// input is written, and StopIOThreads must join the readers before WasError reads the
        /// captured error text. The finally block kills a child still running after any failure and
        /// aborts any reader threads left alive. Its empty catch also absorbs the error raised when
        /// the process was never created or started.
        /// </summary>
        public virtual void Run(string WorkingDirectory, string args, Dictionary<string, string> Environment)
        {
            try
            {
                this.WorkingDirectory = WorkingDirectory;
                SetupRun(args, Environment);
                StartRun();
                StartIOThreads();
                if (StandardInputData.Length > 0)
                    process.StandardInput.Write(StandardInputData);
                // Input is closed even when nothing was written, so the child sees end-of-file and
                // a program reading standard input does not wait forever.
                process.StandardInput.Close();
                WaitWhileRunning();
                // WaitWhileRunning returns without the child exiting only when the limit passed
                // with no new output, so a child still alive here has been idle too long.
                if (!process.HasExited)
                {
                    process.Kill();
                    throw new ApplicationException(string.Format
                        ("Timed out: (Calling {0}, Args={1}.", ExecutableFullPath, args));
                }
                StopIOThreads();
                // The message places args at index 3 and ExitCode at index 2, and always reports
                // the environment as "not available".
                if (WasError)
                    throw new ApplicationException(string.Format
                    (
                        "{0} (Calling {1}, Args={3}, ExitCode={2}, Environment = {4}.",
                        StandardError, ExecutableFullPath, ExitCode, args, "not available"
                    ));
            }
            finally
            {
                try
                {
                    if (!process.HasExited)
                        process.Kill();
                }
                catch
                { }
                CleanupIOThreads();
            }
        }

        /// <summary>The callers *might* have consumed the stderr and stdout. But use the threads in case the buffers
        /// get filled and the thread gets blocked on target.WaitForExit</summary>
        private void StartIOThreads()
        {
            stdoutThread = new Thread(StdoutRun);
            stderrThread = new Thread(StderrRun);
            stdoutThread.IsBackground = true;
            stderrThread.IsBackground = true;
            stdoutThread.Start();
            stderrThread.Start();
        }

        /// <summary>(Equivalent to StartIOThreads) - wait for these to finish before asking how many errors there were</summary>
        private void StopIOThreads()
        {
            stdoutThread.Join();
            stderrThread.Join();
            stdoutThread = null;
            stderrThread = null;
        }

        /// <summary>Ensure the output Threads are stopped if this method is being called in exception handling</summary>
        private void CleanupIOThreads()
        {
            // Reached on both paths; after a normal run StopIOThreads has already set both fields
            // to null, so nothing is aborted.
            if (stdoutThread != null)
                try
                {
                    stdoutThread.Abort();
                }
                catch
                { }
            if (stderrThread != null)
                try
                {
                    stderrThread.Abort();
                }
                catch
                { }
        }

        /// <summary>By the time you read this, the process must have already completed!</summary>
        public bool WasError
        {
            get
            {
                // For example, with ExitCodeIsException false, exit code 2 alone is not an error.
                // With StderrIsException true, any non-blank captured error text is an error even
                // when the exit code is 0.
                if (ExitCode != 0 && ExitCodeIsException)
                    return true;
                if (!string.IsNullOrEmpty(StandardError) && StderrIsException)
                    return true;
                return false;
            }
        }

        public virtual void Run(string workingDirectory, string args, int WaitMilliseconds)
        {
            this.WaitMilliseconds = WaitMilliseconds;
            Run(workingDirectory, args, null);
        }

        public virtual void Run(string args, int WaitMilliseconds)
        {
            // Falls back to the current directory only when no working directory was set, and
            // stores it, so later calls reuse it.
            if (string.IsNullOrEmpty(WorkingDirectory))
                WorkingDirectory = Environment.CurrentDirectory;
            Run(WorkingDirectory, args, WaitMilliseconds);
        }

        public virtual void Run(string args)
        {
            Run(args, WaitMilliseconds);
        }

        /// <summary>use this if you aren't reading and copying the StandardError and StandardOutput strings to the StringBuilders</summary>
        public virtual void WaitWhileRunning()
        {
            // Worked case: with WaitMilliseconds 1200, the loop polls every 500 ms, and after the
            // third poll accum is 1500, past the limit. If no line arrived since the last check,
            // the method returns and Run kills the child as timed out. If a line did arrive, the
            // counter restarts, so a child that keeps printing runs until it exits or the shared
            // progress manager reports cancellation, which ends in ProgressCancelledException.
            int timeout = WaitMilliseconds > 0 ? WaitMilliseconds : int.MaxValue; // if you don't set wait milliseconds, we'll just wait indefinitely
            int accum = 0;
            int pollInterval = 500;

            while (true)
            {
                process.WaitForExit(pollInterval);
                if (process.HasExited)
                    return;
                if (ElleTro.Library.Progress.Progress.Mgr.Cancelled)
                    break;
                accum += pollInterval;
                if (accum > timeout)
                {
                    if (!gotOutput)
                        return; // back to the old way which allowed your program to run forever if it continuously returned some output
                    accum = 0;
                    gotOutput = false;
                }
            }
            throw new ProgressCancelledException();
        }

        /// <summary>Read this from time to time if process.StartInfo.RedirectStandardOutput is set true. (final version available only when process has exited)</summary>
        public string StandardOutput
        {
            get
            {
                // Trim drops the newline that AppendLine adds after the last line, along with
                // leading and trailing white space.
                return buildStdout.ToString().Trim();
            }
        }

        /// <summary>Read this from time to time if StartInfo.RedirectStandardError is set true. (final version available only when process has exited)</summary>
        public string StandardError
        {
            get
            {
                return buildStderr.ToString().Trim();
            }
        }

        public int ExitCode
        {
            get
            {
                // Valid only after the process has exited; Process throws while it is still
                // running.
                return process.ExitCode;
            }
        }

        public bool StillRunning { get { return !process.HasExited; } }
        public bool StillResponding { get { return process.Responding; } }

        /// <summary>You can use this to avoid direct use of the PP API. Set process.StandardInput all to your liking in here.</summary>
        public virtual void SetupRun(string args, Dictionary<string, string> Environment)
        {
            if (process != null)
                process.Dispose();
            process = new Process();

            StringDictionary sd = process.StartInfo.EnvironmentVariables;
            // Prepending the executable's own folder to the child's PATH lets it find companion
            // programs placed beside it before others on the path.
            sd["path"] = ExecutableDirectory + ";" + sd["path"];
            if (Environment != null)
                foreach (string name in Environment.Keys)
                {
                    string val = Environment[name];
                    // This marker value removes the variable from the child's environment; any
                    // other value adds it or overrides it.
                    if (val == "***delete***")
                        sd.Remove(name);
                    else
                        sd[name] = val;
                }
            SetupStartInfo(args);
            SetupIOCapture();
        }

        public void StartRun()
        {
            process.Start();
        }

        protected virtual void SetupStartInfo(string args)
        {
            ProcessStartInfo psi = process.StartInfo;
            psi.FileName = ExecutableFullPath;
            psi.WorkingDirectory = WorkingDirectory;
            psi.Arguments = args;
            psi.CreateNoWindow = true;
            if (!string.IsNullOrEmpty(WorkingDirectory))
                psi.WorkingDirectory = WorkingDirectory;
            // Applied to both output streams; when no encoding was set, these stay null and the
            // Process defaults apply.
            psi.StandardOutputEncoding = outputEncoding;
            psi.StandardErrorEncoding = outputEncoding;
        }

        public string StandardInputData = "";

        protected virtual void SetupIOCapture()
        {
            ProcessStartInfo psi = process.StartInfo;
            buildStderr = new StringBuilder();
            buildStdout = new StringBuilder();
            // Redirection requires UseShellExecute false. Standard input is redirected too,
            // because Run always writes to it and closes it.
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.RedirectStandardInput = true;
        }

        public Encoding OutputEncoding
        {
            get
            {
                return outputEncoding;
            }
            set
            {
                outputEncoding = value;
            }
        }

        // the output strings, if redirected

        private void StdoutRun()
        {
            string line;
            // ReadLine returns null only when the child closes its output, so the thread ends by
            // itself and StopIOThreads can join it. ProgressChanged handlers therefore run on this
            // background thread, not on the caller's.
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                buildStdout.AppendLine(line);
                gotOutput = true;
                OnProgressChanged(new IndefiniteProgressEventArgs(1, line));
            }
        }

        private void StderrRun()
        {
            string line;
            while ((line = process.StandardError.ReadLine()) != null)
            {
                buildStderr.AppendLine(line);
                gotOutput = true;
                OnProgressChanged(new IndefiniteProgressEventArgs(1, line));
            }
        }

        #region Deadlock troubleshooting
        /// <summary>
        /// Only checks that the state object is an ExeRunner and throws otherwise; it has no other
        /// effect.
        /// </summary>
        private static void timedProcessMonitorFired(object state)
        {
            // If we get here, you're probably debugging a deadlock experienced by
            // clients. Get a screenshot of Task Manager/Performance and then do
            // Debug->Break All in VS. Look inside ExeRunner (this object),
            // especially the threads (stdoutThread, stderrThread) associated
            // with this so please don't get rid of it.
            ExeRunner runner = state as ExeRunner;
            if (runner == null)
                throw new ApplicationException("Programmer error: unexpected state object in ExeRunner monitor callback.");
        }
        #endregion ///////////////////////////////////////////

        public virtual void OnProgressChanged(IndefiniteProgressEventArgs e)
        {
            if (ProgressChanged == null)
                return;
            ProgressChanged(this, e);
        }

        public void Kill()
        {
            process.Kill();
        }
    }
}
