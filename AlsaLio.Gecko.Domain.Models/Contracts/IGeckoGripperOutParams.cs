namespace AlsaLio.Gecko.Domain.Models.Contracts
{
    /// <summary>
    /// IGeckoGripperOutParams interface
    /// </summary>
    public interface IGeckoGripperOutParams
    {
        /// <summary>
        /// Gets or sets packet header.
        /// </summary>
        string Header { get; set; }

        /// <summary>
        /// Gets or sets packet trailer.
        /// </summary>
        string Footer { get; set; }
          
        /// <summary>
        /// Gets or sets packet checksum
        /// </summary>
        string Checksum { get; set; }

        /// <summary>
        /// Gets or sets preload digital.
        /// </summary>
        int PreloadDigital { get; set; }

        /// <summary>
        /// Gets or sets part presence.
        /// </summary>
        int PartPresence { get; set; }
        
        /// <summary>
        /// Gets or sets wear index.
        /// </summary>
        int Wear { get; set; }

        /// <summary>
        /// Gets or sets error digital.
        /// </summary>
        int ErrorDigital { get; set; }

        /// <summary>
        /// Gets or sets error analog.
        /// </summary>
        int ErrorAnalog { get; set; }

        /// <summary>
        /// Gets or sets preload force.
        /// </summary>
        double PreloadForce { get; set; }

        /// <summary>
        /// Gets or sets preload force deriv.
        /// </summary>
        double PreloadForceDeriv { get; set; }

        /// <summary>
        /// Gets or sets gripper action complete.
        /// </summary>
        int GripperActionComplete { get; set; }

        /// <summary>
        /// Gets or sets ultrasonic range sensor.
        /// </summary>
        double UltrasonicRangeSensor { get; set; }

        /// <summary>
        /// Gets or sets out format flag.
        /// </summary>
        int OutFormatFlag { get; set; }

        /// <summary>
        /// Gets or sets gripper units.
        /// </summary>
        int Units { get; set; }

        /// <summary>
        /// Gets or sets reserved 3.
        /// </summary>
        int Reserved3 { get; set; }

        /// <summary>
        /// Gets or sets reserved 4.
        /// </summary>
        int Reserved4 { get; set; }
    }
}
