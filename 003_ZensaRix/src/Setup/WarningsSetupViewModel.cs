using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.List;
using Yummy.Performance;
using Yummy.Types;

namespace ZensaRix.Setup
{
    /// <summary>Setup page listing the performance warning types.</summary>
    public class WarningsSetupViewModel : SetupListPage<WarningType>
    {
        private readonly IPerformanceQuery performanceQuery;

        public WarningsSetupViewModel(IPerformanceQuery performanceQuery, IMessageStream messageStream) : base("Warnings")
            => this.performanceQuery = performanceQuery;

        protected override Task<IEnumerable<WarningType>> QueryAsync() => performanceQuery.GetWarningTypesAsync();
    }
}
