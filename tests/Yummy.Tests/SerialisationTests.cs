/*
 * Round-trips commands through the stored command record and the serializers. A record built from
 * an envelope in one format is rehydrated and sent through a mediator. Every concrete command type
 * in the command assembly, except those listed as not sent, is filled by the reflective sample
 * builder, encoded as Protobuf, re-encoded as JSON and compared with a direct JSON encoding. The
 * last tests read a null ExpandoObject back from JSON, fail an unknown command type, and read a
 * length-prefixed Protobuf stream in batches.
 */
using System.Collections;
using Yummy.App;
using Yummy.Central;
using Yummy.Serialisation;
using Yummy.Types;
using Yummy.Weather;

namespace Yummy.Tests;

public class SerialisationTests
{
    [Theory]
    [InlineData(SerializationMethod.JSON)]
    [InlineData(SerializationMethod.SystemTextJson)]
    public async Task CommandRecord_RoundTrip_RehydratesAndSendsTheCommand(SerializationMethod method)
    {
        var cmd = new HeartBeatCommand(Guid.NewGuid(), "alive");
        var record = CommandRecord.FromEnvelope(Envelope<HeartBeatCommand>.Create(cmd, "YF", "ann", "shed1"), method);
        // The mediator's own stamps differ, so the asserts show the envelope keeps the org, user
        // and station held in the record.
        var mediator = new Mediator("other", "other", "other");
        var collector = new CommandCollector();
        mediator.Subscribe(collector);

        var result = await EnvelopeUtil.RehydrateCommandEnvelopeAndSend(record, mediator);

        Assert.True(result.Success, result.Message);
        var env = Assert.Single(collector.Received);
        var back = Assert.IsType<HeartBeatCommand>(env.TBody);
        Assert.Equal((cmd.Id, "alive", "YF", "ann", "shed1"), (back.Id, back.Message, env.OrgCode, env.Username, env.StationName));
    }

    /// <summary>Command types that nothing in the program sends.</summary>
    private static readonly string[] notSent = ["AddPieceworkBatchOperation", "ChangeUserInfoCommand",
        "DeletePayslipItemCommand", "RegisterUserCommand",
        "ReuploadEmployeePhotoUnderDifferentIdOperation", "UpdatePieceworkBatchOperation", "UploadQAPictureOperation",
        "WeatherStationCreateCommand", "WeatherStationUpdateCommand"];

    /// <summary>
    /// CommandWebClient posts every command as Protobuf; each one sent must come back whole
    /// (compared through its JSON form).
    /// </summary>
    [Fact]
    public void EverySentCommand_RoundTripsThroughProtobufRecord()
    {
        var failed = new List<string>();
        // Only concrete classes are sampled, because the sample builder works by calling a
        // constructor.
        foreach (var t in typeof(IYummyCommand).Assembly.GetTypes().Where(t => typeof(IYummyCommand).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && !notSent.Contains(t.Name)))
        {
            try
            {
                var env = ((IYummyCommand)sample(t, 0)).Envelop("YF", "ann", "shed1");
                // Comparing the JSON text of the same envelope catches any member that Protobuf
                // drops or alters.
                var back = CommandRecord.FromEnvelope(env, SerializationMethod.Protobuf).ReEncode(SerializationMethod.JSON);
                if (back.Data != CommandRecord.FromEnvelope(env, SerializationMethod.JSON).Data)
                    failed.Add(t.Name + ": changed");
            }
            catch (Exception ex)
            {
                // Constructors called by reflection wrap their exceptions, so the inner message is
                // the useful one. Failures are collected so that one run lists every bad type.
                failed.Add(t.Name + ": " + (ex.InnerException ?? ex).Message);
            }
        }

        Assert.Empty(failed);
    }

