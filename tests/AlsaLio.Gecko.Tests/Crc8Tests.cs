/*
 * Crc8: the table and the bit-by-bit forms agree, and both give the CRC-8 check value.
 */
using System.Linq;
using System.Text;
using AlsaLio.Gecko.Infrastructure.Gripper.Utils;
using Xunit;

namespace AlsaLio.Gecko.Tests
{
    public class Crc8Tests
    {
        [Fact]
        public void Compute_MatchesComputeSimple_AndTheCheckValue()
        {
            // With polynomial 7 and initial value 0, the bytes of "123456789" give the standard
            // CRC-8 check value 0xF4.
            byte[] check = Encoding.ASCII.GetBytes("123456789");

            Assert.Equal(0xF4, Crc8.Compute(check));
            Assert.Equal(0xF4, Crc8.Compute_Simple(check));
            Assert.Equal("F4", Crc8.Compute("123456789"));
            // A single byte 1 is shifted left eight times: after seven shifts it is 0x80, and the
            // eighth shift drops that bit and XORs in 7, giving "07".
            Assert.Equal("07", Crc8.Compute("\u0001"));
            foreach (byte[] bytes in Enumerable.Range(0, 256).Select(i => new[] { (byte)i, (byte)(255 - i), (byte)(i * 7) }))
            {
                Assert.Equal(Crc8.Compute_Simple(bytes), Crc8.Compute(bytes));
            }
        }
    }
}
