/*
 * Describes giving a tag number to an employee in a region, noting any previous holder. Accept
 * turns it into a TagAssignedEvent once a tag id is known, and Envelop wraps it with organisation,
 * user and station details.
 */
using Yummy.Types;

namespace Yummy.Work
{
    public class AssignTagCommand : IYummyCommand
    {
        public System.Guid Id => id;

        private readonly System.Guid id;
        public int TagNumber { get; private set; }
        public int EmployeeId { get; private set; }
        public string Region { get; private set; }
        public int? PreviousEmployeeId { get; private set; }

        public AssignTagCommand(System.Guid id, int tagNumber, int employeeId, string region, int? previousEmployeeId)
        {
            this.id = id;
            this.TagNumber = tagNumber;
            this.EmployeeId = employeeId;
            this.Region = region;
            this.PreviousEmployeeId = previousEmployeeId;
        }

        /// <summary>
        /// The caller supplies the tag id, and the command's own id becomes the event's id.
        /// </summary>
        public TagAssignedEvent Accept(int tagId)
        {
            return new TagAssignedEvent(id, tagId, TagNumber, EmployeeId, Region, PreviousEmployeeId, 30);
        }

        public IEnvelope Envelop(string orgCode, string username, string stationName)
        {
            return Envelope<AssignTagCommand>.Create(this, orgCode, username, stationName);
        }
    }
}
