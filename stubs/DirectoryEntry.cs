// Stand-in for the WinNT directory (System.DirectoryServices), which Mono on Linux does not
// provide: built into the program only off Windows. An entry "WinNT://HOST/name" answers from
// this machine's accounts: FullName is the first field of the account's GECOS, Description its
// fifth one.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DocUpdate
{
    class DirectoryEntry
    {
        private string sPath;

        public DirectoryEntry(string sPath)
        {
            this.sPath = sPath;
        }

        /// <summary>
        /// Looked up when first asked, as the WinNT provider binds; an unknown account throws
        /// COMException.
        /// </summary>
        public PropertyCollection Properties
        {
            get
            {
                Mono.Unix.UnixUserInfo uiAccount;
                try
                {
                    uiAccount = new Mono.Unix.UnixUserInfo(this.sPath.Substring(this.sPath.LastIndexOf('/') + 1));
                }
                catch (System.ArgumentException)
                {
                    throw new COMException("The user name could not be found: " + this.sPath);
                }

                string[] lsGecos = (uiAccount.RealName ?? string.Empty).Split(',');
                return new PropertyCollection(lsGecos[0], lsGecos.Length > 4 ? lsGecos[4] : string.Empty);
            }
        }
    }

    class PropertyCollection
    {
        private Dictionary<string, object> dProperties = new Dictionary<string, object>();

        public PropertyCollection(string sFullName, string sDescription)
        {
            this.dProperties.Add("FullName", sFullName);
            this.dProperties.Add("Description", sDescription);
        }

        public bool Contains(string sProperty)
        {
            return this.dProperties.ContainsKey(sProperty);
        }

        public KeyValuePair<string, object> this[string sProperty]
        {
            get
            {
                return new KeyValuePair<string, object>(sProperty, this.dProperties[sProperty]);
            }
        }
    }
}
