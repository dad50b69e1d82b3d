/*
 * Computes an MSB-first CRC-8 with polynomial 7, a zero initial value and no final XOR. It returns
 * either a byte or two uppercase hex digits for the ASCII bytes of a string. The static
 * constructor fills a 256-entry table, so Compute needs one lookup per byte, and Compute_Simple
 * gives the same result bit by bit.
 */
namespace AlsaLio.Gecko.Infrastructure.Gripper.Utils
{
    using System.Text;

    public static class Crc8
    {
        private const byte Polynomial = 7;
        private const byte Initial = 0;
        private const byte FinalXor = 0;

        private static byte[] _crcTable;

        static Crc8()
        {
            CalculateCrcTable();
        }

        public static byte Compute_Simple(byte[] bytes)
        {
            byte crc = Initial;

            foreach (byte b in bytes)
            {
                crc ^= b;

                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x80) != 0)
                    {
                        crc = (byte)((crc << 1) ^ Polynomial);
                    }
                    else
                    {
                        crc <<= 1;
                    }
                }
            }

            return (byte)(crc ^ FinalXor);
        }


        public static byte Compute(byte[] bytes)
        {
            byte crc = Initial;

            foreach (byte b in bytes)
            {
                byte index = (byte)(b ^ crc);
                crc = _crcTable[index];
            }

            return (byte)(crc ^ FinalXor);
        }

        public static string Compute(string s)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(s);
            // X2 pads to two digits, so a CRC of 10 becomes 0A.
            return $"{Compute(bytes):X2}";
        }

        /// <summary>
        /// Entry i is the CRC of the single byte i. For 1, seven plain shifts reach 0x80, and the
        /// eighth shifts out the top bit and XORs in 7, giving 0x07.
        /// </summary>
        private static void CalculateCrcTable()
        {
            _crcTable = new byte[256];

            for (int i = 0; i < 256; i++)
            {
                byte value = (byte)i;

                for (byte j = 0; j < 8; j++)
                {
                    if ((value & 0x80) != 0)
                    {
                        value <<= 1;
                        value ^= Polynomial;
                    }
                    else
                    {
                        value <<= 1;
                    }
                }

                _crcTable[i] = value;
            }
        }
    }
}
