/*
 * Drives the main window, Form1, through controls found by name. It covers choosing a context and
 * refreshing it, searching with Enter and "search again", and opening a document when the copy to
 * the cache fails. Each test writes a configuration into a temporary folder, runs Program.Init
 * through TestFolder, then shows the form and checks the grid, the window title or the log.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DocUpdate.Tests
{
    public class Form1Tests
    {
        /// <summary>Files of "docs", each changed a minute before the one before it.</summary>
        private static void WriteFiles(TestFolder tf, params string[] lsNames)
        {
            // The index gives the age in minutes, so the first name is the newest; for "b.txt",
            // "c.txt", "a.txt" the times are now, now minus one minute and now minus two.
            for (int idx = 0; idx < lsNames.Length; idx++)
                System.IO.File.SetLastWriteTime(tf.Write("docs/" + lsNames[idx], "text"), DateTime.Now.AddMinutes(-idx));
        }

        private static string[] FileColumn(DataGridView dgvResult)
        {
            // Column 1 of the grid holds the file name.
            return dgvResult.Rows.Cast<DataGridViewRow>().Select(dgvrRow => (string)dgvrRow.Cells[1].Value).ToArray();
        }

        [Fact]
        public void ChoosingAContextListsItsFilesNewestFirstAndRefreshFindsNewOnes()
        {
            using (TestFolder tf = new TestFolder())
            {
                tf.WriteConfig("configFileLanguage;lang-eng.conf");
                // "Empty" comes first and points to an empty context file, so the window opens
                // with no document; "Docs" uses the contexts/docs.conf that WriteConfig wrote.
                tf.Write("contexts.conf", "Empty;empty.conf", "Docs;docs.conf");
                tf.Write("contexts/empty.conf");
                WriteFiles(tf, "b.txt", "c.txt", "a.txt");
                Assert.True(TestFolder.Init());

                using (Form1 fMain = new Form1())
                {
                    fMain.Show();
                    DataGridView dgvResult = (DataGridView)fMain.Controls["dgvResult"];
                    // The title reads "DocUpdate - context - count", with "document" singular for
                    // 0.
                    Assert.Equal("DocUpdate - Empty - 0 document", fMain.Text);

                    ((ComboBox)fMain.Controls["cbbCategories"]).SelectedIndex = 1;
                    // Rows come newest first, not in alphabetical order.
                    Assert.Equal(new[] { "b.txt", "c.txt", "a.txt" }, FileColumn(dgvResult));
                    Assert.Equal("DocUpdate - Docs - 3 documents", fMain.Text);

                    // "new.txt" is written with the current time, so after the refresh it sorts
                    // ahead of the older files.
                    WriteFiles(tf, "new.txt");
                    ((Button)fMain.Controls["bttRefresh"]).PerformClick();
                    Assert.Equal(new[] { "new.txt", "b.txt", "c.txt", "a.txt" }, FileColumn(dgvResult));
                    Assert.Equal("DocUpdate - Docs - 4 documents", fMain.Text);
                }
            }
        }

        [Fact]
        public void EnterThenSearchAgainWalksThroughTheRowsWhoseNameHoldsTheText()
        {
            using (TestFolder tf = new TestFolder())
            {
                tf.WriteConfig("configFileLanguage;lang-eng.conf");
                // The grid rows run 0 to 4 from newest to oldest: report-3, notes, Report-1,
                // report-0, last.
                WriteFiles(tf, "report-3.txt", "notes.txt", "Report-1.txt", "report-0.txt", "last.txt");
                Assert.True(TestFolder.Init());

                using (Form1 fMain = new Form1())
                {
                    fMain.Show();
                    DataGridView dgvResult = (DataGridView)fMain.Controls["dgvResult"];
                    TextBox tbxSearch = (TextBox)fMain.Controls["tbxSearch"];
                    Button bttSearchAgain = (Button)fMain.Controls["bttSearchAgain"];

                    tbxSearch.Text = "REPORT";
                    // OnKeyUp is protected, so Enter is raised through reflection.
                    typeof(Control).GetMethod("OnKeyUp", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(tbxSearch, new object[] { new KeyEventArgs(Keys.Enter) });
                    // The first row whose name holds the text is row 0, "report-3.txt".
                    Assert.Equal(0, dgvResult.SelectedCells.Cast<DataGridViewCell>().Single().RowIndex);
                    bttSearchAgain.PerformClick();
                    bttSearchAgain.PerformClick();
                    DataGridViewCell dgvcFound = dgvResult.SelectedCells.Cast<DataGridViewCell>().Single();
                    // The match ignores case, so rows 0, 2 ("Report-1") and 3 all match; two more
                    // clicks land on row 3, with the name cell in column 1 selected.
                    Assert.Equal(new[] { 3, 1 }, new[] { dgvcFound.RowIndex, dgvcFound.ColumnIndex });
                }
            }
        }

        [Fact]
        public void OpenWhoseCopyToTheCacheFailsLeavesTheControlsEnabled()
        {
            using (TestFolder tf = new TestFolder())
            {
                // The cache directory is given as the path of an ordinary file, so no folder can
                // be made there; "0" reads as false, so opening goes through the cache.
                tf.WriteConfig("configFileLanguage;lang-eng.conf", "cacheDefaultOpenDirectly;0", "cacheDirectory;" + tf.Write("cache-is-a-file"));
                WriteFiles(tf, "a.txt");
                Assert.True(TestFolder.Init());

                using (Form1 fMain = new Form1())
                {
                    fMain.Show();
                    ((Button)fMain.Controls["bttOpenDoc"]).PerformClick();
                    // The failure is expected in the log, not as an exception.
                    Assert.Contains("already exists", System.IO.File.ReadAllText(Log.sLogFile));
                    Assert.True(fMain.Controls["bttRefresh"].Enabled);
                    Assert.True(fMain.Controls["dgvResult"].Enabled);
                }
            }
        }
    }
}
