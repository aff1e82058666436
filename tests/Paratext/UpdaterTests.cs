/*
 * Tests updating from the feed through to the install. A local FeedServer serves an XML feed and
 * its package files, and SetupFeed points UpdateInfo at it with the program's own product and
 * version. The tests then drive the Help menu check, a background download, a failed download, and
 * a full restart in a child process that installs the downloaded package. Dialogs are answered
 * through TestSettings.AnswerMessageBoxes, which records each caption, with the text box contents
 * where there are any, so the tests compare what a user would have seen. The last two tests check
 * UpdateInfo's version-range and priority rules directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Paratext;
using Paratext.Properties;
using Utilities;
using Xunit;

namespace Tests.Paratext
{
    public class UpdaterTests
    {
        /// <summary>
        /// Feed entries are given as version, priority, description and package file name.
        /// </summary>
        static readonly string[] Older = { "6.5", "Normal", "Version 6.5: an older release.", "ScrChecks-6.5.msi" };
        static readonly string[] Newer = { "7.1", "Normal", "Version 7.1: projects open faster.", "ScrChecks-7.1.msi" };

        /// <summary>The update feed as Main sets it up: the program's own product and version.</summary>
        static void SetupFeed(string url)
        {
            // The installed version is the built program's assembly version, so which feed entries
            // apply depends on it.
            UpdateInfo.Setup("Scripture Projects", url,
                new UpdateInfo.Product("ScrChecks", typeof(Program).Assembly.GetName().Version.ToString()));
        }

        static ToolStripItem CheckForUpdatesItem(MainForm main)
        {
            // Items are matched by text including the & mnemonic markers.
            return main.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(item => item.Text == "&Help").DropDownItems
                .Cast<ToolStripItem>().Single(item => item.Text == "Check for &Updates");
        }

        [Fact]
        public void CheckForUpdatesShowsTheNewerUpdateOrThatTheProgramIsUpToDate()
        {
            _ = TestSettings.Folder;
            List<string> offered = new List<string>();
            List<string> none = new List<string>();
            using (FeedServer server = new FeedServer())
            using (MainForm main = new MainForm())
            {
                SetupFeed(server.AddFeed("feed.xml", Older, Newer));
                // A null button name matches no button, so each box or UpdaterForm is closed after
                // its caption and text are recorded.
                TestSettings.AnswerMessageBoxes(null, CheckForUpdatesItem(main).PerformClick, offered, typeof(UpdaterForm));
                // An empty feed brings up the up-to-date dialog. Only its caption is recorded
                // because it has no text box.
                SetupFeed(server.AddFeed("none.xml"));
                TestSettings.AnswerMessageBoxes(null, CheckForUpdatesItem(main).PerformClick, none, typeof(UpdaterForm));
            }

            Assert.Equal(new[] { "Update Available: Version 7.1: projects open faster." }, offered);
            Assert.Equal(new[] { "Software Updates" }, none);
        }

        [Fact]
        public void AFeedThatDoesNotAnswerShowsNoDialogAtTheStartAndAnErrorFromTheMenu()
        {
            string folder = TestSettings.Folder;
            // Nothing listens on a free port, so the feed refuses connections.
            string deadFeed = "http://127.0.0.1:" + FeedServer.FreePort() + "/feed.xml";
            List<string> shown = new List<string>();
            DateTime started = DateTime.Now;
            // Two seconds after the main window opens, the background check has long failed.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            // The tick waits until the main window exists and two seconds have passed, then stops
            // itself, runs the menu check and closes the window so that Main returns.
            timer.Tick += delegate
            {
                MainForm main = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
                if (main == null || DateTime.Now < started.AddSeconds(2))
                    return;
                timer.Stop();
                CheckForUpdatesItem(main).PerformClick();
                main.Close();
            };
            // Main takes its feed from this setting, as the UpdateUrl assertion shows. The setting
            // is cleared afterwards so other tests start without it.
            Settings.Default.UpdateUrl = deadFeed;
            timer.Start();
            try
            {
                // The failed startup check shows nothing, so the single recorded dialog comes from
                // the menu check.
                TestSettings.AnswerMessageBoxes(null, () => Program.Main(new[] { folder }), shown, typeof(UpdaterForm));
            }
            finally
            {
                timer.Dispose();
                Settings.Default.UpdateUrl = "";
                // Main added a log listener; it is removed so the next Main run finds only its
                // own.
                LogTraceListener log = Trace.Listeners.OfType<LogTraceListener>().Single();
                Trace.Listeners.Remove(log);
                log.Close();
            }

            Assert.Equal(deadFeed, UpdateInfo.UpdateUrl);
            Assert.Equal(new[] { "Check for Updates" }, shown);
        }

        [Fact]
        public void BackgroundCheckDownloadsTheUpdateWritesUpdateInfoAndAsksForARestart()
        {
            string folder = Path.Combine(Path.GetTempPath(), "updates-" + Guid.NewGuid().ToString("N"));
            List<string> shown = new List<string>();
            UpdateInfo written;
            using (FeedServer server = new FeedServer())
            using (Form window = new Form())
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer())
            {
                SetupFeed(server.AddFeed("feed.xml", Older, Newer));
                // The download goes into the GUID-named folder, unique to this run.
                BITSUpdater.Setup("updates " + folder, folder);
                // The window stands for the program's main window, which the restart prompt is shown on.
                DateTime started = DateTime.Now;
                timer.Interval = 100;
                // Closes the window once a dialog has been recorded, or after 20 seconds, so a
                // missing prompt fails the assertions instead of hanging the test.
                timer.Tick += delegate
                {
                    if (shown.Count > 0 || DateTime.Now > started.AddSeconds(20))
                        window.Close();
                };
                // Starting from Shown runs the check inside Application.Run's message loop, which
                // both the idle answering handler and the timer need.
                window.Shown += delegate
                {
                    BITSUpdater.CheckForUpdateAsync();
                    timer.Start();
                };
                TestSettings.AnswerMessageBoxes(null, () => Application.Run(window), shown, typeof(UpdaterForm));
                // The downloaded package must match the server's bytes exactly.
                Assert.Equal(server.Files["ScrChecks-7.1.msi"], File.ReadAllBytes(Path.Combine(folder, "ScrChecks-7.1.msi")));
            }
            using (StreamReader reader = new StreamReader(Path.Combine(folder, "UpdateInfo.xml")))
                written = (UpdateInfo)UpdateInfo.Serializer.Deserialize(reader);
            // Names are sorted so the comparison does not depend on directory order. The folder
            // should hold just the package and the written UpdateInfo.xml.
            string[] files = Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(name => name).ToArray();
            Directory.Delete(folder, true);

            Assert.Equal(new[] { "Software Updates" }, shown);
            Assert.Equal(new[] { "ScrChecks-7.1.msi", "UpdateInfo.xml" }, files);
            Assert.Equal(new[] { "7.1" }, written.Updates.Select(u => u.Version));
        }

        [Fact]
        public void ADownloadThatFailsIsReportedAndStartsAgainAtTheNextCheck()
        {
            string folder = Path.Combine(Path.GetTempPath(), "updates-" + Guid.NewGuid().ToString("N"));
            List<string> shown = new List<string>();
            List<BITSUpdater.Status> statuses = new List<BITSUpdater.Status>();
            // As at a new start of the program: no restart is pending from an earlier download.
            typeof(BITSUpdater).GetField("restartNeeded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            using (FeedServer server = new FeedServer())
            {
                SetupFeed(server.AddFeed("feed.xml", Older, Newer));
                // The update's file is missing on the server.
                lock (server.Files)
                    server.Files.Remove("ScrChecks-7.1.msi");
                // The job name and folder carry this run's GUID, so they do not collide with the
                // earlier test's download.
                BITSUpdater.Setup("failing " + folder, folder);
                TestSettings.AnswerMessageBoxes(null, () =>
                {
                    DateTime started = DateTime.Now;
                    BITSUpdater.Status status;
                    // Update is polled every 100 ms while it reports Downloading, for up to ten
                    // seconds, until the missing file turns the status into Error.
                    while ((status = BITSUpdater.Update()) == BITSUpdater.Status.Downloading && DateTime.Now < started.AddSeconds(10))
                        Thread.Sleep(100);
                    statuses.Add(status);
                    // Calling Update again after the error starts a new download, which reports
                    // Downloading.
                    statuses.Add(BITSUpdater.Update());
                }, shown);
                // Cancel stops that second download before the server is disposed.
                BITSUpdater.Cancel();
            }
            Directory.Delete(folder, true);

            Assert.Equal(new[] { BITSUpdater.Status.Error, BITSUpdater.Status.Downloading }, statuses.ToArray());
            Assert.Equal(new[] { "Update job cancelled" }, shown);
        }

        /// <summary>The processes whose environment holds the marker, by id, with their command lines.</summary>
        static Dictionary<int, string> ProcessesWith(string marker)
        {
            Dictionary<int, string> found = new Dictionary<int, string>();
            // Each numeric folder under /proc is a process. Its environ file holds NUL-separated
            // variables, so the marker has to match a whole entry, and its cmdline file has its
            // NUL separators turned into spaces for matching.
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(dir), out pid))
                    continue;
                try
                {
                    // A process may end between the listing and these reads, which then throw.
                    if (File.ReadAllText(Path.Combine(dir, "environ")).Split('\0').Contains(marker))
                        found[pid] = File.ReadAllText(Path.Combine(dir, "cmdline")).Replace('\0', ' ');
                }
                catch (Exception)
                {
                    // the process has ended
                }
            }
            return found;
        }

        [Fact]
        public void NextStartHandsTheDownloadToPtwUpdateAndRestartsThroughShadowStart()
        {
            _ = TestSettings.Folder;
            string home = Path.Combine(Path.GetTempPath(), "nextstart-" + Guid.NewGuid().ToString("N"));
            // The package and UpdateInfo.xml are placed where the child program, under the config
            // home set below, picks them up.
            string updates = Path.Combine(home, "config", "ScrChecks", "Updates");
            string package = Path.Combine(updates, "ScrChecks-7.1.msi");
            Directory.CreateDirectory(updates);
            File.WriteAllText(package, "package 7.1");
            UpdateInfo.Update update = new UpdateInfo.Update { Product = "ScrChecks", Version = "7.1" };
            // The URL is not served, so the package can only come from the file already in place.
            update.UpdateFile.Add(new UpdateInfo.UpdateFile { FileName = "ScrChecks-7.1.msi", Url = "http://127.0.0.1:1/ScrChecks-7.1.msi" });
            using (StreamWriter writer = new StreamWriter(Path.Combine(updates, "UpdateInfo.xml")))
                UpdateInfo.Serializer.Serialize(writer, new UpdateInfo { Updates = new List<UpdateInfo.Update> { update } });

            // The program's user folders, and the temporary folder it writes ShadowStart to, are the test's.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App.exe") + "\"");
            // Shell execution has to be off for EnvironmentVariables to reach the child process.
            start.UseShellExecute = false;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, "config");
            start.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(home, "data");
            start.EnvironmentVariables["TMPDIR"] = home;
            // Child processes inherit the environment, so the marker finds the first process and
            // everything it starts.
            string marker = "XDG_CONFIG_HOME=" + Path.Combine(home, "config");
            int first = Process.Start(start).Id;
            string restarted = null;
            // Polls up to 600 times at 100 ms, a minute in all, for an App.exe process that is
            // neither the first one nor the ShadowStart step, meaning the restarted program.
            for (int i = 0; i < 600 && restarted == null; i++)
            {
                Thread.Sleep(100);
                restarted = ProcessesWith(marker).Where(p => p.Key != first && !p.Value.Contains("ShadowStart"))
                    .Select(p => p.Value).FirstOrDefault(cmdline => cmdline.Contains("App.exe"));
            }
            // Every process carrying the marker is killed, because the restarted program keeps
            // running otherwise.
            foreach (int pid in ProcessesWith(marker).Keys)
                try
                {
                    Process.GetProcessById(pid).Kill();
                }
                catch (Exception)
                {
                    // it has ended by itself
                }
            string log = File.ReadAllText(Path.Combine(home, "config", "ScrChecks", "log.txt"));
            bool updateInfoLeft = File.Exists(Path.Combine(updates, "UpdateInfo.xml"));
            bool packageLeft = File.Exists(package);
            Directory.Delete(home, true);

            // The log shows the package handed to the installer with /i /q and then the restart,
            // and afterwards the package and UpdateInfo.xml are both gone.
            Assert.Contains("PtwUpdate: installing " + package + " with /i /q", log);
            Assert.Contains("Restarting patched application", log);
            Assert.NotNull(restarted);
            Assert.False(updateInfoLeft);
            Assert.False(packageLeft);
        }

        [Fact]
        public void AnUpdateAppliesToItsProductBelowItsVersionOrWithinItsRange()
        {
            UpdateInfo.Product installed = new UpdateInfo.Product("ScrChecks", "7.9");
            Func<string, string, string, bool> applies = (version, min, max) => UpdateInfo.DoesUpdateApply(
                new UpdateInfo.Update { Product = "ScrChecks", Version = version, AppliesToMin = min, AppliesToMax = max }, installed);

            // With 7.9 installed and no bounds, an update applies only when its version is higher
            // by number parts, so 7.10 applies but 7.9.0 and 7.5 do not. Bounds of 7.0 to 7.9 let
            // the lower 7.5 apply. A maximum of 7.8 or a minimum of 8.0 leaves 7.9 out. The
            // product name must match in case.
            Assert.True(applies("7.10", null, null));
            Assert.False(applies("7.9.0", null, null));
            Assert.False(applies("7.5", null, null));
            Assert.True(applies("7.5", "7.0", "7.9"));
            Assert.False(applies("8.0", null, "7.8"));
            Assert.False(applies("8.0", "8.0", null));
            Assert.False(UpdateInfo.DoesUpdateApply(new UpdateInfo.Update { Product = "scrchecks", Version = "8.0" }, installed));
        }

        [Fact]
        public void GetUpdatesKeepsTheFirstApplyingUpdateThatReachesThePriority()
        {
            string[] optional = { "7.3", "Optional", "7.3", "o.msi" };
            string[] normal = { "7.2", "Normal", "7.2", "n.msi" };
            string[] critical = { "7.1", "Critical", "7.1", "c.msi" };
            using (FeedServer server = new FeedServer())
            {
                // The feed is read in order: 6.5 does not apply, the optional 7.3 falls short of
                // Normal, and 7.2 is the first entry to reach it, so the later critical 7.1 is not
                // kept.
                SetupFeed(server.AddFeed("feed.xml", Older, optional, normal, critical));

                Assert.Equal(new[] { "7.2" }, UpdateInfo.GetUpdates(UpdateInfo.Priorities.Normal).Select(u => u.Version));
            }
        }
    }
}
