using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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
                    AnswerMessageBoxes("OK", ScrTextCollection.Initialize);
                }
                return folder;
            }
        }

        /// <summary>The example project of the test settings folder.</summary>
        public static ScrText Example()
        {
            _ = Folder;
            return ScrTextCollection.Get("TST");
        }

        /// <summary>Runs the function, pressing the named button on each message box it shows.</summary>
        public static T AnswerMessageBoxes<T>(string button, Func<T> action)
        {
            T result = default(T);
            AnswerMessageBoxes(button, () => { result = action(); });
            return result;
        }

        /// <summary>
        /// Runs the action, pressing the named button on each message box it shows (closing the box
        /// when it has no such button), and adds to shown, as they come, the caption of each box with
        /// the text of its text box where it has one. Forms of the type given count as boxes too.
        /// </summary>
        public static void AnswerMessageBoxes(string button, Action action, List<string> shown = null, Type alsoAnswered = null)
        {
            EventHandler answer = delegate
            {
                foreach (Form form in Application.OpenForms)
                    if (form.GetType().Name == "MessageBoxForm" || form.GetType() == alsoAnswered)
                    {
                        TextBox text = Descendants(form).OfType<TextBox>().FirstOrDefault();
                        if (shown != null)
                            shown.Add(form.Text + (text == null ? "" : ": " + text.Text.Trim()));
                        Button pressed = Descendants(form).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == button);
                        if (pressed != null)
                            pressed.PerformClick();
                        else
                            form.Close();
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

        static IEnumerable<Control> Descendants(Control control)
        {
            foreach (Control child in control.Controls)
            {
                yield return child;
                foreach (Control descendant in Descendants(child))
                    yield return descendant;
            }
        }

        /// <summary>Calls the control's protected event method, as Windows Forms does for input.</summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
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
