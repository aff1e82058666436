/*
 * Checks two language rule tools: a CC table, loaded from a rule file and run over bytes, and the
 * CharacterCategorizer, built from a language's case pairs, word-medial characters and diacritics.
 * The CC rule file is written to a fresh temporary folder that is deleted right after the table is
 * constructed. Everything Run uses must therefore already have been read in the constructor.
 */
using System;
using System.IO;
using System.Text;
using GALBEDEX.ScriptureChecks;
using Paratext;
using Xunit;

namespace Tests.Paratext
{
    public class LanguageRulesTests
    {
        [Fact]
        public void CCTableMakesTheLongestChangeAndCopiesTheRest()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "mapin.cct");
            File.WriteAllText(path, "c a plain table\r\n\"a\" > \"1\"\r\n'ab' > '2'   c the longer left side wins\r\n"
                + "\"ab\" > \"never\"\r\nd65 x42 > \"<AB>\"\r\n\"zz\" >\r\n\"q\" > d10\r\n", Encoding.ASCII);
            CCTable table = new CCTable(path);
            Directory.Delete(dir, true);

            // Traced: "a" becomes "1". In "abc", the longer match "ab" becomes "2" instead of
            // using the "a" rule, and "c" is copied. The numeric-code rule matches "AB" and writes
            // "<AB>". "zz" has an empty right side and is deleted, leaving one "z" of "zzz". "q"
            // becomes d10, the final newline. The second "ab" rule never applies, and lines
            // starting with "c " are comments.
            byte[] result = table.Run(Encoding.ASCII.GetBytes("a abc ABx zzz q"));
            Assert.Equal("1 2c <AB>x z \n", Encoding.ASCII.GetString(result));
            // A byte that no rule matches, such as 0xFF, passes through unchanged, while 0x61
            // still follows the "a" rule and becomes 0x31.
            Assert.Equal(new byte[] { 0xFF, 0x31 }, table.Run(new byte[] { 0xFF, 0x61 }));
        }

        [Fact]
        public void CharacterCategorizerUsesTheLanguagesCasePairsAndDiacritics()
        {
            // As a language file's "I/ı Ŋ/ŋ" gives them: lower cases first, upper cases second.
            CharacterCategorizer categorizer = new CharacterCategorizer("Iı Ŋŋ ab", "' \u200C \u200D", "\u0301", "ıŋ", "IŊ");
            Assert.Equal('I', categorizer.ToUpper('ı'));
            Assert.Equal('ı', categorizer.ToLower('I'));
            Assert.Equal('Ŋ', categorizer.ToUpper('ŋ'));
            Assert.Equal('b', categorizer.ToLower('B'));
            Assert.True(categorizer.IsDiacritic('\u0301'));
            // U+0300 is not in the diacritic list yet still counts as a diacritic, alongside the
            // listed U+0301.
            Assert.True(categorizer.IsDiacritic('\u0300'));
            Assert.False(categorizer.IsDiacritic('a'));
            // The spaces in the word-medial list only separate its entries and are kept out of the
            // regex. A space matches neither the base class nor the diacritic class.
            Assert.DoesNotContain(" ", categorizer.WordMedialCharactersRegex);
            Assert.Matches("^[" + categorizer.BaseCharacterRegex + "]+$", "ŋaIb");
            Assert.Matches("^[^" + categorizer.BaseCharacterRegex + categorizer.DiacriticCharacterRegex + "]$", " ");
        }
    }
}
