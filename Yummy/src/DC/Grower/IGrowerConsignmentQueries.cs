/*
 * Declares synchronous reads of grower consignments by id, by reference search, as history and as
 * paged summaries, plus counts, alongside a GrowerConsignmentStatus enum.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace Yummy.DC.Grower;

public interface IGrowerConsignmentQueries
{
    GrowerConsignmentDTO Get(int id);

    IEnumerable<GrowerConsignmentSummary> SearchByReference(string name);

    IEnumerable<GrowerConsignmentDTO> GetHistory(int id);

    /// <summary>
    /// Without arguments this requests up to 50 summaries from start 1.
    /// </summary>
    IEnumerable<GrowerConsignmentSummary> GetSummaries(int limit = 50, int start = 1);

    IEnumerable<GrowerConsignmentLineItemDTO> GetLineItems(int consignmentId);

    int GetConsignmentAutoInteger(Guid conNoteGuid);

    int CountAll();

    int CountCurrent();
}

public enum GrowerConsignmentStatus
{
    Packed,
    Dispatched,
    Arrived,
    Finalised,
    Paid
}
