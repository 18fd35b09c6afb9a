/*
 * Reads and writes semicolon-separated text files either as rows of columns or as key/value pairs,
 * and keeps two static key/value tables: general settings and localized strings. LoadSettings
 * fills the settings table through the key/value reader, and the typed GetSettings overloads then
 * read it, falling back to the caller's default when the table is unloaded or the key is absent.
 * LoadLangConfig merges one or more language files through the row reader, and Convert turns those
 * rows into the string table that GetLocaleString reads. AddEnvironment and AddSpecialFolders
 * build placeholder/value pairs that callers substitute into paths.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Collections;

namespace DocUpdate
{
    class Config
    {
        #region Constants

        public const string sDefaultConfSettings = "settings.conf";

        #endregion

        #region Private members

        private static char cDefaultSeparator = ';';

        #endregion

        #region Private static members
        /// <summary>
        /// Stays null until LoadSettings runs, and the GetSettings overloads treat null as "return
        /// the default"; each load replaces the whole table.
        /// </summary>
        private static Dictionary<string, string> dSettings;
        private static Dictionary<string, string> dLang;

        #endregion

        #region Config data

        /// <summary>
        /// Overwrites the file in UTF-8 and writes the header only when it is non-empty. Each row
        /// is joined with the separator, so {"a","b"} with ';' gives "a;b", which the row
        /// ReadConfig splits back into the same columns unless a column itself contains the
        /// separator.
        /// </summary>
        public static void WriteConfig(List<string[]> lsData, string sConfigFile, char cSeparator, string sHeader)
        {
            // open the config file
            StreamWriter sw = new StreamWriter(sConfigFile, false, Encoding.UTF8);
            if (sw == null) return;

            // add header if needed
            if (sHeader.Length > 0)
            {
                sw.WriteLine(sHeader);
            }

            // parse the list
            string sSeparator = cSeparator.ToString();
            foreach (string[] sTmp in lsData)
            {
                sw.WriteLine(String.Join(sSeparator, sTmp));
            }

            // close the config file
            sw.Close();
        }

        /// <summary>
        /// The key/value ReadConfig splits at the first separator only, so a value such as "x;y"
        /// reads back intact.
        /// </summary>
        public static void WriteConfig(Dictionary<string, string> dData, string sConfigFile, char cSeparator, string sHeader)
        {
            // open the config file
            StreamWriter sw = new StreamWriter(sConfigFile, false, Encoding.UTF8);
            if (sw == null) return;

            // add header if needed
            if (sHeader.Length > 0)
            {
                sw.WriteLine(sHeader);
            }

            // parse the list
            string sSeparator = cSeparator.ToString();
            foreach (string sKey in dData.Keys)
            {
                sw.WriteLine(sKey + sSeparator + dData[sKey]);
            }

            // close the config file
            sw.Close();
        }

        #endregion

        #region Config file reading, parsing

        public static List<string[]> ReadConfig(string sConfigFile, int nMinNumCol)
        {
            return Config.ReadConfig(sConfigFile, nMinNumCol, cDefaultSeparator);
        }

        /// <summary>
        /// Keeps a line only if it has at least nMinNumCol columns and a non-empty first column.
        /// With nMinNumCol 2, "a;b;c" is kept as three columns while "a" and ";b" are dropped; an
        /// empty line is dropped by the first-column check even when nMinNumCol is 0 or 1.
        /// </summary>
        public static List<string[]> ReadConfig(string sConfigFile, int nMinNumCol, char cSeparator)
        {
            List<string[]> lsReturn = new List<string[]>();

            StreamReader srFile = new StreamReader(sConfigFile, Encoding.UTF8);
            if (srFile != null)
            {
                try
                {
                    while (!srFile.EndOfStream)
                    {
                        string[] sLine = srFile.ReadLine().Split(cSeparator);

                        // verification
                        if (sLine.Length < nMinNumCol) continue;
                        if (sLine[0].Length == 0) continue;

                        lsReturn.Add(sLine);
                    }
                }
                finally
                {
                    srFile.Close();
                }
            }

            return lsReturn;
        }

        public static void ReadConfig(List<string[]> lsAppendToData, string sConfigFile, int nMinNumCol)
        {
            Config.ReadConfig(lsAppendToData, sConfigFile, nMinNumCol, cDefaultSeparator);
        }

        /// <summary>
        /// Same filter as the list-returning overload, but it appends to the caller's list, so
        /// several files can be merged in call order; LoadLangConfig relies on this.
        /// </summary>
        public static void ReadConfig(List<string[]> lsAppendToData, string sConfigFile, int nMinNumCol, char cSeparator)
        {
            StreamReader srFile = new StreamReader(sConfigFile, Encoding.UTF8);
            if (srFile != null)
            {
                try
                {
                    while (!srFile.EndOfStream)
                    {
                        string[] sLine = srFile.ReadLine().Split(cSeparator);

                        // verification
                        if (sLine.Length < nMinNumCol) continue;
                        if (sLine[0].Length == 0) continue;

                        lsAppendToData.Add(sLine);
                    }
                }
                finally
                {
                    srFile.Close();
                }
            }
        }

        public static void LoadSettings()
        {
            // The char argument selects the key/value ReadConfig overload, not the (string, int)
            // row overload. dSettings is only replaced after the whole file has been read.
            Config.dSettings = Config.ReadConfig(Config.sDefaultConfSettings, Config.cDefaultSeparator);
        }

        public static void LoadSettings(string sConfigFile)
        {
            Config.dSettings = Config.ReadConfig(sConfigFile, Config.cDefaultSeparator);
        }

        #endregion

        #region Configuration storage and access

        public static Dictionary<string, string> ReadConfig(string sConfigFile)
        {
            return Config.ReadConfig(sConfigFile, Config.cDefaultSeparator);
        }

        /// <summary>
        /// Splits each line at the first separator only: "path;C:\a;b" gives key "path" and value
        /// "C:\a;b". Lines with no separator (index -1) or with an empty key (index 0) are skipped,
        /// and when a key repeats, the first line wins.
        /// </summary>
        public static Dictionary<string, string> ReadConfig(string sConfigFile, char cSeparator)
        {
            Dictionary<string, string> dReturn = new Dictionary<string, string>();

            StreamReader srFile = new StreamReader(sConfigFile, Encoding.UTF8);
            if (srFile != null)
            {
                try
                {
                    while (!srFile.EndOfStream)
                    {
                        string sLine = srFile.ReadLine();
                        int idx = sLine.IndexOf(cSeparator);

                        // verification
                        if (idx <= 0) continue;

                        string sKey = sLine.Substring(0, idx);
                        string sValue = sLine.Substring(idx + 1);

                        if (!dReturn.ContainsKey(sKey))
                        {
                            dReturn.Add(sKey, sValue);
                        }
                    }
                }
                finally
                {
                    srFile.Close();
                }
            }

            return dReturn;
        }

        /// <summary>
        /// Column 0 becomes the key and column 1 the value; further columns are dropped. So
        /// "title;Hello;World" yields "Hello" here, where the key/value reader would yield
        /// "Hello;World". The first row for a key wins.
        /// </summary>
        public static Dictionary<string, string> Convert(List<string[]> lsDataToConvert)
        {
            Dictionary<string, string> dReturn = new Dictionary<string, string>();

            foreach (string[] sTmp in lsDataToConvert)
            {
                if (!dReturn.ContainsKey(sTmp[0]))
                {
                    dReturn.Add(sTmp[0], sTmp[1]);
                }
            }

            return dReturn;
        }

        public static List<string[]> Convert(Dictionary<string, string> dDataToConvert)
        {
            List<string[]> lsReturn = new List<string[]>();

            foreach (string sKey in dDataToConvert.Keys)
            {
                string[] sTmp = { sKey, dDataToConvert[sKey] };
                lsReturn.Add(sTmp);
            }

            return lsReturn;
        }

        #endregion

        #region Settings 

        #region String settings

        public static string GetSettings(string sValue, string sDefault)
        {
            if ((dSettings == null) || (!dSettings.ContainsKey(sValue)))
            {
                return sDefault;
            }
            else
            {
                return dSettings[sValue];
            }
        }

        #endregion

        #region Bool settings

        /// <summary>
        /// Only the exact text "1" is true; any other stored value, "true" included, is false.
        /// </summary>
        public static bool GetSettings(string sValue, bool bDefault)
        {
            if ((dSettings == null) || (!dSettings.ContainsKey(sValue)))
            {
                return bDefault;
            }
            else if (dSettings[sValue] == "1")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region Long settings

        /// <summary>
        /// A stored value that Int64.TryParse rejects, such as "1k", returns the default instead of
        /// throwing.
        /// </summary>
        public static long GetSettings(string sValue, long nDefault)
        {
            if ((dSettings == null) || (!dSettings.ContainsKey(sValue)))
            {
                return nDefault;
            }
            else
            {
                long nReturn;

                // string to long conversion
                if (!Int64.TryParse(dSettings[sValue], out nReturn))
                {
                    return nDefault;
                }

                return nReturn;
            }
        }

        #endregion
 
        #endregion

        #region Language

        #region Get strings

        /// <summary>
        /// Turns the two characters backslash and n into a real line break, because each entry sits
        /// on one line of its file.
        /// </summary>
        public static string GetLocaleString(string sItem)
        {
            if ((dLang == null) || (!dLang.ContainsKey(sItem)))
            {
                return "<missingLanguageItem>";
            }
            else
            {
                return dLang[sItem].Replace("\\n", "\n");
            }
        }

        /// <summary>
        /// Placeholders are one-based: for "Cannot open ${1}" with {"a.doc"}, ${1} takes
        /// sParameters[0] and the result is "Cannot open a.doc". Placeholders with no matching
        /// parameter stay as they are.
        /// </summary>
        public static string GetLocaleString(string sItem, string[] sParameters)
        {
            string sReturn = GetLocaleString(sItem);

            for (int idx = 0; idx < sParameters.Length; idx++)
            {
                sReturn = sReturn.Replace("${" + (idx + 1) + "}", sParameters[idx]);
            }

            return sReturn;
        }

        #endregion

        #region Load language files

        public static bool LoadLangConfig(string[] sConfFileLang)
        {
            return Config.LoadLangConfig(sConfFileLang, "${LOCALE}", cDefaultSeparator);
        }

        public static bool LoadLangConfig(string[] sConfFileLang, string sVarLocale, char cSeparator)
        {
            List<string[]> lsLangConfig = new List<string[]>();

            // get the current locale and compare with the available languages
            string sLocale = Application.CurrentCulture.ThreeLetterISOLanguageName;

            // Files are read from last to first, and Convert keeps the first row for each key. A
            // key in a later file of the array therefore overrides the same key in an earlier one,
            // and earlier files fill in only the keys that later files lack.
            for (int idx = sConfFileLang.Length - 1; idx > -1; idx--)
            {
                // replace the locale variable by the actual locale
                string sTmp = sConfFileLang[idx].Replace(sVarLocale, sLocale);

                // read the config file as it exists
                if (File.Exists(sTmp))
                {
                    Config.ReadConfig(lsLangConfig, sTmp, 2, cSeparator);
                }
            }

            // When no rows were read, dLang is left as it was, so a failed reload keeps any
            // strings loaded before.
            if (lsLangConfig.Count == 0)
            {
                return false;
            }
            else
            {
                dLang = Convert(lsLangConfig);
                return true;
            }
        }

        #endregion

        #endregion

        #region Variables spec

        /// <summary>
        /// Adds one "${Name}" entry per SpecialFolder name, for example "${ApplicationData}" paired
        /// with that folder's path.
        /// </summary>
        public static void AddSpecialFolders(List<string[]> lsReturn)
        {
            foreach (string sTmp in Enum.GetNames(typeof(Environment.SpecialFolder)))
            {
                string sSpec = Environment.GetFolderPath((Environment.SpecialFolder)Enum.Parse(typeof(Environment.SpecialFolder), sTmp));
                string[] sSpecEntry = {"${" + sTmp + "}", sSpec};
                lsReturn.Add(sSpecEntry);
            }
        }

        /// <summary>
        /// Environment variables use the "%NAME%" form, matching the %TEMP% style of default paths,
        /// so they don't collide with the "${...}" folder entries.
        /// </summary>
        public static void AddEnvironment(List<string[]> lsReturn)
        {
            foreach (DictionaryEntry oEntry in Environment.GetEnvironmentVariables())
            {
                string[] sEnv = { "%" + oEntry.Key + "%", (string)oEntry.Value };
                lsReturn.Add(sEnv);
            }
        }

        #endregion

    }
}
