using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DocUpdate.Tests
{
    /// <summary>
    /// A temporary working folder: the program reads and writes its configuration, log and
    /// caches in the working folder, so each test runs in one of its own.
    /// </summary>
    class TestFolder : IDisposable
    {
        public readonly string sDir;
        private readonly string sPreviousDir = Environment.CurrentDirectory;

        public TestFolder()
        {
            Log.bShowDialog = false;
            sDir = Path.Combine(Path.GetTempPath(), "DocUpdateTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            Environment.CurrentDirectory = sDir;
        }

        /// <summary>Writes lines to a file of the folder and returns its full path.</summary>
        public string Write(string sName, params string[] lsLines)
        {
            string sPath = Path.Combine(sDir, sName);
            Directory.CreateDirectory(Path.GetDirectoryName(sPath));
            System.IO.File.WriteAllLines(sPath, lsLines);
            return sPath;
        }

        /// <summary>
        /// The plainest configuration that starts: settings, language, one context over the
        /// folder "docs", no hidden-file group and no owner name.
        /// </summary>
        public void WriteConfig(params string[] lsSettings)
        {
            Write("settings.conf", lsSettings);
            Write("lang-eng.conf", System.IO.File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang-eng.conf")));
            Write("contexts.conf", "Docs;docs.conf");
            Write("contexts/docs.conf", "file;" + Path.Combine(sDir, "docs") + ";*");
            Write("hidden-files.conf");
            Write("owners.conf");
            Directory.CreateDirectory(Path.Combine(sDir, "docs"));
        }

        /// <summary>Runs Program.Init on the folder's configuration, as Main does.</summary>
        public static bool Init(params string[] lsArgs)
        {
            MethodInfo miInit = typeof(Program).GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Static);
            return (bool)miInit.Invoke(null, new object[] { lsArgs });
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = sPreviousDir;
            Directory.Delete(sDir, true);
        }
    }
}
