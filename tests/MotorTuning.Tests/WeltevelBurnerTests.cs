/*
 * Plays the production programmer at one end of a socat pseudo-terminal pair while WeltevelBurner
 * talks to the other end by path. For each call it checks the bytes or text line the burner sends
 * and how it reads the answer: a passing or failing status byte, the reply written to the log, the
 * burn line's name field, and a silent programmer.
 */
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using MotorTuning;
using Xunit;

namespace MotorTuning.Tests;

/// <summary>
/// The production programmer's serial exchange, through a pseudo-terminal pair made by socat: the
/// burner opens one end, and the test plays the programmer at the other.
/// </summary>
public sealed class WeltevelBurnerTests : IDisposable
{
    readonly string folder = Directory.CreateTempSubdirectory("burner").FullName;
    readonly string burnerPort;
    readonly SerialPort programmer;
    readonly Process socat;

    public WeltevelBurnerTests()
    {
        burnerPort = Path.Combine(folder, "burner");
        string programmerPort = Path.Combine(folder, "programmer");
        // Each pty end is linked to a path in the temporary folder, so the burner and the
        // programmer open them as ordinary serial ports.
        socat = Process.Start("socat", $"pty,raw,echo=0,link={burnerPort} pty,raw,echo=0,link={programmerPort}");
        // Waits up to 100 × 50 ms = 5 s for socat to create both links.
        for (int i = 0; i < 100 && !(File.Exists(burnerPort) && File.Exists(programmerPort)); i++)
        {
            Thread.Sleep(50);
        }
        // The 5 s read timeout ends AnswerFrame with an exception when the burner sends too
        // little, instead of leaving the test waiting.
        programmer = new SerialPort(programmerPort, 115200) { ReadTimeout = 5000 };
        programmer.Open();
    }

    public void Dispose()
    {
        programmer.Close();
        socat.Kill();
        socat.WaitForExit();
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Reads a command frame of the given length and answers it with reply.
    /// </summary>
    Task<byte[]> AnswerFrame(int length, byte[] reply)
    {
        return Task.Run(() =>
        {
            byte[] frame = new byte[length];
            for (int read = 0; read < length;)
            {
                // Read may return fewer bytes than asked for, so the loop runs until the whole
                // frame has arrived.
                read += programmer.Read(frame, read, length - read);
            }
            programmer.Write(reply, 0, reply.Length);
            return frame;
        });
    }

    [Fact]
    public async Task GetHWVersionSendsItsFrameAndChecksTheReply()
    {
        var burner = new WeltevelBurner();
        var request = AnswerFrame(9, new byte[] { 0xAA, 0x23, 161, 0x80, 0x01, 0, 0, 7, 0, 0 });
        // The 0x80 in the reply's fourth byte passes, and the reply's 7 comes back as "V7".
        Assert.Equal(("OK", "V7"), burner.GetHWVersion(burnerPort));
        Assert.Equal(new byte[] { 0xAA, 0x32, 161, 0, 0, 0, 0, 118, 227 }, await request);

        request = AnswerFrame(9, new byte[] { 0xAA, 0x23, 161, 0x81, 0x01, 0, 0, 7, 0, 0 });
        // Changing only that byte to 0x81 makes the call fail, and the log then holds the received
        // reply in hex after "R: ".
        Assert.Equal("Failure", burner.GetHWVersion(burnerPort).Item1);
        await request;
        Assert.Contains("R: AA 23 A1 81 01 00 00 07 00 00", burner.GetLog());
    }

    [Fact]
    public async Task WriteI2cFlashSendsTheBurnLineWithAShortPrintableName()
    {
        var burner = new WeltevelBurner();
        // This call sends a text line, not a binary frame, so the programmer reads up to the
        // newline and sends no answer.
        var line = Task.Run(() => programmer.ReadLine());
        string result = burner.WriteI2cFlash(burnerPort, 0xD0, 0x20, new byte[] { 0x01, 0xAB, 0xFF },
            "pump\tprofile-with-a-long-name");
        Assert.Equal("OK", result);
        // The tab becomes '?' and the name is cut to its first 20 characters:
        // "pump?profile-with-a-".
        Assert.Equal("AT BURN_DAT ACM6262 05 00 00 00 D0 20 01 AB FF pump?profile-with-a-", await line);
    }

    [Fact]
    public async Task BurnChipIsOkOnAPassingReply()
    {
        var burner = new WeltevelBurner();
        var request = AnswerFrame(10, new byte[] { 0xAA, 0x23, 0xA5, 0x80, 0x01, 0, 0, 0, 0, 0 });
        Assert.Equal("OK", burner.BurnChip(burnerPort));
        // The burn command is a 10-byte frame, one byte longer than the version query.
        Assert.Equal(new byte[] { 0xAA, 0x32, 165, 0, 0x00, 0x01, 0x00, 0, 118, 227 }, await request);
    }

    [Fact]
    public async Task ASilentProgrammerFailsTheVersionQueryAndTheBurnInsteadOfHanging()
    {
        var burner = new WeltevelBurner();
        // No AnswerFrame is set up, so nothing replies; the 10 s WaitAsync fails the test if the
        // burner waits forever instead of giving up on its own.
        var (result, version) = await Task.Run(() => burner.GetHWVersion(burnerPort)).WaitAsync(TimeSpan.FromSeconds(10));
        Assert.NotEqual("OK", result);
        Assert.Equal("(null)", version);

        Assert.NotEqual("OK", await Task.Run(() => burner.BurnChip(burnerPort)).WaitAsync(TimeSpan.FromSeconds(10)));
    }
}
