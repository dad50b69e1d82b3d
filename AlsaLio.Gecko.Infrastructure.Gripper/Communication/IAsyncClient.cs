/*
 * Defines the asynchronous gripper client that callers depend on: a one-shot Send, a streaming
 * session whose chunks go to a callback, a stop request, an error-log download, and a disconnect.
 * Start methods return tasks that complete only when their session ends, so a caller normally sets
 * the callback first and awaits the start call.
 */
using System;
using System.Threading.Tasks;

namespace AlsaLio.Gecko.Infrastructure.Gripper.Communication
{
    /// <summary>
    /// Interface Internet client using Async methods
    /// </summary>
    public interface IAsyncClient : IDisposable
    {
        /// <summary>
        /// Receives each decoded chunk during streaming; it must be set before StartPlottingData is
        /// called to see any data.
        /// </summary>
        Action<string> PlottingDataReceiveAction { get; set; }

        bool IsConnected();

        /// <summary>
        /// Start plotting data
        /// </summary>
        /// <param name="aIpAddress">IP address</param>
        /// <param name="port">port</param>
        /// <param name="requestString">request string</param>
        Task<bool> StartPlottingData(string aIpAddress, string port, string requestString);

        /// <summary>
        /// Stop plotting request
        /// </summary>
        /// <param name="aIpAddress">IP address</param>
        /// <param name="port">port</param>
        /// <param name="requestString">request string</param>
        Task<string> StopPlottingData(string aIpAddress, string port, string requestString);

        /// <summary>
        /// sendTimeoutValue, in milliseconds, limits both the send and the receive of this one-shot
        /// exchange.
        /// </summary>
        string Send(string aIpAddress, string port, string requestString, int sendTimeoutValue = 3000);

        /// <summary>
        /// Start loading error logs
        /// </summary>
        /// <param name="aIpAddress">IP address</param>
        /// <param name="port">port</param>
        /// <param name="requestString">request string</param>
        Task<string> StartLoadingErrorLogs(string aIpAddress, string port, string requestString);

        /// <summary>
        /// Disconnect and cleanup
        /// </summary>
        void Disconnect();
    }
}
