/*
 * Shows the fields of the season that contains today as FieldEditVM rows, with the season's start
 * month taken from the farm settings. Each row's save or delete request, and the migrate command,
 * is sent through the message stream. Loading first fetches the cultivar, grower and location
 * lists that the rows use as pickers. A new field takes the next number after the highest shown
 * and goes in the current season's start year. Migration sends last season's field numbers that
 * this season's list lacks in one command, then reloads.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Agronomy;
using Yummy.App;
using Yummy.List;
using Yummy.Types;

namespace ZensaRix.Setup
{
    /// <summary>
    /// Setup page for the fields of the current season: each field is an editable row, and a saved
    /// or deleted row is sent as an add (new row), edit or delete command. Last season's fields can
    /// be migrated into this season with one command.
    /// </summary>
    public class FieldsSetupViewModel : SetupListPage<FieldEditVM>
    {
        private readonly IFieldQuery fieldQuery;
        private readonly IRunnerGrowerQuery runnerGrowerQuery;
        private readonly ILocationQuery locationQuery;
        private readonly ICultivarQuery cultivarQuery;
        private readonly FarmAppSettings farmApp;
        private readonly IMessageStream mediator;
        /// <summary>
        /// These three lists are replaced on each load and shared by every row built afterwards.
        /// </summary>
        private List<Cultivar> cultivars = new();
        private List<RunnerGrower> growers = new();
        private List<Location> locations = new();

        public FieldsSetupViewModel(IFieldQuery fieldQuery, IRunnerGrowerQuery runnerGrowerQuery, ILocationQuery locationQuery,
            ICultivarQuery cultivarQuery, FarmAppSettings farmApp, IMessageStream messageStream) : base("Fields")
        {
            this.fieldQuery = fieldQuery;
            this.runnerGrowerQuery = runnerGrowerQuery;
            this.locationQuery = locationQuery;
            this.cultivarQuery = cultivarQuery;
            this.farmApp = farmApp;
            mediator = messageStream;
            StartAddingCommand = new DelegateCommand(() =>
            {
                // The next number is one past the highest on screen. For example, 1, 2 and 7 give
                // 8, and an empty list gives 1. Gaps are not reused.
                var number = Items.Select(f => f.FieldNumber).DefaultIfEmpty(0).Max() + 1;
                var row = Watch(new FieldEditVM(new Field(Season.SeasonStartDate.Year, number, null, null, null, null, null, null),
                    cultivars, growers, locations, true));
                Items.Insert(0, row);
                SelectedItem = row;
                row.EditCommand.Execute();
            });
            MigrateCommand = new DelegateCommand(ExecuteMigrate);
        }

        public DelegateCommand StartAddingCommand { get; }
        public DelegateCommand MigrateCommand { get; }

        /// <summary>
        /// Worked out again from today's date on every read, so the season can change while the
        /// page stays open.
        /// </summary>
        private YummySeason Season => YummySeason.FromDate(DateTime.Today, farmApp.Org.SeasonStartMonth);

        protected override async Task<IEnumerable<FieldEditVM>> QueryAsync()
        {
            cultivars = (await cultivarQuery.GetAllAsync()).ToList();
            growers = await runnerGrowerQuery.GetAllAsync();
            locations = (await locationQuery.GetAllAsync()).ToList();
            return (await fieldQuery.GetFieldsAsync(Season))
                .Select(f => Watch(new FieldEditVM(f, cultivars, growers, locations, false))).ToList();
        }

        private FieldEditVM Watch(FieldEditVM row)
        {
            subscriptions.Add(row.SaveChangesRequested.Subscribe(SaveChanges));
            subscriptions.Add(row.DeleteRequested.Subscribe(Delete));
            return row;
        }

        private async void SaveChanges(SetupEditVMBase<Field> row)
        {
            IsLoading = true;
            var field = row.ToInstance();
            var result = row.IsBlank
                ? await mediator.SendAsync(new AddFieldCommand(Guid.NewGuid(), field))
                : await mediator.SendAsync(new EditFieldCommand(Guid.NewGuid(), row.GetBackup(), field));
            IsLoading = false;
            if (!result.Success) { Message = "Saving failed: " + result.Message; return; }
            // Only a new row needs a reload; an edited row just leaves edit mode.
            if (row.IsBlank) await LoadAsync();
            else { row.IsBeingEdited = false; Message = "Changes saved successfully"; }
        }

        private async void Delete(SetupEditVMBase<Field> row)
        {
            IsLoading = true;
            // The row's current values are sent, even while it is being edited.
            var result = await mediator.SendAsync(new DeleteFieldCommand(Guid.NewGuid(), row.ToInstance()));
            IsLoading = false;
            if (!result.Success) { Message = "Deleting failed: " + result.Message; return; }
            Items.Remove((FieldEditVM)row);
            Message = "Field deleted";
        }

        /// <summary>Sends last season's fields that this season does not have yet to this season's year.</summary>
        private async void ExecuteMigrate()
        {
            IsLoading = true;
            var season = Season;
            List<int> numbers;
            try
            {
                // For example, if last season has 1, 2, 3 and 4 and the rows on screen show 2 and
                // 4, numbers becomes [1, 3]. The comparison uses the rows on screen, including a
                // new row that has not been saved.
                numbers = (await fieldQuery.GetFieldsAsync(season.GetLastSeason()))
                    .Select(f => f.FieldNumber).Except(Items.Select(f => f.FieldNumber)).ToList();
            }
            catch (Exception ex)
            {
                // Only the fetch is guarded. IsLoading is cleared before returning so the page is
                // not left busy.
                IsLoading = false;
                Message = "Fetching last season's fields failed: " + ex.Message;
                return;
            }
            // With nothing to migrate, no command is sent and the page says so.
            if (numbers.Count == 0) { IsLoading = false; Message = "Every field of last season is in this season already"; return; }
            // Only the target year and the missing numbers go in the command.
            var result = await mediator.SendAsync(new MigrateFieldsCommand(Guid.NewGuid(), season.SeasonStartDate.Year, numbers));
            IsLoading = false;
            if (!result.Success) { Message = "Migrating failed: " + result.Message; return; }
            await LoadAsync();
            // For example, 2 numbers give "2 fields migrated to " followed by the season's text.
            Message = numbers.Count + " fields migrated to " + season;
        }
    }
}
