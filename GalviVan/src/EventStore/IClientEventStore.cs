/*
 * Local event store that consumes events, saves event records and returns those for an aggregate
 * id. It marks records synchronised, lists unsynchronised ones, and answers OfferToSynchronise for
 * a process id, optionally forcing permission.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Yummy.Central;
using Yummy.Types;

namespace GalviVan.EventStore;

public interface IClientEventStore : IAsyncMessageConsumer<IYummyEvent>
{
    Task Save(EventRecord @event);
    Task<IEnumerable<EventRecord>> GetEventsFor(Guid aggregateId);
    Task MarkAsSynchronised(Guid eventId);
    Task<IEnumerable<EventRecord>> GetUnsynchronisedEvents();
    Task<bool> OfferToSynchronise(int processId, bool forcePermission = false);
}
