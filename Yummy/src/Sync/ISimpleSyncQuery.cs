/*
 * Minimal sync query that pulls every record of T in one call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Sync
{
    public interface ISimpleSyncQuery<T>
    {
        Task<ResultMessage<IEnumerable<T>>> PullAllAsync();
    }
}
