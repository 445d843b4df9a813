/*
 * Lists timesheet activities as ActivityEditViewModel rows, sorted by Order, and sends each row's
 * save or delete request as a command through the message stream. Loading fetches the divisions
 * first and hands the current list to every row, including rows added later; isSuperUser is passed
 * to each row unchanged. An edit sends both the backup and the new activity. A new row is appended
 * at the end and triggers a full reload once it is saved.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.List;
using Yummy.Types;
using Yummy.Work;
using ZensaRix.Work;

namespace ZensaRix.Setup
{
    /// <summary>
    /// Setup page for timesheet activities: each activity is an editable row, and a saved row is
    /// sent as an add (new row) or edit command; a deleted row as a delete command.
    /// </summary>
    public class ActivitiesSetupViewModel : SetupListPage<ActivityEditViewModel>
    {
        private readonly IWorkQuery workQuery;
        private readonly IDivisionQuery divisionQuery;
        private readonly IMessageStream mediator;
        private readonly bool isSuperUser;
        /// <summary>
        /// Replaced on every load. Rows built before a reload keep the list they were given.
        /// </summary>
        private List<Division> divisions = new();

        public ActivitiesSetupViewModel(IWorkQuery workQuery, IDivisionQuery divisionQuery, IMessageStream messageStream, bool isSuperUser)
            : base("Activities")
        {
            this.workQuery = workQuery;
            this.divisionQuery = divisionQuery;
            mediator = messageStream;
            this.isSuperUser = isSuperUser;
            StartAddingCommand = new DelegateCommand(() =>
            {
                // A new row starts with id 0 and the "Fill me" description, and it is added at the
                // end of the list rather than the top.
                var row = Watch(new ActivityEditViewModel(new TimesheetActivity(0, null, "Fill me", 0, null, null, false, false, null, false, null), divisions, isSuperUser, true));
                Items.Add(row);
                SelectedItem = row;
                row.EditCommand.Execute();
            });
        }

        public DelegateCommand StartAddingCommand { get; }

        protected override async Task<IEnumerable<ActivityEditViewModel>> QueryAsync()
        {
            // Divisions must be loaded before the rows are built, because each row receives this
            // list.
            divisions = (await divisionQuery.GetAllAsync()).ToList();
            return (await workQuery.GetActivitiesAsync()).OrderBy(a => a.Order)
                .Select(a => Watch(new ActivityEditViewModel(a, divisions, isSuperUser, false))).ToList();
        }

        private ActivityEditViewModel Watch(ActivityEditViewModel row)
        {
            subscriptions.Add(row.SaveChangesRequested.Subscribe(SaveChanges));
            subscriptions.Add(row.DeleteRequested.Subscribe(Delete));
            return row;
        }

        private async void SaveChanges(SetupEditVMBase<TimesheetActivity> row)
        {
            IsLoading = true;
            var activity = row.ToInstance();
            // An edit carries the backup so the handler gets both the old and the new activity. An
            // add has no earlier version to send.
            var result = row.IsBlank
                ? await mediator.SendAsync(new AddActivityCommand(Guid.NewGuid(), activity))
                : await mediator.SendAsync(new EditActivityCommand(Guid.NewGuid(), row.GetBackup(), activity));
            IsLoading = false;
            if (!result.Success) { Message = "Saving failed: " + result.Message; return; }
            // Only a new row needs a reload; an edited row just leaves edit mode.
            if (row.IsBlank) await LoadAsync();
            else { row.IsBeingEdited = false; Message = "Changes saved successfully"; }
        }

        private async void Delete(SetupEditVMBase<TimesheetActivity> row)
        {
            IsLoading = true;
            // While the row is being edited its description may not be valid; the backup is the saved activity.
            var activity = row.IsBeingEdited ? row.GetBackup() : row.ToInstance();
            // The command carries the whole activity rather than only its id.
            var result = await mediator.SendAsync(new DeleteActivityCommand(Guid.NewGuid(), activity));
            IsLoading = false;
            if (!result.Success) { Message = "Deleting failed: " + result.Message; return; }
            // The cast holds because this page only builds and watches ActivityEditViewModel rows.
            Items.Remove((ActivityEditViewModel)row);
            Message = "Activity deleted";
        }
    }
}
