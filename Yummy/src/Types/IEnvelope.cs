using System;

namespace Yummy.Types
{
    /// <summary>
    /// Defines a non generic view of an <see cref="Envelope{T}"/>.
    /// </summary>
    public interface IEnvelope
    {
        /// <summary>
        /// Gets the message being carried by the envelope.
        /// </summary>
        /// <returns>The message being carried by the envelope.</returns>
        IMessage GetMessage();
        /// <summary>
        /// Metadata about the body type, organisation, user, station, optional aggregate and time.
        /// </summary>
        string BodyType { get; }
        string OrgCode { get; }
        string Username { get; }
        string StationName { get; }
        Guid? AggregateId { get; }
        DateTimeOffset Time { get; }
    }
}
