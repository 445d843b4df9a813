/*
 * Declares synchronous reads of growers by id, by name search and as paged summaries, with total
 * and active counts.
 */
using System.Collections.Generic;

namespace Yummy.DC.Grower
{
    public interface IGrowerQueries
    {
        Grower Get(int id);

        GrowerSummary GetSummary(int id);

        IEnumerable<GrowerSummary> Search(string name);

        IEnumerable<GrowerSummary> GetSummaries(int limit = 50, int start = 1);

        int CountAll();

        int CountActive();
    }
}
