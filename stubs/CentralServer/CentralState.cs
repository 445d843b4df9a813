// Stand-in (not the real server): what the central server keeps. Starts from the seed file (one
// organisation, one user, a few list items), keeps the commands and events clients post, runs each
// command through the command's own Accept (009) where it has one it can call, and applies the
// resulting event to the lists the sync routes serve.
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Yummy.Agronomy;
using Yummy.Central;
using Yummy.Employees;
using Yummy.List;
using Yummy.Packing;
using Yummy.Picking;
using Yummy.Sales;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Work;

namespace CentralServer;

public sealed class CentralState
{
    /// <summary>Lists the sync routes serve: name (seed key), item type, key property, sequence property.</summary>
    static readonly (string Name, Type Type, string Key, string? Seq)[] Kinds =
    [
        ("division", typeof(Division), "DivisionCode", null),
        ("cultivar", typeof(Cultivar), "CultivarGuid", null),
        ("fruitgrade", typeof(FruitGrade), "Id", null),
        ("fruitsize", typeof(FruitSize), "Id", null),
        ("punnettype", typeof(PunnetType), "PunnetTypeId", null),
        ("activity", typeof(TimesheetActivityDto), "Id", null),
        ("fieldsummary", typeof(FieldSummary), "FieldNumber", null),
        ("traydefinition", typeof(TrayDefinition), "Id", null),
        ("packedtray", typeof(PackedTray), "PackingTrayId", "SequenceId"),
        ("employee", typeof(EmployeeSummary), "EmployeeId", null),
        ("timesheet", typeof(RawTimesheetRecord), "TimeSheetId", "SequenceId"),
        ("pallet", typeof(PalletProto), "PalletGuid", null),
        ("sale", typeof(SaleProto), "GrowerSaleId", null),
        ("block", typeof(Block), "BlockId", null),
    ];

    readonly ConcurrentDictionary<string, string> tokens = new();
    readonly List<EventRecord> events = new();
    readonly Mediator mediator;
    readonly object gate = new();
    long version;
    int nextId = 1000;

    CentralState(JObject seed)
    {
        var json = Newtonsoft.Json.JsonSerializer.Create(Utils.JsonSettings);
        Organisation = seed["organisation"]!.ToObject<Organisation>(json)!;
        User = seed["user"]!.ToObject<YummyUser>(json)!;
        Password = (string)seed["password"]!;
        Lists = Kinds.ToDictionary(k => k.Name, k => new ListStore(k.Type, k.Key, k.Seq));
        foreach (var (name, items) in (JObject?)seed["lists"] ?? new JObject())
            foreach (var item in items!)
                Lists[name].Upsert(item.ToObject(Lists[name].ItemType, json)!, ++version);
        mediator = new Mediator(Organisation.Code, "central", "central");
        mediator.Subscribe<IYummyCommand>(AcceptAsync);
    }

    public Organisation Organisation { get; }
    public YummyUser User { get; }
    public string Password { get; }
    public Dictionary<string, ListStore> Lists { get; }
    public ConcurrentDictionary<Guid, CommandRecord> Commands { get; } = new();
    public IReadOnlyList<EventRecord> Events { get { lock (gate) return events.ToList(); } }

    public static CentralState Load(string? seedPath)
    {
        using var stream = seedPath is { Length: > 0 }
            ? File.OpenRead(seedPath)
            : typeof(CentralState).Assembly.GetManifestResourceStream("seed.json")!;
        return new CentralState(JObject.Parse(new StreamReader(stream).ReadToEnd()));
    }

    #region sign-in
    /// <summary>Password grant against the seed's user; gives a new bearer token.</summary>
    public string? IssueToken(string? username, string? password)
    {
        if (!string.Equals(username, User.Username, StringComparison.OrdinalIgnoreCase) || password != Password)
            return null;
        var token = Convert.ToHexString(Guid.NewGuid().ToByteArray()) + Convert.ToHexString(Guid.NewGuid().ToByteArray());
        tokens[token] = User.Username;
        return token;
    }

    public bool IsValidToken(string token) => tokens.ContainsKey(token);
    #endregion

    #region commands and events
    /// <summary>
    /// Keeps the command and runs it through the command's Accept (see AcceptAsync); the outcome is marked on the
    /// record (MarkAsHandled/MarkAsFailed). A repeat of a handled command is not run again.
    /// </summary>
    public async Task<CommandRecord> ExecuteAsync(CommandRecord record)
    {
        var kept = Commands.GetOrAdd(record.MessageGuid, record);
        if (kept != record)
            return kept;
        var res = await EnvelopeUtil.RehydrateCommandEnvelopeAndSend(record, mediator);
        if (res.Success)
            record.MarkAsHandled("accepted");
        else
            record.MarkAsFailed(res.Message);
        return record;
    }

    /// <summary>Keeps an event posted by a client (each event id once) and applies it to the lists.</summary>
    public void Receive(EventRecord record)
    {
        var env = EnvelopeUtil.RehydrateDomainEventEnvelope(record);
        lock (gate)
        {
            if (events.Any(a => a.EventId == record.EventId))
                return;
            Keep(record, env.GetMessage());
        }
    }

