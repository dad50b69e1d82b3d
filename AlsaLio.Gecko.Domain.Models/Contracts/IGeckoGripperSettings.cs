namespace AlsaLio.Gecko.Domain.Models.Contracts
{
    /// <summary>
    /// Gripper Application Settings.
    /// </summary>
    public interface IGeckoGripperSettings
    {
        /// <summary>
        /// Gets or sets baseline
        /// </summary>
        int Baseline { get; set; }
       
        /// <summary>
        /// Gets or sets pad position
        /// </summary>
        int PadPosition { get; set; }

        /// <summary>
        /// Gets or sets save to SD card
        /// </summary>
        int SaveToSdCard { get; set; }

        /// <summary>
        /// Gets or sets continuous packets
        /// </summary>
        int ContinuousPackets { get; set; }

        /// <summary>
        /// Gets or sets force specification
        /// </summary>
        int ForceSpec { get; set; }

        /// <summary>
        /// Gets or sets preload force
        /// </summary>
        double PreloadForceSpec { get; set; }

        /// <summary>
        /// Gets or sets ultrasonic range
        /// </summary>
        double UltrasonicRange { get; set; }

        /// <summary>
        /// Gets or sets clean analog
        /// </summary>
        decimal CleanAnalog { get; set; }

        /// <summary>
        /// Gets or sets clean digital
        /// </summary>
        byte CleanDigital { get; set; }

        /// <summary>
        /// Gets or sets gripper mode
        /// </summary>
        int GripperMode { get; set; }

        /// <summary>
        /// Gets or sets position specification
        /// </summary>
        int PositionSpec { get; set; }

        /// <summary>
        /// Gets or sets gripper close or open
        /// </summary>
        int Gripper { get; set; }

        /// <summary>
        /// Gets or sets control mode
        /// </summary>
        int ControlMode { get; set; }

        /// <summary>
        /// Gets or sets velocity specification
        /// </summary>
        int VelocitySpec { get; set; }

        /// <summary>
        /// Gets or sets bump sensitivity specification
        /// </summary>
        int BumpSensivitySpec { get; set; }
    }
}
