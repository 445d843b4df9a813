using System.Threading.Tasks;

namespace Yummy.Types
{
    /// <summary>
    /// Describes a class which can handle an async response to
    /// a specific type of request.
    /// </summary>
    /// <typeparam name="TRequest">
    /// The type of request to handle.
    /// </typeparam>
    /// <typeparam name="TResponse">
    /// The type of the expected response.
    /// </typeparam>
    public interface IAsyncRequestHandler<in TRequest, TResponse>
        where TRequest : IAsyncRequest<TResponse>
    {
        /// <summary>
        /// Handles an async request.
        /// </summary>
        /// <param name="message">The message to handle.</param>
        /// <returns>A task that can be awaited as a continuation.</returns>
        Task<TResponse> Handle(TRequest message);
    }
}
