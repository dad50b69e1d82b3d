/*
 * Talks to the gripper controller over TCP in three ways: a one-shot request and reply on a fresh
 * socket, a streaming session that passes every received chunk to PlottingDataReceiveAction, and
 * an error-log download that gathers chunks into errorResponse. The streaming and log sessions
 * each keep their own socket and follow the same order of calls. Connect blocks on connectDone
 * until its timeout. Send starts an asynchronous write and the caller waits on sendDone, or on
 * errorSendDone for logs. A receive loop then re-arms BeginReceive from its own callback until the
 * peer closes or, for logs, a marker arrives, and receiveDone or errorReceiveDone releases the
 * awaiting task. The send and receive callbacks report failures through each session's own
 * field, receiveException or errorReceiveException, which the starting method rethrows after its
 * wait; only Connect's connectDone, isConnectionSuccessful and connectionException are shared.
 */
using AlsaLio.Gecko.Infrastructure.NLog.Interfaces;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace AlsaLio.Gecko.Infrastructure.Gripper.Communication
{
    public class AsynchronousClientSocket : IAsyncClient
    {
        /// <summary>
        /// A log download ends when this marker arrives, and a chunk that contains it is not added
        /// to errorResponse.
        /// </summary>
        public const string GripperResponceLoadErrorDoneMessage = "LOAD_ERROR_LOGS_DONE";

        /// <summary>
        /// The device sends this when the log is empty; it also ends the download, but unlike the
        /// done marker the chunk holding it is kept in the result.
        /// </summary>
        public const string GripperResponseClearErrorMessage = "No errors have been logged.";
        /// <summary>
        /// ConnectCallback sets this in its finally block, so Connect's wait ends on success and on
        /// failure alike.
        /// </summary>
        private ManualResetEvent connectDone = new ManualResetEvent(false);

        /// <summary>
        /// SendCallback sets this when the streaming socket's send ends, and StartPlottingData
        /// waits on it; errorSendDone does the same for the log socket and StartLoadingErrorLogs.
        /// </summary>
        private ManualResetEvent sendDone = new ManualResetEvent(false);
        /// <summary>
        /// Released when the stream ends: the peer sent zero bytes, the socket is no longer
        /// connected, or a read threw.
        /// </summary>
        private ManualResetEvent receiveDone = new ManualResetEvent(false);

        private ManualResetEvent errorSendDone = new ManualResetEvent(false);

        /// <summary>
        /// Released when the log download finishes, which releases the task that
        /// StartLoadingErrorLogs awaits.
        /// </summary>
        private ManualResetEvent errorReceiveDone = new ManualResetEvent(false);

        /// <summary>
        /// ReceiveErrorCallBack appends to this, and StartLoadingErrorLogs returns it and then
        /// empties it.
        /// </summary>
        private string errorResponse = string.Empty;

        /// <summary>
        /// Written by ConnectCallback on an I/O thread, and read by Connect after its wait.
        /// </summary>
        private bool isConnectionSuccessful = false;
        private Exception connectionException = null;

        /// <summary>
        /// The failure of the streaming session's send or reads, and of the log session's; each
        /// starting method clears its own before it sends and rethrows it after its wait.
        /// </summary>
        private Exception receiveException = null;
        private Exception errorReceiveException = null;

        /// <summary>
        /// Runs on the I/O callback thread with each read decoded as ASCII, so chunk boundaries
        /// follow TCP reads of up to 2048 bytes, not device messages.
        /// </summary>
        public Action<string> PlottingDataReceiveAction { get; set; }

        /// <summary>
        /// Socket of the current streaming session; each StartPlottingData call replaces it, and
        /// IsConnected and Close read it.
        /// </summary>
        private Socket listener = null;

        private Socket errorListener = null;

        private readonly ILoggerService _loggerService;

        public AsynchronousClientSocket(ILoggerService loggerService)
        {
            this._loggerService = loggerService;
        }

        /// <summary>
        /// Reports false when no streaming socket exists or when Poll throws, for example on a
        /// closed socket.
        /// </summary>
        public bool IsConnected()
        {
            if (listener != null)
            {
                try
                {
                    // Poll waits up to 1000 microseconds, and a socket that is readable but holds
                    // no data has been closed by the peer. If the peer closed, Poll is true and
                    // Available is 0, so the result is false; if data is waiting, Available is
                    // above 0, so the result is true; if the socket is idle and open, Poll is
                    // false, so the result is true.
                    return !(listener.Poll(1000, SelectMode.SelectRead) && (listener.Available == 0));
                }
                catch { return false; }
            }
            else { return false; }
        }

        /// <summary>
        /// Same test as IsConnected, applied to the error-log socket.
        /// </summary>
        public bool IsErrorConnected()
        {
            if (errorListener != null)
            {
                try
                {
                    return !(errorListener.Poll(1000, SelectMode.SelectRead) && (errorListener.Available == 0));
                }
                catch { return false; }
            }
            else { return false; }
        }

        /// <summary>
        /// Completes only when the stream ends, then returns true or throws the failure stored by a
        /// callback.
        /// </summary>
        public async Task<bool> StartPlottingData(string aIpAddress, string aPort, string requestString)
        {
            try
            {
                // A port that does not parse leaves port at 0, and no check follows.
                int.TryParse(aPort, out int port);

                // An invalid address throws FormatException, which the outer catch logs and
                // rethrows.
                IPAddress ipAddress = IPAddress.Parse(aIpAddress);
                IPEndPoint remoteEP = new IPEndPoint(ipAddress, port);

                // create a TCP/IP socket
                listener = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                try
                {
                    listener.SendTimeout = 3000;
                    listener.ReceiveTimeout = 3000;
                    // The connect waits at most 1000 ms; on timeout Connect closes the socket and
                    // throws TimeoutException.
                    listener = Connect(listener, remoteEP, 1000);

                    // The resets come before the send and the read start, so the waits below can
                    // only be ended by this session's callbacks.
                    receiveDone.Reset();
                    sendDone.Reset();
                    receiveException = null;
                    Send(listener, requestString);
                    // This wait has no timeout.
                    sendDone.WaitOne();

                    // Receive returns at once, so the blocking wait for the end of the stream runs
                    // on a pool thread and the caller can await it.
                    await Task.Run(() =>
                    {
                        Receive(listener);
                        receiveDone.WaitOne();
                    });
                    // The socket is shut down only if it is still open; after the device closes
                    // the stream, IsConnected is already false, and it is closed either way.
                    if (IsConnected())
                    {
                        listener.Shutdown(SocketShutdown.Receive);
                    }
                    listener.Close();

                    // A failure caught in SendCallback or ReceiveCallback lands here once the
                    // stream ends.
                    if (this.receiveException != null)
                    {
                        throw this.receiveException;
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions from this block also reach the outer catch, so they are logged at
                    // both levels.
                    this._loggerService.Error(exception.Message);
                    listener.Close();
                    throw;
                }
            }
            catch (Exception exception)
            {
                this._loggerService.Error(exception.Message);
                throw;
            }

            return true;
        }

        /// <summary>
        /// Sends the stop request through the synchronous Send on a new socket, so the work runs on
        /// the caller's thread before the completed task is returned.
        /// </summary>
        public async Task<string> StopPlottingData(string aIpAddress, string port, string requestString)
        {
            return await Task.FromResult(Send(aIpAddress, port, requestString));
        }

        /// <summary>
        /// Returns the gathered log text once a marker arrives or the device closes the connection.
        /// </summary>
        public async Task<string> StartLoadingErrorLogs(string aIpAddress, string aPort, string requestString)
        {
            try
            {
                int.TryParse(aPort, out int port);

                IPAddress ipAddress = IPAddress.Parse(aIpAddress);
                IPEndPoint remoteEP = new IPEndPoint(ipAddress, port);

                // Create a TCP/IP socket.
                errorListener = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                try
                {
                    errorListener.SendTimeout = 3000;
                    errorListener.ReceiveTimeout = 3000;
                    errorListener = Connect(errorListener, remoteEP, 1000);

                    // The resets come before the send and the read start, so an earlier download's
                    // signals cannot end these waits.
                    errorReceiveDone.Reset();
                    errorSendDone.Reset();
                    errorReceiveException = null;
                    Send(errorListener, requestString);
                    // The log socket has its own send event, apart from the streaming session's.
                    errorSendDone.WaitOne();

                    await Task.Run(() =>
                    {
                        ErrorReceive(errorListener);
                        errorReceiveDone.WaitOne();
                    });

                    if (IsErrorConnected())
                    {
                        errorListener.Shutdown(SocketShutdown.Receive);
                    }
                    errorListener.Close();

                    if (this.errorReceiveException != null)
                    {
                        throw this.errorReceiveException;
                    }
                }
                catch (Exception exception)
                {
                    this._loggerService.Error(exception.Message);
                    errorListener.Close();
                    throw;
                }
            }
            catch (Exception exception)
            {
                this._loggerService.Error(exception.Message);
                throw;
            }

            // The result is taken and the field is emptied so that the next download starts from
            // an empty string.
            var response = errorResponse;
            errorResponse = string.Empty;
            return response;
        }

        /// <summary>
        /// Closes both the streaming socket and the log socket, each only if it is still connected.
        /// </summary>
        public void Disconnect()
        {
            this.Close();
            this.ErrorClose();
        }

        /// <summary>
        /// Returns only what the first Receive delivers, at most 1024 bytes, as ASCII.
        /// </summary>
        public string Send(string aIpAddress, string aPort, string requestString, int sendTimeoutValue = 3000)
        {
            byte[] bytes = new byte[1024];
            string response = string.Empty;
            try
            {
                int.TryParse(aPort, out var port);

                // Connect to a remote device
                IPAddress ipAddress = IPAddress.Parse(aIpAddress);

                IPEndPoint remoteEP = new IPEndPoint(ipAddress, port);

                // create a TCP/IP socket
                Socket socket = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                try
                {
                    // sendTimeoutValue limits the connected send and receive; a receive that times
                    // out throws SocketException, which is logged and rethrown.
                    socket.SendTimeout = sendTimeoutValue;
                    socket.ReceiveTimeout = sendTimeoutValue;
                    socket = Connect(socket, remoteEP, 1000);
                    // Send test data to the remote device
                    byte[] req = Encoding.ASCII.GetBytes(requestString);
                    socket.Send(req);

                    // Receive the response from the remote device
                    int bytesRec = socket.Receive(bytes);
                    // If the peer closes without replying, bytesRec is 0 and the response is
                    // empty.
                    response = Encoding.ASCII.GetString(bytes, 0, bytesRec);
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                }
                catch (Exception exception)
                {
                    this._loggerService.Error(exception.Message);
                    socket.Close();
                    throw;
                }
            }
            catch (Exception exception)
            {
                this._loggerService.Error(exception.Message);
                throw;
            }

            return response;
        }

        /// <summary>
        /// Closes any sockets that are still open, waits up to 3000 ms for the sessions they end to
        /// signal, and then disposes the events.
        /// </summary>
        public void Dispose()
        {
            bool isStreaming = IsConnected();
            bool isLoading = IsErrorConnected();
            Close();
            ErrorClose();
            if (isStreaming)
            {
                receiveDone.WaitOne(3000);
            }
            if (isLoading)
            {
                errorReceiveDone.WaitOne(3000);
            }
            connectDone.Dispose();
            sendDone.Dispose();
            receiveDone.Dispose();
            errorReceiveDone.Dispose();
        }

        /// <summary>
        /// Runs on an I/O thread when BeginConnect finishes.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // Cleared first so that a true value from an earlier connect is never read for
                // this attempt.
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
                // Connect throws this after the wait when the flag is false.
                this.connectionException = ex;
            }
            finally
            {
                // Signal that the connection has been made.
                connectDone.Set();
            }
        }

        /// <summary>
        /// Starts only the first read; ReceiveCallback chains every later read.
        /// </summary>
        private void Receive(Socket client)
        {
            try
            {
                // Create the state object.
                StateObject state = new StateObject();
                state.WorkSocket = client;

                // Begin receiving the data from the remote device.
                client.BeginReceive(state.Buffer, 0, StateObject.BufferSize, 0,
                    new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception exception)
            {
                System.Console.WriteLine(exception.ToString());
                throw;
            }
        }

        private void ErrorReceive(Socket client)
        {
            try
            {
                // Create the state object.
                StateObject state = new StateObject();
                state.WorkSocket = client;

                // Begin receiving the data from the remote device.
                client.BeginReceive(state.Buffer, 0, StateObject.BufferSize, 0,
                    new AsyncCallback(ReceiveErrorCallBack), state);
            }
            catch (Exception exception)
            {
                System.Console.WriteLine(exception.ToString());
                throw;
            }
        }

        /// <summary>
        /// Handles each completed read and starts the next one; the loop stops on a zero-byte read,
        /// a disconnected socket or an exception, and each of these sets receiveDone.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            Socket client = null;
            try
            {
                // Retrieve the state object and the client socket
                // from the asynchronous state object.
                StateObject state = (StateObject)ar.AsyncState;
                client = state.WorkSocket;

                if (client.Connected)
                {
                    client.ReceiveTimeout = 3000;
                    client.SendTimeout = 3000;

                    // Read data from the remote device.
                    int bytesRead = client.EndReceive(ar);

                    // A read of zero bytes means the peer closed the connection in an orderly way.
                    if (bytesRead > 0)
                    {
                        // There might be more data, so store the data received so far.
                        state.SBuilder.Append(Encoding.ASCII.GetString(state.Buffer, 0, bytesRead));

                        string aggregatedResponse = state.SBuilder.ToString();
                        PlottingDataReceiveAction?.Invoke(aggregatedResponse);

                        // The builder is cleared after every chunk, so each callback gets only new
                        // data; reads of 2048 and 300 bytes give two calls.
                        state.SBuilder.Clear();

                        // Get the rest of the data.
                        client.BeginReceive(state.Buffer, 0, StateObject.BufferSize, 0,
                            new AsyncCallback(ReceiveCallback), state);
                    }
                    else
                    {
                        receiveDone.Set();
                    }
                }
                else
                {
                    receiveDone.Set();
                }
            }
            catch (Exception exception)
            {
                // A read that fails, including one on a socket closed by Close, ends the stream,
                // and StartPlottingData rethrows the exception, stored before the wait ends.
                this.receiveException = exception;
                this.receiveDone.Set();
            }
        }

        /// <summary>
        /// Follows the same read loop as ReceiveCallback, but gathers text into errorResponse and
        /// also stops when a marker appears.
        /// </summary>
        private void ReceiveErrorCallBack(IAsyncResult ar)
        {
            Socket client = null;
            try
            {
                // Retrieve the state object and the client socket
                // from the asynchronous state object.
                StateObject state = (StateObject)ar.AsyncState;
                client = state.WorkSocket;

                if (client.Connected)
                {
                    client.ReceiveTimeout = 3000;
                    client.SendTimeout = 3000;

                    // Read data from the remote device.
                    int bytesRead = client.EndReceive(ar);

                    if (bytesRead > 0)
                    {
                        state.SBuilder.Append(Encoding.ASCII.GetString(state.Buffer, 0, bytesRead));

                        string aggregatedResponse = state.SBuilder.ToString();
                        // A chunk that contains the done marker is dropped as a whole, including
                        // any log text that arrived in the same read.
                        if (!aggregatedResponse.Contains(GripperResponceLoadErrorDoneMessage))
                        {
                            errorResponse += aggregatedResponse;
                        }

                        state.SBuilder.Clear();

                        // Markers are matched within a single chunk only; after one no read is
                        // left pending on the socket that StartLoadingErrorLogs then closes.
                        if (aggregatedResponse.Contains(GripperResponceLoadErrorDoneMessage) || aggregatedResponse.Contains(GripperResponseClearErrorMessage))
                        {
                            errorReceiveDone.Set();
                        }
                        else
                        {
                            // Get the rest of the data.
                            client.BeginReceive(state.Buffer, 0, StateObject.BufferSize, 0,
                                new AsyncCallback(ReceiveErrorCallBack), state);
                        }
                    }
                    else
                    {
                        if (state.SBuilder.Length > 1)
                        {
                            errorResponse = state.SBuilder.ToString();
                        }

                        // The device closed the connection, so the download ends with whatever
                        // errorResponse holds.
                        errorReceiveDone.Set();
                    }
                }
                else
                {
                    errorReceiveDone.Set();
                }
            }
            catch (Exception exception)
            {
                // Same handling as in ReceiveCallback; StartLoadingErrorLogs rethrows the stored
                // exception.
                this.errorReceiveException = exception;
                this.errorReceiveDone.Set();
            }
        }

        /// <summary>
        /// Encodes the data as ASCII and starts the write; SendCallback signals completion through
        /// sendDone or errorSendDone, and any exception from BeginSend goes to the caller.
        /// </summary>
        private void Send(Socket client, String data)
        {
            // Convert the string data to byte data using ASCII encoding.
            byte[] byteData = Encoding.ASCII.GetBytes(data);

            // Begin sending the data to the remote device.
            client.BeginSend(byteData, 0, byteData.Length, 0,
                new AsyncCallback(SendCallback), client);
        }

        /// <summary>
        /// EndSend completes the write on an I/O thread before the socket's session is signaled; a
        /// failed write is stored for that session, which rethrows it once its read ends.
        /// </summary>
        private void SendCallback(IAsyncResult ar)
        {
            // Retrieve the socket from the state object.
            Socket client = (Socket)ar.AsyncState;
            try
            {
                // Complete sending the data to the remote device.
                client.EndSend(ar);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.ToString());
                if (client == errorListener) { errorReceiveException = exception; } else { receiveException = exception; }
            }

            // Signal that the send has ended.
            (client == errorListener ? errorSendDone : sendDone).Set();
        }

        /// <summary>
        /// Waits up to timeoutMSec for ConnectCallback and returns the same socket. If the callback
        /// reports failure, it throws the stored exception; if the wait runs out, it closes the
        /// socket and throws. For example, with 1000 ms and a device that never answers,
        /// TimeoutException is thrown after about one second.
        /// </summary>
        private Socket Connect(Socket socket, IPEndPoint remoteEndPoint, int timeoutMSec)
        {
            connectDone.Reset();
            // Cleared so that an error from an earlier attempt is never thrown for this one.
            this.connectionException = null;
            socket.BeginConnect(remoteEndPoint, new AsyncCallback(ConnectCallback), socket);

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
        /// Does nothing unless the streaming socket is still connected. Otherwise it resets the
        /// shared events so that the next session starts unsignaled; only SocketException is caught
        /// and logged.
        /// </summary>
        private void Close()
        {
            try
            {
                if (!this.IsConnected())
                {
                    return;
                }

                connectDone.Reset();
                sendDone.Reset();
                receiveDone.Reset();

                listener.Shutdown(SocketShutdown.Both);
                listener.Close();
            }
            catch (SocketException exception)
            {
                this._loggerService.Error(exception.Message);
            }
        }

        /// <summary>
        /// Same as Close, applied to the log socket and the log events.
        /// </summary>
        private void ErrorClose()
        {
            try
            {
                if (!this.IsErrorConnected())
                {
                    return;
                }

                connectDone.Reset();
                errorSendDone.Reset();
                errorReceiveDone.Reset();

                errorListener.Shutdown(SocketShutdown.Both);
                errorListener.Close();
            }
            catch (SocketException exception)
            {
                this._loggerService.Error(exception.Message);
            }
        }
    }
}
