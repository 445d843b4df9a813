// Stand-in (not the real server): the routes FMS calls at start (sign-in, user, organisation,
// connections, server time), from its sync workers, and for command and event posts.
// Layout as Yummy.Central.Connections builds it from one API root: <root>connect/token/,
// <root>central/..., <root>api/{orgCode}/...
// Each answer is written the way YummyWebApiClient reads that route (see Wire).
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Yummy.Agronomy;
using Yummy.Central;
using Yummy.Packing;
using Yummy.Sales;
using Yummy.Serialisation;
using Yummy.Sync;
using Yummy.Types;
using Yummy.Work;

namespace CentralServer;

static class Routes
{
    public static void Map(WebApplication app, CentralState s)
    {
        app.MapPost("/connect/token", async (HttpRequest req) =>
        {
            var form = await req.ReadFormAsync();
            var token = form["grant_type"] == "password" ? s.IssueToken(form["username"], form["password"]) : null;
            return token == null
                ? Results.Json(new Dictionary<string, string> { ["error"] = "invalid_grant", ["error_description"] = "Wrong username or password" }, statusCode: 400)
                : Results.Json(new Dictionary<string, string> { ["access_token"] = token, ["token_type"] = "Bearer", ["expires_in"] = "3600" });
        });

        var central = app.MapGroup("/central").AddEndpointFilter(Guard(s));
        central.MapGet("/user/current", () => Wire.Stj(s.User));
        central.MapGet("/organisation/{code}", (string code) =>
            code.Equals(s.Organisation.Code, StringComparison.OrdinalIgnoreCase) ? Wire.Stj(s.Organisation) : Wire.Fail("no such organisation"));
        central.MapGet("/connection/{orgCode}", (string orgCode, HttpRequest req) =>
        {
            // This server is API root and auth server at once.
            var root = $"{req.Scheme}://{req.Host}/";
            var d = DefaultConnections.GetConnectionsFromApiRoot(orgCode, root);
            d[nameof(Connections.AuthServer)] = root;
            d[nameof(Connections.ApiToken)] = Connections.GetApiToken(root);
            // Blob storage is the Azurite emulator named in this server's settings (appsettings.json, BlobStorage).
            foreach (var blob in new[] { nameof(Connections.AzurePhotoBlobStorage), nameof(Connections.AzureQABlobStorage),
                         nameof(Connections.AzureDiagnosticsBlobStorage), nameof(Connections.InstallerBlobStorage) })
                d[blob] = app.Configuration["BlobStorage"]!;
            return Wire.Ns(d);
        });

        var farm = app.MapGroup("/api/{org}").AddEndpointFilter(Guard(s));
        farm.MapGet("/app/serverTime", () => Wire.Ns(DateTimeOffset.Now));
        farm.MapPost("/app/command", (HttpRequest req) => Command(s, req));
        farm.MapPost("/app/commandQueue", (HttpRequest req) => Command(s, req));
        // (Success, Processed, Message) of a posted command, as the tuple's fields.
        farm.MapGet("/app/commandstatus/{guid}", (Guid guid) => s.Commands.TryGetValue(guid, out var c)
            ? Wire.Stj(new { item1 = !c.Failed, item2 = c.Handled, item3 = c.StatusMessage })
            : Wire.Fail("no such command"));
        farm.MapPost("/event", async (HttpRequest req) =>
        {
            try
            {
                s.Receive(await Wire.Body<EventRecord>(req));
                return Wire.Ns(ResultMessage.Succeed("event kept"));
            }
            catch (Exception e) { return Results.BadRequest(e.Message); }
        });

        // Sync workers (FarmAppService's slaves): serialisation methods as the web queries name them.
        var L = s.Lists;
        farm.MapGet("/division", () => Wire.StjM(L["division"].Live(), SerializationMethod.JsonCustom));
        farm.MapGet("/cultivar", () => Wire.StjM(L["cultivar"].Live(), SerializationMethod.JsonCustom));
        farm.MapGet("/fruitgrade", () => Wire.StjM(L["fruitgrade"].Live(), SerializationMethod.Linq_Expression));
        farm.MapGet("/fruitsize", () => Wire.StjM(L["fruitsize"].Live(), SerializationMethod.Linq_Expression));
        farm.MapGet("/punnettype", () => Wire.StjM(L["punnettype"].Live(), SerializationMethod.Json));
        farm.MapGet("/work/activityp", () => Wire.StjM(L["activity"].Live(), SerializationMethod.ProtoBufferBinary));
        farm.MapGet("/field/summary/{year}", (int year) => Wire.NsRmM(L["fieldsummary"].Live(a => ((FieldSummary)a).FieldYear == year), SerializationMethod.JSON));
        farm.MapGet("/picking/traydefinitions", () => Wire.Stj(L["traydefinition"].Live()));
        farm.MapGet("/traypacking/packedtray/{after}", (string after) => Wire.NsRm(
            long.TryParse(after, out var seq) ? L["packedtray"].AfterSequence(seq)
                : L["packedtray"].Live(a => ((PackedTray)a).PackedAt >= Wire.Time(after))));
        farm.MapGet("/employee/pullall/proto", () => Wire.NsRmM(L["employee"].TrackedAfter(0), SerializationMethod.Protobuf));
        farm.MapGet("/employee/pullchanges/proto/{version}", (long version) => Wire.NsRmM(L["employee"].TrackedAfter(version), SerializationMethod.Protobuf));
        farm.MapGet("/employee/trackingstatus", () => Wire.NsRmM(new ChangeTrackingStatus(TimeSpan.FromDays(30), L["employee"].MaxVersion), SerializationMethod.Protobuf));
        farm.MapGet("/work/timesheet/raw/after/{seq}", (long seq) => Wire.StjM(L["timesheet"].AfterSequence(seq), SerializationMethod.Protobuf));
        // From start up to end; -1 for any employee or activity, no station for any station.
        farm.MapGet("/work/timesheet/raw/{start}/{end}/{emp}/{acti}/{stat?}", (string start, string end, int emp, int acti, string? stat) =>
            Wire.StjM(L["timesheet"].Live(a => a is RawTimesheetRecord r && r.Timestamp >= Wire.Time(start) && r.Timestamp < Wire.Time(end) && (emp == -1 || r.EmployeeId == emp)
                && (acti == -1 || r.ActivityId == acti) && (string.IsNullOrEmpty(stat) || r.StationName == stat)), SerializationMethod.Protobuf));
        // Pallets by the day they were packed, sales by their sale date (as the client's stores keep them).
        foreach (var (path, list, date) in new (string, string, Func<object, DateTime>)[] {
                     ("pallet", "pallet", a => ((PalletProto)a).PackedAt.DateTime), ("sales", "sale", a => ((SaleProto)a).SaleDate) })
        {
            farm.MapGet($"/{path}/pullchangesp/{{t}}/{{o}}/{{wt}}/{{wo}}", (string t, string o, string wt, string wo) =>
                Wire.StjM(L[list].ChangedSince(Wire.Time(t, o), a => date(a) >= Wire.Time(wt, wo).DateTime), SerializationMethod.Protobuf));
            farm.MapGet($"/{path}/period/{{start}}/{{end}}", (string start, string end) =>
                Wire.Download(L[list].Live(a => date(a) >= Wire.Time(start) && date(a) <= Wire.Time(end)), SerializationMethod.Protobuf));
        }
        farm.MapGet("/pallet/deletions/{t}/{o}", (string t, string o) => Wire.Stj(L["pallet"].DeletedSince(Wire.Time(t, o))));
        farm.MapGet("/sales/deletionsp/{t}/{o}", (string t, string o) => Wire.StjM(L["sale"].DeletedSince(Wire.Time(t, o)), SerializationMethod.Protobuf));
        farm.MapGet("/block/block/deleted/{t}/{o}", (string t, string o) => Wire.NsRmM(L["block"].DeletedSince(Wire.Time(t, o)), SerializationMethod.MessagePack));
        // Blocks still in effect at the window start or at since (Block.FindActiveSince).
        farm.MapGet("/block/block/pullchanges/{t}/{o}/{wt}/{wo}", (string t, string o, string wt, string wo) =>
        {
            var active = Block.FindActiveSince(L["block"].Live().Cast<Block>(), Wire.Time(wt, wo).DateTime).ToHashSet();
            return Wire.NsRmM(L["block"].ChangedSince(Wire.Time(t, o), a => active.Contains((Block)a)), SerializationMethod.MessagePack);
        });
        farm.MapGet("/block/block/since/{t}", (string t) => Wire.NsRmM(Block.FindActiveSince(L["block"].Live().Cast<Block>(), Wire.Time(t)).ToList(), SerializationMethod.MessagePack));
    }