    async Task AcceptAsync(IEnvelope<IYummyCommand> env)
    {
        var cmd = env.TBody;
        var accept = cmd.GetType().GetMethods().Where(m => m.Name == "Accept").MinBy(m => m.GetParameters().Length);
        // Values the server gives out: new ids for int parameters, the processing time for time parameters.
        var args = accept?.GetParameters().Select(p =>
            p.ParameterType == typeof(int) ? Interlocked.Increment(ref nextId)
            : p.ParameterType == typeof(DateTimeOffset) ? (object)DateTimeOffset.Now
            : (object?)null).ToArray();
        // A command with no Accept, or one whose Accept needs what the stand-in does not hold, is only
        // kept: its status reads back accepted and it makes no event.
        if (accept == null || args!.Contains(null))
            return;
        object? result;
        try { result = accept.Invoke(cmd, args); }
        catch (TargetInvocationException e) { throw e.InnerException!; }
        var produced = result as IEnumerable<IYummyEvent> ?? (result is IYummyEvent one ? [one] : []);
        lock (gate)
            foreach (var evt in produced)
            {
                var evtEnv = (IEnvelope)typeof(Envelope<>).MakeGenericType(evt.GetType())
                    .GetMethod("Create", [evt.GetType(), typeof(IEnvelope)])!.Invoke(null, [evt, env])!;
                Keep(EventRecord.FromEnvelope(evtEnv, SerializationMethod.JSON), evt);
            }
    }

    void Keep(EventRecord record, IMessage evt)
    {
        record.SetServerSyncTime();
        record.SetVersion(events.Count + 1);
        events.Add(record);
        Apply(evt);
    }

    /// <summary>
    /// An event that carries list items (as a member or a member collection) adds or replaces them,
    /// or removes them when it is a "Deleted" event; a "Deleted" event of a list's item type that
    /// names only the key removes the item with that key.
    /// </summary>
    void Apply(IMessage evt)
    {
        var name = evt.GetType().Name;
        var deleting = name.Contains("Delete");
        foreach (var p in evt.GetType().GetProperties())
        {
            var value = p.GetValue(evt);
            if (value == null)
                continue;
            var element = p.PropertyType.IsArray ? p.PropertyType.GetElementType()
                : p.PropertyType.IsGenericType ? p.PropertyType.GetGenericArguments()[0] : null;
            foreach (var list in Lists.Values)
            {
                var items = list.ItemType.IsInstanceOfType(value) ? new List<object> { value }
                    : value is IEnumerable many && value is not string && element != null && list.ItemType.IsAssignableFrom(element) ? many.Cast<object>().ToList()
                    : new List<object>();
                foreach (var item in items)
                    if (deleting)
                        list.Delete(list.KeyOf(item), ++version);
                    else
                        list.Upsert(item, ++version);
                if (items.Count == 0 && deleting && name.Contains(list.ItemType.Name) && p.Name != "Id"
                    && (p.Name == list.KeyName || p.Name == list.ItemType.Name + list.KeyName))
                    list.Delete(value, ++version);
            }
        }
    }
    #endregion

    /// <summary>Every time the lists change, a new version; the change times are server times.</summary>
    public sealed class ListStore(Type itemType, string keyName, string? seqName)
    {
        sealed record Entry(object Item, long Version, DateTimeOffset Modified, bool Deleted);

        readonly Dictionary<object, Entry> entries = new();
        readonly PropertyInfo key = itemType.GetProperty(keyName)!;
        readonly PropertyInfo? seq = seqName == null ? null : itemType.GetProperty(seqName);

        public Type ItemType => itemType;
        public string KeyName => keyName;

        public object KeyOf(object item) => key.GetValue(item)!;

        public void Upsert(object item, long version)
        {
            lock (entries) entries[KeyOf(item)] = new Entry(item, version, DateTimeOffset.Now, false);
        }

        public void Delete(object id, long version)
        {
            lock (entries)
                if (entries.TryGetValue(id, out var e))
                    entries[id] = e with { Version = version, Modified = DateTimeOffset.Now, Deleted = true };
        }

        public IList Live(Func<object, bool>? keep = null) => Typed(itemType, Select(e => !e.Deleted && (keep == null || keep(e.Item))).Select(e => e.Item));

        public IList ChangedSince(DateTimeOffset since, Func<object, bool>? keep = null) =>
            Typed(itemType, Select(e => !e.Deleted && e.Modified > since && (keep == null || keep(e.Item))).Select(e => e.Item));

        public IList DeletedSince(DateTimeOffset since) => Typed(key.PropertyType, Select(e => e.Deleted && e.Modified > since).Select(e => key.GetValue(e.Item)!));

        public IList AfterSequence(long after) =>
            Typed(itemType, Select(e => !e.Deleted && Convert.ToInt64(seq!.GetValue(e.Item) ?? 0L) > after).Select(e => e.Item));

        /// <summary>Change-tracking records after a version: 'I' for a live item, 'D' for a removed one.</summary>
        public IList TrackedAfter(long afterVersion)
        {
            var t = typeof(ChangeTrackingRecord<>).MakeGenericType(itemType);
            return Typed(t, Select(e => e.Version > afterVersion)
                .Select(e => Activator.CreateInstance(t, e.Item, e.Deleted ? 'D' : 'I', e.Version)!));
        }

        public long MaxVersion { get { lock (entries) return entries.Values.Select(e => e.Version).DefaultIfEmpty(0).Max(); } }

        List<Entry> Select(Func<Entry, bool> where)
        {
            lock (entries) return entries.Values.Where(where).OrderBy(e => e.Version).ToList();
        }

        static IList Typed(Type t, IEnumerable<object> items)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(t))!;
            foreach (var i in items) list.Add(i);
            return list;
        }
    }
}
