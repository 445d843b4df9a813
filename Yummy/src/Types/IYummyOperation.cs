namespace Yummy.Types;

/// <summary>
/// A local-only command: handled on this station and never posted to the server.
/// </summary>
public interface IYummyOperation : IYummyCommand
{
}
