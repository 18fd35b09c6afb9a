/*
 * Main window that lists the documents of a chosen category and opens them. Choosing a category
 * reads its configuration file into folder specs and substitutes Program.lsSpec tokens;
 * RefreshFilesScan then feeds each spec to a FileRes and binds its table to the grid, sorted
 * newest first with the key column hidden. Double-clicks and the open button go through
 * ActOnResult, which acts by column: information box, document selection, or opening through the
 * file cache. Each handler disables the controls and restores focus afterwards through
 * ButtonsDisable and ButtonsEnable, and reports through a Log whose TrackEnd gives the outcome.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DocUpdate
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Folder specs of the selected category, read from its configuration file with tokens
        /// already substituted in the root path; FileRes.AddDirectory gives the meaning of each
        /// field.
        /// </summary>
        private List<string[]> lsDirToScan = new List<string[]>();
        /// <summary>
        /// Row complements from the last successful scan, indexed by the hidden key column value,
        /// not by grid row position, since the grid is re-sorted.
        /// </summary>
        private Dictionary<int, object[]> dComp;
        /// <summary>
        /// Control focused when ButtonsDisable ran, refocused by ButtonsEnable.
        /// </summary>
        private Control cLastFocused = null;
        /// <summary>
        /// Set on first activation; until then RefreshFilesScan skips column resizing.
        /// </summary>
        private bool bShown = false;

        /// <summary>
        /// Must be set before the form is built; entry [0] is the display name and title text, [1]
        /// the configuration file path, and [2] an optional minimum date read by FileRes.
        /// </summary>
        public static List<string[]> lsCategory;
        /// <summary>
        /// Category selected at startup; an index outside the list leaves nothing selected, so no
        /// scan runs.
        /// </summary>
        public static int nDefaultContextListIdx = 0;

        /// <summary>
        /// When true, the open-directly checkbox returns to bCacheDefaultChecked after each
        /// existing file is opened.
        /// </summary>
        public static bool bCacheAlwaysRestoreDefault = false;
        public static bool bCacheDefaultChecked = false;

        #region constructor/destructor

        /// <summary>
        /// Setting the default category in ReloadCategories raises SelectedIndexChanged, so the
        /// first scan runs inside this constructor, before the window is shown.
        /// </summary>
        public Form1()
        {
            InitializeComponent();

            bttRefresh.Text = Config.GetLocaleString("formBttRefresh");
            bttOpenDoc.Text = Config.GetLocaleString("formBttOpenDoc");
            lblSearch.Text = Config.GetLocaleString("formSearchLabel");
            lblContext.Text = Config.GetLocaleString("formContextLabel");
            bttSearchAgain.Text = Config.GetLocaleString("formBttSearchAgain");
            chbDontCacheNextFile.Text = Config.GetLocaleString("formChbOpenDirectly");
            this.Text = Config.GetLocaleString("formLabel");

            chbDontCacheNextFile.Checked = bCacheDefaultChecked;

            ReloadCategories();

            // Used to avoid multiple Windows title to be displayed, and have the value attached to the configuration variable
            //
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region appliation refresh

        /// <summary>
        /// Rebuilds the items from lsCategory in order, so an item index equals an lsCategory
        /// index, which the event handlers rely on.
        /// </summary>
        private void ReloadCategories()
        {
            // Refresh category list
            //
            cbbCategories.Items.Clear();
            foreach (string[] sCategory in lsCategory)
                cbbCategories.Items.Add(sCategory[0]);

            if (nDefaultContextListIdx > -1 && nDefaultContextListIdx < cbbCategories.Items.Count)
                cbbCategories.SelectedIndex = nDefaultContextListIdx;
        }

        /// <summary>
        /// Scans every folder spec of the context into a new FileRes and binds the result to the
        /// grid. Returns false when TrackEnd reports failure, leaving the grid as the failure path
        /// set it.
        /// </summary>
        private bool RefreshFilesScan(string[] lsContext)
        {
            FileRes eRes = null;
            // Starts as three null slots so the error message below can be built even if failure
            // comes before the first folder; null slots concatenate as empty text.
            string[] lsDirectory = new string[3];
            // Unknown owners are remembered only for this scan; FileRes reads and fills this
            // dictionary, and the finally below drops it.
            Program.dUnknownOwner = new Dictionary<string, string>();
            bool bUnexpectedReturn = false;
            bool bRes;

            Log l = new Log("RefreshFilesScan", Config.GetLocaleString("contextLoadFailed"));
            try
            {
                try
                {
                    // Reload files
                    //
                    eRes = new FileRes(lsContext);

                    try
                    {
                        foreach (string[] sDirectory in lsDirToScan)
                        {
                            lsDirectory = sDirectory;
                            try
                            {
                                // AddDirectory returns false both when the cap is hit and after a
                                // logged failure; either way the remaining folders are skipped and
                                // the cap alert below is shown.
                                if (bUnexpectedReturn = !eRes.AddDirectory(sDirectory))
                                    // If the file list is full, inform the user and return
                                    //
                                    break;
                            }
                            catch (UnauthorizedAccessException e)
                            {
                                // An inaccessible folder is reported and the scan goes on with the
                                // next one.
                                string s = Config.GetLocaleString("directoryScanException", new string[] { lsDirectory[1] + "\\" + lsDirectory[2], e.Message });
                                l.TrackMessage(s);
                            }
                        }
                    }
                    finally
                    {
                        // The owner cache is saved even when a folder throws, keeping the lookups
                        // done so far.
                        Program.adCache.CacheSave();
                    }

                    l.CheckCall(true);
                }
                catch (Exception e)
                {
                    // Any other failure clears the grid, shows zero results and names the last
                    // folder attempted.
                    dgvResult.DataSource = null;
                    TitleComment(lsContext, 0);

                    string s = Config.GetLocaleString("directoryScanException", new string[] { lsDirectory[1] + "\\" + lsDirectory[2], e.Message });
                    l.ExceptionManaged(s);
                    MessageBox.Show(s, Log.sMsgBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            finally
            {
                bRes = l.TrackEnd();
                Program.dUnknownOwner = null;
            }
            // Binding only happens when the Log reports success; a failed scan leaves the cleared
            // grid.
            if (!bRes)
                return false;

            dgvResult.DataSource = eRes.GetDatas(out dComp);
            // Column 2 is the last-update time, so the newest entries come first; column 0, the
            // key, is hidden but still read by ActOnResult.
            dgvResult.Sort(this.dgvResult.Columns[2], ListSortDirection.Descending);
            this.dgvResult.Columns[0].Visible = false;
            if (bShown)
                ColumnsResize();

            // The count comes from grid rows, which match the table rows since the grid allows no
            // added rows.
            TitleComment(lsContext, dgvResult.Rows.Count);

            if (bUnexpectedReturn)
            {
                MessageBox.Show(Config.GetLocaleString("alertMaxNbResultsReached"), Config.GetLocaleString("contextLoadFailed"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return true;
        }
        #endregion

        #region event processing

        /// <summary>
        /// Runs when a category is picked: reads its configuration file into lsDirToScan,
        /// substitutes tokens, then scans. Returns at once while the combo box is disabled, which
        /// ButtonsDisable does during any running operation.
        /// </summary>
        private void cbbCategories_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!cbbCategories.Enabled)
                return;

            string sName = "<undefined>";
            string[] lsContext = null;
            Log l = new Log("cbbCategories_SelectedIndexChanged", Config.GetLocaleString("configLoadFailed"));
            try
            {
                lsContext = lsCategory[cbbCategories.SelectedIndex];
                // Passing -1 puts the searching label in the title while the scan runs.
                TitleComment(lsContext, -1);

                ButtonsDisable();
                sName = lsContext[1];

                // Read config file
                //
                lsDirToScan = Config.ReadConfig(lsContext[1], 3, ';');
                // Each Program.lsSpec pair replaces token [0] with value [1] in every folder root.
                // Example: the pair ("%ROOT%", "D:\Docs") turns "%ROOT%\Reports" into
                // "D:\Docs\Reports".
                foreach (string[] lsField in Program.lsSpec)
                    // For each specific token
                    //
                    for (int i = 0; i < lsDirToScan.Count; i++)
                        // For every directory to scan
                        //
                        lsDirToScan[i][1] = lsDirToScan[i][1].Replace(lsField[0], lsField[1]);

                // Returning from inside the try still runs the finally, which re-enables the
                // controls.
                if (l.CheckCall(RefreshFilesScan(lsContext)) == false)
                    return;
            }
            catch (System.IO.IOException)
            {
                // An I/O error while reading the configuration file is reported by file name and
                // the title shows zero results; lsDirToScan keeps what it held before, since the
                // assignment never happened.
                l.ExceptionManaged(Config.GetLocaleString("configCategoryFileNotFound", new string[] { System.IO.Path.GetFileName(sName) }));

                if (lsContext != null)
                {
                    // Set context to 0 results
                    //
                    TitleComment(lsContext, 0);
                }
            }
            catch (Exception ce)
            {
                l.ExceptionUnhandled(ce);
            }
            finally
            {
                l.TrackEnd();
                ButtonsEnable();
            }
        }

        /// <summary>
        /// Rescans the current category without rereading its configuration file, so lsDirToScan
        /// from the last selection is reused.
        /// </summary>
        private void bttRefresh_Click(object sender, EventArgs e)
        {
            if (!bttRefresh.Enabled)
                return;

            Log l = new Log("bttRefresh_Click", Config.GetLocaleString("configLoadFailed"));
            try
            {
                ButtonsDisable();
                string[] lsContext = lsCategory[cbbCategories.SelectedIndex];
                if (l.CheckCall(RefreshFilesScan(lsContext)) == false)
                    return;
            }
            catch (Exception ce)
            {
                l.ExceptionUnhandled(ce);
            }
            finally
            {
                l.TrackEnd();
                ButtonsEnable();
            }
        }

        /// <summary>
        /// Header double-clicks arrive with row index -1, which ActOnResult ignores; the open
        /// button's Enabled state serves as the busy flag here.
        /// </summary>
        private void dgvResult_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (!bttOpenDoc.Enabled)
                return;

            int nRowIdx = e.RowIndex;
            int nColumnIdx = e.ColumnIndex;

            ActOnResult(nRowIdx, nColumnIdx);
        }

        /// <summary>
        /// Uses the first selected cell; with no selection both indices stay -1 and nothing
        /// happens.
        /// </summary>
        private void bttOpenDoc_Click(object sender, EventArgs e)
        {
            if (!bttOpenDoc.Enabled)
                return;

            int nRowIdx = -1;
            int nColumnIdx = -1;

            if (dgvResult.SelectedCells.Count > 0)
            {
                nRowIdx = dgvResult.SelectedCells[0].RowIndex;
                nColumnIdx = dgvResult.SelectedCells[0].ColumnIndex;
            }

            ActOnResult(nRowIdx, nColumnIdx);
        }

        // Returns if the user may continue to use the application (true) or not (false)
        private bool ActOnResult(int nRowIdx, int nColumnIdx)
        {
            if (nRowIdx == -1 || nColumnIdx == -1)
                return false;

            bool bRes;

            Log l = new Log("ActOnResult", Config.GetLocaleString("unknownError"));
            try
            {
                // Values are read from the grid row, but the complement comes from dComp through
                // the key in hidden column 0, since grid rows may be re-sorted.
                int nKey = (int)dgvResult[0, nRowIdx].Value;
                string sFile = (string)dgvResult[1, nRowIdx].Value;
                DateTime dtTime = (DateTime)dgvResult[2, nRowIdx].Value;
                string sOwner = (string)dgvResult[3, nRowIdx].Value;
                string sDirectory = (string)dgvResult[4, nRowIdx].Value;

                switch (nColumnIdx)
                {
                    // The date and owner columns show an information box; NT account and
                    // description lines are appended only when the scan stored non-empty values
                    // for this row.
                    case 2:
                    case 3:
                        string[] lsInfosField = new string[] { sFile, dtTime.ToLongDateString(), dtTime.ToLongTimeString(), sDirectory, sOwner };
                        string sInfos = Config.GetLocaleString("resultsInfoCommon", lsInfosField);
                        if (dComp[nKey][(int)FileRes.eComp.NtAccount] != null)
                        {
                            string sNtAccount = (string)dComp[nKey][(int)FileRes.eComp.NtAccount];
                            if (sNtAccount.Length > 0)
                            {
                                string[] lsNtAccountField = new string[] { sNtAccount };
                                sInfos += Config.GetLocaleString("resultsInfoNTAccount", lsNtAccountField);
                            }
                        }
                        if (dComp[nKey][(int)FileRes.eComp.UserDescription] != null)
                        {
                            string sDescription = (string)dComp[nKey][(int)FileRes.eComp.UserDescription];
                            if (sDescription.Length > 0)
                            {
                                string[] lsDescriptionField = new string[] { sDescription };
                                sInfos += Config.GetLocaleString("resultsInfoDescription", lsDescriptionField);
                            }
                        }
                        MessageBox.Show(sInfos, System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);

                        l.CheckCall(true);
                        break;
                    // The folder column passes the full path to Program.DocumentSelect instead of
                    // opening the file.
                    case 4:
                        if (!l.CheckCall(Program.DocumentSelect(FileOpener(sDirectory, sFile))))
                            return false;
                        break;
                    // Other columns, file name included, open the document; the cache copy is used
                    // only for existing files while the checkbox is unchecked, and the controls
                    // stay disabled while it is fetched.
                    default:
                        string sFilename = FileOpener(sDirectory, sFile);

                        if (System.IO.File.Exists(sFilename))
                        {
                            // Open document (local or cache, depending on user configuration)
                            //
                            if (!chbDontCacheNextFile.Checked)
                            {
                                ButtonsDisable();
                                try
                                {
                                    sFilename = Program.cFilesCache.GetFile(sFilename);
                                }
                                finally
                                {
                                    ButtonsEnable();
                                }
                            }

                            if (bCacheAlwaysRestoreDefault)
                                chbDontCacheNextFile.Checked = bCacheDefaultChecked;
                        }

                        // A missing file is still passed, under its original path, to
                        // DocumentOpen.
                        if (!l.CheckCall(Program.DocumentOpen(sFilename)))
                            return false;
                        break;
                }
            }
            catch (Exception e)
            {
                l.ExceptionUnhandled(e);
            }
            finally
            {
                bRes = l.TrackEnd();
            }
            return bRes;
        }

        /// <summary>
        /// KeyValue 13 is Enter; a search started this way always begins at the top row.
        /// </summary>
        private void tbxSearch_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyValue == 13)
            {
                if (!bttSearchAgain.Enabled)
                    return;
                SearchText(0);
            }
        }

        private void bttSearchAgain_Click(object sender, EventArgs e)
        {
            if (!bttSearchAgain.Enabled)
                return;

            if (dgvResult.SelectedCells.Count == 0)
                return;

            // Continues after the selected cell; past the last row a warning is shown and the
            // search wraps to row 0.
            int nFirstRow = dgvResult.SelectedCells[0].RowIndex + 1;
            if (nFirstRow >= dgvResult.RowCount)
            {
                if (MessageBox.Show(Config.GetLocaleString("searchEndListReached"), System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning) == DialogResult.Cancel)
                    return;
                nFirstRow = 0;
            }
            SearchText(nFirstRow);
        }

        /// <summary>
        /// Finds the first row at or after nFirstRow whose file name contains the text, ignoring
        /// case, and selects its file cell; for example "rep" matches "Q3_Report.xls". It does not
        /// wrap, so reaching the end reports not found.
        /// </summary>
        private bool SearchText(int nFirstRow)
        {
            string sToFind = tbxSearch.Text.ToLower();
            if (sToFind.Length == 0)
            {
                MessageBox.Show(Config.GetLocaleString("searchEmptyField"), System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Return corresponds to Cancel
                //
                return true;
            }

            bool bRet;

            Log l = new Log("SearchText", Config.GetLocaleString("searchNotFound"));
            try
            {
                bool bNotFound = true;
                for (int i = nFirstRow; i < dgvResult.RowCount; i++)
                {
                    string sStored = (string)dgvResult[1, i].Value;

                    if (sStored.ToLower().Contains(sToFind))
                    {
                        bNotFound = false;
                        dgvResult.ClearSelection();
                        dgvResult[1, i].Selected = true;
                        break;
                    }
                }
                if (bNotFound)
                {
                    MessageBox.Show(Config.GetLocaleString("searchNotFound", new string[] { tbxSearch.Text }), System.Windows.Forms.Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);

                    tbxSearch.Focus();
                    tbxSearch.SelectAll();

                    // Return corresponds to Cancel
                    //
                    return true;
                }
                // Focus moves to the search-again button, whose click continues from the newly
                // selected cell.
                bttSearchAgain.Focus();

                l.CheckCall(true);
            }
            catch (Exception e)
            {
                l.ExceptionUnhandled(e);
            }
            finally
            {
                bRet = l.TrackEnd();
            }
            return bRet;
        }
        #endregion

        #region class methods

        /// <summary>
        /// A count of -1 shows the searching label; otherwise the count is shown with an "s" suffix
        /// only above 1, so 0 and 1 get none and 2 gets "s".
        /// </summary>
        private void TitleComment(string[] lsContext, int nNbElements)
        {
            // Modify title
            //
            string[] lsTitle = new string[] { lsContext[0], string.Empty };

            if (nNbElements > -1)
            {
                // Files are scanned
                //
                string[] lsResults = new string[2] { nNbElements.ToString(), string.Empty };
                if (nNbElements > 1)
                    lsResults[1] = "s";

                lsTitle[1] = Config.GetLocaleString("formTitleResults", lsResults);
            }
            else
                lsTitle[1] = Config.GetLocaleString("formTitleSearching");

            string sTitle = Config.GetLocaleString("formLabel", lsTitle);
            // Applying the string to Text (not Name) is what allows it to appear within the Windows title window
            // The use of a local variable avoids multople Windows title to be displayed
            //
            this.Text = sTitle;
        }

        // Disables every control surface, but memorizes the one that was focused
        private void ButtonsDisable()
        {
            // Only the form's direct child controls are checked for focus.
            cLastFocused = null;
            foreach (Control cControl in this.Controls)
                if (cControl.Focused)
                {
                    cLastFocused = cControl;
                    break;
                }
            ButtonsSub(false);

            // Paired with ResumeLayout in ButtonsEnable; every handler that calls this calls
            // ButtonsEnable in its finally.
            this.SuspendLayout();
        }

        // Enables every control surface, and focus back the memorized one, if needed
        private void ButtonsEnable()
        {
            ButtonsSub(true);

            // Used to avoid multiple Windows title to be displayed, and have the value attached to the configuration variable
            //
            this.ResumeLayout(false);
            this.PerformLayout();

            if (cLastFocused != null)
                cLastFocused.Focus();
        }

        /// <summary>
        /// The open-directly checkbox is not in this list and stays usable while busy.
        /// </summary>
        private void ButtonsSub(bool bEnable)
        {
            cbbCategories.Enabled = bEnable;
            tbxSearch.Enabled = bEnable;
            dgvResult.Enabled = bEnable;
            bttRefresh.Enabled = bEnable;
            bttOpenDoc.Enabled = bEnable;
            bttSearchAgain.Enabled = bEnable;
        }

        // Open file once dirname and filename are merged (used twice)
        private string FileOpener(string sDirname, string sFilename)
        {
            // Adds a backslash unless one is already there: "C:\Docs" and "a.txt" give
            // "C:\Docs\a.txt", while "C:\" and "a.txt" give "C:\a.txt".
            string sPath = sDirname;

            if (!sPath.EndsWith("\\"))
                sPath += "\\";

            return sPath + sFilename;
        }
        #endregion

        private void Form1_Activated(object sender, EventArgs e)
        {
            // This event occurs before the window is displayed, the first time
            //
            if (!bShown)
            {
                ColumnsResize();

                // From now on, ColumnsResize() will be executed with every Refresh event
                //
                bShown = true;
            }
        }

        /// <summary>
        /// DisplayedCells sizes columns from the rows currently visible, so longer values further
        /// down may stay clipped.
        /// </summary>
        private void ColumnsResize()
        {
            // Resize columns to fit the header (the whole displayed lines and headers)
            //
            dgvResult.AutoResizeColumns(System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells);
        }
    }
}
