/*
 * Records that a region was renamed, carrying the old and new names and its own id, and wraps
 * itself with org, user and station details through Envelop.
 */
using System;
using System.Text.Json.Serialization;
using Yummy.Types;

namespace Yummy.List
{
    public class RegionRenamedEvent : IYummyEvent
    {
        readonly Guid id;

        public RegionRenamedEvent(Guid id, string oldRegion, string newRegion)
        {
            this.id = id;
            OldRegion = oldRegion;
            NewRegion = newRegion;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<RegionRenamedEvent>.Create(this, orgCode, username, stationName);
        }


        /// <summary>
        /// The same fixed stream number for every region rename event.
        /// </summary>
        public int EventStream => 5;

        public Guid Id => id;

        public string OldRegion { get; private set; }
        public string NewRegion { get; private set; }
    }
}
