// Stand-in for Windows' file owners, which Mono on Linux does not provide: built into the program
// only off Windows. File.GetAccessControl answers from the file's Unix owner; the other members
// that the program calls hand on to System.IO.File.
using System;
using System.IO;
using System.Security.Principal;

namespace DocUpdate
{
    static class File
    {
        public static FileSecurity GetAccessControl(string sPath)
        {
            // Mono.Posix does not map backslashes as MONO_IOMAP does for System.IO
            return new FileSecurity(new Mono.Unix.UnixFileInfo(sPath.Replace('\\', '/')).OwnerUserId);
        }

        public static FileAttributes GetAttributes(string sPath)
        {
            return System.IO.File.GetAttributes(sPath);
        }

        public static DateTime GetLastWriteTime(string sPath)
        {
            return System.IO.File.GetLastWriteTime(sPath);
        }

        public static DateTime GetCreationTime(string sPath)
        {
            return System.IO.File.GetCreationTime(sPath);
        }

        public static bool Exists(string sPath)
        {
            return System.IO.File.Exists(sPath);
        }

        public static void Copy(string sSource, string sDestination, bool bOverwrite)
        {
            System.IO.File.Copy(sSource, sDestination, bOverwrite);
        }

        public static void Delete(string sPath)
        {
            System.IO.File.Delete(sPath);
        }
    }

    /// <summary>
    /// The owner of a file, from its Unix owner id.
    /// </summary>
    class FileSecurity
    {
        private long nOwnerUid;

        public FileSecurity(long nOwnerUid)
        {
            this.nOwnerUid = nOwnerUid;
        }

        /// <summary>
        /// As a SID, root is the administrators group, as Windows shows files made by an
        /// administrator, and any other uid is S-1-22-1-uid; as an account, MACHINE\username, and
        /// a uid with no account is not mapped, as an orphaned SID on Windows.
        /// </summary>
        public IdentityReference GetOwner(Type tTargetType)
        {
            if (tTargetType == typeof(NTAccount))
            {
                try
                {
                    return new NTAccount(Environment.MachineName, new Mono.Unix.UnixUserInfo(this.nOwnerUid).UserName);
                }
                catch (ArgumentException)
                {
                    throw new IdentityNotMappedException();
                }
            }

            if (this.nOwnerUid == 0)
            {
                return new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            }
            return new SecurityIdentifier("S-1-22-1-" + this.nOwnerUid);
        }
    }
}
