/*
 * Stores timesheet activities locally as TimesheetActivityDto records keyed by int, and exposes
 * them both as DTOs and, through IBasicQuery<TimesheetActivity, int>, as real activities converted
 * with ToReal. Added, edited and deleted activity events are converted with FromReal and then
 * written to the datastore first and the memory store second.
 */
using Nito.AsyncEx;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalviVan.DataStore;
using Yummy.List;
using Yummy.Logging;
using Yummy.Types;
using Yummy.Work;

namespace GalviVan.Lists
{
    public class TimesheetActivityLocalQuery(IBasicDatastore<TimesheetActivityDto> datastore, IMemoryStore<TimesheetActivityDto, int> memstore) 
        : SimpleLocalQuery<TimesheetActivityDto, int>(datastore, memstore), IActivityQuery, IBasicQuery<TimesheetActivity, int>, IAsyncMessageConsumer<ActivityAddedEvent>, IAsyncMessageConsumer<ActivityEditedEvent>, IAsyncMessageConsumer<ActivityDeletedEvent>
    {

        public async Task ConsumeAsync(IEnvelope<ActivityAddedEvent> message)
        {              
            TimesheetActivityDto act = TimesheetActivityDto.FromReal(message.TBody.Activity);
            // A single-item array lets the one new activity go through InsertManyAsync, and the
            // memory store then gets only that item rather than a full reload.
            await this.datastore.InsertManyAsync([act]);
            this.memstore.AddOrUpdate(act);
        }

        public async Task ConsumeAsync(IEnvelope<ActivityEditedEvent> message)
        {
            TimesheetActivityDto act = TimesheetActivityDto.FromReal(message.TBody.Activity);
            await this.datastore.UpdateAsync(act);
            this.memstore.AddOrUpdate(act);
        }

        public async Task ConsumeAsync(IEnvelope<ActivityDeletedEvent> message)
        {
            TimesheetActivityDto act = TimesheetActivityDto.FromReal(message.TBody.Activity);
            await this.datastore.RemoveAsync(act);
            this.memstore.Delete(act);
        }

        async Task<IEnumerable<TimesheetActivity>> IBasicQuery<TimesheetActivity, int>.GetAllAsync()
        {
            // The unqualified GetAllAsync here binds to the base DTO method, and ToArray converts
            // every DTO immediately instead of leaving a lazy sequence.
            return (await GetAllAsync()).Select(a => a.ToReal()).ToArray();
        }

        async Task<TimesheetActivity> IBasicQuery<TimesheetActivity, int>.GetAsync(int key)
        {
            // Looks up the DTO by key through the base query, then converts it to a
            // TimesheetActivity.
            return (await GetAsync(key)).ToReal();
        }
    }
}
