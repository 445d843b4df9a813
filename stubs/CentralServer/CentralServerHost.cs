// Stand-in (not the real server): starts the central web API and sign-in stand-in on 127.0.0.1.
// Run: dotnet CentralServer.dll [--urls http://127.0.0.1:PORT] [--seed path/to/seed.json]
// From a test: await using var s = await CentralServerHost.StartAsync(0); then point the client at s.ApiRoot.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;

namespace CentralServer;

public sealed class CentralServerHost : IAsyncDisposable
{
    readonly WebApplication app;

    CentralServerHost(WebApplication app, CentralState state)
    {
        this.app = app;
        State = state;
    }

    public CentralState State { get; }

    /// <summary>Root the client's connection settings take, e.g. "http://127.0.0.1:5080/".</summary>
    public string ApiRoot => app.Urls.First().TrimEnd('/') + "/";

    public static async Task Main(string[] args) => await Build(args, null, out _).RunAsync();

    /// <summary>Starts on 127.0.0.1:port (0 picks a free port) with the given seed file or the shipped one.</summary>
    public static async Task<CentralServerHost> StartAsync(int port, string? seedPath = null)
    {
        var app = Build(["--urls", $"http://127.0.0.1:{port}"], seedPath, out var state);
        await app.StartAsync();
        return new CentralServerHost(app, state);
    }

    static WebApplication Build(string[] args, string? seedPath, out CentralState state)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        state = CentralState.Load(seedPath ?? builder.Configuration["seed"]);
        var app = builder.Build();
        Routes.Map(app, state);
        return app;
    }

    public async ValueTask DisposeAsync()
    {
        await app.StopAsync();
        await app.DisposeAsync();
    }
}
