/*
 * Points the static ConnectionManager.RunMode at a central server started on a free port (0). It
 * checks that the manager derives the token and farm endpoints from that root and gets a token,
 * and that a web client built on those connections reads back the signed-in user.
 */
using CentralServer;
using GalviVan.App;
using GalviVan.Central;
using Yummy.App;
using Yummy.Logging;
using Yummy.Types;

namespace GalviVan.Tests;

/// <summary>
/// The run-mode setting the start reads, pointed at the stand-in central server on 127.0.0.1.
/// </summary>
public class ConnectionTests
{
    [Fact]
    public async Task LoopbackRunMode_LeadsConnectionManagerToTheServer_WhoseSignInWorksThroughTheTokenService()
    {
        await using var server = await CentralServerHost.StartAsync(0);
        var logger = new EmptyLogger();
        var mediator = new Mediator("HF", "manager", "station-1");
        var config = new MemoryAppConfig(new Dictionary<string, string> { ["username"] = "manager", ["password"] = "stand-in-password" }, logger);
        var runMode = ConnectionManager.RunMode;
        ConnectionManager.RunMode = server.ApiRoot;
        try
        {
            var connections = new ConnectionManager("HF", config, logger, mediator);

            Assert.True((await connections.EnsureValidConnections()).Success);
            // Each endpoint is the server root plus a fixed path; the farm one ends with the farm
            // code given to the manager.
            Assert.Equal(server.ApiRoot + "connect/token/", connections.Connections.ApiToken);
            Assert.Equal(server.ApiRoot + "api/HF/", connections.Connections.ApiFarm);
            Assert.True((await connections.TokenService.RequestTokenAsync()).Success);
            var central = new YummyWebApiClient(new Uri(connections.Connections.ApiCentral), logger, mediator, connections.TokenService);
            Assert.Equal("manager", (await new AccountWebRepository(central, logger).GetCurrentUserAsync()).Result.Username);
        }
        finally
        {
            // Restored even when an assertion fails, since RunMode is static and later tests read
            // it.
            ConnectionManager.RunMode = runMode;
        }
    }
}
