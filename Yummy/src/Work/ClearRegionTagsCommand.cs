/*
 * Requests clearing every tag of one region. Accept yields a RegionTagsClearedEvent with the same
 * id and region, and Envelop wraps the command for sending.
 */
using Yummy.Types;

namespace Yummy.Work
{
    public class ClearRegionTagsCommand : IYummyCommand
    {
        public System.Guid Id => id;

        private readonly System.Guid id;
        public string Region { get; private set; }

        public ClearRegionTagsCommand(System.Guid id, string region)
        {
            this.id = id;
            this.Region = region;
        }

        public RegionTagsClearedEvent Accept()
        {
            return new RegionTagsClearedEvent(id, Region, 30);
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<ClearRegionTagsCommand>.Create(this, orgCode, username, stationName);
        }
    }
}
