/*
 * IFileSystemManager from ContainerManager: defaults from GeckoGripperProtocol.xml, a save and load
 * round trip through FilePathsConfig.FilePath, and a missing file.
 */
using System.IO;
using AlsaLio.Gecko.Domain.Models;
using AlsaLio.Gecko.Infrastructure.FileSystem;
using AlsaLio.Gecko.Infrastructure.FileSystem.Config;
using AlsaLio.Gecko.IoC;
using Xunit;

namespace AlsaLio.Gecko.Tests
{
    /// <summary>
    /// The tests here set the static FilePathsConfig.FilePath, and the collection keeps them from
    /// running beside the other Gripper classes.
    /// </summary>
    [Collection("Gripper")]
    public class FileSystemManagerTests
    {
        private readonly IFileSystemManager _fileSystemManager = ContainerManager.Resolve<IFileSystemManager>();

        [Fact]
        public void LoadDefaultGripperGeckoSettings_TakesTheProtocolDefaults()
        {
            GripperSettingsModel settings = _fileSystemManager.LoadDefaultGripperGeckoSettings();

            Assert.Equal(10, settings.PreloadForceSpec);
            Assert.Equal(50, settings.UltrasonicRange);
            Assert.Equal(0, settings.PadPosition);
            Assert.Equal(1, settings.GripperType);
            // ForceSpec defaults to -1. When a line is sent, GeckoGripperDevice leaves a stored
            // setting unchanged wherever the field is -1.
            Assert.Equal(-1, settings.ForceSpec);
        }

        [Fact]
        public void SaveThenLoad_GivesBackTheSavedSettings_ExceptIgnoredOnes()
        {
            // GetTempFileName creates an empty file at a unique path, and the save overwrites it.
            string path = Path.GetTempFileName();
            var saved = new GripperSettingsModel { GripperType = 2, GripperMode = 1, Gripper = 0, PreloadForceSpec = 12.5, UltrasonicRange = 40, PadPosition = 1, CleanAnalog = 3.5m, Units = 2, VelocitySpec = 7, Baseline = 1, CleanDigital = 1 };

            Assert.True(_fileSystemManager.SaveGripperGeckoSettings(saved, path));
            FilePathsConfig.FilePath = path;
            GripperSettingsModel loaded = _fileSystemManager.LoadGripperGeckoSettings();
            // The file is deleted before the asserts, so a failing assert does not leave it
            // behind.
            File.Delete(path);

            Assert.Equal(2, loaded.GripperType);
            Assert.Equal(1, loaded.GripperMode);
            Assert.Equal(0, loaded.Gripper);
            Assert.Equal(12.5, loaded.PreloadForceSpec);
            Assert.Equal(40, loaded.UltrasonicRange);
            Assert.Equal(1, loaded.PadPosition);
            Assert.Equal(3.5m, loaded.CleanAnalog);
            Assert.Equal(2, loaded.Units);
            Assert.Equal(7, loaded.VelocitySpec);
            // Baseline and CleanDigital were saved as 1 but come back as 0: they are not kept
            // through a save and load.
            Assert.Equal(0, loaded.Baseline);
            Assert.Equal(0, loaded.CleanDigital);
        }

        [Fact]
        public void LoadGripperGeckoSettings_MissingFile_GivesNull()
        {
            // A missing file must give null, not an exception.
            FilePathsConfig.FilePath = Path.Combine(Path.GetTempPath(), "no-such-gripper-settings.xml");

            Assert.Null(_fileSystemManager.LoadGripperGeckoSettings());
        }
    }
}
