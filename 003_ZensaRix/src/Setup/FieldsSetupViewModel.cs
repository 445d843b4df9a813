using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Agronomy;
using Yummy.App;
using Yummy.List;
using Yummy.Types;

namespace ZensaRix.Setup
{
    /// <summary>Setup page listing the fields of the current season.</summary>
    public class FieldsSetupViewModel : SetupListPage<Field>
    {
        private readonly IFieldQuery fieldQuery;
        private readonly FarmAppSettings farmApp;

        public FieldsSetupViewModel(IFieldQuery fieldQuery, IRunnerGrowerQuery runnerGrowerQuery, ILocationQuery locationQuery,
            ICultivarQuery cultivarQuery, FarmAppSettings farmApp, IMessageStream messageStream) : base("Fields")
        {
            this.fieldQuery = fieldQuery;
            this.farmApp = farmApp;
        }

        protected override Task<IEnumerable<Field>> QueryAsync() =>
            fieldQuery.GetFieldsAsync(YummySeason.FromDate(DateTime.Today, farmApp.Org.SeasonStartMonth));
    }
}
