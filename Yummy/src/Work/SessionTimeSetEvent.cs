/*
 * Event recording the start, finish and lunch times set on a session; each of the three may be
 * null, and EventStream defaults to 30 unless given.
 */
using System;
using Yummy.Types;

namespace Yummy.Work
{
    public record SessionTimeSetEvent(
            Guid Id,
            int SessionId,
            DateTime? StartTime,
            DateTime? FinishTime,
            float? LunchTime,
            int EventStream = 30) : IYummyEvent
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<SessionTimeSetEvent>.Create(this, orgCode, username, stationName);
    }
}
