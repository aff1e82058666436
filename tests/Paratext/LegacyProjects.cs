using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

namespace Tests.Paratext
{
    /// <summary>
    /// Projects in legacy encodings, written once into the shared settings copy (left out of the
    /// collection, which lists the example alone): LEG reads its Matthew through the TECkit mapping
    /// source legacy.map, LGT through the same mapping compiled first by TECkit's own compiler into
    /// legacy.tec, and CCT through the CC tables mapin.cct and mapout.cct in its folder.
    /// </summary>
    static class LegacyProjects
    {
        /// <summary>ASCII as it is, and the letters the language adds at 0x80-0x84.</summary>
        const string Mapping =
            "; A legacy font's encoding\r\n" +
            "LHSName \"Legacy\"\r\nRHSName \"UNICODE\"\r\n" +
            "ByteClass [ascii] = (0x09 0x0A 0x0D 0x20..0x7E)\r\n" +
            "UniClass [ascii] = (U+0009 U+000A U+000D U+0020..U+007E)\r\n" +
            "[ascii] <> [ascii]\r\n" +
            "0x80 <> U+025B ; open e\r\n" +
            "0x81 <> U+0254 ; open o\r\n" +
            "0x82 <> U+014B ; eng\r\n" +
            "0x83 <> U+0254 U+0301 ; open o with acute\r\n" +
            "0x84 <> U+014B U+0067 U+0062 ; the ligature ngb\r\n";

        /// <summary>Chapters 1 and 2 of Matthew; bytes 0x80-0xFF are written as \u0080-\u00FF.</summary>
        const string Book =
            "\\id MAT Legacy project\r\n\\c 1\r\n\\p\r\n\\v 1 \u0080 t\u0081 \u0082\u0083.\r\n" +
            "\\c 2\r\n\\p\r\n\\v 1 \u0084a s\u0080.\r\n";

        /// <summary>The same in UTF-8, with the quotation marks of an old keyboard.</summary>
        const string CcBook =
            "\\id MAT Legacy project\r\n\\c 1\r\n\\p\r\n\\v 1 <<Repent,>> he said.\r\n\\c 2\r\n\\p\r\n\\v 1 Then.\r\n";

        static string folder;

        public static string Folder
        {
            get
            {
                if (folder == null)
                {
                    folder = TestSettings.Folder;
                    File.WriteAllText(Path.Combine(folder, "legacy.map"), Mapping);
                    Process compiler = Process.Start(new ProcessStartInfo("teckit_compile", "legacy.map -o legacy.tec")
                        { WorkingDirectory = folder, UseShellExecute = false });
                    compiler.WaitForExit();
                    Assert.Equal(0, compiler.ExitCode);
                    byte[] book = Encoding.GetEncoding(28591).GetBytes(Book);
                    WriteProject("LEG", "legacy.map", book);
                    WriteProject("LGT", "legacy.tec", book);
                    WriteProject("CCT", "65001", Encoding.UTF8.GetBytes(CcBook));
                    File.WriteAllText(Path.Combine(folder, "CCT", "mapin.cct"), "c the marks of the old keyboard\r\n\"<<\" > \"\u201C\"\r\n\">>\" > \"\u201D\"\r\n");
                    File.WriteAllText(Path.Combine(folder, "CCT", "mapout.cct"), "\"\u201C\" > \"<<\"\r\n\"\u201D\" > \">>\"\r\n");
                }
                return folder;
            }
        }

        static void WriteProject(string name, string encoding, byte[] book)
        {
            File.WriteAllText(Path.Combine(folder, name + ".ssf"),
                File.ReadAllText(Path.Combine(folder, "TST.ssf"))
                    .Replace("<Name>TST<", "<Name>" + name + "<")
                    .Replace("<Encoding>65001<", "<Encoding>" + encoding + "<")
                    .Replace("Example project", "Legacy project")
                    .Replace("011000", "010000"));
            Directory.CreateDirectory(Path.Combine(folder, name));
            File.WriteAllBytes(Path.Combine(folder, name, "41MAT.SFM"), book);
        }
    }
}
