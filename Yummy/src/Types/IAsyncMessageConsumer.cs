using System.Threading.Tasks;

namespace Yummy.Types
{
    /// <summary>
    /// Describes a class that consumes a specific kind of
    /// message immediately.
    /// </summary>
    /// <typeparam name="T">
    /// The kind of message that can be consumed.
    /// </typeparam>
    public interface IAsyncMessageConsumer<T>
        where T : IMessage
    {
        /// <summary>
        /// Consumes a message.
        /// </summary>
        /// <param name="message">The message to work with.</param>
        /// <returns>A task that can be awaited as a continuation.</returns>
        Task ConsumeAsync(IEnvelope<T> message);
    }
}
