/*
 * Event recording that a pick record's trays were corrected. It carries the same record, tray and
 * target-weight data as FixPickTraysCommand, and can wrap itself in an envelope with organisation,
 * user and station.
 */
using Yummy.Types;

namespace Yummy.Picking
{
    public class PickTraysFixedEvent : IYummyEvent
    {
        private readonly Guid id;

        public PickTraysFixedEvent(Guid id, Guid recordGuid, Guid[] traysToRemove, int[] traysToAdd, float targetNetWeight, int eventStream = 40)
        {
            this.id = id;
            RecordGuid = recordGuid;
            TraysToRemove = traysToRemove;
            TraysToAdd = traysToAdd;
            TargetNetWeight = targetNetWeight;
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<PickTraysFixedEvent>.Create(this,
                                                        orgCode,
                                                        username,
                                                        stationName
                                                        );
        }

        /// <summary>
        /// The Guid given to the constructor; FixPickTraysCommand.Accept supplies a fresh one each
        /// time.
        /// </summary>
        public Guid Id => id;
        public Guid RecordGuid { get; private set; }
        public Guid[] TraysToRemove { get; private set; }
        public int[] TraysToAdd { get; private set; }
        public float TargetNetWeight { get; private set; }
        /// <summary>
        /// Fixed at 40 for every instance.
        /// </summary>
        public int EventStream => 40;
    } 
}
