/*
 * Defines the gripper operations that the service layer forwards to: settings, baseline and
 * connect requests, the plotting stream and its event, the error log, the network change and the
 * disconnect. Each request method returns the device's reply as a GripperResponseModel.
 */
using AlsaLio.Gecko.Domain.Models;
using System;
using System.Threading.Tasks;

namespace AlsaLio.Gecko.Infrastructure.Gripper
{
    /// <summary>
    /// Interface of the gripper manager
    /// </summary>
    public interface IGripperManager
    {
        /// <summary>
        /// Occurs for each parsed line of the plotting stream.
        /// </summary>
        event EventHandler<GripperResponseModel> PlottingDataReceived;

        /// <summary>
        /// Sends the settings as a command and parses the reply.
        /// </summary>
        /// <param name="aIpAddress">IP address</param>
        /// <param name="port">port</param>
        /// <param name="requestModel">settings to send</param>
        Task<GripperResponseModel> SendCommandAsync(string aIpAddress, string port, GripperSettingsModel requestModel);

        /// <summary>
        /// Sends the baseline command and parses the reply.
        /// </summary>
        /// <param name="aIpAddress">IP address</param>
        /// <param name="port">port</param>
        Task<GripperResponseModel> SendBaselineCommandAsync(string aIpAddress, string port);

        /// <summary>
        /// Sends the message and keeps the raw reply.
        /// </summary>
        /// <param name="ipAddress">IP address</param>
        /// <param name="port">port</param>
        /// <param name="message">message to send</param>
        Task<GripperResponseModel> ConnectToGripper(string ipAddress, string port, string message);

        /// <summary>
        /// Starts the plotting stream; completes when the stream ends.
        /// </summary>
        /// <param name="aIpAddress">IP address</param>
        /// <param name="port">port</param>
        /// <param name="requestModel">settings to send</param>
        Task<GripperResponseModel> StartPlottingData(string aIpAddress, string port, GripperSettingsModel requestModel);

        /// <summary>
        /// Sends the stop request for the plotting stream.
        /// </summary>
        /// <param name="aIpAddress">IP address</param>
        /// <param name="port">port</param>
        /// <param name="requestModel">settings to send</param>
        Task<GripperResponseModel> StopPlottingData(string aIpAddress, string port, GripperSettingsModel requestModel);

        /// <summary>
        /// Loads the error log.
        /// </summary>
        /// <param name="ipAddress">IP address</param>
        /// <param name="port">port</param>
        /// <param name="message">message that loads the log</param>
        Task<GripperResponseModel> LoadError(string ipAddress, string port, string message);

        /// <summary>
        /// Clears the error log, then loads it again.
        /// </summary>
        /// <param name="ipAddress">IP address</param>
        /// <param name="port">port</param>
        /// <param name="clearMessage">message that clears the log</param>
        /// <param name="loadMessage">message that loads the log</param>
        Task<GripperResponseModel> ClearError(string ipAddress, string port, string clearMessage, string loadMessage);

        /// <summary>
        /// Sends the network settings message.
        /// </summary>
        /// <param name="ipAddress">IP address</param>
        /// <param name="port">port</param>
        /// <param name="message">message to send</param>
        Task<GripperResponseModel> ChangeIpConfig(string ipAddress, string port, string message);

        /// <summary>
        /// Disconnect and cleanup
        /// </summary>
        void Disconnect();
    }
}
