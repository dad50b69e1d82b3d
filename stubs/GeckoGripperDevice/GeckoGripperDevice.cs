/*
 * Stand-in for the gripper controller, a device that this project drives over TCP and that these
 * machines lack. It listens on 127.0.0.1 only, prints what it gets, and answers the protocol lines
 * ($IN, $BASELINE, $CLEANING) and the text commands that the project's calls send. Every answer
 * is computed from what it received and stored: the settings, the force, the wear count and the
 * error log. Run it with `dotnet run --project stubs/GeckoGripperDevice -- [port]`.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AlsaLio.Gecko.Stubs
{
    /// <summary>
    /// Gripper controller stand-in
    /// </summary>
    public class GeckoGripperDevice : IDisposable
    {
        #region Constants

        /// <summary>
        /// The port the project's ClientSocket names.
        /// </summary>
        public const int DefaultPort = 30000;

        /// <summary>
        /// What the device answers to LOAD_ERROR_LOGS when nothing is logged.
        /// </summary>
        public const string NoErrorsMessage = "No errors have been logged.";

        // Field positions as GeckoGripperProtocol.xml orders them.
        private const int FieldCount = 25;
        private const int ContinuousPacketsIndex = 3;
        private const int PadPositionIndex = 4;
        private const int PreloadForceSpecIndex = 6;
        private const int UltrasonicRangeIndex = 7;
        private const int ChecksumIndex = 23;
        private static readonly int[] SettingsIndexes = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 20 };
        private static readonly string[] Headers = { "$IN", "$BASELINE", "$CLEANING" };

        // A stream reaches the force specification on this line.
        private const int RampLines = 4;

        #endregion

        #region Private variables

        private readonly TcpListener _listener;
        private readonly object _lock = new object();
        private readonly string[] _settings = Enumerable.Repeat("0", FieldCount).ToArray();
        private readonly List<string> _errors = new List<string>();
        private double _lastForce;
        private int _wear;
        private int _streamGeneration;

        #endregion

        /// <summary>
        /// Starts listening on 127.0.0.1 at the port; 0 takes a free one.
        /// </summary>
        public GeckoGripperDevice(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Gets the port it listens on.
        /// </summary>
        public int Port { get; }

        public static void Main(string[] args)
        {
            using (var device = new GeckoGripperDevice(args.Length > 0 ? int.Parse(args[0]) : DefaultPort))
            {
                Console.WriteLine($"Gripper controller stand-in listening on 127.0.0.1:{device.Port}");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Dispose()
        {
            _listener.Stop();
        }

        private void AcceptClients()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] buffer = new byte[2048];
                    string request = Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)).Trim();
                    Console.WriteLine("received: " + request);
                    string[] fields = request.Split(',');

                    if (Headers.Contains(fields[0]))
                    {
                        AnswerProtocolLine(client, stream, request, fields);
                    }
                    else if (request == "LOAD_ERROR_LOGS")
                    {
                        AnswerErrorLogs(stream);
                    }
                    else if (request == "CLEAR_ERROR_LOGS")
                    {
                        lock (_lock)
                        {
                            _errors.Clear();
                        }
                        Write(stream, "Error logs cleared.");
                    }
                    else if (fields[0] == "SET_IP" && fields.Length == 4)
                    {
                        Write(stream, $"IP settings taken: address {fields[1]}, mask {fields[2]}, gateway {fields[3]}");
                    }
                    else if (request == "CONNECT")
                    {
                        Write(stream, "Gripper ready.");
                    }
                    else
                    {
                        AnswerError(stream, "Unknown command: " + request);
                    }
                }
                catch (IOException)
                {
                    // The client went.
                }
            }
        }

        /// <summary>
        /// Checks and stores a protocol line, then answers one $OUT line, or one about every
        /// 100 ms while ContinuousPackets is 1 and no line with ContinuousPackets 0 has come.
        /// </summary>
        private void AnswerProtocolLine(TcpClient client, NetworkStream stream, string request, string[] fields)
        {
            if (fields.Length != FieldCount)
            {
                AnswerError(stream, $"Wrong field count {fields.Length}: {request}");
                return;
            }
            if (fields[ChecksumIndex] != Checksum(fields))
            {
                AnswerError(stream, "Wrong checksum: " + request);
                return;
            }

            int generation;
            lock (_lock)
            {
                if (fields[PadPositionIndex] == "1" && _settings[PadPositionIndex] != "1")
                {
                    _wear++;
                }
                foreach (int index in SettingsIndexes.Where(l => fields[l] != "-1"))
                {
                    _settings[index] = fields[index];
                }
                if (fields[ContinuousPacketsIndex] == "0")
                {
                    _streamGeneration++;
                }
                generation = _streamGeneration;
            }

            if (fields[ContinuousPacketsIndex] != "1")
            {
                Write(stream, Reply(RampLines));
                return;
            }
            for (int line = 1; generation == _streamGeneration && !(client.Client.Poll(0, SelectMode.SelectRead) && client.Available == 0); line++)
            {
                Write(stream, Reply(line));
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Builds a $OUT line from the stored settings; the force rises to its specification over
        /// the first RampLines lines while the pads are engaged.
        /// </summary>
        private string Reply(int line)
        {
            lock (_lock)
            {
                double.TryParse(_settings[PreloadForceSpecIndex], NumberStyles.Float, CultureInfo.InvariantCulture, out double spec);
                bool engaged = _settings[PadPositionIndex] == "1";
                double force = engaged ? spec * Math.Min(line, RampLines) / RampLines : 0;

                string[] fields = (string[])_settings.Clone();
                fields[0] = "$OUT";
                fields[10] = engaged && force >= spec ? "1" : "0";
                fields[11] = _settings[PadPositionIndex];
                fields[12] = _wear.ToString();
                fields[13] = _errors.Count.ToString();
                fields[15] = force.ToString(CultureInfo.InvariantCulture);
                fields[16] = (force - _lastForce).ToString(CultureInfo.InvariantCulture);
                fields[17] = "1";
                fields[18] = _settings[UltrasonicRangeIndex];
                fields[ChecksumIndex] = Checksum(fields);
                fields[24] = "#";
                _lastForce = force;
                return string.Join(",", fields);
            }
        }

        private void AnswerErrorLogs(NetworkStream stream)
        {
            string[] errors;
            lock (_lock)
            {
                errors = _errors.ToArray();
            }
            if (errors.Length == 0)
            {
                Write(stream, NoErrorsMessage);
                return;
            }
            Write(stream, string.Join("\n", errors) + "\n");
            Thread.Sleep(200);
            Write(stream, "LOAD_ERROR_LOGS_DONE");
        }

        private void AnswerError(NetworkStream stream, string error)
        {
            lock (_lock)
            {
                _errors.Add(error);
            }
            Write(stream, error);
        }

        private static void Write(NetworkStream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            Console.WriteLine("sent: " + text);
        }

        /// <summary>
        /// CRC-8 (polynomial 7, initial 0) over fields 1 to 22 joined, as two uppercase hex digits.
        /// </summary>
        private static string Checksum(string[] fields)
        {
            int crc = 0;
            foreach (char c in string.Join(string.Empty, fields, 1, 22))
            {
                crc ^= c;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = ((crc << 1) ^ ((crc & 0x80) != 0 ? 7 : 0)) & 0xFF;
                }
            }
            return crc.ToString("X2");
        }
    }
}
