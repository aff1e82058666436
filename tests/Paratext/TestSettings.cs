using System;
using System.IO;
using System.Windows.Forms;
using ElleTro.Library;
using Paratext;

namespace Tests.Paratext
{
    /// <summary>
    /// A copy of the example settings folder, with one broken project added, that the program's
    /// project collection is initialized on once for all tests, as Main does. The registration
    /// warning that Initialize shows is dismissed as a user would.
    /// </summary>
    static class TestSettings
    {
        static string folder;

        public static string Folder
        {
            get
            {
                if (folder == null)
                {
                    folder = Path.Combine(Path.GetTempPath(), "settings-" + Guid.NewGuid().ToString("N"));
                    CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example"), folder);
                    File.WriteAllText(Path.Combine(folder, "broken.ssf"), "<ScriptureText><Name>broken");
                    RegistryU.SetVal(@"HKEY_LOCAL_MACHINE\SOFTWARE\ScrChecks\1.0\Settings_Directory\", folder);
                    DismissMessageBoxes(ScrTextCollection.Initialize);
                }
                return folder;
            }
        }

        /// <summary>Runs the action, pressing OK on each message box it shows.</summary>
        public static void DismissMessageBoxes(Action action)
        {
            EventHandler dismiss = delegate
            {
                foreach (Form form in Application.OpenForms)
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        form.Close();
                        break;
                    }
            };
            Application.Idle += dismiss;
            try
            {
                action();
            }
            finally
            {
                Application.Idle -= dismiss;
            }
        }

        public static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string dir in Directory.GetDirectories(from))
                CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }
}
