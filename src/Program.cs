using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.DirectoryServices;
using System.Globalization;

namespace DocUpdate
{
    static class Program
    {
        #region Variables

        /// <summary>
        /// Created during static initialisation, before settings are loaded, so its "start" line is
        /// never written.
        /// </summary>
        public static Log lGlobal = new Log();
        public static List<string[]> lsSpec;
        public static AD adCache;
        public static Cache cFilesCache;
        public static Dictionary<string, string> dUnknownOwner;

        #endregion

        #region Threads top-level exception handler

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // all exceptions are catched and treated by the log object
            try
            {
                // Init failures end the run before the window opens; the finally still records the
                // outcome.
                if (!lGlobal.CheckCall(Program.Init(args))) return;

                // form main
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new Form1());

                // empty the cache
                Program.cFilesCache.EmptyCache();
            }
            catch(Exception ex)
            {
                lGlobal.ExceptionUnhandled(ex);
            }
            finally
            {
                lGlobal.TrackEnd();
            }
        }

        #endregion

        #region Init

        private static bool Init(string[] args)
        {
            bool bReturn;
            Log lInit = new Log("Initialization", "Configuration loading failed");

            // all exceptions are catched and treated by the log object
            try
            {
                // get the context list display index
                if (args.Length > 0)
                {
                    // The optional first argument selects the initial context list; a non-numeric
                    // value leaves it at 0, because TryParse writes 0 on failure.
                    Int32.TryParse(args[0], out Form1.nDefaultContextListIdx);
                }

                // get the environment variables and special folders
                lsSpec = new List<string[]>();
                // Environment entries come first, so they are substituted before special folders
                // wherever lsSpec is applied.
                Config.AddEnvironment(lsSpec);
                Config.AddSpecialFolders(lsSpec);

                // load the configuration
                List<Log> lLogToEnable = new List<Log>();
                lLogToEnable.Add(lGlobal);
                lLogToEnable.Add(lInit);
                if (!lInit.CheckCall(ReloadConfig(lLogToEnable)))
                {
                    return false;
                }
            }

            // track the exception and terminates
            catch (Exception ex)
            {
                lInit.ExceptionUnhandled(ex);
            }

            // finish log the call
            finally
            {
                bReturn = lInit.TrackEnd();
            }

            return bReturn;
        }

        #endregion

        #region Configuration files

        #region Reloading

        /// <summary>
        /// Loads settings, languages, contexts, hidden-file patterns and owner names; returns false
        /// and logs the reason on any failure. sConfigFile tracks the current file so a
        /// FileNotFoundException names it.
        /// </summary>
        public static bool ReloadConfig(List<Log> lLogToEnable)
        {
            bool bReturn;
            string sConfigFile = "<undefined>";

            Log lReloadConfig = new Log("Configuration reloading", "Configuration loading failed");

            // all exceptions are catched and treated by the log object
            try
            {
                // load the settings
                sConfigFile = Config.sDefaultConfSettings;
                // Settings must be loaded before logging can be enabled or any other option read.
                Config.LoadSettings();

                // check if logging to be enabled
                if (!Config.GetSettings("disableLogging", false))
                {
                    // if yes, enable all passed logs
                    foreach (Log lTmp in lLogToEnable)
                    {
                        lTmp.EnableLogging(false);
                    }
                    lReloadConfig.EnableLogging(false);
                }

                // load the configuration for hidden files and ownership
                FileRes.bShowHiddenFiles = Config.GetSettings("showHiddenFiles", false);
                FileRes.bShowSystemFiles = Config.GetSettings("showSystemFiles", false);
                FileRes.nNbMaxEntries = Config.GetSettings("nbMaxEntries", (long)1000);
                FileRes.bDisableUnknownOwnerTracing = Config.GetSettings("disableUnknownOwnerTracing", false);
                FileRes.bTranslateOwnerNames = Config.GetSettings("translateOwnerNames", true);

                bool bDisableVariablesListing = Config.GetSettings("disableVariablesListing", true);

                // configuration of the caches
                Form1.bCacheAlwaysRestoreDefault = Config.GetSettings("cacheAlwaysRestoreDefault", true);
                Form1.bCacheDefaultChecked = Config.GetSettings("cacheDefaultOpenDirectly", true);

                // create the caches
                Program.adCache = new AD();
                Program.cFilesCache = new Cache();

                // get the data
                string sFileCategory = Config.GetSettings("configFileContexts", "contexts.conf");
                string sFileOwner = Config.GetSettings("configFileOwnersNames", "owners.conf");
                string sFileLanguage = Config.GetSettings("configFileLanguage", string.Empty);
                // Split always yields at least one element, so the Length == 0 branch below never
                // runs; an empty setting falls through to LoadLangConfig, which finds no file.
                string[] sFileLang = sFileLanguage.Split(';');

                string sCtxDir = Config.GetSettings("contextsDirectory", "contexts\\");
                string sFileHidden = Config.GetSettings("configFileHidden", "hidden-files.conf");

                // replace special variables by actual content
                foreach (string[] sSpec in lsSpec)
                {
                    sCtxDir = sCtxDir.Replace(sSpec[0], sSpec[1]);
                    sFileCategory = sFileCategory.Replace(sSpec[0], sSpec[1]);
                    sFileHidden = sFileHidden.Replace(sSpec[0], sSpec[1]);
                    sFileOwner = sFileOwner.Replace(sSpec[0], sSpec[1]);

                    for (int idx = 0; idx < sFileLang.Length; idx++)
                    {
                        sFileLang[idx] = sFileLang[idx].Replace(sSpec[0], sSpec[1]);
                    }
                }

                // log
                if (!bDisableVariablesListing)
                {
                    foreach (string[] sSpec in lsSpec)
                    {
                        lReloadConfig.TrackMessage("variable: " + sSpec[0] + " = " + sSpec[1]);
                    }
                }

                #region Languages
                // languages
                if (sFileLang.Length == 0)
                {
                    lReloadConfig.ExceptionManaged("No language file has been found");
                    // Returning inside try still runs finally, so TrackEnd logs the managed reason
                    // and returns false.
                    return false;
                }
                else
                {
                    // load the language configuration
                    if (!Config.LoadLangConfig(sFileLang))
                    {
                        lReloadConfig.ExceptionManaged("No language file has been found");
                        return false;
                    }
                    else
                    {
                        // change the default caption, using the locale language file
                        lReloadConfig.sMsgExceptionGeneric = Config.GetLocaleString("configLoadFailed");
                    }
                }
                #endregion

                #region Contexts

                // load the context file
                sConfigFile = sFileCategory;
                Form1.lsCategory = Config.ReadConfig(sConfigFile, 2, ';');
                if (Form1.lsCategory.Count < 1)
                {
                    lReloadConfig.ExceptionManaged(Config.GetLocaleString("configEmptyCategoryFile"));
                    return false;
                }

                // prefix contexts file with the contexts directory
                for (int idx = 0; idx < Form1.lsCategory.Count; idx++)
                {
                    // fix final file name with variables
                    foreach (string[] sSpec in lsSpec)
                    {
                        Form1.lsCategory[idx][1] = Form1.lsCategory[idx][1].Replace(sSpec[0], sSpec[1]);
                    }

                    // check if there is no drive (using ':' character) and no UNC (using '\\')
                    string sTmp = Form1.lsCategory[idx][1];
                    // Relative paths (no drive colon, not UNC) are prefixed with the contexts
                    // directory after variables are replaced, so a variable may give a drive or
                    // UNC path.
                    if ((sTmp.IndexOf(':') == -1) && (!sTmp.StartsWith(@"\\")))
                    {
                        Form1.lsCategory[idx][1] = sCtxDir + sTmp;
                    }
                }
                #endregion

                #region Hidden files

                // load the hidden files config
                sConfigFile = sFileHidden;
                // Each line is one context's list of regex patterns; an invalid pattern throws and
                // aborts the whole reload.
                List<string[]> sHidden = Config.ReadConfig(sConfigFile, 1, ';');

                FileRes.lreHidden = new List<List<Regex>>();

                foreach (string[] sHiddenPath in sHidden)
                {
                    // create an expression of hidden files per context
                    List<Regex> lrePath = new List<Regex>();

                    // each hidden file is a regex
                    foreach (string sTmp in sHiddenPath)
                    {
                        // ECMAScript mode restricts the syntax that is accepted and is combined
                        // here only with IgnoreCase, the one option .NET permits alongside it.
                        lrePath.Add(new Regex(sTmp, RegexOptions.IgnoreCase | RegexOptions.ECMAScript));
                    }

                    FileRes.lreHidden.Add(lrePath);
                }
                #endregion

                #region Owners

                // load the owners config
                sConfigFile = sFileOwner;
                FileRes.dOwner = Config.ReadConfig(sConfigFile, ';');

                #endregion

                lReloadConfig.CheckCall(true);
            }

            // announce the missing language file and terminates
            catch (System.IO.FileNotFoundException)
            {
                lReloadConfig.ExceptionManaged("File not found: " + sConfigFile);
                MessageBox.Show("A file was not found :\n" + sConfigFile, Log.sMsgBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // track the exception and terminates
            catch (Exception ex)
            {
                lReloadConfig.ExceptionUnhandled(ex);
            }

            // finish log the call
            finally
            {
                bReturn = lReloadConfig.TrackEnd();
            }

            return bReturn;
        }

        #endregion

        #endregion

        #region Document opening and selection helpers

        public static bool DocumentOpen(string sDocRef)
        {
            bool bReturn;
            Log lOpenDocument = new Log("DocumentOpen", Config.GetLocaleString("unknownError"));

            try
            {
                System.Diagnostics.ProcessStartInfo myProcess = new System.Diagnostics.ProcessStartInfo(sDocRef);
                // An empty verb lets the shell use the file type's default action.
                myProcess.Verb = string.Empty;
                System.Diagnostics.Process.Start(myProcess);

                lOpenDocument.CheckCall(true);
            }

            // some files just can't be opened using the shell, do not throw an exception
            catch (System.ComponentModel.Win32Exception)
            {
                string sMsgBox = Config.GetLocaleString("openDocumentFailed");
                Program.lGlobal.ExceptionManaged(sMsgBox);
                MessageBox.Show(sMsgBox, Log.sMsgBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // track the exception and terminates
            catch (Exception ex)
            {
                lOpenDocument.ExceptionUnhandled(ex);
            }

            // finish log the call
            finally
            {
                bReturn = lOpenDocument.TrackEnd();
            }

            return bReturn;
        }

        public static bool DocumentSelect(string sDocRef)
        {
            bool bReturn;
            Log lOpenDocument = new Log("DocumentSelect", Config.GetLocaleString("unknownError"));

            try
            {
                // Opens a new Explorer window with the file selected; quotes keep paths with
                // spaces intact.
                System.Diagnostics.ProcessStartInfo myProcess = new System.Diagnostics.ProcessStartInfo("explorer.exe", "/n,/select,\"" + sDocRef + "\"");
                myProcess.UseShellExecute = false;
                System.Diagnostics.Process.Start(myProcess);

                lOpenDocument.CheckCall(true);
            }

            // some files just can't be opened using the shell, do not throw an exception
            catch (System.ComponentModel.Win32Exception)
            {
                string sMsgBox = Config.GetLocaleString("openDocumentFailed");
                Program.lGlobal.ExceptionManaged(sMsgBox);
                MessageBox.Show(sMsgBox, Log.sMsgBoxCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // track the exception and terminates
            catch (Exception ex)
            {
                lOpenDocument.ExceptionUnhandled(ex);
            }

            // finish log the call
            finally
            {
                bReturn = lOpenDocument.TrackEnd();
            }

            return bReturn;
        }

        #endregion

        #region GetDate
        /// <summary>
        /// Returns now minus a period. A value ending in "Z" is instead parsed as an absolute
        /// universal date; otherwise it must be "Y-M-D h:m:s", for example "0-0-2 0:0:0" gives now
        /// minus two days.
        /// </summary>
        public static bool GetDate(string sDateAuto, out DateTime dtReturn)
        {
            dtReturn = DateTime.Now;

            try
            {
                // if date is like "2012-01-20 00:00:00Z", use the internal parser
                if (sDateAuto.EndsWith("Z"))
                {
                    return DateTime.TryParseExact(sDateAuto, "u", CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal, out dtReturn);
                }

                // elsewhere, use a fallback
                else
                {
                    // split date and time
                    string[] sDateTime = sDateAuto.Split(' ');
                    if (sDateTime.Length != 2) return false;

                    // split date
                    string[] sDate = sDateTime[0].Split('-');

                    // split time
                    string[] sTime = sDateTime[1].Split(':');

                    // memory freeing
                    sDateTime = null;

                    if (sDate.Length != 3) return false;
                    if (sTime.Length != 3) return false;

                    // parse the strings
                    int[] nParam = new int[6];
                    if (!Int32.TryParse(sDate[0], out nParam[0])) return false;
                    if (!Int32.TryParse(sDate[1], out nParam[1])) return false;
                    if (!Int32.TryParse(sDate[2], out nParam[2])) return false;

                    // memory freeing
                    sDate = null;

                    if (!Int32.TryParse(sTime[0], out nParam[3])) return false;
                    if (!Int32.TryParse(sTime[1], out nParam[4])) return false;
                    if (!Int32.TryParse(sTime[2], out nParam[5])) return false;

                    // memory freeing
                    sTime = null;

                    // Units are subtracted from largest to smallest; each step clamps the day to
                    // the resulting month, so the order changes results around month ends.
                    dtReturn = dtReturn.AddYears(-nParam[0]);
                    dtReturn = dtReturn.AddMonths(-nParam[1]);
                    dtReturn = dtReturn.AddDays(-nParam[2]);
                    dtReturn = dtReturn.AddHours(-nParam[3]);
                    dtReturn = dtReturn.AddMinutes(-nParam[4]);
                    dtReturn = dtReturn.AddSeconds(-nParam[5]);

                    return true;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }
        }
        #endregion
    }
}
