/*
 * Session action that lists the punnets issued for one packing session and totals them by punnet
 * type. LoadSession first clears the old rows, then fetches the issues matching the session's
 * variables and lists them by issue time. It then sums each punnet type's quantity into Totals. A
 * punnet type id with no known description is shown as the text of the id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Yummy.App;
using Yummy.List;
using Yummy.Packing.PunnetIssue;
using Yummy.Performance;
using Yummy.Types;

namespace ZensaRix.Performance.Pack
{
    /// <summary>
    /// Punnet packing session action: the punnets issued to the session's packers, totalled by
    /// punnet type.
    /// </summary>
    public class DailyPunnetFunctionsVM : BindableBase, ISessionAction
    {
        private readonly IPunnetIssueQuery punnetIssueQuery;
        private readonly IPunnetTypeQuery punnetTypeQuery;
        private string message;

        public DailyPunnetFunctionsVM(FarmAppSettings app, IMessageStream messageStream, IPunnetIssueQuery punnetIssueQuery, IPunnetTypeQuery punnetTypeQuery)
        {
            this.punnetIssueQuery = punnetIssueQuery;
            this.punnetTypeQuery = punnetTypeQuery;
        }

        public string Title => "Punnets";
        public ObservableCollection<PackingPunnet> Issues { get; } = new();
        public ObservableCollection<(string PunnetType, int Quantity)> Totals { get; } = new();
        public string Message { get => message; private set { message = value; RaisePropertyChanged(nameof(Message)); } }

        public async Task LoadSession(ISessionStats session, IEnumerable<PerfWorkerPay> perfRecords)
        {
            // Clearing first means a failed load shows only its error, with nothing left over from
            // the previous session.
            Clear();
            var result = await punnetIssueQuery.GetPackingPunnetsAsync(session.GetVars());
            if (!result.Success) { Message = result.Message; return; }
            // Descriptions are looked up by id. A PunnetTypeId that appears twice in the type list
            // would make ToDictionary throw.
            var types = (await punnetTypeQuery.GetAllAsync()).ToDictionary(t => t.PunnetTypeId, t => t.Description);
            foreach (var p in result.Result.OrderBy(p => p.IssuedAt)) Issues.Add(p);
            // Example: two issues of type 4 with quantities 10 and 5 give one total of 15 for type
            // 4.
            foreach (var g in Issues.GroupBy(p => p.PunnetTypeId))
                Totals.Add((types.TryGetValue(g.Key, out var d) ? d : g.Key.ToString(), g.Sum(p => p.Quantity)));
        }

        public void Clear()
        {
            Issues.Clear();
            Totals.Clear();
            Message = null;
        }
    }
}
