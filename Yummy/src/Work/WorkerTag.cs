using System;
using Yummy.Hardware;

namespace Yummy.Work;

/// <summary>
/// A worker's tag: employee id and tag sequence number. The label is the employee id in 3
/// base-62 digits (4 when larger) then the sequence in 4 base-62 digits (the workertag number
/// range ends at 62^4 - 1), each zero-padded.
/// </summary>
public class WorkerTag
{
    public WorkerTag(int employeeId, int? sequence)
    {
        EmployeeId = employeeId;
        Sequence = sequence;
    }

    public int EmployeeId { get; private set; }

    public int? Sequence { get; private set; }

    public static Scancode MakeWorkerTagLabel(int employeeId, int sequence)
    {
        var empLength = employeeId < 62 * 62 * 62 ? 3 : 4;
        if (employeeId < 0 || employeeId >= Math.Pow(62, empLength)) throw new OverflowException($"MakeWorkerTagLabel: EmployeeId ({employeeId}) too large to fit into barcode format!");
        if (sequence < 0 || sequence >= Math.Pow(62, 4)) throw new OverflowException($"MakeWorkerTagLabel: Sequence ({sequence}) too large to fit into barcode format!");
        return new Scancode(BarcodeType.WorkerTag, Base62.ToString62(employeeId).PadLeft(empLength, '0') + Base62.ToString62(sequence).PadLeft(4, '0'));
    }
}
