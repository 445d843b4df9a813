/*
 * Stores records of T in a key-value cache store, split into time blocks chosen by TimeSelector:
 * whole years for old data, then months, then weeks, then single days up to today. Each block's
 * records sit as one list under their own key. A MetaBlock list under the "active" key records
 * each block's range, the ids it holds and optional index keys, so a lookup by id or index reads
 * only one block. Public methods first await init, which loads or builds the layout and rebuilds
 * it when the day has changed, then take the lock, route records to blocks, rewrite the touched
 * blocks and persist the meta list.
 */
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;
using ProtoBuf;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Yummy.App
{
	/// <summary>
	/// PK must implement IEquatable because ids are matched with Equals and List.Contains against
	/// each block's DataKeys.
	/// </summary>
	public class CacheDbTimeframe<T, PK> : ICacheDbTimeframe<T, PK> where T : class
		where PK : IEquatable<PK>
	{
		/// <summary>
		/// Greift auf T-Property mit Datum zu, das Datenbereiche bestimmen soll bzw. auf Property, auf die der Datenbereich erstellt werden soll.
		/// </summary>
		public Func<T, DateTime> TimeSelector { get; }
		/// <summary>
		/// Zeitspanne, die Datensätze in der DB bleiben sollen.
		/// </summary>
		public TimeSpan? KeepPeriod { get; }
		string keyPrefix;
		Func<T, PK> idSelector;
		Func<T, string> indexSelector;
		/// <summary>
		/// Built by makeTargetBlocks in ascending StartDate order, so the last entry is the newest
		/// day block; this same list is what persistMetaBlocks writes.
		/// </summary>
		List<MetaBlock> blocks; // not thread safe
		ICacheStore store;
		/// <summary>
		/// Nito's AsyncLock is not reentrant, so public methods await init, which locks and unlocks
		/// on its own, before taking the lock themselves.
		/// </summary>
		AsyncLock mutex = new AsyncLock();

		/// <summary>
		/// Erzeugt eine neue Tagesverwaltung
		/// </summary>
		/// <param name="store">Datenbank</param>
		/// <param name="idSelector">Selector für das ID-Feld (Key)</param>
		/// <param name="keyPrefix">Präfix für alle Datenbank-Schlüssel</param>
		/// <param name="timeSelector">Selector für das Datums-Feld</param>
		/// <param name="keepPeriod">Gibt die Zeitspanne an, bis zu der Datensätze behalten werden.</param>
		public CacheDbTimeframe(ICacheStore store, Func<T, DateTime> timeSelector,
			Func<T, PK> idSelector,
			TimeSpan? keepPeriod = null, string keyPrefix = "",
			Func<T, string> indexSelector = null)
		{
			this.keyPrefix = keyPrefix;
			this.store = store;
			this.TimeSelector = timeSelector;
			this.idSelector = idSelector;
			this.KeepPeriod = keepPeriod;
			this.indexSelector = indexSelector;
		}

		/// <summary>
		/// Example: empty prefix, T named Order, a Day block starting 2024-06-12 gives
		/// "order-Day-2024-06-12".
		/// </summary>
		string key(MetaBlock b)
		{
			var baseKey = typeof(T).Name.ToLower();
			return keyPrefix + baseKey + "-" + b.Key;
		}

		/// <summary>
		/// Used for the meta list key "active", which shares the same prefix and type-name
		/// namespace as the block keys.
		/// </summary>
		string key(string key)
		{
			var baseKey = typeof(T).Name.ToLower();
			return keyPrefix + baseKey + "-" + key;
		}

		/// <summary>
		/// Finds the one block whose DataKeys contain the id, then loads that whole block and scans
		/// it; returns default when no block lists the id.
		/// </summary>
		public async Task<T> GetAsync(PK id)
		{
			await init();
			using var _ = await mutex.LockAsync();

			var block = blocks.Where(a => a.DataKeys.Contains(id)).FirstOrDefault();
			if (block == null)
				return default;

			var recs = await store.GetManyAsync<T>(key(block));
			return recs.FirstOrDefault(a => id.Equals(idSelector(a)));
		}

		/// <summary>
		/// Same route as GetAsync, but uses the Index lists. Null index values are never stored
		/// there, so they can't be found.
		/// </summary>
		public async Task<T> FindAsync(string indexkey)
		{
			if (indexkey is null) return default;
			await init();
			using var _ = await mutex.LockAsync();

			var block = blocks.Where(a => a.Index.Contains(indexkey)).FirstOrDefault();
			if (block == null)
				return default;

			var recs = await store.GetManyAsync<T>(key(block));
			return recs.FirstOrDefault(a => indexkey.Equals(indexSelector(a)));
		}

		/// <summary>
		/// Liefert alle Datensätze zwischen zwei Daten, Anfang inklusive, Ende exklusive
		/// </summary>
		/// <param name="start">Anfang</param>
		/// <param name="end">Ende</param>
		public async Task<IEnumerable<T>> GetPeriodAsync(DateTime start, DateTime end)
		{
			await init();
			var results = new List<T>();
			using (var _ = await mutex.LockAsync())
			{
				// Picks blocks overlapping [start.Date, end). Example: start 2024-06-12 10:00, end
				// 2024-06-14 selects day blocks 06-12 and 06-13 but not 06-14, since its StartDate
				// is not before end.
				var target = blocks.Where(a => start.Date <= a.EndDate && a.StartDate < end).ToArray();
				// All selected blocks are read in parallel while the lock is held.
				var tasks = target.Select(b => store.GetManyAsync<T>(key(b))).ToList();
				await Task.WhenAll(tasks);

				foreach (var task in tasks)
				{
					var res = await task;
					// Block reads are cut to the exact time range, because a block can reach past
					// start or end.
					if (res != null)
						results.AddRange(res.Where(a => TimeSelector(a) >= start && TimeSelector(a) < end).ToArray());
				}
			}
			// Results are sorted by time across blocks, because the tasks are added in block order
			// rather than by time.
			return results.OrderBy(a => TimeSelector(a)).ToArray();
		}

		public async Task MergeAsync(IEnumerable<T> records)
		{
			if (records == null || !records.Any()) return;

			await init();
			using var _ = await mutex.LockAsync();

			// A record older than the first block would fit no block, so the layout is first
			// rebuilt to begin in that record's year.
			var earliest = records.Min(a => TimeSelector(a));
			if (earliest < blocks.Min(a => a.StartDate))
				await rebuild(makeTargetBlocks(earliest));

			// Records that fall into no block are dropped here and not written.
			var blockdata = allocateBlocks(records).Where(a => a.Item2.Any())
				.ToArray();

			foreach((var b, var data) in blockdata)
				await mergeBlock(b, data);

			// The meta list is saved after the block lists, so the stored ids match what
			// mergeBlock just wrote.
			await persistMetaBlocks();
		}

		public async Task AddOrUpdateAsync(T record)
		{
			await MergeAsync(new[] { record });
		}

		/// <summary>
		/// Routes the record by its date alone. If its date changed since it was stored, the
		/// matching block may not hold it.
		/// </summary>
		public async Task DeleteAsync(T record)
		{
			await init();
			using var _ = await mutex.LockAsync();

			var date = TimeSelector(record).Date;

			var block = blocks.Where(b => b.StartDate<=date && date<= b.EndDate).FirstOrDefault();
			if (block != null)
				await deleteRecord(block, record);
			// The meta list is saved even when no block matched.
			await persistMetaBlocks();
		}

		/// <summary>
		/// Records are routed to blocks by time like MergeAsync, then removed by id.
		/// </summary>
		public async Task DeleteAsync(IEnumerable<T> records)
		{
			await init();
			using var _ = await mutex.LockAsync();

			var blockdata = allocateBlocks(records).Where(a => a.Item2.Count() > 0)
				.ToArray();

			foreach ((var b, var data) in blockdata)
				await deleteRecords(b, data);

			await persistMetaBlocks();
		}
		/// <summary>
		/// Blocks are picked by their DataKeys, so no record data is needed to find them.
		/// </summary>
		public async Task DeleteAsync(IEnumerable<PK> pks)
		{
			await init();
			using var _ = await mutex.LockAsync();

			var data = allocatePKs(pks).Where(a => a.Item2.Count() > 0)
				.ToArray();

			foreach ((var b, var pdic) in data)
				await deleteRecords(b, pdic);

			await persistMetaBlocks();
		}

		/// <summary>
		/// Only blocks whose Index holds a key are touched. Index stays empty without an
		/// indexSelector, so nothing is deleted then.
		/// </summary>
		public async Task DeleteFromIndexAsync(IEnumerable<string> indexKeys)
		{
			await init();
			using var _ = await mutex.LockAsync();

			var data = allocateIndexKeys(indexKeys).Where(a => a.Item2.Count() > 0)
				.ToArray();

			foreach ((var b, var ikeys) in data)
				await deleteRecordsFromIndex(b, ikeys);

			await persistMetaBlocks();
		}

		/// <summary>
		/// Leaves an empty meta list stored. The next init then sees no blocks, loads the empty
		/// list and builds a fresh layout starting two years back.
		/// </summary>
		public async Task ClearAllAsync()
		{
			await init();
			using var _ = await mutex.LockAsync();

			foreach (var b in blocks)
				await store.ClearAsync<T>(key(b));
			blocks.Clear();
			await persistMetaBlocks();
		}

		/// <summary>
		/// Only whole blocks ending before olderThan are dropped. A block that partly overlaps the
		/// cutoff keeps all of its records.
		/// </summary>
		public async Task ClearOldAsync(DateTime olderThan)
		{
			await init();
			using var _ = await mutex.LockAsync();

			var old = blocks.Where(a => a.EndDate < olderThan).ToList();
			foreach (var b in old)
			{
				await store.ClearAsync<T>(key(b));
				blocks.Remove(b);
			}
			await persistMetaBlocks();
		}

		public async Task<DateTime?> GetBeginning()
		{
			await init();
			if (blocks == null || blocks.Count == 0) return null;
			using var _ = await mutex.LockAsync();

			// Empty blocks are skipped. The first one with ids is read fully, and its earliest
			// record time is returned.
			var first = blocks.Where(a => a.DataKeys.Count > 0).OrderBy(a => a.StartDate).FirstOrDefault();
			if (first == null) return null;

			var recs = await store.GetManyAsync<T>(key(first));
			if (recs.Count() == 0) return null;
			return recs.Min(TimeSelector);
		}

		public async Task<(bool valid, IEnumerable<(DateTime start, DateTime end)> missingDays)> PerformIntegrityCheck()
		{
			if (blocks == null || blocks.Count == 0)
				return (true, Array.Empty<(DateTime start, DateTime end)>());

			// Empty blocks are left out because they may have no stored list at all.
			var nonEmptyBlocks = blocks.Where(a => a.DataKeys.Any()).ToArray();
			var res = await store.Exists(nonEmptyBlocks.Select(a => key(a)).ToArray());
			if (res.KeysFound)
				return (true, Array.Empty<(DateTime start, DateTime end)>());

			// Each missing store key is mapped back to the date range of its block.
			var missingDays = res.Missing.Select(a =>
			{
				var meta = nonEmptyBlocks.FirstOrDefault(b => key(b) == a);
				return (meta.StartDate, meta.EndDate);
			}).ToArray();

			return (false, missingDays);
		}

		/// <summary>
		/// Reloads the layout on first use and rebuilds it when the newest block no longer starts
		/// today.
		/// </summary>
		async Task init()
		{
			using var _ = await mutex.LockAsync();

			if (blocks != null && blocks.Count > 0)
			{
				// update blocks (timer -> extends timeframe)
				if (blocks.Last().StartDate != DateTime.Today)
				{
					// The rebuild starts from the earliest existing StartDate, so old data keeps
					// its range while past days fold into weeks and months.
					var target = makeTargetBlocks(blocks.Min(a => a.StartDate));
					await rebuild(target);
				}

				return;
			}

			// init blocks
			var source = await getSourceBlocks();
			// With no stored meta list, a default layout starts in the year of the date two years
			// ago. Example: today 2024-06-20 gives 2022-06-20, so blocks start at 2022-01-01.
			if (source == null || source.Count() == 0)
			{
				blocks = makeTargetBlocks(DateTime.Today.AddYears(-2));
				await persistMetaBlocks();
				return;
			}

			blocks = source.ToList();
			var targetBlocks = makeTargetBlocks(blocks.Min(a => a.StartDate));
			// A stored layout that differs from today's target, checked by order, start and
			// period, is migrated.
			if (!blocksAreSame(blocks, targetBlocks)) await rebuild(targetBlocks);
		}

		/// <summary>
		/// Rebuilds the meta data blocks
		/// </summary>
		async Task rebuild(List<MetaBlock> targetBlocks)
		{
			// 1. find meta not in target
			var dead = blocks.Where(a => !targetBlocks.Any(t => t.Period == a.Period && t.StartDate == a.StartDate));

			// 2. assign blocks to targets; a block that stays keeps its ids and index
			blocks = targetBlocks.Select(t => blocks.FirstOrDefault(a => a.Period == t.Period && a.StartDate == t.StartDate) ?? t).ToList();

			// 3. migrate data from source to target
			var migrants = new List<T>();
			// dead still walks the old list, because Where took that list instance before blocks
			// was reassigned. Records are read before any old key is cleared.
			foreach (var b in dead)
			{
				var recs = await store.GetManyAsync<T>(key(b));
				migrants.AddRange(recs);
			}

			// Moved records are merged like new data, replacing records with the same id in blocks
			// that stayed.
			var blockdata = allocateBlocks(migrants).Where(a => a.Item2.Count() > 0)
				.ToArray();
			foreach ((var b, var data) in blockdata)
				await mergeBlock(b, data);

			// 4. delete unassigned meta
			foreach (var b in dead)
				await store.ClearAsync<T>(key(b));

			// Saved last, after all block data has been moved and old keys removed.
			await persistMetaBlocks();
		}

		(MetaBlock, IEnumerable<T>)[] allocateBlocks(IEnumerable<T> incoming)
		{
			// StartDate is midnight, so a record at 2024-06-12 15:00 falls in the day block 06-12.
			// The target blocks are contiguous and don't overlap, so a record lands in at most
			// one.
			return blocks.Select(a => (a, incoming.Where(r => TimeSelector(r) >= a.StartDate && TimeSelector(r).Date <= a.EndDate).ToArray().AsEnumerable()))
				.OrderBy(b => b.Item1.StartDate)
				.ToArray();
		}

		(MetaBlock, IEnumerable<string>)[] allocateIndexKeys(IEnumerable<string> indexkeys)
		{
			// Pairs each block with the keys in its Index; blocks with none get an empty sequence.
			return blocks.Select(a => (a, indexkeys.Where(k => a.Index.Contains(k))))
				.OrderBy(b => b.Item1.StartDate)
				.ToArray();
		}

		(MetaBlock, IEnumerable<PK>)[] allocatePKs(IEnumerable<PK> pks)
		{
			// Pairs each block with the ids found in its DataKeys.
			return blocks.Select(a => (a, pks.Where(k => a.DataKeys.Contains(k))))
				.OrderBy(b => b.Item1.StartDate)
				.ToArray();
		}


		/// <summary>
		/// Replaces stored records that share an id with incoming ones, appends the rest, and keeps
		/// the block sorted by time.
		/// </summary>
		async Task mergeBlock(MetaBlock b, IEnumerable<T> incoming)
		{
			if (incoming.Count() == 0) return;

			var current = await store.GetManyAsync<T>(key(b)) ?? Array.Empty<T>();
			var incomingIds = incoming.Select(a => idSelector(a)).ToArray();
			var cleaned = current.Any() ? current.Where(a => !incomingIds.Contains(idSelector(a))).ToArray() : Array.Empty<T>();

			var result = cleaned.Concat(incoming).OrderBy(a => TimeSelector(a)).ToList();
			await store.SetManyAsync<T>(key(b), result);

			var ids = result.Select(idSelector).ToArray();
			// DataKeys and Index are rebuilt from the written list, so the meta data mirrors the
			// block exactly.
			b.SetKeys(ids);
			if (indexSelector != null)
				b.SetIndex(result.Select(indexSelector));
		}

		/// <summary>
		/// Removes by the record's id only, then rewrites the block and its key lists.
		/// </summary>
		async Task deleteRecord(MetaBlock b, T record)
		{
			var current = await store.GetManyAsync<T>(key(b)) ?? Array.Empty<T>();
			var survivors = current.Any() ? current.Where(a => !idSelector(a).Equals(idSelector(record)))
				.ToArray() : Array.Empty<T>();
			await store.SetManyAsync<T>(key(b), survivors);

			var ids = survivors.Select(idSelector).ToArray();
			b.SetKeys(ids);
			if (indexSelector != null)
				b.SetIndex(survivors.Select(indexSelector));
		}

		/// <summary>
		/// Turns records into ids and reuses the id-based overload.
		/// </summary>
		async Task deleteRecords(MetaBlock b, IEnumerable<T> records)
		{
			var pks = records.Select(a => idSelector(a)).ToArray();
			await deleteRecords(b, pks);
		}
		async Task deleteRecords(MetaBlock b, IEnumerable<PK> pks)
		{
			var current = await store.GetManyAsync<T>(key(b)) ?? Array.Empty<T>();
			var survivors = current.Any() ? current.Where(a => !pks.Contains(idSelector(a))).ToArray() : Array.Empty<T>();
			await store.SetManyAsync<T>(key(b), survivors);

			var ids = survivors.Select(idSelector).ToArray();
			b.SetKeys(ids);
			if (indexSelector != null)
				b.SetIndex(survivors.Select(indexSelector));
		}

		/// <summary>
		/// indexSelector is only called here for blocks whose Index matched, and Index stays empty
		/// when indexSelector is null.
		/// </summary>
		async Task deleteRecordsFromIndex(MetaBlock b, IEnumerable<string> indexKeys)
		{
			var current = await store.GetManyAsync<T>(key(b)) ?? Array.Empty<T>();
			var survivors = current.Any() ? current.Where(a => !indexKeys.Contains(indexSelector(a))).ToArray() : Array.Empty<T>();
			await store.SetManyAsync<T>(key(b), survivors);

			var ids = survivors.Select(idSelector).ToArray();
			b.SetKeys(ids);
			if (indexSelector != null)
				b.SetIndex(survivors.Select(indexSelector));
		}

		Task<IEnumerable<MetaBlock>> getSourceBlocks()
		{
			return store.GetManyAsync<MetaBlock>(key("active"));
		}

		Task persistMetaBlocks()
		{
			return store.SetManyAsync<MetaBlock>(key("active"), blocks);
		}

		/// <summary>
		/// Compares by position, start and period only; ids and index lists are ignored.
		/// </summary>
		static bool blocksAreSame(List<MetaBlock> source, List<MetaBlock> target)
		{
			if (source == null || target == null) return false;
			if (source.Count != target.Count) return false;
			for (int i = 0; i < source.Count; i++)
			{
				if (source[i].StartDate != target[i].StartDate) return false;
				if (source[i].Period != target[i].Period) return false;
			}
			return true;
		}

		/// <summary>
		/// Example with now 2024-06-20 14:00 and start 2022-03-05: a Year block for 2022, Months
		/// 2023-01 to 2024-04, Weeks from 2024-05-01 to 2024-06-05 (the last one starting before
		/// 06-06 14:00), then Days 06-12 to 06-20.
		/// </summary>
		static List<MetaBlock> makeTargetBlocks(DateTime start)
		{
			// Always starts at January 1 of start's year, so the first block is aligned.
			var startDay = new DateTime(start.Year, 1, 1);
			var today = DateTime.Today;
			var now = DateTime.Now;

			var targetBlocks = new List<MetaBlock>();
			for (; startDay.Year < now.Year - 1; startDay = startDay.AddYears(1))
				targetBlocks.Add(new(startDay, TimePeriod.Year));

			for (; startDay.Year < now.Year || startDay.Month < now.Month - 1; startDay = startDay.AddMonths(1))
				targetBlocks.Add(new(startDay, TimePeriod.Month));

			// Weeks are counted from the first day after the months, not from a fixed weekday.
			for (; startDay < now.AddDays(-14); startDay = startDay.AddDays(7))
				targetBlocks.Add(new(startDay, TimePeriod.Week));

			for (; startDay <= today; startDay = startDay.AddDays(1))
				targetBlocks.Add(new MetaBlock(startDay, TimePeriod.Day));

			return targetBlocks;
		}

		/// <summary>
		/// The time range and key are derived from StartDate and Period, so only these two and the
		/// key lists are serialized.
		/// </summary>
		[ProtoContract]
		public class MetaBlock
		{
			/// <summary>
			/// Parameterless constructor for protobuf-net deserialization.
			/// </summary>
			private MetaBlock() { }
			public MetaBlock(DateTime startDate, TimePeriod period)
			{
				StartDate = startDate;
				Period = period;
				DataKeys = new List<PK>();
			}
			public MetaBlock(DateTime startDate, TimePeriod period, List<PK> dataKeys)
			{
				StartDate = startDate;
				Period = period;
				DataKeys = dataKeys;
			}
			[ProtoMember(1)]
			public DateTime StartDate { get; private set; }

			[ProtoMember(2)]
			public TimePeriod Period { get; private set; }

			[ProtoIgnore]
			public string Key { get => $"{Period}-{StartDate:yyyy-MM-dd}"; }

			[ProtoIgnore]
			public DateTime EndDate
			{
				// Inclusive last day. Example: a Month starting 2024-02-01 ends 2024-02-29, and a
				// Week starting 2024-06-05 ends 06-11.
				get => Period switch
				{
					TimePeriod.Day => StartDate,
					TimePeriod.Week => StartDate.AddDays(6),
					TimePeriod.Month => StartDate.AddMonths(1).AddDays(-1),
					TimePeriod.Year => StartDate.AddYears(1).AddDays(-1),
					_ => throw new NotImplementedException()
				};
			}

			[ProtoMember(3)]
			public List<PK> DataKeys { get; private set; } = new();
			[ProtoMember(4)]
			public List<string> Index { get; private set; } = new();

			public void SetKeys(IEnumerable<PK> keys)
			{
				DataKeys.Clear();
				DataKeys.AddRange(keys);
			}
			/// <summary>
			/// Null index values are dropped, so records without an index key can't be found or
			/// deleted by index.
			/// </summary>
			public void SetIndex(IEnumerable<string> indexkeys)
			{
				Index.Clear();
				Index.AddRange(indexkeys.Where(a => a != null));
			}
		}


		public enum TimePeriod
		{
			Year, Month, Week, Day
		}

	}
}
