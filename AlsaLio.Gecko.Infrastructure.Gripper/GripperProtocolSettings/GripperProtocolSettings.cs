/*
 * Loads the parameter list from GeckoGripperProtocol.xml in the application's base directory. It
 * keeps the list in a lazily created shared instance that GripperManager reads on every request
 * and reply. A missing or unreadable file leaves ProtocolSettings null, which makes request
 * building return an empty string.
 */
namespace AlsaLio.Gecko.Infrastructure.Gripper.GripperProtocolSettings
{
    using NLog.Interfaces;
    using System;
    using System.IO;
    using System.Xml.Serialization;

    public class GripperProtocolSettings
    {
        private const string FileName = "GeckoGripperProtocol.xml";

        private static GripperProtocolSettings _instance;

        private readonly ILoggerService _loggerService = new NLog.LoggerService();

        private readonly string _mainDirectory = AppDomain.CurrentDomain.BaseDirectory;

        public GeckoGripperProtocolSettings ProtocolSettings { get; set; }

        /// <summary>
        /// The file is read only once, on first access, so later edits to it are not picked up.
        /// </summary>
        public static GripperProtocolSettings Instance => _instance ?? (_instance = new GripperProtocolSettings());
        public GripperProtocolSettings()
        {
            this.ProtocolSettings = LoadGeckoGripperProtocolSettings();
        }

        public GeckoGripperProtocolSettings LoadGeckoGripperProtocolSettings()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(GeckoGripperProtocolSettings));
                if (File.Exists(_mainDirectory + FileName))
                {
                    using (StreamReader rd = new StreamReader(_mainDirectory + FileName))
                        return (GeckoGripperProtocolSettings)serializer.Deserialize(rd);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                _loggerService?.Error(ex.Message);
                return null;
            }
        }
    }
}
