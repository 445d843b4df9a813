namespace Yummy.Types;

/// <summary>
/// A command the server runs later from its queue (posted to app/commandQueue).
/// </summary>
public interface IYummyQueuedCommand : IYummyCommand
{
}
