/*
 * Collects files or subfolders from folder specs into a result DataTable holding name, last-write
 * time, owner and folder, plus a side dictionary of owner details keyed by the same row key. The
 * constructor fixes the columns and a context-wide minimum date. Each AddDirectory call then
 * enumerates one folder spec, filters entries by attributes, name patterns and date, resolves the
 * owner, and appends rows through AddRow until the shared entry cap is hit. The static settings,
 * the owner map and Program.dUnknownOwner must be set before scanning, and GetDatas hands both
 * structures to the caller afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.AccessControl;
using System.IO;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace DocUpdate
{
    class FileRes
    {
        /// <summary>
        /// Cap on rows for one FileRes; AddRow compares it before adding, so a value of 100 stores
        /// rows 0 to 99 and refuses the 101st.
        /// </summary>
        public static long nNbMaxEntries = 0;
        /// <summary>
        /// Entries carrying the Hidden or System attribute are skipped unless the matching flag is
        /// set, for folders as well as files.
        /// </summary>
        public static bool bShowHiddenFiles = false;
        public static bool bShowSystemFiles = false;
        /// <summary>
        /// Exclusion rules for file names: each inner list is a conjunction of patterns and the
        /// outer list a disjunction, so a name is dropped when every pattern of at least one inner
        /// list matches it.
        /// </summary>
        public static List<List<Regex>> lreHidden;
        public static bool bTranslateOwnerNames = false;
        /// <summary>
        /// Owner names found here are replaced by their mapped value; it is read without a null
        /// check, so it must be set whenever bTranslateOwnerNames is true.
        /// </summary>
        public static Dictionary<string, string> dOwner = null;
        /// <summary>
        /// When true, unresolved owners are neither logged nor remembered in Program.dUnknownOwner,
        /// so the directory lookup is retried for each of their files.
        /// </summary>
        public static bool bDisableUnknownOwnerTracing = false;

        /// <summary>
        /// Slot indices into each row's complement array, filled only when a directory lookup
        /// resolves the owner.
        /// </summary>
        public enum eComp
        {
            NtAccount,
            UserDescription
        }

        private bool bMinDate = false;
        /// <summary>
        /// Context-wide minimum last-write date, used by AddDirectory when a folder spec has no
        /// usable date of its own.
        /// </summary>
        private DateTime dtMinDate = new DateTime();
        private string[] lsContext;

        private DataTable dt = new DataTable();
        /// <summary>
        /// Side data per row, keyed by the value stored in the hidden key column, so it stays
        /// reachable after the grid re-sorts rows.
        /// </summary>
        private Dictionary<int, object[]> dComp = new Dictionary<int, object[]>();
        private List<DataColumn> lcCol = new List<DataColumn>();

        /// <summary>
        /// lsContext[2], when present and non-empty, is the context-wide minimum date; bMinDate
        /// stays false if Program.GetDate rejects it.
        /// </summary>
        public FileRes(string[] lsContext)
        {
            // Optional fields
            //
            if (lsContext.Length > 2 && lsContext[2] != string.Empty)
                bMinDate = Program.GetDate(lsContext[2], out dtMinDate);
            else
                bMinDate = false;
            this.lsContext = lsContext;

            // New DataTable
            //
            lcCol.Add(new DataColumn("key", typeof(int)));
            lcCol.Add(new DataColumn(Config.GetLocaleString("resultsColFile"), typeof(string)));
            lcCol.Add(new DataColumn(Config.GetLocaleString("resultsColLastUpdate"), typeof(DateTime)));
            lcCol.Add(new DataColumn(Config.GetLocaleString("resultsColOwner"), typeof(string)));
            lcCol.Add(new DataColumn(Config.GetLocaleString("resultsColDirectory"), typeof(string)));

            // Column order matters: the grid code reads cells by index 0 to 4 (key, file, last
            // update, owner, folder), and AddRow writes through lcCol in the same order.
            foreach (DataColumn cCol in lcCol)
                dt.Columns.Add(cCol);
        }

        /// <summary>
        /// Appends one visible row and its complement array; the key is the row count before
        /// insertion, so keys run 0, 1, 2 in scan order. Returns false, adding nothing, once the
        /// table already holds nNbMaxEntries rows.
        /// </summary>
        private bool AddRow(string sFilename, DateTime dtLastChange, string sOwner, string sDirectory, object[] aComplement)
        {
            if (dt.Rows.Count == nNbMaxEntries)
                return false;

            int nKey = dt.Rows.Count;

            // Add row in visible structure
            //
            DataRow dr = dt.NewRow();
            dr[lcCol[0]] = nKey.ToString();
            dr[lcCol[1]] = sFilename;
            dr[lcCol[2]] = dtLastChange;
            dr[lcCol[3]] = sOwner;
            dr[lcCol[4]] = sDirectory;
            dt.Rows.Add(dr);

            // Add complementary structure
            //
            dComp.Add(nKey, aComplement);
            return true;
        }

        /// <summary>
        /// Returns the live table and dictionary rather than copies, so later AddDirectory calls on
        /// this instance also change what the caller holds.
        /// </summary>
        public DataTable GetDatas(out Dictionary<int, object[]> dComp)
        {
            dComp = this.dComp;
            return dt;
        }

        /// <summary>
        /// Scans one folder spec: [0] is "dir" for subfolders or anything else for files, [1] the
        /// root, [2] the search pattern, [3] "RECURSIVE" to descend, [4] an optional minimum date.
        /// Returns false when the row cap is reached or an unexpected exception stops the scan;
        /// errors from GetDirectories or GetFiles are outside the per-entry try and reach the
        /// caller.
        /// </summary>
        public bool AddDirectory(string[] lsDirectory)
        {
            SearchOption eSearch;
            if (lsDirectory.Length > 3 && lsDirectory[3] == "RECURSIVE")
                eSearch = SearchOption.AllDirectories;
            else
                eSearch = SearchOption.TopDirectoryOnly;

            // Set the min date specific to this directory if any
            //
            bool bMinDateDir = false;
            DateTime dtMinDateDir = DateTime.Now;
            // A date on the folder spec overrides the context date; if it is missing or fails to
            // parse the context date applies, and if neither exists no date filter is used.
            if (lsDirectory.Length > 4 && lsDirectory[4] != string.Empty)
                bMinDateDir = Program.GetDate(lsDirectory[4], out dtMinDateDir);
            if (!bMinDateDir)
                if (bMinDateDir = bMinDate)
                    dtMinDateDir = dtMinDate;

            string[] lsFilename;
            int nType;
            if (lsDirectory[0] == "dir")
            {
                nType = 0;
                lsFilename = Directory.GetDirectories(lsDirectory[1], lsDirectory[2], eSearch);
            }
            else
            {
                nType = 1;
                lsFilename = Directory.GetFiles(lsDirectory[1], lsDirectory[2], eSearch);
            }
            string sOwnerUnknownInMap = Config.GetLocaleString("resultsUnknownOwner");

            // Allocated once and reused, since both slots are overwritten before each use.
            string[] sPath = (string[])Array.CreateInstance(typeof(string), 2);
            foreach (string sFile in lsFilename)
                try
                {
                    sPath[0] = Path.GetDirectoryName(sFile);
                    sPath[1] = Path.GetFileName(sFile);

                    // A new array per entry, since AddRow stores the reference; both slots stay
                    // null unless the directory lookup succeeds.
                    object[] oComp = (object[])Array.CreateInstance(typeof(object), 2);
                    for (int i = 0; i < oComp.Length; i++)
                        oComp[i] = null;

                    FileAttributes faAttrib = File.GetAttributes(sFile);

                    if (!bShowHiddenFiles)
                        if ((faAttrib & FileAttributes.Hidden) == FileAttributes.Hidden)
                            continue;

                    if (!bShowSystemFiles)
                        if ((faAttrib & FileAttributes.System) == FileAttributes.System)
                            continue;

                    // Name-pattern exclusion applies to files only. Example: an inner list holding
                    // "^~" and "\.doc$" drops "~a.doc" but keeps "~a.txt"; an empty inner list
                    // matches every name.
                    if (nType == 1)
                    {
                        bool found = false;
                        foreach (List<Regex> lreCriteria in lreHidden)
                        {
                            int match = 0;
                            foreach (Regex reCriteria in lreCriteria)
                                if (reCriteria.IsMatch(sPath[1]))
                                    match++;

                            if (match == lreCriteria.Count)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                            continue;
                    }

                    DateTime dtChange = File.GetLastWriteTime(sFile);
                    if (bMinDateDir)
                    {
                        // Entries written strictly before the minimum are skipped; one written
                        // exactly at the minimum is kept.
                        if (dtMinDateDir > dtChange)
                            continue;
                    }

                    FileSecurity fSecurity = File.GetAccessControl(sFile);

                    // Obtain the SID owner of the current file
                    //
                    SecurityIdentifier sidOwner = (SecurityIdentifier)fSecurity.GetOwner(typeof(SecurityIdentifier));

                    // Set the owner name as unknown
                    //
                    string sOwner = sOwnerUnknownInMap;
                    bool bOwnerPerfectMatch = false;
                    bool bOwnerTranslatable = false;

                    // Set the actual owner name if it's a known SID owner
                    //
                    foreach (string sWellKnownSidName in Enum.GetNames(typeof(WellKnownSidType)))
                    {
                        bool bIsWellKnown = sidOwner.IsWellKnown((WellKnownSidType)Enum.Parse(typeof(WellKnownSidType), sWellKnownSidName));
                        if (bIsWellKnown)
                        {
                            // The first matching enum value in declaration order wins and is shown
                            // as its name in angle brackets.
                            sOwner = string.Format("<{0}>", sWellKnownSidName);
                            bOwnerPerfectMatch = true;
                            break;
                        }
                    }

                    if (!bOwnerPerfectMatch)
                    {
                        // When the system cannot map the SID to an account, the owner stays the
                        // localized unknown label and is not marked translatable.
                        try
                        {
                            // Set the actual owner name if NTAccount format is accepted/understood
                            //
                            NTAccount naOwner = (NTAccount)fSecurity.GetOwner(typeof(NTAccount));
                            sOwner = naOwner.Value;
                            bOwnerPerfectMatch = true;
                            bOwnerTranslatable = true;
                        }
                        catch (IdentityNotMappedException) { }
                    }

                    // Translation only runs for owners resolved above; the unknown label is left
                    // as it is.
                    if (bOwnerPerfectMatch && bTranslateOwnerNames)
                    {
                        if (dOwner.ContainsKey(sOwner))
                            sOwner = dOwner[sOwner];

                        else
                        {
                            // Only account names not already recorded as unknown go to the
                            // directory cache, so each unresolved account is looked up and logged
                            // once per scan. lsProp[0], trimmed, becomes the display name and
                            // lsProp[1] the description; a blank name marks the owner unresolved
                            // even though the complement was filled.
                            if (bOwnerTranslatable && !Program.dUnknownOwner.ContainsKey(sOwner))
                            {
                                bOwnerPerfectMatch = false;
                                try
                                {
                                    if (bOwnerPerfectMatch = Program.adCache.GetProperties(sOwner, out string[] lsProp))
                                    {
                                        oComp[(int)eComp.NtAccount] = sOwner;
                                        oComp[(int)eComp.UserDescription] = lsProp[1];

                                        lsProp[0] = lsProp[0].Trim();
                                        if (bOwnerPerfectMatch = lsProp[0].Length > 0)
                                            sOwner = lsProp[0];
                                    }
                                }
                                catch (System.Runtime.InteropServices.COMException)
                                {
                                    // A COM failure during the lookup is logged and the owner
                                    // treated as unresolved.
                                    Program.lGlobal.TrackMessage("WARNING: can not retrieve user properties for '" + sOwner + "'");
                                    bOwnerPerfectMatch = false;
                                }
                            }
                            // Well-known owners missing from dOwner keep bOwnerPerfectMatch true
                            // here, so they are never reported as unknown.
                            if (!bOwnerPerfectMatch && !bDisableUnknownOwnerTracing)
                            {
                                Program.lGlobal.TrackMessage("unknown owner: " + sOwner);
                                Program.dUnknownOwner.Add(sOwner, string.Empty);
                            }
                        }
                    }
                    // Reaching the cap stops this folder scan and makes it return false.
                    if (!AddRow(sPath[1], dtChange, sOwner, sPath[0], oComp))
                    {
                        Program.lGlobal.TrackMessage("ERROR: the maximum number of results has been reached");
                        return false;
                    }
                }
                catch (PathTooLongException)
                {
                    // An overlong path only skips that entry; the loop continues with the next
                    // one.
                    Program.lGlobal.TrackMessage("WARNING: the path of an object is too long '" + sFile + "'");
                }
                catch (Exception e)
                {
                    // Any other failure is logged and ends this folder scan with false, dropping
                    // the remaining entries.
                    Program.lGlobal.ExceptionUnhandled(e);
                    Program.lGlobal.CheckCall(true);
                    return false;
                }
            return true;
        }
    }
}
