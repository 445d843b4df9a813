/*
 * Extends the number query with a lookup that returns slim history entries for a given worker tag.
 */
using Yummy.App;

namespace Yummy.Work;

public interface IWorkerTagQuery : INumberQuery
{
    IEnumerable<WorkerTagHistorySlim> DuplicateCheck(WorkerTag tag);
}
