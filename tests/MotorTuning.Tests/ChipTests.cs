/*
 * Pins two chip helpers to fixed results: the CRC-8 of the check string "123456789", also when a
 * length argument limits how many bytes are read, and the page and offset that a register index
 * maps to.
 */
using MotorTuning;
using Xunit;

namespace MotorTuning.Tests;

public class ChipTests
{
    [Fact]
    public void Crc8OfTheCheckStringIsF4()
    {
        byte[] check = System.Text.Encoding.ASCII.GetBytes("123456789");
        Assert.Equal(0xF4, CRC8CCITT.Calculate(check));
        // The extra 0x55 changes nothing, because the length 9 stops the CRC before it.
        Assert.Equal(0xF4, CRC8CCITT.Calculate(check.Concat(new byte[] { 0x55 }).ToArray(), 9));
    }

    [Fact]
    public void RegisterPagesHold63RegistersFromPage4Offset4()
    {
        Assert.Equal(((byte)4, (byte)4), I2cbus.GetRegisterPageAddr(0));
        // Offsets step by 4 from 4, so index 62 gives 4 + 62 × 4 = 252; index 63 opens page 5 at
        // offset 4 again.
        Assert.Equal(((byte)4, (byte)252), I2cbus.GetRegisterPageAddr(62));
        Assert.Equal(((byte)5, (byte)4), I2cbus.GetRegisterPageAddr(63));
        Assert.Equal(((byte)5, (byte)8), I2cbus.GetRegisterPageAddr(64));
    }
}
