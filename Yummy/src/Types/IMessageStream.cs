using System;
using System.Threading.Tasks;

namespace Yummy.Types
{
    /// <summary>
    /// A publish and subscribe stream of messages, each wrapped in an envelope.
    /// </summary>
    public interface IMessageStream
    {
        /// <summary>
        /// Sends async to all subscribers <br /> 
        /// Note: this will wrap your message in an <see cref="Envelope{T}"/>, it will not set
        /// an AggregateId nor a WorkerGuid - if you want to do either of these things please
        /// use another overload.
        /// </summary>
        Task<ResultMessage> SendAsync<T>(T msg) where T : IMessage;

        /// <summary>
        /// Sends the envelope async to all subscribers
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="env"></param>
        /// <returns></returns>
        Task<ResultMessage> SendAsync<T>(IEnvelope<T> env) where T : IMessage;

        /// <summary>
        /// Subscribe to the message stream.
        /// </summary>
        /// <typeparam name="T">The kind of message to respond to.</typeparam>
        /// <param name="consumer">The handler for the message.</param>
        /// <returns>An observable that allows the subscription to be disposed.</returns>
        void Subscribe<T>(IAsyncMessageConsumer<T> consumer) where T : IMessage;

        /// <summary>
        /// Subscribe to messages on the stream.
        /// </summary>
        /// <typeparam name="T">The type of messages to subscribe to.</typeparam>
        /// <param name="consumer">The handler for the message.</param>
        /// <returns>An observable that allows the subscription to be disposed.</returns>
        void Subscribe<T>(Action<IEnvelope<T>> consumer) where T : IMessage;

        /// <summary>
        /// Subscribe to messages on the stream.
        /// </summary>
        /// <typeparam name="T">The type of messages to subscribe to.</typeparam>
        /// <param name="consumer">The handler for the message.</param>
        /// <returns>An observable that allows the subscription to be disposed.</returns>
        void Subscribe<T>(Func<IEnvelope<T>, Task> consumer) where T : IMessage;

        /// <summary>
        /// Unsubscribe a subscriber from a stream
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="consumer"></param>
        /// <returns></returns>
        void Unsubscribe<T>(IAsyncMessageConsumer<T> consumer) where T : IMessage;
    }
}
