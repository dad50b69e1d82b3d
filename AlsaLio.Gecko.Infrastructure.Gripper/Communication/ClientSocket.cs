/*
 * Sends one text request over TCP and returns the reply synchronously. Each Send opens a fresh
 * socket, connects within 1000 ms, writes the request as ASCII, reads once, and shuts the socket
 * down. Connect and ConnectCallback coordinate through connectDone and the two result fields: the
 * callback records the outcome and signals, and Connect reads the outcome after its wait.
 */
using AlsaLio.Gecko.Infrastructure.NLog.Interfaces;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AlsaLio.Gecko.Infrastructure.Gripper.Communication
{
    public class ClientSocket : IClientSocket
    {
        // ManualResetEvent instances signal completion.
        private readonly ManualResetEvent connectDone = new ManualResetEvent(false);

        private const int Port = 30000;

        private readonly ILoggerService _loggerService;

        private Exception connectionException = null;
        private bool isConnectionSuccessful = false;

        public ClientSocket(ILoggerService loggerService)
        {
            this._loggerService = loggerService;
        }

        /// <summary>
        /// The reply is what a single Receive delivers, at most 1024 bytes. Send and receive are
        /// each limited to 1000 ms, and every error is written to the console and the logger and
        /// then rethrown.
        /// </summary>
        public string Send(string IpAddress, string aPort, string requestString)
        {
            // Data buffer for incoming data.
            byte[] bytes = new byte[1024];
            var response = string.Empty;
            try
            {
                // A port that does not parse becomes 0.
                int.TryParse(aPort, out var port);

                // Connect to a remote device.
                IPAddress ipAddress = IPAddress.Parse(IpAddress);

                IPEndPoint remoteEP = new IPEndPoint(ipAddress, port);
                // Create a TCP/IP socket.
                Socket socket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                try
                {
                    socket.SendTimeout = 1000;
                    socket.ReceiveTimeout = 1000;
                    // If no connection is made within 1000 ms, this throws TimeoutException after
                    // the socket is closed.
                    socket = this.Connect(socket, remoteEP, 1000);
                    // Send test data to the remote device.
                    byte[] req = Encoding.ASCII.GetBytes(requestString);
                    socket.Send(req);

                    // Receive the response from the remote device.
                    int bytesRec = socket.Receive(bytes);
                    // A peer that closes without replying yields 0 bytes and an empty response.
                    response = Encoding.ASCII.GetString(bytes, 0, bytesRec);
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Unexpected exception : {0}", e.ToString());
                    this._loggerService.Error(e.Message);
                    socket.Close();
                    throw;
                }
            }
            catch (Exception exception)
            {
                // Exceptions from the inner block arrive here as well, so they are printed and
                // logged twice.
                Console.WriteLine(exception.ToString());
                this._loggerService.Error(exception.Message);
                throw;
            }

            return response;
        }

        /// <summary>
        /// Only the event needs disposing, since Send closes each socket it opens.
        /// </summary>
        public void Dispose()
        {
            this.connectDone.Dispose();
        }

        /// <summary>
        /// Waits up to timeoutMSec for ConnectCallback. It returns the socket on success, throws
        /// the stored exception on failure, and closes the socket and throws TimeoutException when
        /// the wait runs out.
        /// </summary>
        private Socket Connect(Socket socket, IPEndPoint remoteEP, int timeoutMSec)
        {
            connectDone.Reset();
            // Cleared so that an exception from an earlier attempt is not thrown again.
            this.connectionException = null;
            socket.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), socket);

            if (connectDone.WaitOne(timeoutMSec, false))
            {
                if (this.isConnectionSuccessful)
                {
                    return socket;
                }

                throw this.connectionException;
            }

            socket.Close();
            throw new TimeoutException("TimeOut Exception");
        }

        /// <summary>
        /// Runs on an I/O thread, and the finally block sets connectDone even when EndConnect
        /// throws, so Connect's wait always ends.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // Reset so that an earlier success cannot carry over into this attempt.
                this.isConnectionSuccessful = false;

                // Retrieve the socket from the state object.
                if (ar.AsyncState is Socket socket)
                {
                    //// UPDATE IsConnectionSuccessful BEFORE SETTING connectDone
                    socket.EndConnect(ar);
                    this.isConnectionSuccessful = true;
                }
            }
            catch (Exception ex)
            {
                this.isConnectionSuccessful = false;
                this.connectionException = ex;
            }
            finally
            {
                // Signal that the connection has been made.
                connectDone.Set();
            }
        }
    }
}
