/*
 * Checks the mediator's command path. CommandCollector records every envelope it receives. The
 * mediator stamps each sent command with the org code, user and station it was built with and the
 * body's type name, then delivers it to subscribers. It turns a handler's exception into a failed
 * result that carries the exception's message.
 */
using Yummy.App;
using Yummy.Types;

namespace Yummy.Tests;

public class CommandCollector : IAsyncMessageConsumer<IYummyCommand>
{
    public List<IEnvelope<IYummyCommand>> Received { get; } = new();

    public Task ConsumeAsync(IEnvelope<IYummyCommand> message)
    {
        // Records synchronously and completes at once, so Received is already filled when
        // SendAsync has been awaited.
        Received.Add(message);
        return Task.CompletedTask;
    }
}

public class MediatorTests
{
    [Fact]
    public async Task SendAsync_DeliversCommandInEnvelope_ToConsumerOfAllCommands()
    {
        var mediator = new Mediator("YF", "ann", "shed1");
        var collector = new CommandCollector();
        mediator.Subscribe(collector);

        var cmd = new HeartBeatCommand(Guid.NewGuid(), "alive");
        var result = await mediator.SendAsync(cmd);

        Assert.True(result.Success);
        var env = Assert.Single(collector.Received);
        Assert.Same(cmd, env.TBody);
        Assert.Equal(("YF", "ann", "shed1", nameof(HeartBeatCommand)), (env.OrgCode, env.Username, env.StationName, env.BodyType));
    }

    [Fact]
    public async Task SendAsync_FailingHandler_GivesFailedResultWithItsMessage()
    {
        var mediator = new Mediator("YF", "ann", "shed1");
        // Task.Yield makes the handler fail only after an asynchronous hop, which shows that
        // failures inside awaited handler tasks still come back as the result.
        mediator.Subscribe<HeartBeatCommand>(async _ => { await Task.Yield(); throw new InvalidOperationException("scales offline"); });

        var result = await mediator.SendAsync(new HeartBeatCommand(Guid.NewGuid(), "x"));

        Assert.False(result.Success);
        Assert.Contains("scales offline", result.Message);
    }
}
