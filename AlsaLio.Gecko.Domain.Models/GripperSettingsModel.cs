/*
 * Holds the gripper settings that are written to and read back from XML with XmlSerializer.
 * Several properties take different XML element names: GripperType is stored as "Gripper",
 * GripperMode as "ETH_IO", Gripper as "CloseOpen", PreloadForceSpec as "PreloadSpec",
 * UltrasonicRange as "Ultrasonic" and CleanAnalog as "CleanTime". The "Gripper" element therefore
 * maps to GripperType, not to the Gripper property. Baseline, SaveToSdCard, ContinuousPackets and
 * CleanDigital carry XmlIgnore, so they are never saved, and after a load they keep the values the
 * constructor left.
 */
using System;
using System.Xml.Serialization;
using AlsaLio.Gecko.Domain.Models.Contracts;


namespace AlsaLio.Gecko.Domain.Models
{
    /// <summary>
    /// Gripper Settings Model
    /// </summary>
    [Serializable]
    public class GripperSettingsModel : IGeckoGripperSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GripperSettingsModel"/> class.
        /// </summary>
        public GripperSettingsModel()
        {
            // XmlSerializer runs this parameterless constructor before it reads elements, so any
            // element missing from the file keeps the value set here.
            GripperType = 1;
            // These properties start at -1 rather than the int default of 0, so a value left
            // untouched here can be told apart from a value of 0 that was read from the file.
            ControlMode = -1;
            Gripper = -1;
            ForceSpec = -1;
            PositionSpec = -1;
            VelocitySpec = -1;
            BumpSensivitySpec = -1;
        }

        /// <summary>
        /// Gets or sets gripper type
        /// </summary>
        [XmlElement(ElementName = "Gripper")]
        public int GripperType { get; set; }

        /// <summary>
        /// Gets or sets baseline
        /// </summary>
        [XmlIgnore]
        public int Baseline { get; set; }

        /// <summary>
        /// Gets or sets save to SD card
        /// </summary>
        [XmlIgnore]
        public int SaveToSdCard { get; set; }

        /// <summary>
        /// Gets or sets gripper mode
        /// </summary>
        [XmlElement(ElementName = "ETH_IO")]
        public int GripperMode { get; set; }
        
        /// <summary>
        /// Gets or sets control mode
        /// </summary>
        public int ControlMode { get; set; }

        /// <summary>
        /// Gets or sets gripper close or open
        /// </summary>
        [XmlElement(ElementName = "CloseOpen")]
        public int Gripper { get; set; }

        /// <summary>
        /// Gets or sets Enable continous packets.
        /// </summary>
        [XmlIgnore]
        public int ContinuousPackets { get; set; }

        /// <summary>
        /// Gets or sets force specification
        /// </summary>
        public int ForceSpec { get; set; }

        /// <summary>
        /// Gets or sets position specification
        /// </summary>
        public int PositionSpec { get; set; }

        /// <summary>
        /// Gets or sets velocity specification
        /// </summary>
        public int VelocitySpec { get; set; }

        /// <summary>
        /// Gets or sets bump sensitivity specification
        /// </summary>
        public int BumpSensivitySpec { get; set; }

        /// <summary>
        /// Gets or sets preload force
        /// </summary>
        [XmlElement(ElementName = "PreloadSpec")]
        public double PreloadForceSpec { get; set; }

        /// <summary>
        /// Gets or sets ultrasonic range
        /// </summary>
        [XmlElement(ElementName = "Ultrasonic")]
        public double UltrasonicRange { get; set; }

        /// <summary>
        /// Gets or sets pad position
        /// </summary>
        public int PadPosition { get; set; }

        /// <summary>
        /// Gets or sets clean analog
        /// </summary>
        [XmlElement(ElementName = "CleanTime")]
        public decimal CleanAnalog { get; set; }

        /// <summary>
        /// Gets or sets clean digital
        /// </summary>
        [XmlIgnore]
        public byte CleanDigital { get; set; }

        /// <summary>
        /// Gets or sets units
        /// </summary>
        [XmlElement(ElementName = "Units")]
        public int Units { get; set; }
    }
}
