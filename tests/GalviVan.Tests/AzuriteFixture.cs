/*
 * Starts one emulator process per fixture on a free loopback port with in-memory storage. It
 * builds the matching connection string and holds the constructor until the port accepts TCP.
 * Dispose stops the process.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace GalviVan.Tests;

/// <summary>
/// Starts the Azure blob storage emulator (npm package azurite, command azurite-blob) on 127.0.0.1
/// for the tests that store or read blobs.
/// </summary>
public sealed class AzuriteFixture : IDisposable
{
    // The emulator's own well-known development account.
    private const string DevAccountKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
    private readonly Process process;

    public AzuriteFixture()
    {
        // Port 0 lets the OS choose a free port; the listener is stopped at once so the emulator
        // can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        process = Process.Start(new ProcessStartInfo("azurite-blob",
            $"--blobHost 127.0.0.1 --blobPort {port} --inMemoryPersistence --skipApiVersionCheck --disableTelemetry --silent")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        })!;
        // Both pipes are read asynchronously and thrown away, so the emulator does not stall on a
        // full output buffer.
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        ConnectionString = $"DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey={DevAccountKey};BlobEndpoint=http://127.0.0.1:{port}/devstoreaccount1;";

        var deadline = DateTime.UtcNow.AddSeconds(30);
        while (true)
        {
            // Retries every 200 ms. Once 30 seconds pass or the process exits, the filter stops
            // matching and the SocketException escapes the constructor.
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, port);
                break;
            }
            catch (SocketException) when (DateTime.UtcNow < deadline && !process.HasExited)
            {
                Thread.Sleep(200);
            }
        }
    }

    public string ConnectionString { get; }

    public void Dispose()
    {
        // Kill(true) takes down the whole process tree.
        if (!process.HasExited)
            process.Kill(true);
        process.Dispose();
    }
}
