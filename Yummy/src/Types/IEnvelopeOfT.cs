namespace Yummy.Types
{
    /// <summary>
    /// Defines a typed envelope, representing a message and having
    /// some supporting metadata.
    /// </summary>
    /// <typeparam name="T">The kind of message the envelope can carry.</typeparam>
    public interface IEnvelope<out T> : IEnvelope
        where T : IMessage
    {
        /// <summary>
        /// Gets the body - generically or typed - of the envelope.
        /// </summary>
        T TBody { get; }
    }
}
