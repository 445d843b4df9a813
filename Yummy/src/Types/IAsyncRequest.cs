namespace Yummy.Types;

/// <summary>
/// A request answered by an IAsyncRequestHandler with a TResponse.
/// </summary>
public interface IAsyncRequest<TResponse>
{
}
