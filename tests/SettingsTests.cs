using System;
using System.IO;
using DRAVOLIX.WPF;
using Xunit;

namespace DRAVOLIX.Tests
{
    /// <summary>
    /// Under Mono the application data folder follows XDG_CONFIG_HOME at each call; the tests of
    /// one class run one after another, so each points it at a folder of its own.
    /// </summary>
    public class SettingsTests
    {
        private static string UseNewSettingsFolder()
        {
            string folder = Pictures.NewFolder();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            return folder;
        }

        [Fact]
        public void SavedOutputFolderIsReadBack()
        {
            UseNewSettingsFolder();

            new Settings { OutputPath = "/photos/cropped" }.Save();

            Assert.Equal("/photos/cropped", Settings.Read().OutputPath);
        }

        [Fact]
        public void ReadWithoutFileFallsBackToTheDesktopAndWritesIt()
        {
            string folder = UseNewSettingsFolder();

            Settings settings = Settings.Read();

            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), settings.OutputPath);
            Assert.True(File.Exists(Path.Combine(folder, "DRAVOLIX.xml")));
        }
    }
}
