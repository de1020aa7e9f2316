using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using Xunit;
using MM = global::MusicManager.MusicManager;

namespace MusicManager.Tests
{
    public class StartTests
    {
        [Fact]
        public void SysFilesAreRestoredFromTheExeFolderAndLoaded()
        {
            TestProgram.LoadSysFiles();

            Assert.True(File.Exists(Path.Combine(Paths.AppDataSys, "LDB.MM")));
            Assert.True(AuthorizationHelper.LabelsDBValid());
            Assert.Equal(687, SettingsDatabase.Labels.Count);
        }

        /// <summary>
        /// The program, from ApplicationStart.Main to its main window, in an application domain of its own: its state is
        /// static, so it runs once in a domain, and it leaves the other tests' state alone (its close ends the ripper
        /// pool, ...). While it runs, a second start with a track (as Explorer's "open with" does) hands the track to
        /// it, which lists it on its Music tab, and ends. Then a user types a radio keyword and chooses Options > Exit:
        /// the settings are saved on disk, and the temp folder the start made is removed.
        /// </summary>
        [Fact]
        public void SecondStartHandsItsFileOverAndTheCloseSavesTheSettingsAndRemovesTheTempFolder()
        {
            string track = Path.Combine(TestProgram.NewFolder("second-start"), "Handed.mp3");
            using (FileStream mp3 = File.Create(track))
            {
                byte[] frame = new byte[417];
                frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0x64;
                for (int i = 0; i < 100; i++) { mp3.Write(frame, 0, frame.Length); }
            }
            string keyword = "jazz " + Guid.NewGuid().ToString("N").Substring(0, 6);

            AppDomain domain = AppDomain.CreateDomain("MusicManager", null, AppDomain.CurrentDomain.SetupInformation);
            string[] seen;
            try
            {
                ProgramRun run = (ProgramRun)domain.CreateInstanceAndUnwrap(typeof(ProgramRun).Assembly.FullName, typeof(ProgramRun).FullName);
                seen = run.Run(track, keyword);
            }
            finally
            {
                AppDomain.Unload(domain); // and the workers the program leaves behind with it
            }

            Assert.Equal(new[] { "second start's exit code: 0", "listed: Handed.mp3", "temp folder made: True", "temp folder removed: True",
                "keyword saved: " + keyword }, seen);
        }

        /// <summary>The program's run, in its own application domain; says what it saw.</summary>
        private sealed class ProgramRun : MarshalByRefObject
        {
            private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

            public string[] Run(string track, string keyword)
            {
                string keywordSetting = null, listed = null;
                int exitCode = -1;
                bool tempFolderMade = false;

                RunProgram(window =>
                {
                    using (Process second = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(MM).Assembly.Location + "\" \"" + track + "\"") { UseShellExecute = false }))
                    {
                        if (!second.WaitForExit(60000))
                        {
                            second.Kill(); // it opened a window of its own
                            Assert.True(false, "the second start didn't end");
                        }
                        exitCode = second.ExitCode;
                    }
                    ListView list = ((IxlaNex.Controls.MusicExplorerCtrl)typeof(MM).GetField("MusicExplorerCtr", Private).GetValue(window)).pLV;
                    for (DateTime until = DateTime.Now.AddSeconds(20); listed == null && DateTime.Now < until; Thread.Sleep(250))
                    {
                        window.Invoke(new MethodInvoker(delegate { listed = list.Items.Count == 1 ? list.Items[0].Text : null; }));
                    }

                    window.Invoke(new MethodInvoker(delegate
                    {
                        tempFolderMade = Directory.Exists(MM.TempPlayerPath);
                        TextBox keywordBox = ((IxlaNex.Controls.RadioFilterCtrl)typeof(MM).GetField("RadioFilterCtr", Private).GetValue(window)).pTxtKeyword;
                        keywordBox.Text = keyword;
                        keywordSetting = keywordBox.Name;
                    }));
                });

