using System;

namespace Yummy.Work;

/// <summary>
/// One use of a worker tag: which employee's tag (and sequence) was assigned to what, and when.
/// Id is null until the server has numbered it.
/// </summary>
public class WorkerTagHistorySlim
{
    public WorkerTagHistorySlim(long? id, int employeeId, int sequenceNumber, WorkerTagDomain thing, DateTimeOffset timeAssigned)
    {
        Id = id;
        EmployeeId = employeeId;
        SequenceNumber = sequenceNumber;
        Thing = thing;
        TimeAssigned = timeAssigned;
    }

    public long? Id { get; private set; }
    public int EmployeeId { get; private set; }
    public int SequenceNumber { get; private set; }
    public WorkerTagDomain Thing { get; private set; }
    public DateTimeOffset TimeAssigned { get; private set; }
}
