namespace Yummy.Types;

/// <summary>
/// A command: a message that asks for something to be done; Accept() turns it into its event.
/// </summary>
public interface IYummyCommand : IMessage
{
}
