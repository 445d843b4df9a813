/*
 * Records that balances were rolled over for a work date and location, and can wrap itself with
 * the organisation code, user name and station name.
 */
using System;
using System.Reactive.Linq;
using Yummy.Packing;
using Yummy.Types;

namespace Yummy.Packing.PunnetIssue
{
    public record BalancesRolledOverEvent(Guid Id, DateTime WorkDate, int LocationId, bool OverwriteIfExists, int EventStream) : IYummyEvent
    {
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<BalancesRolledOverEvent>.Create(this, orgCode, username, stationName);
        }
    }
}
