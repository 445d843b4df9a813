/*
 * Weather query backed by a local memory store that can be cleared, initialised or hard reset. Its
 * sync status is exposed both as a current value and as an observable.
 */
using System;
using System.Threading.Tasks;
using Yummy.Sync;
using Yummy.Types;

namespace Yummy.Weather
{
    public interface IWeatherLocalQuery : IWeatherQuery
    {
        Task<ResultMessage> ClearMemoryStore();
        Task<ResultMessage> InitMemoryStore();
        Task<ResultMessage> HardReset();
        SyncerStatus SyncroStatus { get; }
        IObservable<SyncerStatus> SyncStatusChanged { get; }
    }
}
