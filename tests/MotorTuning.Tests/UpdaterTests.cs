/*
 * Serves one canned JSON reply from a local HttpListener, points MOTORTUNING_UPDATE_URL at it, and
 * checks that CheckUpdateAsync returns the body unchanged and returns null once the variable is
 * cleared.
 */
using System.Net;
using System.Text;
using MotorTuning;
using Xunit;

namespace MotorTuning.Tests;

public class UpdaterTests
{
    [Fact]
    public async Task CheckUpdateReturnsTheServedJson()
    {
        const string json = "{\"version_num\":\"209912312359\",\"version_string\":\"v9\",\"zip_url\":\"http://127.0.0.1/u.zip\"}";
        // Binding port 0 lets the system pick an unused port, which FreePort releases before the
        // listener takes it.
        int port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Task serve = Task.Run(async () =>
        {
            var request = await listener.GetContextAsync();
            byte[] body = Encoding.UTF8.GetBytes(json);
            request.Response.ContentType = "application/json";
            await request.Response.OutputStream.WriteAsync(body);
            request.Response.Close();
        });

        // Kept so the finally block restores whatever the process had, even when an assertion
        // fails.
        string? old = Environment.GetEnvironmentVariable("MOTORTUNING_UPDATE_URL");
        try
        {
            Environment.SetEnvironmentVariable("MOTORTUNING_UPDATE_URL", $"http://127.0.0.1:{port}/update.json");
            Assert.Equal(json, await new Updater().CheckUpdateAsync());
            // Awaiting the server here makes sure exactly the one request was answered before the
            // variable is cleared.
            await serve;

            Environment.SetEnvironmentVariable("MOTORTUNING_UPDATE_URL", null);
            Assert.Null(await new Updater().CheckUpdateAsync());
        }
        finally
        {
            Environment.SetEnvironmentVariable("MOTORTUNING_UPDATE_URL", old);
        }
    }

    static int FreePort()
    {
        var socket = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }
}
