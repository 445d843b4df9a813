/*
 * Event message announcing that a planting box was recorded. It holds an id, the planting record
 * and the activity id, reports event stream 30, and wraps itself in an envelope tagged with
 * organisation, user and station, passing its own id as the final argument to Envelope.Create.
 */
using Yummy.Types;

namespace Yummy.Work.Planting
{
    public class BoxPlantedEvent : IYummyEvent, IMessage
    {
        private readonly System.Guid id;
        private readonly int activityId;
        private readonly PlantingRecord record;

        public System.Guid Id => id;
        public PlantingRecord Record => record;
        public int ActivityId => activityId;

        public int EventStream { get; private set; }

        public BoxPlantedEvent(System.Guid id, PlantingRecord record, int activityId, int eventStream = 30)
        {
            this.id = id;
            this.record = record;
            this.activityId = activityId;
            this.EventStream = 30;
        }

        public Types.IEnvelope Envelop(string orgCode, string username, string stationName)
            => Types.Envelope<BoxPlantedEvent>.Create(this, orgCode, username, stationName, id);
    }
}
