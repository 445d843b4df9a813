namespace Yummy.Types
{
    /// <summary>
    /// Describes a class that consumes a specific kind of
    /// message immediately.
    /// </summary>
    /// <typeparam name="T">
    /// The kind of message that can be consumed.
    /// </typeparam>
    public interface IMessageConsumer<T>
        where T : IMessage
    {
        /// <summary>
        /// Consumes an envelope containing a message.
        /// </summary>
        /// <param name="message">The message to work with.</param>
        ResultMessage Consume(IEnvelope<T> message);
    }
}
