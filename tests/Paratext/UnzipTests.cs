/*
 * Builds a two-entry zip with a comment and fixed timestamps, then checks Unzip against it.
 * Listing returns members without data, one member is extracted into memory by name, the members
 * passing a name filter are written under a folder with their paths kept, the archive comment is
 * read, and a name missing from the archive fails. Archive work and folder cleanup finish before
 * the asserts, so a failed assert leaves no files behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Paratext;
using Xunit;

namespace Tests.Paratext
{
    public class UnzipTests
    {
        [Fact]
        public void UnzipListsTheFilesAndExtractsThemToMemoryAndToAFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "unzip-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string zipPath = Path.Combine(folder, "project.zip");
            using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipPath)))
            {
                zipStream.SetComment("two books");
                foreach (string[] file in new[] { new[] { "01GEN.SFM", "\\id GEN" }, new[] { "usx/40MAT.usx", "<usx>MAT</usx>" } })
                {
                    // The seconds are even because zip entries store time in two-second steps, so
                    // an odd second would not read back exactly.
                    zipStream.PutNextEntry(new ZipEntry(file[0]) { DateTime = new DateTime(2020, 5, 6, 7, 8, 10) });
                    byte[] bytes = Encoding.UTF8.GetBytes(file[1]);
                    zipStream.Write(bytes, 0, bytes.Length);
                }
            }

            Unzip unzip = new Unzip();
            unzip.Load(zipPath);
            ZipMember[] listed = unzip.ListAll(null).ToArray();
            // Extract finds the member by FileName alone and fills in the Data of the object
            // passed to it.
            ZipMember book = new ZipMember();
            book.FileName = "01GEN.SFM";
            unzip.Extract(book);
            string outFolder = Path.Combine(folder, "out");
            // The filter sees full entry names, so only usx/40MAT.usx matches, and its usx
            // subfolder is recreated under out.
            int written = unzip.Extract(name => name.EndsWith(".usx"), outFolder);
            string usx = File.ReadAllText(Path.Combine(outFolder, "usx", "40MAT.usx"));
            string[] outFiles = Directory.GetFiles(outFolder, "*", SearchOption.AllDirectories);
            // The failure is recorded rather than thrown, so the dispose and delete steps still
            // run.
            Exception missing = Record.Exception(() => unzip.Extract(new ZipMember { FileName = "02EXO.SFM" }));
            unzip.MyDispose();
            Directory.Delete(folder, true);

            Assert.Equal(new[] { "01GEN.SFM", "usx/40MAT.usx" }, listed.Select(m => m.FileName));
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 10), listed[0].ModificationDateTime);
            Assert.All(listed, m => Assert.Null(m.Data));
            Assert.Equal("two books", unzip.ZipLibComment);
            Assert.Equal("\\id GEN", book.GetString());
            Assert.Equal(1, written);
            Assert.Single(outFiles);
            Assert.Equal("<usx>MAT</usx>", usx);
            Assert.NotNull(missing);
        }
    }
}
