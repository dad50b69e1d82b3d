/*
 * Defines saving and loading gripper settings as XML, and building them from the protocol defaults.
 */
using AlsaLio.Gecko.Domain.Models;

namespace AlsaLio.Gecko.Infrastructure.FileSystem
{
    /// <summary>
    /// Interface of the settings file manager
    /// </summary>
    public interface IFileSystemManager
    {
        /// <summary>
        /// Saves the settings to the file; false on failure.
        /// </summary>
        /// <param name="settings">settings to save</param>
        /// <param name="filePath">file path</param>
        bool SaveGripperGeckoSettings(GripperSettingsModel settings, string filePath);

        /// <summary>
        /// Loads the settings from FilePathsConfig.FilePath; null when missing or unreadable.
        /// </summary>
        GripperSettingsModel LoadGripperGeckoSettings();

        /// <summary>
        /// Builds settings from the protocol's default values; null when one does not convert.
        /// </summary>
        GripperSettingsModel LoadDefaultGripperGeckoSettings();
    }
}
