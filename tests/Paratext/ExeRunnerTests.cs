/*
 * Runs /bin/sh through ExeRunner to check what it passes to the program and what it brings back:
 * arguments, standard input, environment, output and error text, exit code, progress events,
 * time-outs, cancellation, and the settings that turn failures into exceptions. The last test
 * checks how ShellFinder resolves an executable name beside the application or along an extra
 * path. Each script is the argument string after -c, so its inner quotes are escaped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using ElleTro.Library.Progress;
using Paratext;
using Xunit;

namespace Tests.Paratext
{
    public class ExeRunnerTests
    {
        static ExeRunner Shell()
        {
            ExeRunner runner = new ExeRunner();
            runner.ExecutableFullPath = "/bin/sh";
            return runner;
        }

        [Fact]
        public void RunPassesArgumentsInputAndEnvironmentAndGivesOutputAndExitCode()
        {
            ExeRunner runner = Shell();
            runner.StandardInputData = "typed\n";
            int lines = 0;
            runner.ProgressChanged += delegate { lines++; };
            // GREETING reaches the shell as "hello". HOME is given the value "***delete***" and
            // prints as empty, as the [] in the output shows.
            runner.Run(Path.GetTempPath(), "-c \"read line; echo $line $GREETING [$HOME]; echo oops >&2; exit 3\"",
                new Dictionary<string, string> { { "GREETING", "hello" }, { "HOME", "***delete***" } });

            // Output and error text come back without their trailing newlines. Exit code 3 alone
            // does not set WasError. Two ProgressChanged events were raised for a run that wrote
            // one line to each stream.
            Assert.Equal("typed hello []", runner.StandardOutput);
            Assert.Equal("oops", runner.StandardError);
            Assert.Equal(3, runner.ExitCode);
            Assert.False(runner.WasError);
            Assert.Equal(2, lines);
        }

        [Fact]
        public void RunKillsAProgramSilentForLongerThanTheWait()
        {
            ExeRunner runner = Shell();
            Stopwatch watch = Stopwatch.StartNew();
            // The second argument is a wait in milliseconds. The 10-second sleep writes nothing,
            // so after about 600 ms Run throws a "Timed out" ApplicationException, well inside the
            // 5-second bound.
            ApplicationException timedOut = Assert.Throws<ApplicationException>(() => runner.Run("-c \"sleep 10\"", 600));

            Assert.StartsWith("Timed out", timedOut.Message);
            Assert.True(watch.ElapsedMilliseconds < 5000);
        }

        [Fact]
        public void RunWithoutAWaitStopsWhenTheProgressIsCancelled()
        {
            ExeRunner runner = Shell();
            ProgressManager progress = null;
            Exception stopped = null;
            Stopwatch watch = Stopwatch.StartNew();
            Thread worker = new Thread(() =>
            {
                // The progress manager is fetched on the worker thread, the one that calls Run,
                // and passed out so the main thread can cancel that same object.
                progress = Progress.Mgr;
                try
                {
                    runner.Run("-c \"sleep 10\"");
                }
                catch (Exception e)
                {
                    stopped = e;
                }
            });
            worker.Start();
            // The one-second pause gives the worker time to fetch the manager and start the shell
            // before Cancel is called.
            Thread.Sleep(1000);
            progress.Cancel();
            worker.Join();

            Assert.IsType<ProgressCancelledException>(stopped);
            Assert.True(watch.ElapsedMilliseconds < 5000);
        }

        [Fact]
        public void RunThrowsWhenTheExitCodeOrErrorOutputIsTakenAsAnError()
        {
            ExeRunner byExitCode = Shell();
            // Each runner turns one kind of failure into an exception: the first a non-zero exit
            // code, the second any text on standard error.
            byExitCode.ExitCodeIsException = true;
            ExeRunner byError = Shell();
            byError.StderrIsException = true;

            ApplicationException exitCode = Assert.Throws<ApplicationException>(() => byExitCode.Run("-c \"echo failed >&2; exit 2\""));
            ApplicationException error = Assert.Throws<ApplicationException>(() => byError.Run("-c \"echo warned >&2\""));
            // Standard error stays empty here, so the runner with StderrIsException finishes
            // normally and its output can be read.
            byError.Run("-c \"echo fine\"");

            // The message starts with the error text, then names the program that was called and
            // includes the exit code.
            Assert.StartsWith("failed (Calling /bin/sh", exitCode.Message);
            Assert.Contains("ExitCode=2", exitCode.Message);
            Assert.StartsWith("warned", error.Message);
            Assert.Equal("fine", byError.StandardOutput);
        }

        [Fact]
        public void ShellFinderFindsAProgramBeneathTheApplicationFolderOrOnTheExtraPath()
        {
            string extra = Path.Combine(Path.GetTempPath(), "extra-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(extra);
            File.WriteAllText(Path.Combine(extra, "tool.sh"), "");
            // With no ExtraPath, the name resolves to the application's base directory joined with
            // the executable name.
            ShellFinder beside = new ShellFinder { ExecutableName = "PtwUpdate.exe" };
            // ExtraPath is a semicolon-separated list. The folder that doesn't exist is passed
            // over, and tool.sh is found in the second folder.
            ShellFinder onExtraPath = new ShellFinder { ExecutableName = "tool.sh", ExtraPath = "/nonexistent;" + extra };
            ShellFinder missing = new ShellFinder { ExecutableName = "no-such-tool.sh", ExtraPath = extra };

            string besidePath = beside.ExecutableFullPath;
            string extraPath = onExtraPath.ExecutableFullPath;
            // A name found nowhere throws, and the message appends the name after the colon with
            // no space.
            ApplicationException notFound = Assert.Throws<ApplicationException>(() => missing.ExecutableFullPath);
            Directory.Delete(extra, true);

            Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PtwUpdate.exe"), besidePath);
            Assert.Equal(Path.Combine(extra, "tool.sh"), extraPath);
            Assert.Equal("Could not find executable:no-such-tool.sh", notFound.Message);
        }
    }
}
