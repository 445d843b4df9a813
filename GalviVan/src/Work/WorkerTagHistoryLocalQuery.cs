using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviVan.DataStore;
using Yummy.Picking;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.Work
{
    public class WorkerTagHistoryLocalQuery : SeriousLocalQuery<WorkerTagLocalHistory, Guid>, IAsyncMessageConsumer<PickRecordAddedEvent>
    {
        public WorkerTagHistoryLocalQuery(ISeriousDatastore<WorkerTagLocalHistory> datastore, ISeriousMemoryStore<WorkerTagLocalHistory, Guid>? memstore = null) : base(datastore, memstore)
        {

        }

        /// <summary>
        /// Only containers whose sequence number has an Id count as new tag assignments. When none
        /// do, the event is ignored.
        /// </summary>
        public async Task ConsumeAsync(IEnvelope<PickRecordAddedEvent> message)
        {
            var newSequences = message.TBody.Containers
                .Where(a => a.SequenceNumber.seq.HasValue)
                .ToArray();

            if (newSequences.Length == 0)
            {
                return;
            }

            await RecordNewSequences(newSequences.Select(a => (a.SequenceNumber.seq.Value, message.TBody.PickedAt, a.EmployeeId)));
        }

        /// <summary>
        /// Insert new sequences into the data. Doesn't look at anything
        /// like what's already there.
        /// </summary>
        /// <param name="records"></param>
        /// <returns></returns>
        private async Task RecordNewSequences(IEnumerable<(int sequenceNumber, DateTimeOffset assigned, int employeeId)> records)
        {
            var history = new List<WorkerTagLocalHistory>();
            // The trick here is that the local and the cloud will have
            // different sequence ids for tags because like any of the _Pits
            // emitted event other than loading, those events don't get
            // synced up to the cloud.
            // For an offline scenario, we don't really care much about
            // sequence ids. For the online scenario, we do, we eventually
            // send these off, and the sequence number will be reset upon
            // arrival.
            // For now, we just create a new guid. 
            history.AddRange(records
                .Select(a => new WorkerTagLocalHistory(
                    Guid.NewGuid(),
                    null,
                    a.employeeId,
                    a.sequenceNumber,
                    WorkerTagDomain.PickerWeighIn,
                    a.assigned
                ))
                .ToList());
            // The write goes to the datastore first and then to memory. If the insert throws,
            // memory never gets the rows.
            await datastore.InsertManyAsync(history);
            memstore.Merge(history);
        }
    }
}
