/*
 * Holds one fetched PickRecord and three commands, each of which sends a message about that record
 * through the message stream. The outcome shows in Message as "saved" or as the failure text.
 * LoadEvent clears the editor, fetches the record by the display's record id and seeds the
 * editable weight and employee from it; Clear drops the record. The commands can run only while a
 * record is held, and Raise re-checks this after every load or clear.
 */
using Prism.Commands;
using System;
using System.Threading.Tasks;
using GalviVan.Lists;
using GalviVan.Picking;
using Yummy.Performance;
using Yummy.Picking;
using Yummy.Types;

namespace ZensaRix.Performance.PerfPage
{
    /// <summary>
    /// Edits one weigh-in of a picker: fetches its pick record, then changes its net weight or
    /// picker, or deletes it, each by its command.
    /// </summary>
    public class PickRecordEditVM : BindableBase, IPerfRecordEditor
    {
        private readonly PickRecordWebQuery pickRecordQuery;
        private readonly IMessageStream messageStream;
        /// <summary>
        /// Stays null until a fetch succeeds; the can-execute test of every command reads it.
        /// </summary>
        private PickRecord record;
        private string message;

        public PickRecordEditVM(PickRecordWebQuery pickRecordQuery, IMessageStream messageStream, TrayDefinitionLocalQuery trayDefinitionQuery)
        {
            this.pickRecordQuery = pickRecordQuery;
            this.messageStream = messageStream;
            // Each run of a command creates a new Guid as its message id, so pressing a command
            // twice sends two separate messages.
            DeleteCommand = new DelegateCommand(() => Send(new ClientDeletePickRecordCommand(Guid.NewGuid(), record.PickRecordGuid)), () => record != null);
            // Only the net weight changes; the record's empty weight is sent back exactly as it
            // was fetched.
            SaveWeightCommand = new DelegateCommand(() => Send(new UpdatePickRecordWeightCommand(Guid.NewGuid(), record.PickRecordGuid, NewNetWeight, record.EmptyWeight)), () => record != null);
            SaveEmployeeCommand = new DelegateCommand(() => Send(new UpdatePickRecordEmployeeCommand(Guid.NewGuid(), record.PickRecordGuid, NewEmployeeId)), () => record != null);
        }

        public PickRecord Record => record;
        public double NewNetWeight { get; set; }
        public int NewEmployeeId { get; set; }
        public string Message { get => message; private set { message = value; RaisePropertyChanged(nameof(Message)); } }

        public DelegateCommand DeleteCommand { get; }
        public DelegateCommand SaveWeightCommand { get; }
        public DelegateCommand SaveEmployeeCommand { get; }

        public async Task LoadEvent(PerfEventRecordDisplay display, IPerfWorker worker)
        {
            // Clearing first disables the commands while the fetch is awaited, and a failed fetch
            // leaves them disabled.
            Clear();
            var result = await pickRecordQuery.GetOne(display.Record.RecordId);
            // A null result and a failed result both end here; the null case gets a fixed text.
            if (result == null || !result.Success) { Message = result?.Message ?? "pick record not found"; return; }
            record = result.Result;
            NewNetWeight = record.NetWeight;
            NewEmployeeId = record.EmployeeId;
            Raise();
        }

        public void Clear()
        {
            record = null;
            Message = null;
            Raise();
        }

        /// <summary>
        /// Runs unawaited, and Message shows the outcome once the stream answers. The held record
        /// is not updated, so the editor keeps showing the fetched values until the record is
        /// loaded again.
        /// </summary>
        private async void Send<T>(T command) where T : IMessage
        {
            var result = await messageStream.SendAsync(command);
            Message = result.Success ? "saved" : result.Message;
        }

        /// <summary>
        /// Record and the two edit values are set through a field or plain setters, so they are
        /// notified here by hand.
        /// </summary>
        private void Raise()
        {
            RaisePropertyChanged(nameof(Record));
            RaisePropertyChanged(nameof(NewNetWeight));
            RaisePropertyChanged(nameof(NewEmployeeId));
            DeleteCommand.RaiseCanExecuteChanged();
            SaveWeightCommand.RaiseCanExecuteChanged();
            SaveEmployeeCommand.RaiseCanExecuteChanged();
        }
    }
}
