/*
 * Command asking to correct a pick record's trays. It names the record, the tray Guids to remove,
 * the tray integers to add and a target net weight. It can either become a PickTraysFixedEvent or
 * be wrapped in an envelope together with organisation, user and station.
 */
using Yummy.Types;

namespace Yummy.Picking
{
    public class FixPickTraysCommand : IYummyCommand
    {
        private readonly Guid id;

        public FixPickTraysCommand(Guid id, Guid recordGuid, Guid[] traysToRemove, int[] traysToAdd, float targetNetWeight)
        {
            this.id = id;
            RecordGuid = recordGuid;
            TraysToRemove = traysToRemove;
            TraysToAdd = traysToAdd;
            TargetNetWeight = targetNetWeight;
        }

        /// <summary>
        /// The event gets a new Guid on each call rather than this command's Id. It holds the same
        /// array instances, so later changes to either array show in both; 40 is passed as its
        /// event stream.
        /// </summary>
        public PickTraysFixedEvent Accept()
        {
            return new PickTraysFixedEvent(Guid.NewGuid(), RecordGuid, TraysToRemove, TraysToAdd, TargetNetWeight, 40);
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<FixPickTraysCommand>.Create(this,
                                                        orgCode,
                                                        username,
                                                        stationName
                                                        );
        }

        public Guid Id => id;
        public Guid RecordGuid { get; private set; }
        public Guid[] TraysToRemove { get; private set; }
        public int[] TraysToAdd { get; private set; }
        public float TargetNetWeight { get; private set; }
    }
}
