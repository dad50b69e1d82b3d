/*
 * Carries per-read state through the BeginReceive callbacks: the socket, a 2048-byte buffer that
 * each read fills, and a text builder.
 */
using System.Net.Sockets;
using System.Text;

namespace AlsaLio.Gecko.Infrastructure.Gripper.Communication
{
    public class StateObject
    {
        // Client  socket.
        public Socket WorkSocket;

        // Size of receive buffer.
        public const int BufferSize = 2048;

        // Receive buffer.
        public byte[] Buffer = new byte[BufferSize];

        // Received data string.
        public StringBuilder SBuilder = new StringBuilder();
    }
}
