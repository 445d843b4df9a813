/*
 * On navigation, shows the sessions from the week's Monday, as given by YummyWeek.GetMondayBack,
 * through today, newest work date first. It then loads the day's timesheet form with the active
 * employees, the non-archived activities and all locations. The session query reports failure in
 * its result instead of throwing. On failure the list stays empty and its message is shown; on
 * success Message is cleared. The form model is created once in the constructor and reused on
 * every navigation.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalviVan.Performance;
using GalviVan.UI;
using Yummy.App;
using Yummy.Employees;
using Yummy.List;
using Yummy.Performance;
using Yummy.Types;
using Yummy.Work;

namespace ZensaRix.Work.Hosts
{
    /// <summary>
    /// "Now packing" page: the sessions of the week so far and the day's timesheet form
    /// (FunctionWeekViewModel) for the workers of the farm.
    /// </summary>
    public class HostedSessionsViewModel : NavigationViewModelBase
    {
        private readonly LightSessionWebQuery sessionQuery;
        private readonly IEmployeeQuery employeeQuery;
        private readonly IWorkQuery workQuery;
        private readonly ILocationQuery locationQuery;
        private bool isLoading;
        private string message;

        public HostedSessionsViewModel(IMessageStream messageStream, LightSessionWebQuery sessionQuery, IEmployeeQuery employeeQuery, FarmAppSettings appSettings,
            IWorkQuery workQuery, ILocationQuery locationQuery)
        {
            Title = "Now packing";
            this.sessionQuery = sessionQuery;
            this.employeeQuery = employeeQuery;
            this.workQuery = workQuery;
            this.locationQuery = locationQuery;
            FunctionWeek = new FunctionWeekViewModel(messageStream, appSettings);
        }

        public FunctionWeekViewModel FunctionWeek { get; }
        public ObservableCollection<LightSession> Sessions { get; } = new();
        public bool IsLoading { get => isLoading; private set { isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }
        public string Message { get => message; private set { message = value; OnPropertyChanged(nameof(Message)); } }

        public override async void OnNavigatedTo()
        {
            IsLoading = true;
            var today = DateTime.Today;
            // The range ends at tomorrow's date, so today falls inside it. Today is the date taken
            // once above, so the form loads for the same day.
            var result = await sessionQuery.GetSessionsAsync(YummyWeek.GetMondayBack(today), today.AddDays(1));
            Sessions.Clear();
            // The list is cleared before the result is checked, so a failed query leaves it empty
            // rather than stale.
            if (result.Success) foreach (var s in result.Result.OrderByDescending(s => s.WorkDate)) Sessions.Add(s);
            Message = result.Success ? null : result.Message;
            // Only active employees are handed to the form, and only non-archived activities.
            var employees = (await employeeQuery.GetAllAsync()).Where(e => e.IsActive).ToArray();
            var activities = (await workQuery.GetActivitiesAsync()).Where(a => !a.Archived).ToArray();
            var locations = (await locationQuery.GetAllAsync()).ToArray();
            FunctionWeek.Load(today, activities, employees, locations);
            IsLoading = false;
        }
    }
}
