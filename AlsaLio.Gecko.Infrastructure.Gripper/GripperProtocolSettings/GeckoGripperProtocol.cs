/*
 * Holds one parsed reply. GripperManager matches these property names by reflection to the
 * parameter names in the protocol XML and converts each comma-separated field to the property's
 * type. AutoMapper then copies the values by name to GeckoGripperResponseModel. An XML parameter
 * whose name matches no property here is skipped during parsing.
 */
namespace AlsaLio.Gecko.Infrastructure.Gripper.GripperProtocolSettings
{
    public class GeckoGripperProtocol
    {
        public string Header { get; set; }
        public int Baseline { get; set; }
        public int GripperMode { get; set; }
        public int ContinuousPackets { get; set; }
        public int PadPosition { get; set; }
        public int SaveToSdCard { get; set; }
        public double PreloadForceSpec { get; set; }
        public int UltrasonicRange { get; set; }
        public int CleanDigital { get; set; }
        public decimal CleanAnalog { get; set; }
        public int PreloadDigital { get; set; }
        public int PartPresence { get; set; }
        public int Wear { get; set; }
        public int ErrorDigital { get; set; }
        public int ErrorAnalog { get; set; }
        public double PreloadForce { get; set; }
        public double PreloadForceDeriv { get; set; }
        public int GripperActionComplete { get; set; }
        public double UltrasonicRangeSensor { get; set; }
        public int OutFormatFlag { get; set; }
        public int Units { get; set; }
        public int Reserved3 { get; set; }
        public int Reserved4 { get; set; }
        public string Checksum { get; set; }
        public string Footer { get; set; }
    }
}
