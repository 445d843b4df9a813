/*
 * Asks for a region to be renamed from one name to another; Accept turns it into the matching
 * RegionRenamedEvent, and Envelop wraps the command with org, user and station details.
 */
using System;
using System.Text.Json.Serialization;
using Yummy.Types;

namespace Yummy.List
{
    public class RenameRegionCommand : IYummyCommand
    {
        readonly Guid id;

        public RenameRegionCommand(Guid id, string oldRegion, string newRegion)
        {
            this.id = id;
            OldRegion = oldRegion;
            NewRegion = newRegion;
        }

        /// <summary>
        /// The event gets a fresh Guid rather than the command's id, so each call yields a distinct
        /// event id.
        /// </summary>
        public RegionRenamedEvent Accept()
        {
            return new RegionRenamedEvent(Guid.NewGuid(), OldRegion, NewRegion);
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<RenameRegionCommand>.Create(this, orgCode, username, stationName);
        }

        public Guid Id => id;

        public string OldRegion { get; private set; }
        public string NewRegion { get; private set; }
    }
}
