/*
 * Event recording that an existing session, known by its numeric id, was split into a new session
 * with its own guid and title.
 */
using System;
using Yummy.Types;

namespace Yummy.Work
{
    public record SessionSplitEvent(
            Guid Id,
            int OldSessionId,
            Guid SessionGuid,
            string NewSessionTitle,
            string StationName,
            int EventStream = 30
        ) : IYummyEvent
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<SessionSplitEvent>.Create(this, orgCode, username, stationName);
    }

}
