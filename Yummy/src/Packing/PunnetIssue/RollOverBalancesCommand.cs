/*
 * Requests a balance rollover for a work date and location. Accept yields the matching event on
 * the punnets stream with the same overwrite flag, and Envelop wraps the command.
 */
using System;
using Yummy.Types;

namespace Yummy.Packing.PunnetIssue
{
    public record RollOverBalancesCommand(Guid Id, DateTime WorkDate,int LocationId,bool OverwriteIfExists):IYummyCommand
    {

        public BalancesRolledOverEvent Accept() => new BalancesRolledOverEvent(Id, WorkDate,LocationId,OverwriteIfExists,(int)EventStreams.Punnets);

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<RollOverBalancesCommand>.Create(this, orgCode, username, stationName);
        }
    }
}
