/*
 * Tests the Split tab from the Music tab's menu through to the written files, and the splitter
 * worker on its own. The first test writes a ten-second mp3 into a fresh folder and lists it in
 * the Music tab. It then opens Split from the track's menu, steps the position forward four times
 * and splits, checking the list, the parts' durations and tags, and that the source remains. The
 * second test drives TrackSplitter directly on a raw byte file: a cut, a refused overwrite and an
 * empty left side. Private fields and handlers are reached by name through reflection (Get, Call),
 * so renaming them in the controls breaks these tests.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IxlaNex.Controls;
using MusicManager.BackgroundWorkers;
using MusicManager.Controls;
using Xunit;

namespace MusicManager.Tests
{
    /// <summary>
    /// The Split tab: a track of the Music tab split at a position into two tracks (SplitTracksCtrl, TrackSplitter).
    /// </summary>
    public class SplitTests
    {
        public SplitTests()
        {
            TestProgram.LoadSysFiles();
        }

        [Fact]
        public void ATrackSplitAtFourSecondsGivesTwoTaggedTracksOfFourAndSixSeconds()
        {
            string music = TestProgram.NewFolder("Split Music");
            string concert = TestMp3.Write(music, "Concert", "The Band", 10);
            using (StartedWindow window = new StartedWindow())
            {
                // the Music tab on the folder, as its Browse button sets it; the track's menu: Split
                window.MM.pSettingsCtr.pPlayerCtrl.pTxtMusicTabFolder.Text = music;
                window.Call("LoadMusicList", false);
                MusicExplorerCtrl explorer = (MusicExplorerCtrl)typeof(global::MusicManager.MusicManager).GetField("MusicExplorerCtr", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window.MM);
                // The folder is searched in the background: both the single listed item and an
                // idle searcher are awaited before the track can be selected, with 60 seconds
                // allowed.
                Assert.True(Pump.Until(() => explorer.pLV.Items.Count == 1 && !explorer.pFileSearcher.IsBusy, 60));
                IntPtr handle = explorer.pLV.Handle;    // Mono selects in a list that has its window
                explorer.pLV.Items[0].Selected = true;
                // The menu handler is invoked with a MenuItem whose text is Split, as a click on
                // that item would; the Split tab must then be among the main tab's pages.
                typeof(MusicExplorerCtrl).GetMethod("contextMnuItem_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(explorer, new object[] { new MenuItem("Split"), EventArgs.Empty });
                Assert.Contains(window.MM.pTabSplit, window.MM.pMainTab.TabPages.Cast<TabPage>());

                // the track selected, four steps forward, the names typed, Split
                SplitTracksCtrl split = window.MM.pSplitTracksCtrl;
                ListView list = Get<ListView>(split, "lvTracks");
                // Reading Handle makes the tracks list create its window, for the same reason as
                // the Music tab's list above; the value is not used.
                handle = list.Handle;
                list.Items[0].Selected = true;
                // Four seek-right clicks must land on 00:00:04, as the assert after the loop
                // checks.
                for (int i = 0; i < 4; i++)
                {
                    Call(split, "btnSeekRight_Click");
                }
                Assert.Equal("00:00:04", Get<Control>(split, "txtTime").Text);
                Get<ResizableEqualTextFieldsCtrl>(split, "trackNamesCtrl").GetField(0).Text = "Concert Part 1";
                Get<ResizableEqualTextFieldsCtrl>(split, "trackNamesCtrl").GetField(1).Text = "Concert Part 2";
                Call(split, "btnSplit_Click");
                // The split runs in the background; the list grows from one item to three once
                // both parts are listed.
                Assert.True(Pump.Until(() => list.Items.Count == 3, 60));

                // A cut at 4 s of the 10 s source gives 4 s and 6 s parts, listed after the source
                // itself.
                Assert.Equal("1.  Concert.mp3|00:00:10,2.  Concert Part 1.mp3|00:00:04,3.  Concert Part 2.mp3|00:00:06",
                    string.Join(",", list.Items.Cast<ListViewItem>().Select(i => i.Text + "|" + i.SubItems[1].Text)));
                foreach (Tuple<string, double> part in new[] { Tuple.Create("Concert Part 1.mp3", 4.0), Tuple.Create("Concert Part 2.mp3", 6.0) })
                {
                    using (TagLib.File file = TagLib.File.Create(Path.Combine(music, part.Item1)))
                    {
                        Assert.InRange(file.Properties.Duration.TotalSeconds, part.Item2 - 0.1, part.Item2 + 0.1);
                        Assert.Equal("The Band|Album", file.Tag.FirstPerformer + "|" + file.Tag.Album);
                    }
                }
                // The source file stays in place: splitting writes the parts beside it.
                Assert.True(File.Exists(concert));
            }
        }

        [Fact]
        public void TheSplitterCutsAtTheLengthGivenAndNeverOverwritesATrack()
        {
            string folder = TestProgram.NewFolder("split");
            // Bytes i * 7 truncated to a byte give content that varies along the file, so the
            // compared slices depend on where the cut falls.
            byte[] bytes = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            FileInfo source = new FileInfo(Path.Combine(folder, "source.bin"));    // no tags to copy: the bytes alone
            File.WriteAllBytes(source.FullName, bytes);
            // Each call builds a fresh TrackSplitter on the same source and folder, always with
            // right.bin as the right side; only the cut length and the left name change, and the
            // status is read once the worker is idle.
            Func<long, string, TrackSplitter.SplitStatus> split = (length, left) =>
            {
                TrackSplitter splitter = new TrackSplitter();
                splitter.pSourceFile = source;
                splitter.pOutputFolder = new DirectoryInfo(folder);
                splitter.pLeftSideFilePath = Path.Combine(folder, left);
                splitter.pRightSideFilePath = Path.Combine(folder, "right.bin");
                splitter.pLeftSideFileLenght = length;
                splitter.RunWorkerAsync();
                Assert.True(Pump.Until(() => !splitter.IsBusy, 60));
                return splitter.pStatus;
            };

            // 1500 bytes: the cut falls inside the second buffer read
            Assert.Equal(TrackSplitter.SplitStatus.Success, split(1500, "left.bin"));
            // Left gets bytes 0 to 1499 and right gets 1500 to 2999, so together they rebuild the
            // source.
            Assert.Equal(bytes.Take(1500), File.ReadAllBytes(Path.Combine(folder, "left.bin")));
            Assert.Equal(bytes.Skip(1500), File.ReadAllBytes(Path.Combine(folder, "right.bin")));

            // the right side's name taken: an error, and the tracks there are left as they were
            Assert.Equal(TrackSplitter.SplitStatus.Error, split(1000, "other.bin"));
            // right.bin is left over from the first split, so this run returns Error without
            // writing other.bin, and right.bin keeps its 1500 bytes.
            Assert.False(File.Exists(Path.Combine(folder, "other.bin")));
            Assert.Equal(1500, new FileInfo(Path.Combine(folder, "right.bin")).Length);

            // nothing on the left: nothing to split
            File.Delete(Path.Combine(folder, "right.bin"));
            // A zero length still reports Success, yet no right side is written.
            Assert.Equal(TrackSplitter.SplitStatus.Success, split(0, "other.bin"));
            Assert.False(File.Exists(Path.Combine(folder, "right.bin")));
        }

        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField return null and the
        /// call throw.
        /// </summary>
        private static T Get<T>(object control, string field)
        {
            return (T)control.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
        }

        private static void Call(object control, string method)
        {
            // Handlers get a null sender and EventArgs.Empty, so only handlers that ignore their
            // sender can be called this way.
            control.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { null, EventArgs.Empty });
        }
    }
}
