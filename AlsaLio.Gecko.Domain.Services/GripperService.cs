/*
 * Forwards each gripper request (connect, settings and baseline commands, error load and clear,
 * network change, disconnect) to the injected manager and returns its response unchanged. It also
 * relays the manager's streamed plotting data through its own event. The relay is wired up only
 * while plotting runs: StartPlottingData attaches a handler to the manager before the stream
 * starts, and StopPlottingData detaches it before asking the manager to stop. Subscribers to
 * PlottingDataReceived therefore get data only between those two calls, with this service as the
 * sender.
 */
using AlsaLio.Gecko.Domain.Models;
using AlsaLio.Gecko.Infrastructure.Gripper;
using System;
using System.Threading.Tasks;

namespace AlsaLio.Gecko.Domain.Services
{
    /// <summary>
    /// Represents the service layer for the gripper, which passes requests from the user interface (UI) to the gripper manager.
    /// </summary>
    public class GripperService
    {
        #region Private variables

        /// <summary>
        /// The single manager that every public method delegates to; it is shared state for both
        /// the request calls and the plotting subscription, and it is never replaced after
        /// construction.
        /// </summary>
        private readonly IGripperManager _gripperManager;

        #endregion

        #region Public events
        /// <summary>
        /// Occurs when plotting data is received.
        /// </summary>
        public event EventHandler<GripperResponseModel> PlottingDataReceived;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GripperService"/> class
        /// </summary>
        /// <param name="gripperManager">The manager that talks to the gripper device.</param>
        public GripperService(IGripperManager gripperManager)
        {
            // Stored as given; if null is passed, the first method call throws a
            // NullReferenceException rather than the constructor.
            _gripperManager = gripperManager;
        }
        #endregion

        #region Send command methods

        /// <summary>
        /// Sends command to gripper device
        /// </summary>
        /// <param name="aIpAddress">The IP address of the device.</param>
        /// <param name="port">The port of the device.</param>
        /// <param name="requestModel">The settings to send.</param>
        /// <returns>The response of the device.</returns>
        public async Task<GripperResponseModel> SendCommandAsync(string aIpAddress, string port, GripperSettingsModel requestModel)
        {
            // Like the other request methods, this adds no checks or transformation: argument
            // problems and exceptions from the manager reach the caller as they are.
            return await _gripperManager.SendCommandAsync(aIpAddress , port , requestModel);
        }

        /// <summary>
        /// Sends the gripper manager's baseline command asynchronously using the specified arguments.
        /// </summary>
        /// <param name="aIpAddress">The IP address of the device.</param>
        /// <param name="port">The port of the device.</param>
        /// <returns>The response of the device.</returns>
        public async Task<GripperResponseModel> SendBaselineCommandAsync(string aIpAddress, string port)
        {
            return await _gripperManager.SendBaselineCommandAsync(aIpAddress, port);
        }
        #endregion

        #region Connect to Gripper
        ///<summary>
        ///Connect to Gripper/Contact to device
        /// </summary>
        /// <param name="ipAddress">The IP address of the device.</param>
        /// <param name="port">The port of the device.</param>
        /// <param name="message">The message to send.</param>
        /// <returns>The response of the device.</returns>
        public async Task<GripperResponseModel> ConnectToGripper(string ipAddress, string port, string message)
        {
            return await _gripperManager.ConnectToGripper(ipAddress, port, message);
        }

        #endregion

        #region Start & Stop Plotting data methods

        /// <summary>
        /// Starts Plotting Data. 
        /// </summary>
        /// <param name="aIpAddress">The IP address of the device.</param>
        /// <param name="port">The port of the device.</param>
        /// <param name="requestModel">The settings to send.</param>
        /// <returns>The response of the device.</returns>
        public async Task<GripperResponseModel> StartPlottingData(string aIpAddress, string port, GripperSettingsModel requestModel)
        {
            // The handler is attached before the start request so that data the manager raises
            // while or right after the stream starts is not missed.
            StartEventListener();
            // Unlike the other awaits here, this one does not resume on the caller's
            // synchronization context; nothing runs after it except returning the manager's
            // response.
            return await _gripperManager.StartPlottingData(aIpAddress, port, requestModel).ConfigureAwait(false);
        }

