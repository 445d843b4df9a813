/*
 * Extends the slim worker tag history with a locally generated Guid and converts to and from the
 * slim form.
 */
using Yummy.Work;

namespace GalviVan.Work
{
    public class WorkerTagLocalHistory : WorkerTagHistorySlim
    {
        public Guid LocalId { get; private set; }

        public WorkerTagLocalHistory(Guid localId, long? id, int employeeId, int sequenceNumber, WorkerTagDomain thing, DateTimeOffset timeAssigned)
            : base(id, employeeId, sequenceNumber, thing, timeAssigned)
        {
            LocalId = localId;
        }

        public WorkerTagHistorySlim ToPure()
        {
            // Drops LocalId and copies every other field into a new slim record.
            return new WorkerTagHistorySlim(Id, EmployeeId, SequenceNumber, Thing, TimeAssigned);
        }

        public static WorkerTagLocalHistory FromPure(WorkerTagHistorySlim pure)
        {
            // A new Guid is made on every call, so converting the same slim record twice gives two
            // different LocalIds.
            return new WorkerTagLocalHistory(Guid.NewGuid(), pure.Id, pure.EmployeeId, pure.SequenceNumber, pure.Thing, pure.TimeAssigned);
        }
    }
}
