/*
 * Records that a region's tags were cleared, keeping the originating command's id and the region
 * name. It can be enveloped with sender details.
 */
using Yummy.Types;

namespace Yummy.Work
{
    public class RegionTagsClearedEvent : IYummyEvent
    {
        private readonly System.Guid id;
        public System.Guid Id => id;

        public int EventStream { get; private set; }
        public string Region { get; private set; }

        public RegionTagsClearedEvent(System.Guid id, string region, int eventStream = 30)
        {
            this.id = id;
            this.Region = region;
            this.EventStream = 30;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<RegionTagsClearedEvent>.Create(this, orgCode, username, stationName);
        }
    }
}
