/*
 * Command to split a session into a new one; once accepted it becomes a SessionSplitEvent carrying
 * the same values.
 */
using System;
using Yummy.Types;

namespace Yummy.Work
{
    public record SplitSessionCommand(
        Guid Id,
        int OldSessionId,
        Guid SessionGuid,
        string NewSessionTitle,
        string StationName) : IYummyCommand
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName) => Envelope<SplitSessionCommand>.Create(this, orgCode, username, stationName);

        /// <summary>
        /// EventStream is not passed, so the event takes its default of 30.
        /// </summary>
        public SessionSplitEvent Accept()
        {
            return new SessionSplitEvent(Id, OldSessionId, SessionGuid, NewSessionTitle, StationName);
        }
    }
}