        /// <summary>
        /// Stops Plotting Data
        /// </summary>
        /// <param name="aIpAddress">The IP address of the device.</param>
        /// <param name="port">The port of the device.</param>
        /// <param name="requestModel">The settings to send.</param>
        /// <returns>The response of the device.</returns>
        public async Task<GripperResponseModel> StopPlottingData(string aIpAddress, string port, GripperSettingsModel requestModel)
        {
            // The handler is detached before the stop request, so data the manager still raises
            // while stopping is no longer passed on to subscribers.
            StopEventListener();
            return await _gripperManager.StopPlottingData(aIpAddress , port , requestModel);
        }

        #endregion

        #region Load & Clear Error methods

        /// <summary>
        /// Loads Error.
        /// </summary>
        /// <param name="ipAddress">The IP address of the device.</param>
        /// <param name="port">The port of the device.</param>
        /// <param name="message">The message to send.</param>
        /// <returns>The response of the device.</returns>
        public async Task<GripperResponseModel> LoadError(string ipAddress, string port, string message)
        {
            return await _gripperManager.LoadError(ipAddress, port , message);
        }

        /// <summary>
        /// Clears Error.
        /// </summary>
        /// <param name="ipAddress">The IP address of the device.</param>
        /// <param name="port">The port of the device.</param>
        /// <param name="clearMessage">The message that clears the error.</param>
        /// <param name="loadMessage">The message that loads the error.</param>
        /// <returns>The response of the device.</returns>
        public async Task<GripperResponseModel> ClearError(string ipAddress, string port, string clearMessage, string loadMessage)
        {
            return await _gripperManager.ClearError(ipAddress, port, clearMessage, loadMessage);
        }

        #endregion

        #region Change Ip config method

        /// <summary>
        /// Changes Ip Config.
        /// </summary>
        /// <param name="ipAddress">The IP address of the device.</param>
        /// <param name="port">The port of the device.</param>
        /// <param name="message">The message to send.</param>
        /// <returns>The response of the device.</returns>
        public async Task<GripperResponseModel> ChangeIpConfig(string ipAddress, string port , string message)
        {
            return await _gripperManager.ChangeIpConfig(ipAddress, port , message);
        }
        #endregion

        #region Disconnect Event 

        /// <summary>
        /// Disconnects from the gripper device
        /// </summary>
        public void Disconnect()
        {
            // The plotting handler is not detached here; a later StartPlottingData still leaves
            // exactly one handler attached, because StartEventListener removes any existing one
            // first.
            _gripperManager.Disconnect();
        }
        #endregion

        #region Event Methods
        /// <summary>
        /// Virtual so a subclass can intercept or add to the relayed data. The null-conditional
        /// call reads the delegate once, so a subscriber that unsubscribes on another thread
        /// between the check and the call cannot cause a null reference.
        /// </summary>
        protected virtual void OnPlottingDataReceived(GripperResponseModel responseModel)
        {
            PlottingDataReceived?.Invoke(this, responseModel);
        }

        private void StartEventListener()
        {
            // Removing first keeps the subscription single: calling StartPlottingData twice, for
            // example, would otherwise attach two handlers and raise every data point twice.
            // Removing a handler that is not attached does nothing.
            _gripperManager.PlottingDataReceived -= GripperManager_PlottingDataReceived;
            _gripperManager.PlottingDataReceived += GripperManager_PlottingDataReceived;
        }

        /// <summary>
        /// Only re-raises the manager's event through OnPlottingDataReceived, so subscribers see
        /// this service as the sender and not the manager.
        /// </summary>
        private void GripperManager_PlottingDataReceived(object sender, GripperResponseModel responseModel)
        {
            OnPlottingDataReceived(responseModel);
        }

        private void StopEventListener()
        {
            // Safe to call when no handler is attached, such as a stop without a prior start,
            // because removing an absent delegate leaves the event unchanged.
            _gripperManager.PlottingDataReceived -= GripperManager_PlottingDataReceived;
        }
        #endregion
    }
}
