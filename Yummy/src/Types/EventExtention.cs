namespace Yummy.Types;

/// <summary>
/// Wraps an event in a new envelope that is created from an existing envelope, old.
/// </summary>
public static class EventExtention
{
    public static IEnvelope<T> Envelop<T>(this T ev, IEnvelope old) where T : IYummyEvent
    {
        return Types.Envelope<T>.Create(ev, old);
    }
}
