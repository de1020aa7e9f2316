using MusicManager.Classes;
using Xunit;

namespace MusicManager.Tests
{
    /// <summary>
    /// The rules of Helper that the jobs rest on: the names a user gives to tracks and playlists, and the
    /// sizes and times the lists show (and sort by).
    /// </summary>
    public class FoundationTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so the system files are loaded again before
        /// every test.
        /// </summary>
        public FoundationTests()
        {
            TestProgram.LoadSysFiles();
        }

        [Fact]
        public void NewNamesAreValidatedAndARefusalSaysWhy()
        {
            // The lambda sets valid, so each assert checks the last validator run;
            // AnswerMessageBox returns null when no message was shown.
            bool valid = true;

            Assert.Null(TestProgram.AnswerMessageBox(() => valid = Helper.ValidateNewTrackName("Song (live) - 2"), "btnOK"));
            Assert.True(valid);

            // a track is a file: the characters Windows (and an iPod's disk) refuse, even where this system takes them
            foreach (string name in new[] { "AC:DC", "What?", "a/b", "x\\y", "say \"hi\"", "<b>", "a|b", "*" })
            {
                // Every refused character gives the same message, which lists all nine.
                string shown = TestProgram.AnswerMessageBox(() => valid = Helper.ValidateNewTrackName(name), "btnOK");
                Assert.False(valid, name);
                Assert.Equal("Invalid Name|A name can't contain any of these characters: \\ / : * ? \" < > |", shown);
            }

            // an empty name is refused for tracks, iPod tracks and playlists alike
            Assert.Equal("Invalid Name|Please enter a name.", TestProgram.AnswerMessageBox(() => valid = Helper.ValidateNewTrackName("   "), "btnOK"));
            Assert.False(valid);
            Assert.NotNull(TestProgram.AnswerMessageBox(() => valid = Helper.ValidateNewPlaylistName(string.Empty), "btnOK"));
            Assert.False(valid);
            Assert.NotNull(TestProgram.AnswerMessageBox(() => valid = Helper.ValidateNewIPodTrackName(null), "btnOK"));
            Assert.False(valid);

            // iPod tracks and playlists are names in the iPod's database, not files
            Assert.Null(TestProgram.AnswerMessageBox(() => valid = Helper.ValidateNewPlaylistName("Rock: 80's?"), "btnOK"));
            Assert.True(valid);
            Assert.Null(TestProgram.AnswerMessageBox(() => valid = Helper.ValidateNewIPodTrackName("AC/DC"), "btnOK"));
            Assert.True(valid);
        }

        [Fact]
        public void SizesAndTimesAsText()
        {
            // Units step by 1024, not 1000, and whole values drop the decimal: 1536 / 1024 = 1.5
            // KB.
            Assert.Equal("0 B", Helper.GetFileSizeString(0));
            Assert.Equal("1023 B", Helper.GetFileSizeString(1023));
            Assert.Equal("1 KB", Helper.GetFileSizeString(1024));
            Assert.Equal("1.5 KB", Helper.GetFileSizeString(1536));
            // 3.5 * 1024 * 1024 = 3,670,016 bytes, shown as 3.5 MB.
            Assert.Equal("3.5 MB", Helper.GetFileSizeString(3.5 * 1024 * 1024));

            // the iPod's size summaries, plain bytes or already with a unit, in the same text
            Assert.Equal("1.5 KB", Helper.FixSharepodSizeSummary("1536"));
            Assert.Equal("117.7 MB", Helper.FixSharepodSizeSummary("117.7 MB"));
            // Thousands separators are read as part of the number: 1,073,741,824 = 1024³, which is
            // exactly 1 GB.
            Assert.Equal("1 GB", Helper.FixSharepodSizeSummary("1,073,741,824"));
            // Text that is not a number comes back unchanged.
            Assert.Equal("n/a", Helper.FixSharepodSizeSummary("n/a"));

            // the player, burn and split times
            Assert.Equal("00:00:00", Helper.GetTimeStringFromSeconds(0));
            Assert.Equal("00:00:59", Helper.GetTimeStringFromSeconds(59));
            // 3725 = 3600 + 120 + 5, so 1 h 2 min 5 s.
            Assert.Equal("01:02:05", Helper.GetTimeStringFromSeconds(3725));
            Assert.Equal("27:46:40", Helper.GetTimeStringFromSeconds(100000)); // past a day: still hours

            // the burner's "time needed / time left on the disk"
            Assert.Equal("0 sec", Helper.GetLongTimeStringFromSeconds(0));
            // Zero parts are left out (60 gives "1 min", not "1 min 0 sec"), except for a total of
            // zero.
            Assert.Equal("1 min", Helper.GetLongTimeStringFromSeconds(60));
            // 4805 = 3600 + 20 * 60 + 5.
            Assert.Equal("1 h 20 min 5 sec", Helper.GetLongTimeStringFromSeconds(4805));
        }
    }
}
