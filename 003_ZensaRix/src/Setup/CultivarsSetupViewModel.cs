using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.List;
using Yummy.Types;

namespace ZensaRix.Setup
{
    /// <summary>Setup page listing the cultivars; loading first pulls fresh cultivars through the syncer handle.</summary>
    public class CultivarsSetupViewModel : SetupListPage<Cultivar>
    {
        private readonly ICultivarQuery cultivarQuery;
        private readonly Func<Task<ResultMessage>> cultivarSyncerHandle;

        public CultivarsSetupViewModel(ICultivarQuery cultivarQuery, IDivisionQuery divisionQuery, IMessageStream messageStream,
            Func<Task<ResultMessage>> cultivarSyncerHandle) : base("Cultivars")
        {
            this.cultivarQuery = cultivarQuery;
            this.cultivarSyncerHandle = cultivarSyncerHandle;
        }

        protected override async Task<IEnumerable<Cultivar>> QueryAsync()
        {
            if (cultivarSyncerHandle != null) await cultivarSyncerHandle();
            return await cultivarQuery.GetAllAsync();
        }
    }
}
