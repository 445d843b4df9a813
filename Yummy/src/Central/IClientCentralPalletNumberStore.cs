/*
 * Declares a store of central pallet numbers, exposed as Pool, that consumes PalletPackedEvent
 * messages and hands out numbers as nullable ints.
 */
using Yummy.Packing;
using Yummy.Types;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Yummy.Central
{
    public interface IClientCentralPalletNumberStore : IAsyncMessageConsumer<PalletPackedEvent>
    {
        int? GrabNextCentralPalletNumber();
        Task<ResultMessage> EnsurePlenty();
        IEnumerable<int> Pool { get; }
    }
}
