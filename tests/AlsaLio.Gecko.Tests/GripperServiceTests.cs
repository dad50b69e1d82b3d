/*
 * GripperService's jobs, from ContainerManager, against the gripper controller stand-in on
 * 127.0.0.1, then the error paths they rest on, with a TcpListener that answers a given text.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using AlsaLio.Gecko.Domain.Models;
using AlsaLio.Gecko.Domain.Services;
using AlsaLio.Gecko.Infrastructure.FileSystem;
using AlsaLio.Gecko.Infrastructure.Gripper.Communication;
using AlsaLio.Gecko.Infrastructure.Gripper.Utils;
using AlsaLio.Gecko.IoC;
using AlsaLio.Gecko.Stubs;
using Xunit;

namespace AlsaLio.Gecko.Tests
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own GeckoGripperDevice with zero
    /// wear and an empty error log. The collection keeps these tests from running beside the other
    /// Gripper classes.
    /// </summary>
    [Collection("Gripper")]
    public class GripperServiceTests : IDisposable
    {
        private const string Address = "127.0.0.1";
        private const string LoadErrors = "LOAD_ERROR_LOGS";

        /// <summary>
        /// Port 0 lets the listener take a free port, which is read back through Port, so tests
        /// never clash on a fixed one.
        /// </summary>
        private readonly GeckoGripperDevice _device = new GeckoGripperDevice(0);
        private readonly GripperService _service = ContainerManager.Resolve<GripperService>();
        private readonly string _port;

        public GripperServiceTests()
        {
            _port = _device.Port.ToString();
        }

        public void Dispose()
        {
            // Stopping the listener means no further connections reach this test's device.
            _device.Dispose();
        }

        /// <summary>
        /// Returns the protocol defaults with the pads engaged. A continuousPackets of 1 asks
        /// GeckoGripperDevice to stream lines until a line with 0 arrives.
        /// </summary>
        private static GripperSettingsModel Engaged(int continuousPackets = 0)
        {
            GripperSettingsModel settings = ContainerManager.Resolve<IFileSystemManager>().LoadDefaultGripperGeckoSettings();
            settings.PadPosition = 1;
            settings.ContinuousPackets = continuousPackets;
            return settings;
        }

        #region Jobs

        [Fact]
        public async Task ConnectToGripper_GetsTheDeviceReply()
        {
            GripperResponseModel response = await _service.ConnectToGripper(Address, _port, "CONNECT");

            Assert.True(response.IsGripperConnected);
            Assert.Equal("Gripper ready.", response.ResponseMessage);
        }

        [Fact]
        public async Task SendCommandAsync_IsAcceptedAndItsReplyParsed()
        {
            GripperResponseModel response = await _service.SendCommandAsync(Address, _port, Engaged());

            Assert.True(response.IsGripperConnected, response.ResponseMessage);
            Assert.Equal("$OUT", response.GeckoGripperResponseModel.Header);
            Assert.Equal(0, response.GeckoGripperResponseModel.ErrorDigital);
            Assert.Equal(1, response.GeckoGripperResponseModel.PartPresence);
            Assert.Equal(10, response.GeckoGripperResponseModel.PreloadForce);
            Assert.Equal(10, response.GeckoGripperResponseModel.PreloadForceDeriv);
        }

        [Fact]
        public async Task SendCommandAsync_CleanDigital_SendsTheCleaningCommand()
        {
            GripperSettingsModel settings = Engaged();
            // The device echoes its stored settings, so CleanDigital 1 must come back in reply
            // field 8 and CleanAnalog 3 in field 9.
            settings.CleanDigital = 1;
            settings.CleanAnalog = 3;

            GripperResponseModel response = await _service.SendCommandAsync(Address, _port, settings);

            Assert.True(response.IsGripperConnected, response.ResponseMessage);
            Assert.Equal(0, response.GeckoGripperResponseModel.ErrorDigital);
            string[] fields = response.ResponseMessage.Split(',');
            Assert.Equal("1", fields[8]);
            Assert.Equal("3", fields[9]);
            // Field 4 stays 0: this request did not store an engaged pad position on the fresh
            // device, even though Engaged set PadPosition 1.
            Assert.Equal("0", fields[4]);
        }

        [Fact]
        public async Task SendBaselineCommandAsync_IsAccepted()
        {
            GripperResponseModel response = await _service.SendBaselineCommandAsync(Address, _port);

            Assert.True(response.IsGripperConnected, response.ResponseMessage);
            Assert.Equal(0, response.GeckoGripperResponseModel.ErrorDigital);
            // Reply field 1 echoes the stored field 1, so the baseline request must have carried 1
            // there.
            Assert.Equal("1", response.ResponseMessage.Split(',')[1]);
        }

        [Fact]
        public async Task StartPlottingData_RaisesParsedReadings_UntilStopped()
        {
            // The event is raised on another thread, so readings go into a BlockingCollection that
            // Take waits on.
            var readings = new BlockingCollection<GripperResponseModel>();
            _service.PlottingDataReceived += (sender, model) => readings.Add(model);

            // The task is left running; it ends only after the stop request.
            Task<GripperResponseModel> start = _service.StartPlottingData(Address, _port, Engaged(1));
            GripperResponseModel first = Take(readings);
            GripperResponseModel second = Take(readings);
            GripperResponseModel third = Take(readings);
            // Engaged() has ContinuousPackets 0, which increments the device's stream generation
            // and ends the loop serving start.
            GripperResponseModel stop = await _service.StopPlottingData(Address, _port, Engaged());

            Assert.True(stop.IsGripperConnected);
            // Racing a five-second delay makes a stream that never ends fail the test instead of
            // hanging it.
            Assert.Same(start, await Task.WhenAny(start, Task.Delay(5000, TestContext.Current.CancellationToken)));
            GripperResponseModel started = await start;
            Assert.True(started.IsGripperConnected, started.ErrorMessage);
            Assert.Equal(2.5, first.GeckoGripperResponseModel.PreloadForce);
            Assert.Equal(5, second.GeckoGripperResponseModel.PreloadForce);
            Assert.Equal(2.5, third.GeckoGripperResponseModel.PreloadForceDeriv);
        }

        [Fact]
        public async Task LoadError_ListsAWrongCommand_AndClearErrorEmptiesTheLog()
        {
            // An unknown command makes the device log "Unknown command: WRONG_COMMAND" and answer
            // with it, so the log holds one entry.
            await _service.ConnectToGripper(Address, _port, "WRONG_COMMAND");

            // When the log has entries, the device sends them and then a done marker 200 ms later.
            // The result must hold the entry but not AsynchronousClientSocket's done marker.
            GripperResponseModel loaded = await _service.LoadError(Address, _port, LoadErrors);
            // ClearError clears the log and then loads it while it is empty. The result must equal
            // AsynchronousClientSocket.GripperResponseClearErrorMessage.
            GripperResponseModel cleared = await _service.ClearError(Address, _port, "CLEAR_ERROR_LOGS", LoadErrors);

            Assert.True(loaded.IsGripperConnected);
            Assert.Contains("WRONG_COMMAND", loaded.ResponseMessage);
            Assert.DoesNotContain(AsynchronousClientSocket.GripperResponceLoadErrorDoneMessage, loaded.ResponseMessage);
            Assert.Equal(AsynchronousClientSocket.GripperResponseClearErrorMessage, cleared.ResponseMessage);
        }

        [Fact]
        public async Task ChangeIpConfig_GetsTheValuesTaken()
        {
            // GeckoGripperDevice accepts SET_IP only with four comma fields, and it echoes the
            // three values.
            GripperResponseModel response = await _service.ChangeIpConfig(Address, _port, "SET_IP,127.0.0.2,255.0.0.0,127.0.0.1");

            Assert.True(response.IsGripperConnected);
            Assert.Contains("address 127.0.0.2, mask 255.0.0.0, gateway 127.0.0.1", response.ResponseMessage);
        }

        [Fact]
        public async Task Disconnect_WhileStreaming_EndsTheStream()
        {
            var readings = new BlockingCollection<GripperResponseModel>();
            _service.PlottingDataReceived += (sender, model) => readings.Add(model);
            Task<GripperResponseModel> start = _service.StartPlottingData(Address, _port, Engaged(1));
            Take(readings);

            // Disconnecting while streaming must still let start complete within the timeout
            // below.
            _service.Disconnect();

            Assert.Same(start, await Task.WhenAny(start, Task.Delay(5000, TestContext.Current.CancellationToken)));
        }

        [Fact]
        public async Task AsyncClientDispose_WhileStreaming_ClosesTheStream()
        {
            // These are 22 fields. InLine adds $IN, the checksum and #, which makes the 25 that
            // GeckoGripperDevice requires. Line index 3 is ContinuousPackets 1, so the device
            // streams, and PadPosition 0 keeps the force at 0.
            const string Fields = "-1,0,1,1,0,10,50,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,0,-1,-1";
            var chunks = new BlockingCollection<string>();
            IAsyncClient client = ContainerManager.Resolve<IAsyncClient>();
            // This receives raw chunks, so the check below is on text, not on a parsed model.
            client.PlottingDataReceiveAction = chunks.Add;
            Task<bool> start = client.StartPlottingData(Address, _port, InLine(Fields));
            Assert.True(chunks.TryTake(out string chunk, 5000, TestContext.Current.CancellationToken));

            // Disposing mid-stream must let start complete. GeckoGripperDevice's loop also ends
            // once its poll sees the socket closed.
            client.Dispose();

            Assert.StartsWith("$OUT", chunk);
            Assert.Same(start, await Task.WhenAny(start, Task.Delay(5000, TestContext.Current.CancellationToken)));
        }

        [Fact]
        public void ClientSocketSend_GetsTheDeviceReply()
        {
            // IClientSocket is disposable, and Send returns the reply text synchronously.
            using (IClientSocket socket = ContainerManager.Resolve<IClientSocket>())
            {
                Assert.Equal("Gripper ready.", socket.Send(Address, _port, "CONNECT"));
            }
        }

        #endregion

        #region Error paths

        [Fact]
        public async Task ConnectToGripper_ClosedPort_IsNotConnected()
        {
            // ClosedPort refuses the connection, so the result must carry an error instead of
            // throwing.
            GripperResponseModel response = await _service.ConnectToGripper(Address, ClosedPort(), "CONNECT");

            Assert.False(response.IsGripperConnected);
            Assert.False(string.IsNullOrEmpty(response.ErrorMessage));
        }

        [Fact]
        public async Task ClientSocketSend_NoReply_ClosesTheSocket()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The listener accepts the connection but never writes, so Send gets no reply.
            Task<Socket> accepted = listener.AcceptSocketAsync();

            using (IClientSocket socket = ContainerManager.Resolve<IClientSocket>())
            {
                // With no reply, Send must throw a SocketException rather than return, and the
                // using block then disposes the socket.
                Assert.ThrowsAny<SocketException>(() => socket.Send(Address, Port(listener), "CONNECT"));
            }

            using (Socket peer = await accepted)
            {
                byte[] buffer = new byte[64];
                // A two-second receive timeout makes a socket that is still open fail the test
                // instead of hanging it.
                peer.ReceiveTimeout = 2000;
                Assert.Equal("CONNECT", Encoding.ASCII.GetString(buffer, 0, peer.Receive(buffer)));
                // Receive returning 0 means the client closed its end, which is what the test name
                // requires.
                Assert.Equal(0, peer.Receive(buffer));
            }
            listener.Stop();
        }

        [Fact]
        public async Task LoadError_FailingWhileStreaming_LeavesTheStreamToEndWell()
        {
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            Task<Socket> accepted = device.AcceptSocketAsync();
            // The stream runs against a listener that never answers, so it stays open until peer
            // is disposed.
            Task<GripperResponseModel> start = _service.StartPlottingData(Address, Port(device), Engaged(1));

            GripperResponseModel loaded;
            using (Socket peer = await accepted)
            {
                // Waiting for the $IN request ensures the stream is running before LoadError fails
                // against a closed port.
                peer.Receive(new byte[2048]);
                loaded = await _service.LoadError(Address, ClosedPort(), LoadErrors);
            }

            Assert.Same(start, await Task.WhenAny(start, Task.Delay(5000, TestContext.Current.CancellationToken)));
            GripperResponseModel started = await start;
            device.Stop();
            Assert.False(loaded.IsGripperConnected);
            // The stream, ended by the peer closing, must still count as connected despite the
            // LoadError that failed beside it.
            Assert.True(started.IsGripperConnected, started.ErrorMessage);
        }

        [Fact]
        public async Task SendCommandAsync_WrongFieldCount_KeepsOnlyTheText()
        {
            // This is the exact line Engaged() must produce: ContinuousPackets 0 at line index 3,
            // PadPosition 1 at index 4, and PreloadForceSpec 10 and UltrasonicRange 50 at indexes
            // 6 and 7.
            const string Fields = "-1,0,0,1,0,10,50,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,-1,0,-1,-1";
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // A four-field reply is kept as text only: there is no parsed model, it is not
            // connected, and there is no error message.
            Task<string> request = AnswerOnce(listener, "$OUT,1,2,#");

            GripperResponseModel response = await _service.SendCommandAsync(Address, Port(listener), Engaged());

            Assert.Equal(InLine(Fields), await request);
            Assert.Equal("$OUT,1,2,#", response.ResponseMessage);
            Assert.Null(response.GeckoGripperResponseModel);
            Assert.False(response.IsGripperConnected);
            Assert.Null(response.ErrorMessage);
        }

        [Fact]
        public async Task SendCommandAsync_NonNumericField_IsNotConnected()
        {
            // The reply has 25 fields, but "ten" sits at index 15, the force field
            // GeckoGripperDevice fills. Parsing therefore fails and an error message is set.
            const string Reply = "$OUT,0,0,0,1,0,10,50,0,0,1,1,1,0,0,ten,0,1,50,0,0,0,0,00,#";
            var listener = new TcpListener(IPAddress.Loopback, 0);
            Task<string> request = AnswerOnce(listener, Reply);

            GripperResponseModel response = await _service.SendCommandAsync(Address, Port(listener), Engaged());

            Assert.Equal(Reply, response.ResponseMessage);
            Assert.False(response.IsGripperConnected);
            Assert.False(string.IsNullOrEmpty(response.ErrorMessage));
        }

        #endregion

        #region Helpers

        private static GripperResponseModel Take(BlockingCollection<GripperResponseModel> readings)
        {
            // The five-second wait makes a missing reading fail the test rather than hang it.
            Assert.True(readings.TryTake(out GripperResponseModel reading, 5000));
            return reading;
        }

        private static string Port(TcpListener listener)
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        }

        /// <summary>
        /// The $IN line that carries these fields and their CRC-8.
        /// </summary>
        private static string InLine(string fields)
        {
            // Commas are removed before the checksum, just as GeckoGripperDevice joins fields 1 to
            // 22 with no separator; for example, "1,0" is checksummed as "10".
            return $"$IN,{fields},{Crc8.Compute(fields.Replace(",", string.Empty))},#";
        }

        /// <summary>
        /// A port on 127.0.0.1 that nothing listens on.
        /// </summary>
        private static string ClosedPort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string closedPort = Port(listener);
            // Stopping the listener frees the port, so a connection to it is refused.
            listener.Stop();
            return closedPort;
        }

        /// <summary>
        /// Starts the listener, answers one request with the reply and returns the request.
        /// </summary>
        private static Task<string> AnswerOnce(TcpListener listener, string reply)
        {
            listener.Start();
            return Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    byte[] buffer = new byte[2048];
                    string request = Encoding.ASCII.GetString(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length));
                    byte[] answer = Encoding.ASCII.GetBytes(reply);
                    client.GetStream().Write(answer, 0, answer.Length);
                    // The listener is stopped after one answer, so later connections to this port
                    // are refused.
                    listener.Stop();
                    return request;
                }
            });
        }

        #endregion
    }
}