    /// <summary>Runs a posted command (app/command and app/commandQueue) through its Accept.</summary>
    static async Task<IResult> Command(CentralState s, HttpRequest req)
    {
        try
        {
            var record = await s.ExecuteAsync(await Wire.Body<CommandRecord>(req));
            return record.Failed ? Results.BadRequest(record.StatusMessage) : Wire.Ns(ResultMessage.Succeed(record.StatusMessage));
        }
        catch (Exception e) { return Results.BadRequest(e.Message); }
    }

    /// <summary>Bearer token given by this server's sign-in, and the farm routes only for the seed's organisation.</summary>
    static Func<EndpointFilterInvocationContext, EndpointFilterDelegate, ValueTask<object?>> Guard(CentralState s) => async (ctx, next) =>
    {
        var auth = ctx.HttpContext.Request.Headers.Authorization.ToString();
        if (!auth.StartsWith("Bearer ") || !s.IsValidToken(auth[7..]))
            return Results.Unauthorized();
        if (ctx.HttpContext.Request.RouteValues["org"] is string org && !org.Equals(s.Organisation.Code, StringComparison.OrdinalIgnoreCase))
            return Results.NotFound();
        return await next(ctx);
    };
}

/// <summary>
/// Bodies as YummyWebApiClient reads them: GetAsync reads the plain value (Newtonsoft),
/// GetResultMessageAsync a ResultMessage (System.Text.Json), GetExpectResultMessageAsync a ResultMessage
/// (Newtonsoft). Given a SerializationMethod other than Default, the client reads the value as the bytes
/// of that method's serializer, and a download as length-prefixed records.
/// </summary>
static class Wire
{
    static readonly System.Text.Json.JsonSerializerOptions StjOptions = new(System.Text.Json.JsonSerializerDefaults.Web);

