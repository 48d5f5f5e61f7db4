/*
 * Drives a TuningContext with BeginBatchWrite and WriteI2C only, then checks what comes out: the
 * order and format of both register exports, the user-space block with its CRC and how a saved
 * DBCommon reads it back, and the range check on the I2C speed.
 */
using MotorTuning;
using Xunit;

namespace MotorTuning.Tests;

public class ContextTests
{
    [Fact]
    public void ExportRegisterOrdersTheRegistersAsTheChipNeedsThem()
    {
        var context = new TuningContext();
        context.BeginBatchWrite();
        context.WriteI2C(0x19, new byte[] { 0x04 });
        // Three-byte writes fill consecutive registers: 0xFC, 0xFD, 0xFE and 0x03, 0x04, 0x05.
        context.WriteI2C(0xFC, new byte[] { 0x62, 0x00, 0x62 });
        context.WriteI2C(0x03, new byte[] { 0x80, 0x00, 0x11 });
        context.WriteI2C(0xFB, new byte[] { 0x22 });

        string[] config = context.ExportRegister(ExportFormat.Config)
            .Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        // The zero bytes written to 0xFD and 0x04 give no line, the rest keep the order they were
        // written in, and 0x01 and 0x02 close the list with 00 even though nothing wrote them.
        Assert.Equal(new[] {
            "w d0 19 04", "w d0 fc 62", "w d0 fe 62", "w d0 03 80", "w d0 05 11", "w d0 fb 22",
            "w d0 01 00", "w d0 02 00" }, config);

        string[] c = context.ExportRegister(ExportFormat.CFormat)
            .Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries)
            .Where(line => line.StartsWith("    {0x")).ToArray();
        Assert.Equal(new[] {
            "    {0x19, 0x04},", "    {0xfc, 0x62},", "    {0xfe, 0x62},", "    {0x03, 0x80},",
            "    {0x05, 0x11},", "    {0xfb, 0x22},", "    {0x01, 0x00},", "    {0x02, 0x00}," }, c);
    }

    [Fact]
    public void UserSpaceRegistersMatchWhatTheSavedFileHolds()
    {
        var context = new TuningContext();
        context.BeginBatchWrite();
        // Fills 0x20 to 0x44 with 1 to 0x25, and the writes to 0x1F and 0x45 just outside must not
        // appear in the block.
        for (int i = 0; i < 0x25; i++)
        {
            context.WriteI2C((byte)(0x20 + i), new byte[] { (byte)(i + 1) });
        }
        context.WriteI2C(0x1F, new byte[] { 0xAA });
        context.WriteI2C(0x45, new byte[] { 0xBB });

        byte[] userSpace = context.GetUserSpaceRegisters();
        // 0x25 register bytes plus one CRC byte at the end gives 0x26.
        Assert.Equal(0x26, userSpace.Length);
        Assert.Equal(Enumerable.Range(1, 0x25).Select(i => (byte)i), userSpace[..0x25]);
        Assert.Equal(CRC8CCITT.Calculate(userSpace[..0x25]), userSpace[0x25]);

        var saved = new DBCommon();
        saved.LoadJson(System.Text.Json.Nodes.JsonNode.Parse(
            $"{{\"DBSavedVersion\":\"v\",\"UserSpaceRegisters\":\"{Convert.ToHexString(userSpace)}\"}}")!.AsObject());
        Assert.Equal(userSpace, saved.GetUserSpaceRegisters());

        // Three hex digits cannot form whole bytes, and this gives null.
        saved.UserSpaceRegisters = "ABC";
        Assert.Null(saved.GetUserSpaceRegisters());
    }

    [Fact]
    public void I2cSpeedTakesOnly40To400Kilohertz()
    {
        var context = new TuningContext();
        context.I2cSpeed = 40000;
        Assert.Equal(40000, context.I2cSpeed);
        context.I2cSpeed = 400000;
        Assert.Equal(400000, context.I2cSpeed);
        Assert.Throws<ArgumentOutOfRangeException>(() => context.I2cSpeed = 39999);
        Assert.Throws<ArgumentOutOfRangeException>(() => context.I2cSpeed = 400001);
        // A rejected value leaves the last valid speed in place.
        Assert.Equal(400000, context.I2cSpeed);
    }
}
