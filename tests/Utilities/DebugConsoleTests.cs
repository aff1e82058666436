/*
 * Tests the debug console by driving its controls the way a user would: code goes into the code
 * box, the execute button is clicked, and the results box is read back. One console serves several
 * runs, and the exact "3" and "MAT" checks show that each run's output replaces the last.
 */
using System.Windows.Forms;
using Utilities;
using Xunit;

namespace Tests.Utilities
{
    public class DebugConsoleTests
    {
        /// <summary>
        /// Searches nested child controls by name, so the test relies on the names uiCode, uiExec
        /// and uiResults; PerformClick runs the click handler before returning, so the results can
        /// be read straight away.
        /// </summary>
        static string Execute(DebugConsole console, string code)
        {
            console.Controls.Find("uiCode", true)[0].Text = code;
            ((Button)console.Controls.Find("uiExec", true)[0]).PerformClick();
            return console.Controls.Find("uiResults", true)[0].Text;
        }

        [Fact]
        public void ExecuteCompilesAndRunsTheStatementsOrShowsTheCompilerErrors()
        {
            using (DebugConsole console = new DebugConsole())
            {
                // The form must be shown, because PerformClick does nothing on a button that
                // cannot be selected.
                console.Show();
                Assert.Equal("3", Execute(console, "Print(1+2);").Trim());
                Assert.Equal("MAT", Execute(console, "Print(new VerseRef(\"MAT 1:1\").Book);").Trim());
                string error = Execute(console, "Prnt(1+2);");
                Assert.StartsWith("Compile error:", error);
                Assert.Contains("Prnt", error);
                // A runtime exception is reported in the results text instead of escaping the
                // click.
                Assert.Contains("InvalidOperationException", Execute(console, "throw new InvalidOperationException();"));
                console.Close();
            }
        }
    }
}
