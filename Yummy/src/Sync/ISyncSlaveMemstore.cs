/*
 * Sync slave backed by an in-memory store that can be cleared and initialised.
 */
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Yummy.Types;

namespace Yummy.Sync
{
    public interface ISyncSlaveMemstore: ISyncSlave
    {
        Task<ResultMessage> ClearMemstore();
        Task<ResultMessage> InitMemstore();
    }
}
