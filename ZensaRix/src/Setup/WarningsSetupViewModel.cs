/*
 * Lists warning types as editable rows and subscribes the page to each row's save and delete
 * requests. The subscriptions go into the base list, which a reload disposes. A save is sent as an
 * add command for a blank row, or as an edit command carrying the backup and the new value. After
 * a successful add, the whole list is reloaded; after an edit, the row leaves edit mode.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.List;
using Yummy.Performance;
using Yummy.Types;

namespace ZensaRix.Setup
{
    /// <summary>
    /// Setup page for the performance warning types: each type is an editable row, and a saved or
    /// deleted row is sent as an add (new row), edit or delete command.
    /// </summary>
    public class WarningsSetupViewModel : SetupListPage<WarningTypeEditVM>
    {
        private readonly IPerformanceQuery performanceQuery;
        private readonly IMessageStream mediator;

        public WarningsSetupViewModel(IPerformanceQuery performanceQuery, IMessageStream messageStream) : base("Warnings")
        {
            this.performanceQuery = performanceQuery;
            mediator = messageStream;
            StartAddingCommand = new DelegateCommand(() =>
            {
                // A blank row with id 0 and placeholder text; Execute on EditCommand takes its
                // backup and opens edit mode.
                var row = Watch(new WarningTypeEditVM(new WarningType(0, "Fill me"), true));
                Items.Insert(0, row);
                SelectedItem = row;
                row.EditCommand.Execute();
            });
        }

        public DelegateCommand StartAddingCommand { get; }

        protected override async Task<IEnumerable<WarningTypeEditVM>> QueryAsync()
        {
            // ToList runs Watch once per row now; a lazy Select would subscribe again on each
            // enumeration.
            return (await performanceQuery.GetWarningTypesAsync()).Select(w => Watch(new WarningTypeEditVM(w, false))).ToList();
        }

        private WarningTypeEditVM Watch(WarningTypeEditVM row)
        {
            subscriptions.Add(row.SaveChangesRequested.Subscribe(SaveChanges));
            subscriptions.Add(row.DeleteRequested.Subscribe(Delete));
            return row;
        }

        /// <summary>
        /// Both results show in Message; a failed save leaves the row in edit mode.
        /// </summary>
        private async void SaveChanges(SetupEditVMBase<WarningType> row)
        {
            IsLoading = true;
            var warningType = row.ToInstance();
            var result = row.IsBlank
                ? await mediator.SendAsync(new AddWarningTypeCommand(Guid.NewGuid(), warningType))
                : await mediator.SendAsync(new EditWarningTypeCommand(Guid.NewGuid(), row.GetBackup(), warningType));
            IsLoading = false;
            if (!result.Success) { Message = "Saving failed: " + result.Message; return; }
            // LoadAsync replaces the blank row with the rows as read back, dropping and renewing
            // all subscriptions.
            if (row.IsBlank) await LoadAsync();
            else { row.IsBeingEdited = false; Message = "Changes saved successfully"; }
        }

        private async void Delete(SetupEditVMBase<WarningType> row)
        {
            IsLoading = true;
            var result = await mediator.SendAsync(new DeleteWarningTypeCommand(Guid.NewGuid(), row.ToInstance()));
            IsLoading = false;
            if (!result.Success) { Message = "Deleting failed: " + result.Message; return; }
            // Only the rows this page builds reach here, so the cast holds.
            Items.Remove((WarningTypeEditVM)row);
            Message = "Warning type deleted";
        }
    }
}
