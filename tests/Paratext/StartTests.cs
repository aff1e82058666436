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
            Assert.Equal(folder, RegistryU.GetString(@"HKEY_LOCAL_MACHINE\SOFTWARE\ScrChecks\1.0\Settings_Directory\"));
            LogTraceListener log = Trace.Listeners.OfType<LogTraceListener>().Single();
            Trace.WriteLine("traced");
            Trace.Listeners.Remove(log);
            Assert.Contains("traced", log.LogData);
            log.Close();
        }

        [Fact]
        public void MainWindowListsTheProjectsAndReportsThoseThatFailedToLoad()
        {
            Assert.NotNull(TestSettings.Folder);
            using (MainForm main = new MainForm())
            {
                ListBox projects = main.Controls.OfType<ListBox>().Single();
                Assert.Contains("TST - Example project", projects.Items.Cast<object>().Select(o => o.ToString()));
                Assert.Contains("broken.ssf", main.Controls.OfType<Label>().Single().Text);

                int count = projects.Items.Count;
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
        public void SwitchWindowsActivatesTheWindowAfterTheCurrentOne()
        {
            using (MainForm main = new MainForm())
            using (DebugConsole console = new DebugConsole())
            {
                main.Show();
                console.Show();
                // No Ctrl is held, so the switcher closes at once on the window after the current.
                main.SwitchWindows(main);
                Assert.True(BecomesActive(console));
                main.SwitchWindows(console);
                Assert.True(BecomesActive(main));
                main.Close();
            }
        }
    }
}
