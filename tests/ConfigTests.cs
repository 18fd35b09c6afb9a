/*
 * Checks the Config readers and writers against files in a temporary working folder. It covers
 * list files and key files written with a separator and a header line and then read back, settings
 * read as booleans, numbers and text with defaults, and language files loaded in order with locale
 * substitution. Each test writes its input through Config.WriteConfig or TestFolder.Write, reads
 * it with the matching reader and compares the result.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace DocUpdate.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ListReaderSplitsEveryColumnAndSkipsShortOrKeylessLines()
        {
            using (TestFolder tf = new TestFolder())
            {
                // The rows are a full row, a one-column row and a row with an empty first column,
                // which is written out as ";e".
                List<string[]> lsData = new List<string[]> { new[] { "a", "b", "c" }, new[] { "d" }, new[] { "", "e" } };
                Config.WriteConfig(lsData, "list.conf", ';', "header;line");
                Assert.Equal(new[] { "header;line", "a;b;c", "d", ";e" }, System.IO.File.ReadAllLines("list.conf"));

                // With a minimum of two columns, "d" is dropped for being short and ";e" for its
                // empty key, while the header line comes back as an ordinary row.
                List<string[]> lsRead = Config.ReadConfig("list.conf", 2);
                Assert.Equal(new[] { new[] { "header", "line" }, new[] { "a", "b", "c" } }, lsRead);

                // the appending reader keeps what the list held
                Config.ReadConfig(lsRead, "list.conf", 3);
                // With a minimum of three columns only "a;b;c" qualifies, so the list grows from 2
                // to 3 rows instead of being replaced.
                Assert.Equal(3, lsRead.Count);
                Assert.Equal("c", lsRead[2][2]);
            }
        }

        [Fact]
        public void KeyReaderSplitsAtFirstSeparatorAndFirstKeyWins()
        {
            using (TestFolder tf = new TestFolder())
            {
                // The value "v;w" holds the separator, and the header starts with ";", so it reads
                // back as a line with an empty key.
                Dictionary<string, string> dData = new Dictionary<string, string> { { "k", "v;w" }, { "x", "" } };
                Config.WriteConfig(dData, "dict.conf", ';', "; a header");
                // Appends a second "k", a line with no separator and a line with an empty key.
                tf.Write("more.conf", System.IO.File.ReadAllText("dict.conf") + "k;other\nnoseparator\n;novalue");

                Dictionary<string, string> dRead = Config.ReadConfig("more.conf");
                // Only "k" and "x" remain: the first "k" wins over "k;other", and the header,
                // "noseparator" and ";novalue" are all dropped.
                Assert.Equal(2, dRead.Count);
                Assert.Equal("v;w", dRead["k"]);
                Assert.Equal("", dRead["x"]);
            }
        }

        [Fact]
        public void SettingsReadersKeepOnlyOneAsTrueAndFallBackOnBadNumbers()
        {
            using (TestFolder tf = new TestFolder())
            {
                tf.Write("my.conf", "one;1", "word;true", "count;12", "bad;12x", "text;a;b");
                Config.LoadSettings("my.conf");

                // Only "1" reads as true, so "true" gives false even when the default is true.
                Assert.True(Config.GetSettings("one", false));
                Assert.False(Config.GetSettings("word", true));
                Assert.True(Config.GetSettings("absent", true));
                Assert.Equal(12L, Config.GetSettings("count", 5L));
                // "12x" is not a whole number, so the default 5 is returned.
                Assert.Equal(5L, Config.GetSettings("bad", 5L));
                Assert.Equal(5L, Config.GetSettings("absent", 5L));
                // Text keeps everything after the first separator, here "a;b".
                Assert.Equal("a;b", Config.GetSettings("text", "d"));
                Assert.Equal("d", Config.GetSettings("absent", "d"));
            }
        }

        [Fact]
        public void LanguageFilesFollowTheLocaleAndLaterFilesOverride()
        {
            using (TestFolder tf = new TestFolder())
            {
                // The locale name is taken the same way the loader fills in "${LOCALE}", so the
                // second file always matches.
                string sLocale = Application.CurrentCulture.ThreeLetterISOLanguageName;
                tf.Write("base.conf", "title;Base ${1} of ${2}", "lines;one\\ntwo", "shadowed;base");
                tf.Write("lang-" + sLocale + ".conf", "shadowed;local");

                // A list with no readable file fails, but a missing file among readable ones does
                // not.
                Assert.False(Config.LoadLangConfig(new[] { "none.conf" }));
                Assert.True(Config.LoadLangConfig(new[] { "base.conf", "lang-${LOCALE}.conf", "none.conf" }));

                Assert.Equal("local", Config.GetLocaleString("shadowed"));
                // The file holds a backslash followed by n, which the loader turns into a newline.
                Assert.Equal("one\ntwo", Config.GetLocaleString("lines"));
                Assert.Equal("Base 1 of 2", Config.GetLocaleString("title", new[] { "1", "2" }));
                Assert.Equal("<missingLanguageItem>", Config.GetLocaleString("absent"));
            }
        }
    }
}
