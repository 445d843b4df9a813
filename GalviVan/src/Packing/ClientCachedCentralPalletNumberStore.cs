using System.Threading.Tasks;
using Yummy.App;
using Yummy.Central;
using GalviVan.EventStore;
using Yummy.Logging;
using Yummy.Packing;
using Yummy.Types;

namespace GalviVan.Packing
{
    /// <summary>
    /// Keeps this station's pool of claimed central pallet numbers. Used numbers are taken out as
    /// packed events arrive and are claimed or reserved again when the pool runs low.
    /// </summary>
    public class ClientCachedCentralPalletNumberStore : IClientCentralPalletNumberStore, Yummy.Types.IAsyncMessageConsumer<PalletPackedEvent>
    {
        private readonly string LastPalletPoolNumberAssigned;
        private readonly string LastPalletPoolNumberAssignTime = "LastPalletPoolNumberAssignTime";
        private List<int> usedPool;
        private List<int> pool;
        private readonly CentralPalletWebQuery cpq;
        private readonly FarmAppSettings farmApp;
        private IMessageStream messageStream;
        private Func<IEventSyncer> eventSyncer;
        public const int UserPalletNumberClaimLimit = 100;
        public const int OrgPalletNumberRangeLimit = 10000;

        public ClientCachedCentralPalletNumberStore(
            IMessageStream messageStream,
            CentralPalletWebQuery cpq,
            FarmAppSettings farmApp,
            Func<IEventSyncer> eventSyncer)
        {
            this.eventSyncer = eventSyncer;
            this.cpq = cpq;
            this.farmApp = farmApp;
            this.messageStream = messageStream;
            pool = new List<int>();
            usedPool = new List<int>();
            // The config keys carry the org code as a prefix so several orgs on one machine keep
            // separate last-assigned values.
            LastPalletPoolNumberAssigned = farmApp.Org.Code + "LastPalletPoolNumberAssigned";
            LastPalletPoolNumberAssignTime = farmApp.Org.Code + "LastPalletPoolNumberAssignTime";
        }

        public IEnumerable<int> Pool => pool;

        public int? GrabNextCentralPalletNumber()
        {
            if (pool.Count == 0)
                return null;

            // Returns null when the pool is empty or the skip rule leaves nothing. A number stays in
            // the pool until its packed event is consumed, so repeated calls can hand back the same
            // number.
            var lastAssigned = farmApp.LocalConfig.GetInt32(LastPalletPoolNumberAssigned);

            // if the last assignment is newer than the last synced event, skip numbers up to the last one assigned
            var lastAssignTime = farmApp.LocalConfig.GetDateTimeOffset(LastPalletPoolNumberAssignTime);
            // A missing assign time gives false on the comparison, so the skip rule applies.
            // Example: if 105 was last assigned and not yet synced, a pool of 101, 106 and 107
            // yields 106. The result is null when nothing is above the last one.
            if (lastAssigned.HasValue && !(lastAssignTime <= eventSyncer().EventTimeOfLastSyncedEvent))
            {
                return pool.Where(a => a > lastAssigned).OrderBy(a => a)
                    .Select(a => (int?)a).FirstOrDefault();
            }
            else
            {
                return pool.OrderBy(a => a)
                .FirstOrDefault();
            }
        }

        public Task ConsumeAsync(IEnvelope<PalletPackedEvent> env)
        {
            if (env.TBody.CentralNumber.HasValue)
            {
                // usedPool remembers numbers this session has spent, so a later fetch from the
                // server cannot bring them back before the server sees them as used.
                pool.Remove(env.TBody.CentralNumber.Value);
                usedPool.Add(env.TBody.CentralNumber.Value);

                farmApp.LocalConfig.Set(LastPalletPoolNumberAssigned, env.TBody.CentralNumber.Value);
                farmApp.LocalConfig.Set(LastPalletPoolNumberAssignTime, env.Time);

                // Saving at once keeps the last-assigned value across restarts, which the skip
                // rule in GrabNextCentralPalletNumber relies on.
                farmApp.LocalConfig.Save();
            }
            return Task.CompletedTask;
        }

        public async Task<ResultMessage> EnsurePlenty()
        {
            // Steps run in order: check the local pool, then refetch, then claim, then reserve a
            // new org range, then claim again. Each step runs only when the pool is still under
            // 100.
            if (pool.Count >= UserPalletNumberClaimLimit)
                return ResultMessage.Succeed($"Have plenty of pallet numbers ({pool.Count}).");


            var poolFromServer = await cpq.GetClaimedUnusedAsync(farmApp.Org.Code, farmApp.YummyUser.Username, farmApp.StationName);
            pool = new List<int>(poolFromServer.OrderBy(a => a).Except(usedPool));

            if (pool.Count >= UserPalletNumberClaimLimit)
                return ResultMessage.Succeed($"Have plenty of pallet numbers ({pool.Count}).");

            var cmd1 = new ClaimCentralPalletNumbersForClientAppCommand(Guid.NewGuid(), farmApp.Org.Code, farmApp.YummyUser.Username, farmApp.StationName, UserPalletNumberClaimLimit);
            // The claim goes out as a message, and the refetch right after it assumes the service
            // has already applied it.
            await messageStream.SendAsync(cmd1);

            // check if claiming was successful
            poolFromServer = await cpq.GetClaimedUnusedAsync(farmApp.Org.Code, farmApp.YummyUser.Username, farmApp.StationName);
            pool = new List<int>(poolFromServer.OrderBy(a => a).Except(usedPool));

            if (pool.Count >= UserPalletNumberClaimLimit)
                return ResultMessage.Succeed($"Have plenty of pallet numbers ({pool.Count}).");

            /* Unable to retrieve any pallet nubers, so we must reserve some new numbers; */
            if (await cpq.IsCurrentRangeMaxingOutAsync(farmApp.Org.Code))
            {
                var reserveCmd = new ReserveCentralPalletNumbersForOrgCommand(Guid.NewGuid(), farmApp.Org.Code, OrgPalletNumberRangeLimit);
                await messageStream.SendAsync(reserveCmd);
            }
            else
            {
                return ResultMessage.Fail("No numbers but not maxed out??");
            }

            // Check if reseration was successful:
            if (await cpq.IsCurrentRangeMaxingOutAsync(farmApp.Org.Code))
            {
                return ResultMessage.Fail("Maxed out and no where to go.");
            }

            // Might as well get some new numbers right away: 
            cmd1 = new ClaimCentralPalletNumbersForClientAppCommand(Guid.NewGuid(), farmApp.Org.Code, farmApp.YummyUser.Username, farmApp.StationName, UserPalletNumberClaimLimit);
            await messageStream.SendAsync(cmd1);

            poolFromServer = await cpq.GetClaimedUnusedAsync(farmApp.Org.Code, farmApp.YummyUser.Username, farmApp.StationName);
            pool = new List<int>(poolFromServer.OrderBy(a => a).Except(usedPool));

            if (pool.Count >= UserPalletNumberClaimLimit)
                return ResultMessage.Succeed($"Have plenty of pallet numbers ({pool.Count}).");

            return ResultMessage.Fail("Can't get enough numbers!!?");
        }
    }
}