    // Utils.JsonSettings, but dictionary keys (connections) keep their case.
    static readonly JsonSerializerSettings NsSettings = new()
    {
        DateParseHandling = Utils.JsonSettings.DateParseHandling,
        DateTimeZoneHandling = Utils.JsonSettings.DateTimeZoneHandling,
        ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy(false, true) },
        Converters = Utils.JsonSettings.Converters,
    };

    public static IResult Ns(object? value) => Results.Text(JsonConvert.SerializeObject(value, NsSettings), "application/json", Encoding.UTF8);

    public static IResult Stj(object? value) => Results.Text(System.Text.Json.JsonSerializer.Serialize(new { success = true, message = "", result = value }, StjOptions), "application/json", Encoding.UTF8);

    public static IResult StjM(object value, SerializationMethod method) => Stj(Payload(value, method));

    public static IResult NsRm(object value) => Ns(new { success = true, message = "", result = value });

    public static IResult NsRmM(object value, SerializationMethod method) => NsRm(Payload(value, method));

    public static IResult Fail(string message) =>
        Results.Text(System.Text.Json.JsonSerializer.Serialize(new { success = false, message, result = (object?)null }, StjOptions), "application/json");

    /// <summary>The value itself for Default (JSON), else the bytes the method's serializer makes of it.</summary>
    static object Payload(object value, SerializationMethod method) =>
        method == SerializationMethod.Default ? value
            : Generic(nameof(IYummySerializer.Serialize), value.GetType(), 1).Invoke(Utils.GetSerializer(method), [value])!;

    public static IResult Download(IList items, SerializationMethod method)
    {
        var serializer = Utils.GetSerializer(method);
        var write = Generic(nameof(IYummySerializer.Serialize), items.GetType().GetGenericArguments()[0], 2);
        using var ms = new MemoryStream();
        foreach (var item in items)
            write.Invoke(serializer, [ms, item]);
        return Results.Bytes(ms.ToArray(), "application/octet-stream");
    }

    /// <summary>Time sent as local wall-clock text.</summary>
    public static DateTime Time(string time) => DateTime.Parse(time, CultureInfo.InvariantCulture);

    /// <summary>Time sent as local wall-clock text plus its offset in hours.</summary>
    public static DateTimeOffset Time(string time, string offsetHours) =>
        new(DateTime.Parse(time, CultureInfo.InvariantCulture), TimeSpan.FromHours(double.Parse(offsetHours, CultureInfo.InvariantCulture)));

    public static async Task<T> Body<T>(HttpRequest req) =>
        JsonConvert.DeserializeObject<T>(await new StreamReader(req.Body).ReadToEndAsync(), Utils.JsonSettings)!;

    static MethodInfo Generic(string name, Type t, int parameters) =>
        typeof(IYummySerializer).GetMethods().Single(m => m.Name == name && m.IsGenericMethod && m.GetParameters().Length == parameters
                                                          && (parameters == 1 || m.GetParameters()[0].ParameterType == typeof(Stream)))
            .MakeGenericMethod(t);
}