                return new[] { "second start's exit code: " + exitCode, "listed: " + listed, "temp folder made: " + tempFolderMade,
                    "temp folder removed: " + !Directory.Exists(MM.TempPath), "keyword saved: " + (MM.Settings.Load() ? MM.Settings.GetValue(keywordSetting, string.Empty) : "(not loaded)") };
            }

            /// <summary>
            /// Runs the program from ApplicationStart.Main until it ends. Once its main window has loaded, user runs (on
            /// another thread, with the window), then Options > Exit is chosen; the messages the program shows meanwhile
            /// (no music found, tips) are closed as a user would.
            /// </summary>
            private static void RunProgram(Action<MM> user)
            {
                TestProgram.LoadSysFiles();
                bool closed = false, used = false;
                Exception failure = null;

                Thread driver = new Thread(delegate()
                {
                    try
                    {
                        MM window = null;
                        DateTime exitChosen = DateTime.MinValue;
                        for (DateTime until = DateTime.Now.AddSeconds(120); !closed; Thread.Sleep(250))
                        {
                            Assert.True(DateTime.Now < until, "the program didn't close");
                            window = window ?? Application.OpenForms.OfType<MM>().FirstOrDefault(f => f.IsHandleCreated);
                            if (window == null || window.IsDisposed) { continue; }
                            bool loaded = false;
                            window.Invoke(new MethodInvoker(delegate
                            {
                                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != window && f.Modal).ToArray()) { box.Close(); }
                                loaded = (bool)typeof(MM).GetField("FormLoaded", Private).GetValue(window) &&
                                    !((BackgroundWorker)typeof(MM).GetField("MMLoader", Private).GetValue(window)).IsBusy;
                            }));
                            if (!loaded || (DateTime.Now - exitChosen).TotalSeconds < 5) { continue; }
                            if (!used) { used = true; user(window); }
                            exitChosen = DateTime.Now;
                            window.Invoke(new MethodInvoker(delegate { typeof(MM).GetMethod("tsmiExit_Click", Private).Invoke(window, new object[] { window, EventArgs.Empty }); }));
                        }
                    }
                    catch (Exception ex)
                    {
                        if (closed) { return; } // the window went while it was being asked
                        failure = ex;
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToArray()) { form.BeginInvoke(new MethodInvoker(form.Close)); }
                    }
                });
                driver.IsBackground = true;
                driver.Start();

                typeof(ApplicationStart).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new string[0] });
                closed = true;

                driver.Join(10000);
                Assert.Null(failure);
                Assert.True(used, "the main window didn't load");
            }
        }

        /// <summary>
        /// Issue 19: Options > Send to Taskbar hides the shown main window, and the tray icon's Open shows it again. Mono's
        /// Form.Visible says false either way: whether the X window is mapped is in Mono's own record of it (Hwnd).
        /// </summary>
        [Fact]
        public void SendToTaskbarHidesTheWindowAndTheTrayIconsOpenShowsIt()
        {
            TestProgram.LoadSysFiles();
            Type hwnd = typeof(Form).Assembly.GetType("System.Windows.Forms.Hwnd");
            using (StartedWindow window = new StartedWindow())
            {
                Func<bool> mapped = () => (bool)hwnd.GetField("mapped", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(
                    hwnd.GetMethod("ObjectFromHandle").Invoke(null, new object[] { window.MM.Handle }));
                window.MM.Show();
                Assert.True(Pump.Until(mapped, 10));

                window.Call("tsmiTaskbar_Click", window.MM, EventArgs.Empty);
                Application.DoEvents();
                Assert.False(mapped());

                NotifyIcon tray = (NotifyIcon)typeof(MM).GetField("NotifyIcon", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window.MM);
                tray.ContextMenu.MenuItems[0].PerformClick();
                Assert.True(Pump.Until(mapped, 10));
            }
        }
    }
}
