/*
 * Runs the program as a user would. Main is started with a settings folder and its main window is
 * closed from the idle loop; the main window lists projects alongside a broken project file; and
 * Ctrl+Tab, sent through the display, switches windows. The shared TestSettings folder is created,
 * and the project collection initialized, before any of these run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ElleTro.Library;
using Paratext;
using Utilities;
using Xunit;

namespace Tests.Paratext
{
    public class StartTests
    {
        [Fact]
        public void MainStoresTheSettingsFolderLogsAndRunsTheMainWindowUntilItCloses()
        {
            string folder = TestSettings.Folder;
            Form shown = null;
            EventHandler close = null;
            // The handler waits through idle events until a form is open, then unhooks itself
            // before closing that form, so Main returns and later idle events do nothing.
            close = delegate
            {
                if (Application.OpenForms.Count == 0)
                    return;
                Application.Idle -= close;
                shown = Application.OpenForms[0];
                shown.Close();
            };
            Application.Idle += close;

            Program.Main(new[] { folder });

            Assert.IsType<MainForm>(shown);
            // Main stores the folder it was given under the settings key.
            Assert.Equal(folder, RegistryU.GetString(@"HKEY_LOCAL_MACHINE\SOFTWARE\ScrChecks\1.0\Settings_Directory\"));
            LogTraceListener log = Trace.Listeners.OfType<LogTraceListener>().Single();
            string line = "traced " + Guid.NewGuid();
            // A fresh GUID makes the line unique, so finding it proves this trace call reached the
            // log file.
            Trace.WriteLine(line);
            // The line is in the file while the program runs, as another program reads the log.
            using (StreamReader reader = new StreamReader(new FileStream(log.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains(line, reader.ReadToEnd());
            // The listener that Main added is removed and closed, so a later Main run again finds
            // exactly one.
            Trace.Listeners.Remove(log);
            log.Close();
        }

        [Fact]
        public void MainWindowListsTheProjectsAndReportsThoseThatFailedToLoad()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            {
                // Loaded projects appear in the single list box, and the project file that failed
                // to load is named in the window's single label.
                ListBox projects = main.Controls.OfType<ListBox>().Single();
                Assert.Contains("TST - Example project", projects.Items.Cast<object>().Select(o => o.ToString()));
                Assert.Contains("broken.ssf", main.Controls.OfType<Label>().Single().Text);

                int count = projects.Items.Count;
                // Adding a project to the collection and then removing it changes the open list by
                // one item each way.
                ScrText copy = new ScrText("TST");
                copy.Name = "TST2";
                ScrTextCollection.Add(copy);
                Assert.Equal(count + 1, projects.Items.Count);
                ScrTextCollection.Remove(copy);
                Assert.Equal(count, projects.Items.Count);
            }
        }

        /// <summary>Lets the display deliver the activation, for up to two seconds.</summary>
        static bool BecomesActive(Form expected)
        {
            // Forty rounds of 50 ms give the two seconds. Each round pumps messages before
            // checking, so an activation delivered by the display is handled first.
            for (int i = 0; i < 40; i++)
            {
                Application.DoEvents();
                if (Form.ActiveForm == expected)
                    return true;
                System.Threading.Thread.Sleep(50);
            }
            return false;
        }

        [Fact]
        public void CtrlHeldWithTabTwiceActivatesTheSecondWindowAfterTheCurrentOneWrappingAroundOnRelease()
        {
            _ = TestSettings.Folder;
            using (MainForm main = new MainForm())
            using (DebugConsole console = new DebugConsole())
            {
                main.Show();
                console.Show();
                using (EditorForm editor = ScriptureEditor.EditorTests.Open(main, "SWT", false, "MAT 1:1"))
                {
                    // The console must be active before the keys are sent, so that the switching
                    // starts from it.
                    console.Activate();
                    Assert.True(BecomesActive(console));
                    // The user's keyboard, through the display: the switcher stays while Ctrl is held.
                    Process.Start("xdotool", "keydown ctrl key Tab sleep 0.3 key Tab sleep 0.3 keyup ctrl");
                    // The windows were shown as main, console and then editor. Two Tabs from the
                    // console pass the editor and wrap around to the main window, which becomes
                    // active when Ctrl is released.
                    Assert.True(BecomesActive(main));
                    editor.Close();
                }
                main.Close();
            }
        }
    }
}
