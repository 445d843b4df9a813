using System;

namespace Yummy.Types
{
    /// <summary>
    /// Describes a message that can be sent.
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// Identifies the message; Envelop wraps it together with org, user and station.
        /// </summary>
        Guid Id { get; }

        IEnvelope Envelop(string orgCode, string username, string stationName);
    }
}
