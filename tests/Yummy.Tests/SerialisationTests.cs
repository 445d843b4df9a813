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
        var mediator = new Mediator("other", "other", "other");
        var collector = new CommandCollector();
        mediator.Subscribe(collector);

        var result = await EnvelopeUtil.RehydrateCommandEnvelopeAndSend(record, mediator);

        Assert.True(result.Success, result.Message);
        var env = Assert.Single(collector.Received);
        var back = Assert.IsType<HeartBeatCommand>(env.TBody);
        Assert.Equal((cmd.Id, "alive", "YF", "ann", "shed1"), (back.Id, back.Message, env.OrgCode, env.Username, env.StationName));
    }

    [Fact]
    public async Task Rehydrate_UnknownCommandType_Fails()
    {
        var record = new CommandRecord(null, Guid.NewGuid(), null, "NoSuchCommand", "{}", false, false, false, null,
            "YF", "ann", "shed1", DateTimeOffset.Now, null, null, null);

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

        var result = await Utils.ProcessStream<WeatherRecord>(stream, SerializationMethod.Protobuf, b => { batches.Add(b.ToArray()); return Task.CompletedTask; }, CancellationToken.None, batchSize: 2);

        Assert.True(result.Success, result.Message);
        Assert.Equal(new[] { 2, 1 }, batches.Select(b => b.Length));
        Assert.Equal(new double?[] { 21.5, 22.5, 23.5 }, batches.SelectMany(b => b).Select(w => w.OutdoorTemperature));
        Assert.Equal(new DateTime(2024, 1, 3), batches[1][0].Timestamp);
    }
}
