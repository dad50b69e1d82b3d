namespace AlsaLio.Gecko.Domain.Models
{
    /// <summary>
    /// Gripper Response Model
    /// </summary>
    public class GripperResponseModel
    {
        /// <summary>
        /// Gets or sets response message.
        /// </summary>
        /// <value>
        /// The response message.
        /// </value>
        public string ResponseMessage { get; set; }

        /// <summary>
        /// Gets or sets error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets gripper connection status.
        /// </summary>
        public bool IsGripperConnected { get; set; }

        /// <summary>
        /// Gets or sets gripper response model.
        /// </summary>
        public GeckoGripperResponseModel GeckoGripperResponseModel { get; set; }
    }
}
