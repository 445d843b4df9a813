using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Agronomy;
using Yummy.List;
using Yummy.Types;

namespace ZensaRix.Setup
{
    /// <summary>
    /// Setup page for the cultivars: each cultivar is an editable row, and a saved or deleted row is
    /// sent as an add (new row), edit or delete command. Loading first pulls fresh cultivars through
    /// the syncer handle, so a reload after a write shows the local cultivar data refreshed.
    /// </summary>
    public class CultivarsSetupViewModel : SetupListPage<CultivarEditVM>
    {
        private readonly ICultivarQuery cultivarQuery;
        private readonly IDivisionQuery divisionQuery;
        private readonly IMessageStream mediator;
        private readonly Func<Task<ResultMessage>> cultivarSyncerHandle;
        private List<Division> divisions = new();

        public CultivarsSetupViewModel(ICultivarQuery cultivarQuery, IDivisionQuery divisionQuery, IMessageStream messageStream,
            Func<Task<ResultMessage>> cultivarSyncerHandle) : base("Cultivars")
        {
            this.cultivarQuery = cultivarQuery;
            this.divisionQuery = divisionQuery;
            mediator = messageStream;
            this.cultivarSyncerHandle = cultivarSyncerHandle;
            StartAddingCommand = new DelegateCommand(() =>
            {
                var row = Watch(new CultivarEditVM(new Cultivar(Guid.NewGuid(), 0, "Fill me", null, null, null), divisions, true));
                Items.Insert(0, row);
                SelectedItem = row;
                row.EditCommand.Execute();
            });
        }

        public DelegateCommand StartAddingCommand { get; }

        protected override async Task<IEnumerable<CultivarEditVM>> QueryAsync()
        {
            if (cultivarSyncerHandle != null) await cultivarSyncerHandle();
            divisions = (await divisionQuery.GetAllAsync()).ToList();
            return (await cultivarQuery.GetAllAsync()).Select(c => Watch(new CultivarEditVM(c, divisions, false))).ToList();
        }

        private CultivarEditVM Watch(CultivarEditVM row)
        {
            subscriptions.Add(row.SaveChangesRequested.Subscribe(SaveChanges));
            subscriptions.Add(row.DeleteRequested.Subscribe(Delete));
            return row;
        }

        private async void SaveChanges(SetupEditVMBase<Cultivar> row)
        {
            IsLoading = true;
            var cultivar = row.ToInstance();
            var result = row.IsBlank
                ? await mediator.SendAsync(new AddCultivarCommand(Guid.NewGuid(), cultivar))
                : await mediator.SendAsync(new EditCultivarCommand(Guid.NewGuid(), row.GetBackup(), cultivar));
            IsLoading = false;
            if (!result.Success) { Message = "Saving failed: " + result.Message; return; }
            await LoadAsync();
            Message = "Changes saved successfully";
        }

        private async void Delete(SetupEditVMBase<Cultivar> row)
        {
            IsLoading = true;
            // While the row is being edited its description may not be valid; the backup is the saved cultivar.
            var cultivar = row.IsBeingEdited ? row.GetBackup() : row.ToInstance();
            var result = await mediator.SendAsync(new DeleteCultivarCommand(Guid.NewGuid(), cultivar));
            IsLoading = false;
            if (!result.Success) { Message = "Deleting failed: " + result.Message; return; }
            await LoadAsync();
            Message = "Cultivar " + cultivar.Description + " deleted";
        }
    }
}
