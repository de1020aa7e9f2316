using System;
using System.Collections.Generic;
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
        /// The program, from ApplicationStart.Main to its main window, in a process of its own, as a user starts it (its
        /// state is static, and a run that doesn't end is stopped and fails here). While it runs, a second start with a
        /// track (as Explorer's "open with" does) hands the track to it, which lists it on its Music tab, and ends. Then a
        /// user types a radio keyword and chooses Options > Exit: the settings are saved on disk, and the temp folder the
        /// start made is removed.
        /// </summary>
        [Fact]
        public void SecondStartHandsItsFileOverAndTheCloseSavesTheSettingsAndRemovesTheTempFolder()
        {
            string track = Path.Combine(TestProgram.NewFolder("second-start"), "Handed.mp3");
            using (FileStream mp3 = File.Create(track))
            {
                // The file is 100 frames of 417 bytes, 41,700 bytes in all, each with the same
                // four leading bytes and zeros after them.
                byte[] frame = new byte[417];
                frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0x64;
                for (int i = 0; i < 100; i++) { mp3.Write(frame, 0, frame.Length); }
            }
            // The random suffix keeps a keyword saved by an earlier run from matching.
            string keyword = "jazz " + Guid.NewGuid().ToString("N").Substring(0, 6);

            List<string> seen = new List<string>();
            // The path and keyword are quoted so that spaces in them stay in one argument each.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(ProgramRun).Assembly.Location + "\" \"" + track + "\" \"" + keyword + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process run = new Process { StartInfo = start })
            {
                // Only lines with the prefix are kept. The handler runs on another thread, hence
                // the lock.
                run.OutputDataReceived += (sender, line) =>
                {
                    if (line.Data != null && line.Data.StartsWith(ProgramRun.Seen)) { lock (seen) seen.Add(line.Data.Substring(ProgramRun.Seen.Length)); }
                };
                run.Start();
                run.BeginOutputReadLine();
                // The timed wait gives the run 240 s, and a run that doesn't end is killed so it
                // doesn't outlive the test.
                bool ended = run.WaitForExit(240000);
                if (!ended) { run.Kill(); }
                Assert.True(ended, "the program didn't end");
                // The timed wait above doesn't wait for the redirected output; this one does.
                run.WaitForExit();    // its output read to the end
            }

            // The order matters; it is the order Run returns its lines in.
            Assert.Equal(new[] { "second start's exit code: 0", "listed: Handed.mp3", "temp folder made: True", "temp folder removed: True",
                "keyword saved: " + keyword }, seen);
        }

        /// <summary>The program's run, in the process of its own that the test starts; says what it saw (or why it failed).</summary>
        internal static class ProgramRun
        {
            internal const string Seen = "seen: ";
            private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

            /// <summary>The tests' assembly run as a program: the track to hand over and the keyword to type.</summary>
            [STAThread]
            private static int Main(string[] args)
            {
                try
                {
                    foreach (string line in Run(args[0], args[1])) { Console.WriteLine(Seen + line); }
                    return 0;
                }
                catch (Exception ex)
                {
                    // Newlines are replaced so the whole exception stays in one line the test
                    // picks up. The exit code is 1 on failure.
                    Console.WriteLine(Seen + ex.ToString().Replace('\n', ' '));
                    return 1;
                }
            }

            private static string[] Run(string track, string keyword)
            {
                string keywordSetting = null, listed = null;
                // The value stays −1 if the second start never ran.
                int exitCode = -1;
                bool tempFolderMade = false;

                RunProgram(window =>
                {
                    // The second start gets only the track, and it has to hand the track over and
                    // end.
                    using (Process second = Process.Start(new ProcessStartInfo("mono", "\"" + typeof(MM).Assembly.Location + "\" \"" + track + "\"") { UseShellExecute = false }))
                    {
                        if (!second.WaitForExit(60000))
                        {
                            second.Kill(); // it opened a window of its own
                            // This throws on the driver thread, whose catch reports it.
                            Assert.True(false, "the second start didn't end");
                        }
                        exitCode = second.ExitCode;
                    }
                    ListView list = ((IxlaNex.Controls.MusicExplorerCtrl)typeof(MM).GetField("MusicExplorerCtr", Private).GetValue(window)).pLV;
                    // The list belongs to the UI thread, so it is read there through Invoke, every
                    // 250 ms for up to 20 s.
                    for (DateTime until = DateTime.Now.AddSeconds(20); listed == null && DateTime.Now < until; Thread.Sleep(250))
                    {
                        window.Invoke(new MethodInvoker(delegate { listed = list.Items.Count == 1 ? list.Items[0].Text : null; }));
                    }

                    window.Invoke(new MethodInvoker(delegate
                    {
                        tempFolderMade = Directory.Exists(MM.TempPlayerPath);
                        TextBox keywordBox = ((IxlaNex.Controls.RadioFilterCtrl)typeof(MM).GetField("RadioFilterCtr", Private).GetValue(window)).pTxtKeyword;
                        keywordBox.Text = keyword;
                        // After the run, the setting is looked up under the box's name.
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

                // Main runs the message loop on this thread, while the driver polls on its own
                // thread.
                Thread driver = new Thread(delegate()
                {
                    try
                    {
                        MM window = null;
                        DateTime exitChosen = DateTime.MinValue;
                        for (DateTime until = DateTime.Now.AddSeconds(120); !closed; Thread.Sleep(250))
                        {
                            Assert.True(DateTime.Now < until, "the program didn't close");
                            // Invoke needs a window whose handle has been created.
                            window = window ?? Application.OpenForms.OfType<MM>().FirstOrDefault(f => f.IsHandleCreated);
                            if (window == null || window.IsDisposed) { continue; }
                            bool loaded = false;
                            window.Invoke(new MethodInvoker(delegate
                            {
                                // Modal boxes are closed on every poll, as a user would close
                                // them.
                                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f != window && f.Modal).ToArray()) { box.Close(); }
                                loaded = (bool)typeof(MM).GetField("FormLoaded", Private).GetValue(window) &&
                                    !((BackgroundWorker)typeof(MM).GetField("MMLoader", Private).GetValue(window)).IsBusy;
                                // Exit once used, while the account check (every 10 s) isn't calling the service: Mono's
                                // shutdown may hang on a web request still going (README, Limits)
                                if (used && (DateTime.Now - exitChosen).TotalSeconds >= 5 && !((BackgroundWorker)typeof(MM).GetField("AuthorizeHelper", Private).GetValue(window)).IsBusy)
                                {
                                    // Exit is clicked again at most every 5 s if the window hasn't
                                    // closed.
                                    exitChosen = DateTime.Now;
                                    typeof(MM).GetMethod("tsmiExit_Click", Private).Invoke(window, new object[] { window, EventArgs.Empty });
                                }
                            }));
                            // user runs off the UI thread, so its waits and Invokes don't block
                            // the message loop.
                            if (loaded && !used) { used = true; user(window); }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (closed) { return; } // the window went while it was being asked
                        failure = ex;
                        // BeginInvoke closes the forms without waiting, so Main returns and the
                        // failure gets reported.
                        foreach (Form form in Application.OpenForms.Cast<Form>().ToArray()) { form.BeginInvoke(new MethodInvoker(form.Close)); }
                    }
                });
                // A background driver can't keep the process alive after Main returns.
                driver.IsBackground = true;
                driver.Start();

                // The call returns only once the program's message loop ends.
                typeof(ApplicationStart).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { new string[0] });
                // Setting this ends the driver's loop and silences its errors from here on.
                closed = true;

                driver.Join(10000);
                Assert.Null(failure);
                Assert.True(used, "the main window didn't load");
            }
        }

        /// <summary>
        /// Options > Send to Taskbar hides the shown main window, and the tray icon's Open shows it again. Mono's
        /// Form.Visible says false either way: whether the X window is mapped is in Mono's own record of it (Hwnd).
        /// </summary>
        [Fact]
        public void SendToTaskbarHidesTheWindowAndTheTrayIconsOpenShowsIt()
        {
            TestProgram.LoadSysFiles();
            // Mono's internal window record is found by name.
            Type hwnd = typeof(Form).Assembly.GetType("System.Windows.Forms.Hwnd");
            using (StartedWindow window = new StartedWindow())
            {
                Func<bool> mapped = () => (bool)hwnd.GetField("mapped", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(
                    hwnd.GetMethod("ObjectFromHandle").Invoke(null, new object[] { window.MM.Handle }));
                // The window is shown first, so the hide afterwards has a mapped window to act on.
                window.MM.Show();
                Assert.True(Pump.Until(mapped, 10));

                window.Call("tsmiTaskbar_Click", window.MM, EventArgs.Empty);
                // One DoEvents pass lets the hide be processed before the check.
                Application.DoEvents();
                Assert.False(mapped());

                NotifyIcon tray = (NotifyIcon)typeof(MM).GetField("NotifyIcon", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window.MM);
                // Item 0 of the tray menu is Open.
                tray.ContextMenu.MenuItems[0].PerformClick();
                Assert.True(Pump.Until(mapped, 10));
            }
        }
    }
}
