/*
 * Tests Burner against a CD drive given by MM_CD_DRIVE, a fresh folder that stands for a blank 700
 * MB, 80-minute disc. The constructor sets the variable and Dispose clears it. One test checks the
 * size and time limits and the message shown for each failure, answering the message box through
 * TestProgram. Two tests run a whole burn through the Burn helper. The helper records each status
 * from ProgressChanged, runs the worker's reports at once on the worker's thread, and waits until
 * RunWorkerCompleted fires.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MusicManager.BackgroundWorkers;
using Xunit;

namespace MusicManager.Tests
{
    /// <summary>
    /// Burning on the stand-in CD drive: a folder named by MM_CD_DRIVE is the drive and its blank 700 MB, 80 minutes disc.
    /// </summary>
    public class BurnTests : IDisposable
    {
        /// <summary>
        /// 700 × 1024 × 1024 bytes, the blank disc's capacity, which the message later shows as
        /// "Available: 700 MB".
        /// </summary>
        private const long DiscBytes = 734003200;

        private readonly string Disc;

        public BurnTests()
        {
            TestProgram.LoadSysFiles();
            // Each test instance gets its own folder, so files left by one test don't take space
            // on another test's disc.
            Disc = TestProgram.NewFolder("cd");
            Environment.SetEnvironmentVariable("MM_CD_DRIVE", Disc);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MM_CD_DRIVE", null);
        }

        [Fact]
        public void WhatFitsIsTheDiscsFreeSpaceOrTime()
        {
            string shown = null;
            bool fits = true;

            Burner burner = new Burner();
            Assert.True(burner.CanBurnSize(DiscBytes, false));
            // 80 × 60 = 4800 seconds fits exactly; 4801 is one second too many.
            Assert.True(burner.CanBurnTime(80 * 60, false));
            Assert.False(burner.CanBurnTime(80 * 60 + 1, false));
            // With true, the check shows a message box; the helper clicks btnOK and returns what
            // was shown as title|text.
            shown = TestProgram.AnswerMessageBox(() => fits = burner.CanBurnSize(800L * 1024 * 1024, true), "btnOK");
            Assert.False(fits);
            // 800 MB is 838860800 bytes, more than the 734003200 the disc holds.
            Assert.Equal("Not Enough Space|There is not enough space on the CD." + Environment.NewLine + "Available: 700 MB" + Environment.NewLine + "Required: 800 MB", shown);

            // a disc that already holds data: what is left of it
            using (FileStream filler = new FileStream(Path.Combine(Disc, "data.bin"), FileMode.Create))
            {
                // Leaves exactly 1000 bytes free; a new Burner is made after each change to the
                // disc.
                filler.SetLength(DiscBytes - 1000);
            }
            burner = new Burner();
            // 1000 bytes fit exactly and 1001 bytes do not.
            Assert.True(burner.CanBurnSize(1000, false));
            Assert.False(burner.CanBurnSize(1001, false));

            // a full disc, then no drive at all
            using (FileStream filler = new FileStream(Path.Combine(Disc, "data.bin"), FileMode.Open))
            {
                // With no bytes left, the message reports that no blank disc is present rather
                // than that space is short.
                filler.SetLength(DiscBytes);
            }
            shown = TestProgram.AnswerMessageBox(() => fits = new Burner().CanBurnSize(1, true), "btnOK");
            Assert.False(fits);
            Assert.Equal("No Blank CD|Please insert a blank writable CD into the CD burner.", shown);

            // With no variable set, there is no drive at all.
            Environment.SetEnvironmentVariable("MM_CD_DRIVE", null);
            shown = TestProgram.AnswerMessageBox(() => fits = new Burner().CanBurnSize(1, true), "btnOK");
            Assert.False(fits);
            Assert.Equal("No CD Burner|No CD burner was found on this computer.", shown);
        }

        [Fact]
        public void ABurnStepsThroughItsStatusesToFinished()
        {
            string music = TestProgram.NewFolder("music");
            List<string> files = new List<string>
            {
                TestMp3.Write(music, "Alpha", "Artist A", 2),
                TestMp3.Write(music, "Beta", "Artist B", 3),
                TestMp3.Write(music, "Gamma", "Artist C", 4)
            };

            List<Burner.BurnStatus> seen = Burn(files, false);

            Assert.Equal(Burner.BurnStatus.Finished, seen.Last());
            // Every status reported is one of these three, so none is Cancelled.
            Assert.All(seen, status => Assert.Contains(status, new[] { Burner.BurnStatus.Preparing, Burner.BurnStatus.Burning, Burner.BurnStatus.Finished }));
            Assert.Equal(new[] { "Alpha.mp3", "Beta.mp3", "Gamma.mp3" }, Directory.GetFiles(Disc).Select(Path.GetFileName).OrderBy(f => f));
            // Each copy has its source's byte length.
            Assert.All(files, file => Assert.Equal(new FileInfo(file).Length, new FileInfo(Path.Combine(Disc, Path.GetFileName(file))).Length));
        }

        [Fact]
        public void ABurnCancelledOnItsFirstReportEndsCancelled()
        {
            string music = TestProgram.NewFolder("music");
            // A single file with a far larger last argument than the other test uses, so the burn
            // is still running when the first report cancels it.
            List<string> files = new List<string> { TestMp3.Write(music, "Long", "Artist L", 600) };

            List<Burner.BurnStatus> seen = Burn(files, true);

            // The first report is made before the cancel takes effect.
            Assert.Contains(seen.First(), new[] { Burner.BurnStatus.Preparing, Burner.BurnStatus.Burning });
            Assert.Equal(Burner.BurnStatus.Cancelled, seen.Last());
        }

        /// <summary>Burns the files as the Burn tab does (the size checked first); the statuses reported, then the final one.</summary>
        private List<Burner.BurnStatus> Burn(List<string> files, bool cancelOnFirstReport)
        {
            Burner burner = new Burner();
            List<Burner.BurnStatus> seen = new List<Burner.BurnStatus>();
            bool completed = false;
            // The handler runs on the worker's thread, so seen is locked against the test thread,
            // which reads it after completion.
            burner.ProgressChanged += delegate
            {
                lock (seen)
                {
                    seen.Add(burner.pStatus);
                    // Every report asks to cancel, so the cancel takes effect from the first
                    // report on.
                    if (cancelOnFirstReport) burner.CancelAsync();
                }
            };
            burner.RunWorkerCompleted += delegate { completed = true; };

            // The size is checked first, as the Burn tab does; the test fails here if the files
            // don't fit.
            Assert.True(burner.CanBurnSize(files.Sum(f => new FileInfo(f).Length), false));
            burner.pFilesToBurn = files;
            burner.pCDLabel = "Test Disc";
            // Set before RunWorkerAsync, which takes the current context at that point.
            SynchronizationContext.SetSynchronizationContext(new AtOnceContext()); // its reports at once, on its thread (not when a window's or the pool's thread gets to them)
            burner.RunWorkerAsync();
            // False here, meaning the wait ran out before completion, fails the test.
            Assert.True(Pump.Until(() => completed, 30));

            lock (seen)
            {
                Assert.NotEmpty(seen);
                // The final status is added after all reports, so the last entry is the end state
                // even if no report carried it.
                seen.Add(burner.pStatus);
                return new List<Burner.BurnStatus>(seen);
            }
        }

        /// <summary>Runs what is posted at once, on the thread that posts it (a null context queues it to the thread pool, which may be busy for seconds).</summary>
        private sealed class AtOnceContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                d(state);
            }

            public override SynchronizationContext CreateCopy()
            {
                // Returns this same instance, so copies still run what is posted at once.
                return this;
            }
        }
    }
}
