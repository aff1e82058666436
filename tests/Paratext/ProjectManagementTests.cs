/*
 * Tests of managing projects and of the main window. They cover deleting books and whole projects
 * into the desktop trash, upgrading a chapter-per-file project, finding books changed on disk,
 * sharing a scripture reference through a registry value and a registered window message, safe
 * mode driven by a text file, and relative file names. The tests write to the shared settings
 * folder from TestSettings and to the current user's registry. Projects they add to
 * ScrTextCollection are removed again at the end of several tests, so later tests don't find them.
 * The first safe-mode test runs the whole program through Program.Main, and a handler on
 * Application.Idle drives the menu and closes the window so that Main returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using Paratext;
using Utilities;
using Xunit;

namespace Tests.Paratext
{
    public class ProjectManagementTests
    {
        /// <summary>
        /// The default value of this current-user key holds the shared scripture reference.
        /// </summary>
        const string FocusKey = @"Software\SantaFe\Focus\ScriptureReference";

        /// <summary>
        /// RegisterWindowMessage gives the same number for the same name in every process, which
        /// lets the test build the message the window listens for.
        /// </summary>
        [DllImport("user32.dll")]
        static extern uint RegisterWindowMessage(string name);

        /// <summary>
        /// Where the desktop's trash keeps the file deleted from the path given, or null.
        /// </summary>
        static string Trashed(string path)
        {
            // This follows the desktop trash layout: info holds one .trashinfo file per deleted
            // item with a "Path=" line, and the item itself sits in files under the info file's
            // name without its extension. XDG_DATA_HOME must be set, because Path.Combine throws
            // on a null part.
            string trash = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "Trash");
            foreach (string info in Directory.GetFiles(Path.Combine(trash, "info"), "*.trashinfo"))
                if (File.ReadAllLines(info).Contains("Path=" + path))
                    return Path.Combine(trash, "files", Path.GetFileNameWithoutExtension(info));
            // Null when no info file names the path, so callers can assert NotNull.
            return null;
        }

        [Fact]
        public void DeletedBooksGoToTheTrashAndLeaveTheProject()
        {
            ScrText scrText = TestSettings.CopyOfExample("DELB", true);
            // Mark's text is kept to compare with the trashed copy afterwards.
            string mrk = scrText.FileName(41);
            string text = File.ReadAllText(mrk);
            BookSet books = new BookSet("");
            books.Add("MRK");

            bool deleted = false;
            // DeleteBooks asks for confirmation, and AnswerMessageBoxes clicks OK.
            TestSettings.AnswerMessageBoxes("OK", () => deleted = scrText.DeleteBooks(books));

            Assert.True(deleted);
            Assert.False(File.Exists(mrk));
            Assert.Equal(text, File.ReadAllText(Trashed(mrk)));
            // A fresh ScrText reads the folder again and finds only Matthew.
            Assert.Equal(new[] { 40 }, new ScrText("DELB").BooksPresentSet.SelectedBookNumbers());
        }

        [Fact]
        public void ADeletedProjectGoesToTheTrashAndLeavesTheList()
        {
            ScrText scrText = TestSettings.CopyOfExample("DELP", true);
            // Files the program does not know stay, and so keep the folder; the example has two.
            foreach (string other in new[] { "hyphenatedWords.txt", "PrintDraftChanges.txt" })
                File.Delete(Path.Combine(scrText.Directory, other));
            // A .BAK beside Matthew's file, which the program knows, so it must go to the trash
            // with the project.
            string backup = Path.ChangeExtension(scrText.FileName(40), ".BAK");
            File.WriteAllText(backup, "\\id MAT");
            // The project is added to the collection so that DeleteProject can be seen taking it
            // out.
            ScrTextCollection.Add(scrText);

            bool deleted = false;
            TestSettings.AnswerMessageBoxes("OK", () => deleted = scrText.DeleteProject());

            Assert.True(deleted);
            Assert.False(ScrTextCollection.ContainsKey("DELP"));
            // The folder and the .ssf are both gone from disk, and each of the .ssf, both books
            // and the backup has its own trash entry.
            Assert.False(Directory.Exists(scrText.Directory));
            Assert.False(File.Exists(scrText.SSFPath));
            Assert.NotNull(Trashed(scrText.SSFPath));
            Assert.NotNull(Trashed(scrText.FileName(40)));
            Assert.NotNull(Trashed(scrText.FileName(41)));
            Assert.NotNull(Trashed(backup));
        }

        [Fact]
        public void AChapterPerFileProjectIsUpgradedToOneFileABookWithTheSameText()
        {
            ScrText example = TestSettings.CopyOfExample("CHP", true);
            string mat = example.GetText(40);
            string mrk = example.GetText(41);
            string folder = example.Directory;
            // Setting ChapterNumberForm to "01", together with the two-digit chapter file names
            // written below, makes the project read as filed by chapter.
            string ssf = File.ReadAllText(example.SSFPath).Replace("ChapterNumberForm=\"\"", "ChapterNumberForm=\"01\"");
            File.WriteAllText(example.SSFPath, ssf);
            foreach (int bookNum in new[] { 40, 41 })
            {
                string book = example.FileName(bookNum);
                string bookId = Canon.BookNumberToId(bookNum);
                Directory.CreateDirectory(Path.Combine(folder, bookId));
                // The lookahead splits before each "\c " and keeps the marker. Part 0 is the text
                // before chapter 1, such as \id, and it joins chapter 1's file. Matthew's three
                // chapters give MAT/41MAT01.SFM to 41MAT03.SFM.
                string[] chapters = Regex.Split(File.ReadAllText(book), @"(?=\\c )");
                for (int c = 1; c < chapters.Length; c++)
                    File.WriteAllText(Path.Combine(folder, bookId, Path.GetFileNameWithoutExtension(book) + c.ToString("00") + ".SFM"),
                        (c == 1 ? chapters[0] : "") + chapters[c]);
                // Each book file is deleted, so only the chapter files remain.
                File.Delete(book);
            }
            Assert.True(new ScrText("CHP").FiledByChapter);

            // The upgrade joins the chapter files back into one file per book, and each book must
            // read exactly as GetText gave it before the split.
            ScrTextCollection.UpgradeByChapterProject("CHP");

            ScrText upgraded = ScrTextCollection.Get("CHP");
            Assert.False(upgraded.FiledByChapter);
            Assert.Equal(mat, upgraded.GetText(40));
            Assert.Equal(mrk, upgraded.GetText(41));
            Assert.False(Directory.Exists(Path.Combine(folder, "MAT")));
            // The chapter folders are kept in a sibling folder with "_BY_CHAPTER_BACKUP0" added to
            // the project folder's name.
            Assert.True(File.Exists(Path.Combine(folder + "_BY_CHAPTER_BACKUP0", "MAT", "41MAT03.SFM")));
            // The upgraded project is taken out of the collection so later tests don't see CHP.
            ScrTextCollection.Remove(upgraded);
        }

        [Fact]
        public void BooksAddedOrRemovedOnDiskAreFoundWhenTheProjectIsFirstGot()
        {
            // A copy of the example made by hand, not yet in the collection.
            string folder = TestSettings.Folder;
            // The .ssf is copied with its name element changed to DISK, and the book files come
            // from TST's folder.
            File.WriteAllText(Path.Combine(folder, "DISK.ssf"), File.ReadAllText(Path.Combine(folder, "TST.ssf")).Replace("<Name>TST</Name>", "<Name>DISK</Name>"));
            TestSettings.CopyFolder(Path.Combine(folder, "TST"), Path.Combine(folder, "DISK"));
            ScrText scrText = new ScrText("DISK");
            // Mark is deleted and a Luke file added after the ScrText is made but before it joins
            // the collection. Get must therefore report books 40 and 42 from the disk.
            File.Delete(scrText.FileName(41));
            File.WriteAllText(scrText.FileName(42), "\\id LUK");
            ScrTextCollection.Add(scrText);

            Assert.Equal(new[] { 40, 42 }, ScrTextCollection.Get("DISK").BooksPresentSet.SelectedBookNumbers());
            ScrTextCollection.Remove(scrText);
        }

        [Fact]
        public void TheMainWindowSharesItsReferenceAndMovesToAReferenceShared()
        {
            // Reading Folder sets up the shared settings before the window is built.
            _ = TestSettings.Folder;
            // The key is created if missing, so OpenSubKey below doesn't return null.
            Registry.CurrentUser.CreateSubKey(FocusKey).Close();
            using (MainForm main = new MainForm())
            {
                // Setting Reference writes "MRK 1:2" to the key's default value.
                main.Reference = new VerseRef("MRK 1:2");
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(FocusKey, true))
                {
                    Assert.Equal("MRK 1:2", key.GetValue(""));
                    // Another program shares a reference and posts the focus message.
                    key.SetValue("", "MAT 2:1");
                }
                // The message uses the registered number with ScriptureReferenceFocus as wParam
                // and no window handle. PreFilterMessage is called directly, so no message loop is
                // needed, and the window then moves to the reference read from the key.
                Message focus = Message.Create(IntPtr.Zero, (int)RegisterWindowMessage(FocusSharer.SFFOCUSMESSAGE),
                    (IntPtr)FocusTypes.ScriptureReferenceFocus, IntPtr.Zero);
                FocusSharer.Instance.PreFilterMessage(ref focus);

                Assert.Equal("MAT 2:1", main.Reference.ToString());
            }
        }

        [Fact]
        public void AReferenceTextThatIsNoVerseIsSharedAsGivenWhenTheLibraryIsFollowedToo()
        {
            _ = TestSettings.Folder;
            Registry.CurrentUser.CreateSubKey(FocusKey).Close();
            // That flag is turned on only around the one assignment and turned off in finally, so
            // later tests see it off even if the assignment throws.
            FocusSharer.Instance.SendToLibronix = true;
            try
            {
                // The text is not a verse reference, yet it is written to the key unchanged.
                FocusSharer.Instance.ReferenceString = "chapter 2 verse.3.";
            }
            finally
            {
                FocusSharer.Instance.SendToLibronix = false;
            }

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(FocusKey))
                Assert.Equal("chapter 2 verse.3.", key.GetValue(""));
        }

        [Fact]
        public void SafeModeHidesTheItemsMarkedInItsFileAndShowsThemAgain()
        {
            string folder = TestSettings.Folder;
            string dataFile = Path.Combine(folder, "SafeMode.txt");
            // A line starting with "*" marks the MainForm menu item project/deleteProject as one
            // that safe mode hides.
            File.WriteAllText(dataFile, "*MainForm menu/project/deleteProject Delete Project\r\n");
            bool? hidden = null, shown = null;
            EventHandler check = null;
            // Runs on idle until a MainForm is open, then unhooks itself so it acts once. The
            // first click on safeMode must hide and disable Delete Project, and the second must
            // show and enable it again. Closing the window lets Main return.
            check = delegate
            {
                MainForm main = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
                if (main == null)
                    return;
                Application.Idle -= check;
                MenuStrip menu = main.MainMenuStrip;
                ToolStripItem deleteProject = ((ToolStripMenuItem)menu.Items["project"]).DropDownItems["deleteProject"];
                ToolStripItem safeMode = ((ToolStripMenuItem)menu.Items["tools"]).DropDownItems["safeMode"];
                safeMode.PerformClick();
                hidden = !deleteProject.Available && !deleteProject.Enabled;
                safeMode.PerformClick();
                shown = deleteProject.Available && deleteProject.Enabled;
                main.Close();
            };
            Application.Idle += check;

            // Main runs the program against the test folder and returns only after the handler
            // closes the window.
            Program.Main(new[] { folder });
            // Main adds exactly one LogTraceListener, which is removed and closed so later tests
            // do not write to it.
            LogTraceListener log = Trace.Listeners.OfType<LogTraceListener>().Single();
            Trace.Listeners.Remove(log);
            log.Close();

            Assert.True(hidden);
            Assert.True(shown);
            // After the run the file still holds the starred line and has gained an unstarred line
            // for the safeMode item itself.
            Assert.Contains("*MainForm menu/project/deleteProject ", File.ReadAllText(dataFile));
            Assert.Contains("MainForm menu/tools/safeMode ", File.ReadAllText(dataFile));
        }

        [Fact]
        public void SafeModeReachesADialogShownTwice()
        {
            string dataFile = Path.Combine(TestSettings.Folder, "DialogSafeMode.txt");
            File.WriteAllText(dataFile, "*DeleteBooksForm buttons/delete Delete\r\n");
            // The default limiter is swapped for one reading this file and is put back in finally,
            // so other tests keep the original.
            FunctionalityLimiter before = FunctionalityLimiter.Default;
            FunctionalityLimiter limiter = new FunctionalityLimiter(dataFile, false);
            FunctionalityLimiter.Default = limiter;
            try
            {
                using (DeleteBooksForm form = new DeleteBooksForm(TestSettings.Example()))
                {
                    Button delete = (Button)form.Controls.Find("delete", true).Single();
                    // The dialog is shown twice before safe mode is turned on. The starred delete
                    // button must still be reported blocked and be disabled on a form shown more
                    // than once.
                    for (int shown = 0; shown < 2; shown++)
                        TestSettings.AnswerMessageBoxes(null, () => form.ShowDialog(), null, typeof(DeleteBooksForm));
                    limiter.SafeMode = true;

                    Assert.True(limiter.IsControlBlocked(form, delete));
                    Assert.False(delete.Enabled);
                }
            }
            finally
            {
                FunctionalityLimiter.Default = before;
            }
        }

        [Fact]
        public void RelativeFileNameTakesOnlyPathsInsideTheBaseFolder()
        {
            string root = Path.GetTempPath();
            string project = Path.Combine(root, "PRJ");

            // "prj" in lower case under a base of "PRJ" still gives a relative path, so case is
            // ignored. PRJ2 starts with the same letters but is another folder, so it throws
            // ArgumentException.
            Assert.Equal(Path.Combine("MAT", "41MAT.SFM"), FileUtilities.RelativeFileName(project, Path.Combine(root, "prj", "MAT", "41MAT.SFM")));
            Assert.Throws<ArgumentException>(() => FileUtilities.RelativeFileName(project, Path.Combine(root, "PRJ2", "41MAT.SFM")));
        }
    }
}
