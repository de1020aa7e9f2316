using System.IO;
using MusicManager.BackgroundWorkers;
using MusicManager.Classes;
using Xunit;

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
    }
}
