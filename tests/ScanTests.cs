/*
 * Tests FileRes scanning of context entries, the naming of file owners through the AD directory
 * cache, and the files cache. Each test builds files in a temporary folder, runs Init, then scans
 * or calls Program.adCache or Program.cFilesCache directly. Owners are real Unix owners set
 * through Mono.Unix, which the program's FileSecurity and DirectoryEntry classes turn into
 * accounts and names. Changing a file's owner needs the privilege to chown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Mono.Unix;
using Xunit;

namespace DocUpdate.Tests
{
    public class ScanTests
    {
        private static readonly string sHost = Environment.MachineName;

        /// <summary>Scans the entries as Form1.RefreshFilesScan does; returns the file names.</summary>
        private static List<string> Scan(string[] lsContext, string[] lsEntry, out DataTable dtRows, out Dictionary<int, object[]> dComp)
        {
            // A fresh dictionary before each scan, so nothing from an earlier scan is in it.
            Program.dUnknownOwner = new Dictionary<string, string>();
            FileRes eRes = new FileRes(lsContext);
            // An entry holds a type ("file" or "dir"), a directory and a pattern, optionally
            // followed by "RECURSIVE" and a date.
            Assert.True(eRes.AddDirectory(lsEntry));
            // GetDatas returns the rows, plus a dictionary keyed by the id in column 0 that holds
            // each row's account and description.
            dtRows = eRes.GetDatas(out dComp);
            // Names are sorted ordinally, so the order does not depend on the scan; "~" sorts
            // after the letters, so "~$lock.txt" comes after "new.txt".
            return dtRows.Rows.Cast<DataRow>().Select(drRow => (string)drRow[1]).OrderBy(s => s, StringComparer.Ordinal).ToList();
        }

        private static string Owned(TestFolder tf, string sName, string sOwner)
        {
            string sPath = tf.Write(Path.Combine("docs", sName), "text");
            // SetOwner takes a user name here.
            new UnixFileInfo(sPath).SetOwner(sOwner);
            return sPath;
        }

        [Fact]
        public void OwnersShowAsWellKnownNamedFromDirectoryOrUnknown()
        {
            using (TestFolder tf = new TestFolder())
            {
                tf.WriteConfig("configFileLanguage;lang-eng.conf");
                // "nobody" gets its name from owners.conf, and "bin" is cached with an empty name
                // and an empty description.
                tf.Write("owners.conf", sHost + "\\nobody;Nobody Here");
                tf.Write("activeDirectory.cache", sHost + "\\bin;;");
                Owned(tf, "root.txt", "root");
                Owned(tf, "daemon.txt", "daemon");
                Owned(tf, "nobody.txt", "nobody");
                Owned(tf, "bin.txt", "bin");
                // Uid 4242 is expected to have no account, and -1 leaves the group as it is.
                new UnixFileInfo(Owned(tf, "orphan.txt", "root")).SetOwner(4242, -1);
                Assert.True(TestFolder.Init());

                DataTable dtRows;
                Dictionary<int, object[]> dComp;
                Scan(new[] { "Docs", "docs.conf" }, new[] { "file", Path.Combine(tf.sDir, "docs"), "*" }, out dtRows, out dComp);
                Dictionary<string, DataRow> dRow = dtRows.Rows.Cast<DataRow>().ToDictionary(drRow => (string)drRow[1]);

                // Root maps to the administrators SID, shown as its well-known name in angle
                // brackets.
                Assert.Equal("<BuiltinAdministratorsSid>", dRow["root.txt"][3]);
                Assert.Equal("Nobody Here", dRow["nobody.txt"][3]);
                // A uid with no account cannot be mapped and shows as "<unknown>".
                Assert.Equal("<unknown>", dRow["orphan.txt"][3]);
                // The name comes from the first GECOS field, expected to be "daemon", and the
                // empty fifth field becomes the description.
                Assert.Equal("daemon", dRow["daemon.txt"][3]);
                Assert.Equal(new object[] { sHost + "\\daemon", "" }, dComp[(int)dRow["daemon.txt"][0]]);
                // An empty cached name falls back to the account, which is also logged as an
                // unknown owner.
                Assert.Equal(sHost + "\\bin", dRow["bin.txt"][3]);
                Assert.Contains("unknown owner: " + sHost + "\\bin", System.IO.File.ReadAllText(Log.sLogFile));
            }
        }

        [Fact]
        public void ScanKeepsFilesByAttributeGroupDateRecursionAndType()
        {
            using (TestFolder tf = new TestFolder())
            {
                tf.WriteConfig("configFileLanguage;lang-eng.conf");
                // The one group holds "^~\\$" and "\\.doc$"; "~$lock.doc" is hidden and
                // "~$lock.txt" is not, so a file must match every pattern of a group to be hidden.
                tf.Write("hidden-files.conf", "^~\\$;\\.doc$");
                string sDocs = Path.Combine(tf.sDir, "docs");
                foreach (string sName in new[] { "new.txt", ".hidden.txt", "~$lock.doc", "~$lock.txt", "sub/deep.txt" })
                    tf.Write(Path.Combine("docs", sName), "text");
                // "old.txt" dates from 2020, outside a one-week window.
                System.IO.File.SetLastWriteTime(tf.Write("docs/old.txt", "text"), new DateTime(2020, 1, 1));
                Assert.True(TestFolder.Init());

                DataTable dtRows;
                Dictionary<int, object[]> dComp;
                // The context's third column keeps only files changed in the last 7 days.
                string[] lsWeek = new[] { "Docs", "docs.conf", "0-0-7 0:0:0" };
                // Not recursive, within one week: "old.txt", the dot file, "~$lock.doc" and
                // "sub/deep.txt" are all left out.
                Assert.Equal(new[] { "new.txt", "~$lock.txt" }, Scan(lsWeek, new[] { "file", sDocs, "*" }, out dtRows, out dComp));
                // RECURSIVE adds "deep.txt", and the entry's own date, 2019, replaces the week,
                // which brings back "old.txt".
                Assert.Equal(new[] { "deep.txt", "new.txt", "old.txt", "~$lock.txt" },
                    Scan(lsWeek, new[] { "file", sDocs, "*", "RECURSIVE", "2019-01-01 00:00:00Z" }, out dtRows, out dComp));
                // A "dir" entry lists directories only, here "sub".
                Assert.Equal(new[] { "sub" }, Scan(lsWeek, new[] { "dir", sDocs, "*" }, out dtRows, out dComp));
            }
        }

        [Fact]
        public void ScanStopsAtTheMaximumNumberOfEntries()
        {
            using (TestFolder tf = new TestFolder())
            {
                // At most 2 entries, and hidden files are shown, so ".a" counts among three
                // candidates.
                tf.WriteConfig("configFileLanguage;lang-eng.conf", "nbMaxEntries;2", "showHiddenFiles;1");
                foreach (string sName in new[] { ".a", "b", "c" })
                    tf.Write(Path.Combine("docs", sName), "text");
                Assert.True(TestFolder.Init());

                Program.dUnknownOwner = new Dictionary<string, string>();
                FileRes eRes = new FileRes(new[] { "Docs", "docs.conf" });
                // Reaching the limit makes AddDirectory return false, while the rows found so far
                // are kept.
                Assert.False(eRes.AddDirectory(new[] { "file", Path.Combine(tf.sDir, "docs"), "*" }));
                Dictionary<int, object[]> dComp;
                Assert.Equal(2, eRes.GetDatas(out dComp).Rows.Count);
                Assert.Contains("the maximum number of results has been reached", System.IO.File.ReadAllText(Log.sLogFile));
            }
        }

        [Fact]
        public void DirectoryAnswersAreKeptSavedAndMergedBack()
        {
            using (TestFolder tf = new TestFolder())
            {
                tf.WriteConfig("configFileLanguage;lang-eng.conf");
                Assert.True(TestFolder.Init());

                string[] lsProp;
                // An account not yet cached is looked up through DirectoryEntry, giving the full
                // name and the description.
                Assert.True(Program.adCache.GetProperties(sHost + "\\daemon", out lsProp));
                Assert.Equal(new[] { "daemon", "" }, lsProp);
                // An unknown account raises COMException from the lookup instead of returning
                // false.
                Assert.Throws<COMException>(() => Program.adCache.GetProperties(sHost + "\\no-such-account", out lsProp));

                Program.adCache.CacheSave();
                // Each cached account is saved as "account;name;description".
                Assert.Contains(sHost + "\\daemon;daemon;", System.IO.File.ReadAllLines("activeDirectory.cache"));

                System.IO.File.AppendAllText("activeDirectory.cache", sHost + "\\gone;Gone Name;Left\n");
                // A new AD reads the saved file, so "gone", which has no account on this machine,
                // is answered from the cache alone.
                Assert.True(new AD().GetProperties(sHost + "\\gone", out lsProp));
                Assert.Equal(new[] { "Gone Name", "Left" }, lsProp);
            }
        }

        [Fact]
        public void CacheCopiesAgainOnlyWhenTheOriginalChanges()
        {
            using (TestFolder tf = new TestFolder())
            {
                tf.WriteConfig("configFileLanguage;lang-eng.conf", "cacheDirectory;" + Path.Combine(tf.sDir, "cache"));
                Assert.True(TestFolder.Init());
                string sOriginal = tf.Write("docs/doc.txt", "one");

                // GetFile copies the original into the cache directory and returns the copy's
                // path; WriteAllLines ends the line with "\n" on Unix.
                string sCached = Program.cFilesCache.GetFile(sOriginal);
                Assert.Equal("one\n", System.IO.File.ReadAllText(sCached));

                System.IO.File.WriteAllText(sCached, "two\n");
                // The original has not changed, so the edited copy is kept.
                Program.cFilesCache.GetFile(sOriginal);
                Assert.Equal("two\n", System.IO.File.ReadAllText(sCached));

                System.IO.File.WriteAllText(sOriginal, "six\n");
                System.IO.File.SetLastWriteTime(sOriginal, DateTime.Now.AddHours(1));
                // A newer write time makes it copy again.
                Program.cFilesCache.GetFile(sOriginal);
                Assert.Equal("six\n", System.IO.File.ReadAllText(sCached));

                System.IO.File.WriteAllText(sOriginal, "longer\n");
                System.IO.File.SetLastWriteTime(sOriginal, new DateTime(2020, 1, 1));
                // An older write time, but 7 bytes instead of 4, still makes it copy again.
                Program.cFilesCache.GetFile(sOriginal);
                Assert.Equal("longer\n", System.IO.File.ReadAllText(sCached));
            }
        }

        [Fact]
        public void EmptyCacheRemovesOnlyFilesOlderThanThePeriod()
        {
            using (TestFolder tf = new TestFolder())
            {
                // Cached files are kept for 2 days; "old.txt" is set 3 days back and "fresh.txt"
                // keeps the current time.
                tf.WriteConfig("configFileLanguage;lang-eng.conf", "cacheDirectory;" + Path.Combine(tf.sDir, "cache"), "cacheTimeToKeepFiles;0-0-2 0:0:0");
                Assert.True(TestFolder.Init());
                string sFresh = tf.Write("cache/fresh.txt", "text");
                string sOld = tf.Write("cache/old.txt", "text");
                System.IO.File.SetLastWriteTime(sOld, DateTime.Now.AddDays(-3));

                Assert.True(Program.cFilesCache.EmptyCache());
                Assert.False(System.IO.File.Exists(sOld));
                Assert.True(System.IO.File.Exists(sFresh));
            }
        }
    }
}