    /// <summary>A value with every member filled, built through the type's widest constructor.</summary>
    private static object sample(Type t, int depth)
    {
        // Nullable members get a value of their underlying type, so none of them is left null.
        t = Nullable.GetUnderlyingType(t) ?? t;
        if (t == typeof(string)) return "s1";
        if (t == typeof(Guid)) return Guid.NewGuid();
        if (t == typeof(DateTime)) return new DateTime(2024, 3, 4, 5, 6, 7);
        if (t == typeof(DateTimeOffset)) return new DateTimeOffset(2024, 3, 4, 5, 6, 7, TimeSpan.FromHours(10));
        if (t == typeof(TimeSpan)) return TimeSpan.FromMinutes(90);
        if (t == typeof(bool)) return true;
        if (t == typeof(YummyYear)) return new YummyYear(2024);
        // Uses the last declared enum value.
        if (t.IsEnum) return Enum.GetValues(t).GetValue(Enum.GetValues(t).Length - 1);
        // Floating types and decimal get 0.5 so that fractions are exercised, and other primitives
        // get 7.
        if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(t == typeof(double) || t == typeof(float) || t == typeof(decimal) ? 0.5 : 7, t);
        // Arrays and generic collections get one sampled element. A type that an array can be
        // assigned to is given the array directly, and other types are built from it, as List<T>
        // can be.
        var item = t.IsArray ? t.GetElementType() : t.IsGenericType && typeof(IEnumerable).IsAssignableFrom(t) ? t.GetGenericArguments()[0] : null;
        if (item != null)
        {
            var one = Array.CreateInstance(item, 1);
            one.SetValue(sample(item, depth + 1), 0);
            return t.IsAssignableFrom(one.GetType()) ? one : Activator.CreateInstance(t, one);
        }
        // The constructor with the most parameters fills the most members. Past depth 7 the
        // builder returns null, which ends recursion through types that contain themselves.
        var ctor = t.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
        if (depth > 7 || ctor == null) return null;
        return ctor.Invoke(ctor.GetParameters().Select(p => sample(p.ParameterType, depth + 1)).ToArray());
    }

    [Fact]
    public void Json_ReadsBackANullExpandoObject()
    {
        var sz = Utils.GetSerializer(SerializationMethod.JSON);

        // The property name comes back capitalised as Name, and the null element stays null.
        var rows = sz.Deserialize<System.Dynamic.ExpandoObject?[]>("[{\"name\":\"a\"},null]");

        Assert.Equal("a", ((IDictionary<string, object?>)rows[0]!)["Name"]);
        Assert.Null(rows[1]);
    }

    [Fact]
    public async Task Rehydrate_UnknownCommandType_Fails()
    {
        var record = new CommandRecord(null, Guid.NewGuid(), null, "NoSuchCommand", "{}", false, false, false, null,
            "YF", "ann", "shed1", DateTimeOffset.Now, null, null, null);

        // An unknown body type gives a failed result that names the type.
        var result = await EnvelopeUtil.RehydrateCommandEnvelopeAndSend(record, new Mediator("YF", "ann", "shed1"));

        Assert.False(result.Success);
        Assert.Contains("NoSuchCommand", result.Message);
    }

    [Fact]
    public async Task Protobuf_LengthPrefixedStream_IsReadBackInBatches()
    {
        var sz = Utils.GetSerializer(ContentType.Protobuf);
        var stream = new MemoryStream();
        foreach (var i in Enumerable.Range(1, 3))
            sz.Serialize(stream, new WeatherRecord(7, new DateTime(2024, 1, i), 20.5 + i, null, null, null, null, null, null, null, null, null, null, null, null));
        stream.Position = 0;
        var batches = new List<WeatherRecord[]>();

        // A batch size of 2 splits the three records into batches of 2 and 1. The temperatures are
        // 20.5 + i for i = 1 to 3.
        var result = await Utils.ProcessStream<WeatherRecord>(stream, SerializationMethod.Protobuf, b => { batches.Add(b.ToArray()); return Task.CompletedTask; }, CancellationToken.None, batchSize: 2);

        Assert.True(result.Success, result.Message);
        Assert.Equal(new[] { 2, 1 }, batches.Select(b => b.Length));
        Assert.Equal(new double?[] { 21.5, 22.5, 23.5 }, batches.SelectMany(b => b).Select(w => w.OutdoorTemperature));
        Assert.Equal(new DateTime(2024, 1, 3), batches[1][0].Timestamp);
    }
}
