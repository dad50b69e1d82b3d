/*
 * Process-wide settable paths; FilePath decides where saved settings load from.
 */
namespace AlsaLio.Gecko.Infrastructure.FileSystem.Config
{
    public static class FilePathsConfig
    {
        public static string FilePath { get; set; }
        public static string DefaultSettingsFilePath { get; set; }
    }

}
