using Yummy.Types;

namespace GalviVan.EventStore;

/// <summary>
/// Sends every event to the store first and then to the syncer, so nothing is uploaded before it is
/// saved.
/// </summary>
public class EventMessageConfig
{
    /// <summary>
    /// Register this collection of consumers with a given message stream.
    /// The order is important (at least for messages sent by the user).
    /// </summary>
    /// <param name="m"></param>
    /// <param name="eventStore"></param>
    /// <param name="syncer"></param>
    public static void RegisterConsumers(IMessageStream m, IClientEventStore eventStore, IEventSyncer syncer)
    {
        m.Subscribe<IYummyEvent>(async message =>
        {
            await SequentialHandler(message, eventStore, syncer);
        });
    }

    /// <summary>
    /// Helper to execute each consumer in turn
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="message"></param>
    /// <param name="consumers"></param>
    /// <returns></returns>
    private static async Task SequentialHandler<T>(IEnvelope<T> message, params IAsyncMessageConsumer<T>[] consumers) where T : IMessage
    {
        // Each consumer is awaited before the next one starts; an exception stops the consumers
        // after it.
        for (int i = 0; i < consumers.Length; i++)
        {
            await consumers[i].ConsumeAsync(message);
        }
    }
}
