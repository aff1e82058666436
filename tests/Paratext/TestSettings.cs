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

        /// <summary>Runs the function, pressing the named button on each message box it shows.</summary>
        public static T AnswerMessageBoxes<T>(string button, Func<T> action)
        {
            T result = default(T);
            AnswerMessageBoxes(button, () => { result = action(); });
            return result;
        }

        /// <summary>Runs the action, pressing the named button on each message box it shows.</summary>
        public static void AnswerMessageBoxes(string button, Action action)
        {
            EventHandler answer = delegate
            {
                foreach (Form form in Application.OpenForms)
                    if (form.GetType().Name == "MessageBoxForm")
                        foreach (Control control in form.Controls)
                            if (control is Button && control.Text.Replace("&", "") == button)
                            {
                                ((Button)control).PerformClick();
                                return;
                            }
            };
            Application.Idle += answer;
            try
            {
                action();
            }
            finally
            {
                Application.Idle -= answer;
            }
        }

        /// <summary>A copy of the example project under another name, added to the collection.</summary>
        public static ScrText CopyOfExample(string name, bool editable)
        {
            string ssf = File.ReadAllText(Path.Combine(Folder, "TST.ssf")).Replace("<Name>TST</Name>", "<Name>" + name + "</Name>");
            if (!editable)
                ssf = ssf.Replace("<Editable>T</Editable>", "<Editable>F</Editable>");
            File.WriteAllText(Path.Combine(Folder, name + ".ssf"), ssf);
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "example", "TST"), Path.Combine(Folder, name));
            ScrText scrText = new ScrText(name);
            ScrTextCollection.Add(scrText);
            return scrText;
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
