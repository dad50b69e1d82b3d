using AlsaLio.Gecko.Domain.Models.Contracts;

namespace AlsaLio.Gecko.Domain.Models
{
    /// <summary>
    /// Gecko Gripper Response Model
    /// </summary>
    public class GeckoGripperResponseModel : IGeckoGripperOutParams
    {
        #region "Properties - IGeckoGripperOutParams"

        /// <summary>
        /// Gets or sets packet header.
        /// </summary>
        public string Header { get; set; }

        /// <summary>
        /// Gets or sets packet trailer.
        /// </summary>
        public string Footer{ get; set; }
          
        /// <summary>
        /// Gets or sets packet checksum
        /// </summary>
        public string Checksum { get; set; }

        /// <summary>
        /// Gets or sets preload digital.
        /// </summary>
        public int PreloadDigital{ get; set; }

        /// <summary>
        /// Gets or sets part presence.
        /// </summary>
        public int PartPresence{ get; set; }
      
        /// <summary>
        /// Gets or sets wear index.
        /// </summary>
        public int Wear{ get; set; }

        /// <summary>
        /// Gets or sets error digital.
        /// </summary>
        public int ErrorDigital{ get; set; }

        /// <summary>
        /// Gets or sets error analog.
        /// </summary>
        public int ErrorAnalog{ get; set; }

        /// <summary>
        /// Gets or sets preload force.
        /// </summary>
        public double PreloadForce{ get; set; }

        /// <summary>
        /// Gets or sets preload force deriv.
        /// </summary>
        public double PreloadForceDeriv{ get; set; }

        /// <summary>
        /// Gets or sets gripper action complete.
        /// </summary>
        public int GripperActionComplete{ get; set; }

        /// <summary>
        /// Gets or sets ultrasonic range sensor.
        /// </summary>
        public double UltrasonicRangeSensor{ get; set; }

        /// <summary>
        /// Gets or sets out format flag.
        /// </summary>
        public int OutFormatFlag{ get; set; }

        /// <summary>
        /// Gets or sets gripper units.
        /// </summary>
        public int Units{ get; set; }

        /// <summary>
        /// Gets or sets reserved 3.
        /// </summary>
        public int Reserved3{ get; set; }

        /// <summary>
        /// Gets or sets reserved 4.
        /// </summary>
        public int Reserved4{ get; set; }

        # endregion
    }
}
