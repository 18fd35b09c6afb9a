using System.IO;
using System;
using System.Windows.Forms;

namespace DocUpdate
{
    /// <summary>
    /// Local copies of documents, kept in a configurable directory and pruned at exit by age.
    /// </summary>
    class Cache
    {
        private string sDirCache;
        private string sCacheTimeToKeepFiles;

        #region Constructors

        public Cache()
        {
            this.sCacheTimeToKeepFiles = Config.GetSettings("cacheTimeToKeepFiles", "2");
            // The default path relies on %TEMP% from the environment entries in Program.lsSpec, so
            // lsSpec must be filled before a Cache is created.
            this.sDirCache = Config.GetSettings("cacheDirectory", @"%TEMP%\" + Application.ProductName);

            // fix the directory path (replace special folders if needed)
            foreach (string[] sTmp in Program.lsSpec)
            {
                this.sDirCache = this.sDirCache.Replace(sTmp[0], sTmp[1]);
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns the cached path; files with the same name from different folders share one cache
        /// entry and overwrite each other.
        /// </summary>
        public string GetFile(string sOriginalFile)
        {
            // make sure cache dir exists
            Directory.CreateDirectory(this.sDirCache);

            // create cached file name
            string sCachedFile = this.sDirCache + @"\" + Path.GetFileName(sOriginalFile);

            bool bCopyFile = true;

            // update the file if newer or different size
            if (File.Exists(sCachedFile))
            {
                // info on original file
                FileInfo fiOriginalFile = new FileInfo(sOriginalFile);

                // info on cached file
                FileInfo fiCachedFile = new FileInfo(sCachedFile);

                // if the cache file is older thant the original one, the file must be recopied
                if (fiOriginalFile.LastWriteTimeUtc <= fiCachedFile.CreationTimeUtc)
                {
                    bCopyFile = false;
                }

                // if the file has a different size, it must definitely be recopied
                if(fiOriginalFile.Length != fiCachedFile.Length)
                {
                    bCopyFile = true;
                }
            }

            // copying file to the cache directory
            if(bCopyFile)
            {
                File.Copy(sOriginalFile, sCachedFile, true);
            }

            return sCachedFile;
        }

        /// <summary>
        /// Deletes cached files created before now minus the retention period; returns false when
        /// there is no cache directory or the period cannot be parsed.
        /// </summary>
        public bool EmptyCache()
        {
            // check if cache dir has already been created to ignore
            if(!Directory.Exists(this.sDirCache))
            {
                return false;
            }

            // get the dates
            DateTime dtCacheTime;
            // The setting is a relative period such as "0-0-2 0:0:0", which GetDate subtracts from
            // now; the default "2" has no space, so GetDate rejects it and nothing is pruned.
            if(!Program.GetDate(this.sCacheTimeToKeepFiles, out dtCacheTime))
            {
                return false;
            }

            // get each file in the cache
            foreach(string sTmp in Directory.GetFiles(this.sDirCache))
            {
                try
                {
                    // compare file time to the current expiration limit
                    DateTime dtFile = File.GetCreationTime(sTmp);
                    if (dtCacheTime > dtFile)
                    {
                        File.Delete(sTmp);
                    }
                }
                catch (Exception)
                {}
            }

            // delete the directory if empty
            try
            {
                // Directory.Delete without recursion fails unless the directory is empty, which
                // keeps files that are still in use or not yet expired.
                Directory.Delete(this.sDirCache);
            }
            catch (Exception)
            {}

            return true;
        }

        #endregion
    }
}
