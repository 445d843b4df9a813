/*
 * Completion fraction of one numbered row in a field of a piecework record, kept within 0 to 1 by
 * both the constructor and SetCompleted.
 */
using System;

namespace Yummy.Work;

public class PieceworkRow
{
    public PieceworkRow(int pieceworkRecordId, int fieldNumber, int rowNumber, float completed)
    {
        // Bounds are inclusive: 0 and 1 are accepted, while values such as -0.1 or 1.5 throw
        // before any property is set.
        if (completed < 0 || completed > 1)
        {
            throw new ArgumentException("Row completion must be between 0 and 1", nameof(completed));
        }
        PieceworkRecordId = pieceworkRecordId;
        FieldNumber = fieldNumber;
        RowNumber = rowNumber;
        Completed = completed;
    }

    public int PieceworkRecordId { get; private set; }
    public int FieldNumber { get; private set; }
    public int RowNumber { get; private set; }
    public float Completed { get; private set; }
    public void SetCompleted(float completed)
    {
        if (completed < 0 || completed > 1)
        {
            throw new ArgumentException("Row completion must be between 0 and 1", nameof(completed));
        }
        Completed = completed;
    }
}
