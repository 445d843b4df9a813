/*
 * Fetches the warnings of a date, or of its YummyWeek when ShowWeek is set, and keeps them in the
 * warnings array. Display then filters them to picking or packing, lists them newest first and
 * fills three count boards. Changing ShowWeek refetches for the last date, while ShowPacking only
 * refilters the warnings already held.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalviVan.UI;
using Yummy.App;
using Yummy.Contractors;
using Yummy.Employees;
using Yummy.Performance;
using Yummy.Types;

namespace ZensaRix.Performance
{
    /// <summary>
    /// Warnings overview for a day or its week, for picking or packing: the warnings, and how many
    /// each station, issuer and warning type gave.
    /// </summary>
    public class PerfWarningViewModel : NavigationViewModelBase, ILoadByDate
    {
        private readonly IPerformanceQuery performanceQuery;
        private readonly IEmployeeQuery employeeQuery;
        /// <summary>
        /// Starts empty so Display works before the first query.
        /// </summary>
        private Warning[] warnings = Array.Empty<Warning>();
        private DateTime workDate = DateTime.Today;
        private bool showWeek, showPacking, isLoading;

        public PerfWarningViewModel(IPerformanceQuery performanceQuery, IEmployeeQuery employeeQuery, IContractorQuery contractorQuery,
            FarmAppSettings farmApp, IMessageStream messageStream)
        {
            Title = "Warnings";
            this.performanceQuery = performanceQuery;
            this.employeeQuery = employeeQuery;
        }

        /// <summary>
        /// workDate is the last date given to RunQuery, so toggling the week keeps the same day.
        /// </summary>
        public bool ShowWeek { get => showWeek; set { showWeek = value; OnPropertyChanged(nameof(ShowWeek)); _ = RunQuery(workDate); } }
        public bool ShowPacking { get => showPacking; set { showPacking = value; OnPropertyChanged(nameof(ShowPacking)); Display(); } }
        public bool IsLoading { get => isLoading; private set { isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }

        public ObservableCollection<Warning> Warnings { get; } = new();
        public ObservableCollection<(string Name, int Count)> ByStation { get; } = new();
        public ObservableCollection<(string Name, int Count)> ByIssuer { get; } = new();
        public ObservableCollection<(string Name, int Count)> ByType { get; } = new();

        public async Task RunQuery(DateTime date)
        {
            workDate = date;
            IsLoading = true;
            // Each query replaces the whole array; the packing filter is applied later, in
            // Display.
            warnings = (showWeek ? await performanceQuery.GetWarningsAsync(YummyWeek.FromDate(date)) : await performanceQuery.GetWarningsAsync(date)).ToArray();
            Display();
            IsLoading = false;
        }

        private async void Display()
        {
            // Employee names are fetched on every display to label the issuers.
            var names = (await employeeQuery.GetAllAsync()).ToDictionary(e => e.EmployeeId, e => e.DisplayName);
            var shown = warnings.Where(w => w.IsPackerWarning == showPacking).OrderByDescending(w => w.IssuedAt).ToArray();
            Warnings.Clear();
            foreach (var w in shown) Warnings.Add(w);
            Fill(ByStation, shown.GroupBy(w => w.StationName ?? ""));
            // An issuer with a known employee id shows that employee's name, and an unknown id
            // shows the number itself. Warnings with no issuer are grouped under an empty name.
            Fill(ByIssuer, shown.GroupBy(w => w.IssuedBy is int id && names.TryGetValue(id, out var n) ? n : w.IssuedBy?.ToString() ?? ""));
            Fill(ByType, shown.GroupBy(w => w.WarningType ?? ""));
        }

        private static void Fill(ObservableCollection<(string Name, int Count)> board, IEnumerable<IGrouping<string, Warning>> groups)
        {
            board.Clear();
            // Groups go largest first, and ties keep their input order. For example, three
            // warnings from station A and one from station B give (A, 3) then (B, 1).
            foreach (var g in groups.OrderByDescending(g => g.Count())) board.Add((g.Key, g.Count()));
        }
    }
}
