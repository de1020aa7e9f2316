using System;
using System.IO;
using System.Reflection;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using Xunit;
using MM = global::MusicManager.MusicManager;

// The program keeps its state in statics (settings, labels, the main window's members): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MusicManager.Tests
{
    /// <summary>
    /// The program's data as its start makes it, for the tests (whose data folder test.runsettings sets): the exe's
    /// folder is MusicManager.exe's (under the test host, Application.ExecutablePath is the host's), then the SYS
    /// files are restored from its SYS folder and loaded by the main window's and the Loader's own calls.
    /// </summary>
    internal static class TestProgram
    {
        private static bool Loaded;

        static TestProgram()
        {
            string bin = Path.GetDirectoryName(typeof(MM).Assembly.Location);
            SetPath("ProgramFilesBin", bin);
            SetPath("ProgramFilesSys", Path.Combine(bin, FolderConstants.SysFolder));
            SetPath("ProgramFilesIncludedSkins", Path.Combine(bin, FolderConstants.IncludedSkinsFolder));
            Logger.Initialize(Path.Combine(Paths.AppDataLogs, "MM.log"), Path.Combine(Paths.AppDataLogs, "MMPrev.log"));
        }

        private static void SetPath(string name, string value)
        {
            typeof(Paths).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        /// <summary>A fresh folder under the tests' data folder.</summary>
        internal static string NewFolder(string name)
        {
            string path = Path.Combine(Paths.AppData, "tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Loads settings, labels, customization and the ads DB once, as MusicManager's constructor and the Loader do.</summary>
        internal static void LoadSysFiles()
        {
            if (Loaded) { return; }
            MM.Settings.pEncryptionKeyName = MM.ClassName;
            MM.CustHelper.pEncryptionKeyName = MM.AdsDB.pEncryptionKeyName = MM.ClassName;
            if (!MM.Settings.Load())
            {
                Assert.True(new Loader(null).RestoreSysFiles());
                Assert.True(MM.Settings.Load());
            }
            Assert.True(MM.CustHelper.Load());
            Assert.True(MM.AdsDB.Load());
            Loaded = true;
        }
    }
}
