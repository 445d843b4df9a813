/*
 * Session action that lists the trays packed on the session's work date by the employees in its
 * pay records, and counts them by punnet type. LoadSession first clears the old rows, fetches a
 * one-day window of trays, and keeps only those packed by the session's packers, in packing time
 * order. A punnet type id with no known description is shown as the text of the id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Yummy.App;
using Yummy.List;
using Yummy.Packing;
using Yummy.Performance;
using Yummy.Types;

namespace ZensaRix.Performance.Pack
{
    /// <summary>
    /// Tray packing session action: the trays the session's packers packed that day, totalled by
    /// punnet type.
    /// </summary>
    public class PackTrayFunctionsVM : BindableBase, ISessionAction
    {
        private readonly ITrayPackingQuery trayQuery;
        private readonly IPunnetTypeQuery punnetTypeQuery;
        private string message;

        public PackTrayFunctionsVM(FarmAppSettings app, IMessageStream messageStream, ITrayPackingQuery trayQuery, IPunnetTypeQuery punnetTypeQuery)
        {
            this.trayQuery = trayQuery;
            this.punnetTypeQuery = punnetTypeQuery;
        }

        public string Title => "Trays";
        public ObservableCollection<PackedTray> Trays { get; } = new();
        public ObservableCollection<(string PunnetType, int Trays)> Totals { get; } = new();
        public string Message { get => message; private set { message = value; RaisePropertyChanged(nameof(Message)); } }

        public async Task LoadSession(ISessionStats session, IEnumerable<PerfWorkerPay> perfRecords)
        {
            Clear();
            // The window starts at the work date and runs one day on, so trays from the whole day
            // are fetched before being filtered.
            var result = await trayQuery.GetPeriodAsync(session.WorkDate, session.WorkDate.AddDays(1));
            if (!result.Success) { Message = result.Message; return; }
            // Trays by anyone not in this session's pay records are left out. The hash set keeps
            // each lookup quick.
            var packers = perfRecords.Select(p => p.Perf.EmployeeId).ToHashSet();
            var types = (await punnetTypeQuery.GetAllAsync()).ToDictionary(t => t.PunnetTypeId, t => t.Description);
            foreach (var t in result.Result.Where(t => packers.Contains(t.EmployeeId)).OrderBy(t => t.PackedAt)) Trays.Add(t);
            // Totals count trays, not punnets: three trays of type 2 give a total of 3, whatever
            // each tray holds.
            foreach (var g in Trays.GroupBy(t => t.PunnetTypeId))
                Totals.Add((types.TryGetValue(g.Key, out var d) ? d : g.Key.ToString(), g.Count()));
        }

        public void Clear()
        {
            Trays.Clear();
            Totals.Clear();
            Message = null;
        }
    }
}
