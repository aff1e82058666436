/*
 * Exercises several utility classes in isolation: an INI file reader and writer, a size-capped log
 * trace listener, the two most-recently-used caches, and the CSS and XML helpers. Each test builds
 * its own objects, and the tests that create temporary files or folders delete them again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Utilities;
using Xunit;

namespace Tests.Utilities
{
    public class UtilitiesTests
    {
        [Fact]
        public void IniFileWritesValuesAndKeepsTheFilesLayout()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "# language settings\n[General]\nfont=Charis\n\n[Letters]\nvowels=aeiou\n");
            IniFile ini = new IniFile(path);
            ini.Write("General", "font", "Gentium");
            ini.Write("General", "size", "12");
            ini.Write("Notes", "text", "two\nlines");
            ini.WriteSection("Letters", new[] { new KeyValuePair<string, string>("vowels", "aeiouy") });
            ini.Save(path);

            string[] lines = File.ReadAllLines(path, Encoding.UTF8);
            File.Delete(path);
            // Changed keys stay where they were, a new key is appended to its section before the
            // blank line, and a new section goes at the end; the comment line survives, and the
            // newline inside a value is written as a backslash followed by n.
            Assert.Equal(new[] { "# language settings", "[General]", "font=Gentium", "size=12", "",
                "[Letters]", "vowels=aeiouy", "", "[Notes]", @"text=two\nlines", "" }, lines);
            // A fresh object loading the saved lines turns the escaped newline back into a real
            // one, and a section's keys keep their file order.
            IniFile reread = new IniFile();
            File.WriteAllLines(path, lines);
            reread.Load(path);
            File.Delete(path);
            Assert.Equal("two\nlines", reread.Read("Notes", "text"));
            // A key that exists only in another section is not found here, so Read gives null.
            Assert.Null(reread.Read("General", "vowels"));
            Assert.Equal(new[] { "font", "size" }, reread.ReadSection("General").Select(p => p.Key));

            // Read straight from memory, without a save, a path containing backslash pairs comes
            // back exactly as written.
            ini.Write("Paths", "folder", @"C:\new\root\");
            Assert.Equal(@"C:\new\root\", ini.Read("Paths", "folder"));
        }

        [Fact]
        public void LogTraceListenerDropsTheOldestTextPastItsCap()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "log.txt");
            // The cap is 200 characters, while forty lines of "line NN" plus a newline take at
            // least 8 characters each, 320 in all, so the oldest text has to be dropped.
            LogTraceListener log = new LogTraceListener(path, 200);
            for (int i = 0; i < 40; i++)
                log.WriteLine("line " + i.ToString("00"));
            string data = log.LogData;
            log.Close();
            Directory.Delete(Path.GetDirectoryName(path), true);

            // Whatever is kept stays within the cap, the first line is gone, and the newest line
            // ends the data.
            Assert.True(data.Length <= 200);
            Assert.DoesNotContain("line 00", data);
            Assert.EndsWith("line 39" + Environment.NewLine, data);
        }

        [Fact]
        public void LogTraceListenerTakesABareFileName()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string current = Environment.CurrentDirectory;
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            try
            {
                // A name with no folder part lands in the current directory, which the test points
                // at a fresh folder and restores afterwards.
                LogTraceListener log = new LogTraceListener("log.txt", 200);
                log.WriteLine("started");
                log.Close();
                Assert.Equal("started" + Environment.NewLine, File.ReadAllText(Path.Combine(folder, "log.txt")));
            }
            finally
            {
                Environment.CurrentDirectory = current;
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void MRUCacheComputesOnceAndForgetsTheLeastRecentlyUsed()
        {
            List<int> computed = new List<int>();
            // Capacity is two, and the factory records every key it is asked to compute.
            MRUCache<int, string> cache = new MRUCache<int, string>(2, k => { computed.Add(k); return "v" + k; });
            Assert.Equal("v1", cache.Get(1));
            cache.Get(2);
            cache.Get(1);
            cache.Get(3);
            cache.Get(1);
            cache.Get(2);
            // Trace: 1 and 2 are computed; 1 is hit and becomes newest; 3 pushes out 2, the least
            // recently used; 1 is still cached; 2 must be computed again.
            Assert.Equal(new[] { 1, 2, 3, 2 }, computed);
        }

        [Fact]
        public void WeakMRUCacheKeepsLiveValuesListedUntilRemoved()
        {
            int calls = 0;
            // Capacity is one, yet after "b" arrives, "a" still returns the same instance without
            // a new call, because its value is still held by the local variable.
            WeakMRUCache<string, string> cache = new WeakMRUCache<string, string>(1, k => { calls++; return k.ToUpper(); });
            string a = cache.Get("a");
            string b = cache.Get("b");
            Assert.Same(a, cache.Get("a"));
            Assert.Equal(2, calls);
            Assert.Equal(new[] { "a", "b" }, cache.Entries.Select(e => e.Key).OrderBy(k => k));
            // RemoveKey drops the entry even though its value is alive, so the next Get computes
            // it again, making three calls.
            cache.RemoveKey("a");
            Assert.Equal(new[] { "b" }, cache.Entries.Select(e => e.Key));
            cache.Get("a");
            Assert.Equal(3, calls);
            // Keeps b reachable until this point, so a collection cannot clear it before the
            // Entries checks.
            GC.KeepAlive(b);
        }

        [Fact]
        public void XmlUiHelpersPointCssUrlsAtTheProgramAndConvertObjects()
        {
            // A relative url without quotes is rewritten to a file URL in the deploy folder, and a
            // quoted one is left as it is.
            string css = XmlUiHelpers.PatchCssString("p { background: url(images/a.png); } q { background: url(\"b.png\"); }");
            Assert.Contains("url(file:///" + XmlUiHelpers.InDeployDir("images/a.png") + ")", css);
            Assert.Contains("url(\"b.png\")", css);

            // DialogState makes a round trip through XML, with its isSetup field used as the
            // check.
            string xml = XmlUiHelpers.ObjToXml(typeof(DialogState), new DialogState { isSetup = true });
            DialogState back = (DialogState)XmlUiHelpers.XmlToObj(typeof(DialogState), xml);
            Assert.True(back.isSetup);
        }
    }
}
