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
            // The HOME variable and Path.GetTempPath only name folders, so they are created first
            // so later writes find them.
            Directory.CreateDirectory(Environment.GetEnvironmentVariable("HOME"));
            Directory.CreateDirectory(Path.GetTempPath());
            string bin = Path.GetDirectoryName(typeof(MM).Assembly.Location);
            SetPath("ProgramFilesBin", bin);
            SetPath("ProgramFilesSys", Path.Combine(bin, FolderConstants.SysFolder));
            SetPath("ProgramFilesIncludedSkins", Path.Combine(bin, FolderConstants.IncludedSkinsFolder));
            Logger.Initialize(Path.Combine(Paths.AppDataLogs, "MM.log"), Path.Combine(Paths.AppDataLogs, "MMPrev.log"));
        }

        private static void SetPath(string name, string value)
        {
            // The Paths fields are private statics. If a field is renamed, GetField returns null
            // and this call throws.
            typeof(Paths).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        /// <summary>A fresh folder under the tests' data folder.</summary>
        internal static string NewFolder(string name)
        {
            // Eight hex digits of a GUID keep the folders distinct, as in "songs-3f2a9c1d".
            string path = Path.Combine(Paths.AppData, "tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Runs show, which may open the program's message box (MessageBoxForm, modal), and answers the box as a user
        /// would: ticks "do not show again" if asked, presses the button named buttonName ("btnOK", "btnYes", ...).
        /// Returns "caption|text" of the box shown, or null when none was.
        /// </summary>
        internal static string AnswerMessageBox(Action show, string buttonName, bool tickDoNotShowAgain = false)
        {
            string shown = null;
            // A Windows Forms timer ticks on the UI thread. The modal box pumps messages, so ticks
            // keep arriving while show() blocks.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
                {
                    if (!(form is global::MusicManager.Forms.MessageBoxForm) || !form.Visible) { continue; }
                    // The timer is stopped before the click, so only the first box shown is
                    // answered.
                    timer.Stop();
                    System.Collections.Generic.List<System.Windows.Forms.Control> controls = Helper.GetControls(form);
                    shown = form.Text + "|" + controls.Find(c => c.Name == "lblText").Text;
                    if (tickDoNotShowAgain) { ((System.Windows.Forms.CheckBox)controls.Find(c => c.Name == "chbDoNotShowAgain")).Checked = true; }
                    ((System.Windows.Forms.Button)controls.Find(c => c.Name == buttonName)).PerformClick();
                    return;
                }
            };
            timer.Start();
            // The timer is stopped even when show throws or no box ever opens.
            try { show(); }
            finally { timer.Stop(); timer.Dispose(); }
            return shown;
        }

        /// <summary>Loads settings, labels, customization and the ads DB once, as MusicManager's constructor and the Loader do.</summary>
        internal static void LoadSysFiles()
        {
            // The statics outlive a test, so the files are loaded only once per run.
            if (Loaded) { return; }
            // The key names are set before any Load, which uses them.
            MM.Settings.pEncryptionKeyName = MM.ClassName;
            MM.CustHelper.pEncryptionKeyName = MM.AdsDB.pEncryptionKeyName = MM.ClassName;
            // When the load fails, the SYS files are restored from the program's SYS folder and
            // loaded again.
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
