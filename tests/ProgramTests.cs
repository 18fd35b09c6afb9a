/*
 * Tests Program's startup and configuration. It checks Init with a context index as its argument,
 * ReloadConfig's handling of context paths, hidden-file groups and owner names, ReloadConfig's
 * failures, and the two date forms that GetDate accepts.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace DocUpdate.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartOpensTheWindowOnTheContextGivenAsArgument()
        {
            using (TestFolder tf = new TestFolder())
            {
                tf.WriteConfig("configFileLanguage;lang-eng.conf");
                tf.Write("contexts.conf", "Docs;docs.conf", "Other;docs.conf");

                // The argument "1" selects the second context, "Other".
                Assert.True(TestFolder.Init("1"));
                using (Form1 fMain = new Form1())
                {
                    // The title is already set before the form is shown.
                    Assert.Equal("DocUpdate - Other - 0 document", fMain.Text);
                    Assert.Equal("Refresh", fMain.Controls["bttRefresh"].Text);
                }
                Assert.Contains("Initialization, end: OK", System.IO.File.ReadAllText(Log.sLogFile));
            }
            // Init("1") leaves this static index at 1, so it is put back to 0 for the tests that
            // follow.
            Form1.nDefaultContextListIdx = 0;
        }

        [Fact]
        public void ReloadConfigPrefixesContextsAndLoadsHiddenGroupsAndOwners()
        {
            using (TestFolder tf = new TestFolder())
            {
                Environment.SetEnvironmentVariable("DOCUPDATE_TEST", "var");
                Environment.SetEnvironmentVariable("DOCUPDATE_DRIVE", "D:\\ctx");
                // Names between % signs are replaced with environment variables, both in settings
                // and in context paths.
                tf.WriteConfig("configFileLanguage;lang-eng.conf", "contextsDirectory;ctx-%DOCUPDATE_TEST%\\");
                tf.Write("contexts.conf", "Relative;%DOCUPDATE_TEST%.conf;0-0-1 0:0:0", "Drive;C:\\a.conf", "Unc;\\\\host\\a.conf", "Variable;%DOCUPDATE_DRIVE%\\a.conf");
                tf.Write("hidden-files.conf", "^~;\\.TMP$", "\\.bak$");
                tf.Write("owners.conf", "HOST\\user;User Name");

                Assert.True(TestFolder.Init());

                // A relative context file gets the contexts directory put in front,
                // "ctx-var\\var.conf", and the date in the third column is kept.
                Assert.Equal(new[] { "Relative", "ctx-var\\var.conf", "0-0-1 0:0:0" }, Form1.lsCategory[0]);
                // Drive paths, UNC paths and a variable that expands to a drive path are kept as
                // they are.
                Assert.Equal("C:\\a.conf", Form1.lsCategory[1][1]);
                Assert.Equal("\\\\host\\a.conf", Form1.lsCategory[2][1]);
                Assert.Equal("D:\\ctx\\a.conf", Form1.lsCategory[3][1]);

                // Each line of hidden-files.conf is one group, and its patterns are split at ";",
                // so the first group holds two patterns.
                Assert.Equal(2, FileRes.lreHidden.Count);
                Assert.Equal(2, FileRes.lreHidden[0].Count);
                // Patterns ignore case, so "\\.TMP$" matches "file.tmp".
                Assert.Matches(FileRes.lreHidden[0][1], "file.tmp");
                Assert.Equal(RegexOptions.IgnoreCase | RegexOptions.ECMAScript, FileRes.lreHidden[1][0].Options);

                Assert.Equal("User Name", FileRes.dOwner["HOST\\user"]);
            }
        }

        [Fact]
        public void ReloadConfigFailsWithoutLanguageFileOrContext()
        {
            using (TestFolder tf = new TestFolder())
            {
                List<Log> lLogs = new List<Log>();
                // ReloadConfig is called here without Init, so it is given a fresh list.
                Program.lsSpec = new List<string[]>();

                tf.WriteConfig("configFileLanguage;missing.conf");
                // A language file that does not exist makes the reload fail.
                Assert.False(Program.ReloadConfig(lLogs));

                // Empty settings name no language file at all.
                tf.WriteConfig();
                Assert.False(Program.ReloadConfig(lLogs));

                tf.WriteConfig("configFileLanguage;lang-eng.conf");
                // A line without a separator gives no context, and the reload fails with the
                // logged error.
                tf.Write("contexts.conf", "no context on this line");
                Assert.False(Program.ReloadConfig(lLogs));
                Assert.EndsWith("end: ERROR: The contexts file holds no context.\n", System.IO.File.ReadAllText(Log.sLogFile));
            }
        }

        [Fact]
        public void GetDateSubtractsAPeriodOrParsesAUniversalDate()
        {
            DateTime dtDate;
            // The "y-M-d h:m:s" form is a period taken back from now: here 1 year, 2 months, 3
            // days, 4 hours, 5 minutes and 6 seconds.
            Assert.True(Program.GetDate("1-2-3 4:5:6", out dtDate));
            DateTime dtExpected = DateTime.Now.AddYears(-1).AddMonths(-2).AddDays(-3).AddHours(-4).AddMinutes(-5).AddSeconds(-6);
            // Up to 5 seconds may pass between the call and the expected value.
            Assert.InRange((dtExpected - dtDate).TotalSeconds, 0, 5);

            // A date ending in Z is universal time, so it is compared after converting back to
            // UTC.
            Assert.True(Program.GetDate("2012-01-20 10:30:00Z", out dtDate));
            Assert.Equal(new DateTime(2012, 1, 20, 10, 30, 0), dtDate.ToUniversalTime());
        }

        [Theory]
        [InlineData("2")]
        [InlineData("0-2 0:0:0")]
        [InlineData("0-0-2 0:0")]
        [InlineData("0-x-2 0:0:0")]
        [InlineData("0-0-2 0:0:x")]
        [InlineData("9999-0-0 0:0:0")]
        [InlineData("2012-13-20 10:30:00Z")]
        public void GetDateRejectsOtherForms(string sDate)
        {
            DateTime dtDate;
            // The rejected forms are a bare number, a date with too few parts, non-numeric fields,
            // 9999 years, which reaches before the earliest DateTime, and month 13.
            Assert.False(Program.GetDate(sDate, out dtDate));
        }
    }
}
