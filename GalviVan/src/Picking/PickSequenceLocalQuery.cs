using System;
using System.Linq;
using System.Threading.Tasks;
using Yummy.Picking;
using GalviVan.DataStore;
using Yummy.Types;

namespace GalviVan.Picking
{
	/// <summary>
	/// Keeps one PickSequence per scanned record that carries a sequence number, both on disk and
	/// in memory.
	/// </summary>
	public class PickSequenceLocalQuery : SeriousLocalQuery<PickSequence, Guid>, IAsyncMessageConsumer<PickRecordAddedEvent>
	{
		/// <summary>
		/// Just saves the pickrecords contained in the sequence as sequence numbers, so that they are 
		/// queriable by sequence number later on.
		/// </summary>
		public PickSequenceLocalQuery(ISeriousDatastore<PickSequence> datastore, ISeriousMemoryStore<PickSequence, Guid> memstore) : base(datastore, memstore){}
		
		public async Task ConsumeAsync(IEnvelope<PickRecordAddedEvent> message)
		{
			PickRecordAddedEvent ev = message.TBody;
			// Records without a sequence number are dropped; each kept one takes the event's
			// PickedAt as its time.
			var sequences = ev.Containers.Where((ScannedPickRecord a) => a.SequenceNumber.seq.HasValue).Select((ScannedPickRecord a) => 
			{
				// The first constructor argument is always passed as null here; only the record's
				// own sequence number is filled in.
				int? sequenceNumber = null;
				return new PickSequence(sequenceNumber, a.SequenceNumber.verification, a.PickRecordGuid, a.EmployeeId, ev.PickedAt, a.SequenceNumber.seq.Value);
			}).ToList();

			// An event with no sequenced records touches neither store.
			if(sequences.Count > 0)
			{
				// The datastore is merged before the memory store, so memory never holds a
				// sequence that failed to persist.
				await datastore.MergeAsync(sequences);
				memstore.Merge(sequences);
			}
		}
	}
}
