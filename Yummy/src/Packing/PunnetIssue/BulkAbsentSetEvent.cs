/*
 * Pairs a command to set bulk absence for a work date and location with the event it produces.
 * Accept turns the command into that event on the punnets stream, and each record can wrap itself
 * in an envelope.
 */
using System;
using System.Reactive.Linq;
using Yummy.Packing;
using Yummy.Types;

namespace Yummy.Packing.PunnetIssue
{
    public record SetBulkAbsentCommand(Guid Id, DateTime WorkDate, int LocationId):IYummyCommand
    {
        public BulkAbsentSetEvent Accept() => new BulkAbsentSetEvent(Id, WorkDate, LocationId, (int)EventStreams.Punnets);

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<SetBulkAbsentCommand>.Create(this, orgCode, username, stationName);
        }
    }
    /// <summary>
    /// The stream defaults to the punnets stream, the same value Accept passes in.
    /// </summary>
    public record BulkAbsentSetEvent(Guid Id, DateTime WorkDate, int LocationId, int EventStream = (int)EventStreams.Punnets) : IYummyEvent, IStayLocal
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<BulkAbsentSetEvent>.Create(this, orgCode, username, stationName);
        }
    }
}
