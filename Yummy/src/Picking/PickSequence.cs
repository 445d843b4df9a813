/*
 * Holds one numbered step in the sequence of a pick record, linked to that record by Guid, as a
 * protobuf-net contract whose tags 1 to 6 fix the wire layout.
 */
using ProtoBuf;

namespace Yummy.Picking;

[ProtoContract]
public class PickSequence
{
    /// <summary>
    /// protobuf-net builds instances through this parameterless constructor and then fills the
    /// private setters by tag, so renumbering a ProtoMember breaks reading data written earlier.
    /// </summary>
    private PickSequence()
    {
    }

    public PickSequence(int? pickSequenceId, Guid pickSequenceGuid, Guid pickRecordGuid, int employeeId, DateTimeOffset pickedAt, int sequenceNumber)
    {
        this.PickSequenceId = pickSequenceId;
        this.PickSequenceGuid = pickSequenceGuid;
        this.PickRecordGuid = pickRecordGuid;
        this.EmployeeId = employeeId;
        this.PickedAt = pickedAt;
        this.SequenceNumber = sequenceNumber;
    }

    [ProtoMember(1)]
    public int? PickSequenceId { get; private set; }

    [ProtoMember(2)]
    public Guid PickSequenceGuid { get; private set; }

    [ProtoMember(3)]
    public Guid PickRecordGuid { get; private set; }

    [ProtoMember(4)]
    public int EmployeeId { get; private set; }

    [ProtoMember(5)]
    public DateTimeOffset PickedAt { get; private set; }

    [ProtoMember(6)]
    public int SequenceNumber { get; private set; }
}
