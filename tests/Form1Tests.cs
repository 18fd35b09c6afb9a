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
            for (int idx = 0; idx < lsNames.Length; idx++)
                System.IO.File.SetLastWriteTime(tf.Write("docs/" + lsNames[idx], "text"), DateTime.Now.AddMinutes(-idx));
        }

        private static string[] FileColumn(DataGridView dgvResult)
        {
            return dgvResult.Rows.Cast<DataGridViewRow>().Select(dgvrRow => (string)dgvrRow.Cells[1].Value).ToArray();
        }

        [Fact]
        public void ChoosingAContextListsItsFilesNewestFirstAndRefreshFindsNewOnes()
        {
            using (TestFolder tf = new TestFolder())
            {
                tf.WriteConfig("configFileLanguage;lang-eng.conf");
                tf.Write("contexts.conf", "Empty;empty.conf", "Docs;docs.conf");
                tf.Write("contexts/empty.conf");
                WriteFiles(tf, "b.txt", "c.txt", "a.txt");
                Assert.True(TestFolder.Init());

                using (Form1 fMain = new Form1())
                {
                    fMain.Show();
                    DataGridView dgvResult = (DataGridView)fMain.Controls["dgvResult"];
                    Assert.Equal("DocUpdate - Empty - 0 document", fMain.Text);

                    ((ComboBox)fMain.Controls["cbbCategories"]).SelectedIndex = 1;
                    Assert.Equal(new[] { "b.txt", "c.txt", "a.txt" }, FileColumn(dgvResult));
                    Assert.Equal("DocUpdate - Docs - 3 documents", fMain.Text);

                    WriteFiles(tf, "new.txt");
                    ((Button)fMain.Controls["bttRefresh"]).PerformClick();
                    Assert.Equal(new[] { "new.txt", "b.txt", "c.txt", "a.txt" }, FileColumn(dgvResult));
                    Assert.Equal("DocUpdate - Docs - 4 documents", fMain.Text);
                }
            }
        }

        [Fact]
        public void SearchAgainSelectsTheNextRowWhoseNameHoldsTheText()
        {
            using (TestFolder tf = new TestFolder())
            {
                tf.WriteConfig("configFileLanguage;lang-eng.conf");
                WriteFiles(tf, "report-3.txt", "notes.txt", "Report-1.txt", "report-0.txt");
                Assert.True(TestFolder.Init());

                using (Form1 fMain = new Form1())
                {
                    fMain.Show();
                    DataGridView dgvResult = (DataGridView)fMain.Controls["dgvResult"];
                    dgvResult.CurrentCell = dgvResult[1, 0];

                    fMain.Controls["tbxSearch"].Text = "REPORT";
                    ((Button)fMain.Controls["bttSearchAgain"]).PerformClick();
                    // Mono keeps the row selected before as well, so only the found cells are checked
                    Assert.Equal(new[] { false, true, false }, new[] { 1, 2, 3 }.Select(idx => dgvResult[1, idx].Selected));
                }
            }
        }
    }
}
