/*
 * Records a tag number being given to an employee in a region, with the stored tag id and any
 * previous holder. TagNumber.Apply reads its TagNumber and EmployeeId to update a matching tag.
 */
using Yummy.Types;

namespace Yummy.Work
{
    public class TagAssignedEvent : IYummyEvent
    {
        private readonly System.Guid id;
        public int EventStream { get; private set; }
        public System.Guid Id => id;
        public int TagId { get; private set; }
        public int TagNumber { get; private set; }
        public int EmployeeId { get; private set; }
        public string Region { get; private set; }
        public int? PreviousEmployeeId { get; private set; }

        public TagAssignedEvent(System.Guid id, int tagId, int tagNumber, int employeeId, string region, int? previousEmployeeId, int eventStream = 30)
        {
            this.id = id;
            this.TagId = tagId;
            this.TagNumber = tagNumber;
            this.EmployeeId = employeeId;
            this.Region = region;
            this.PreviousEmployeeId = previousEmployeeId;
            this.EventStream = 30;
        }

        /// <summary>
        /// Unlike the command envelopes, this call also passes the event's id to Create.
        /// </summary>
        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<TagAssignedEvent>.Create(this, orgCode, username, stationName, this.id);
        }
    }
}
