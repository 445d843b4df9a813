/*
 * Checks the selvalia quality code: QualityWebQuery builds a per-farm, per-day route and reads a
 * JSON array of pick tray checks, served here by a one-shot local HttpListener, and SelvaLiaMapper
 * turns a raw quality name into a standard name by trying rules in array order.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using selvalia;
using selvalia.Mappings;

namespace selvalia.Tests;

public class QualityTests
{
    /// <summary>
    /// The quality web API can't be had here: a listener on 127.0.0.1 answers the one route the
    /// query calls with the body given.
    /// </summary>
    private static async Task<(string path, T result)> withQualityApi<T>(string body, Func<QualityWebQuery, Task<T>> call)
    {
        // Binding a TcpListener to port 0 lets the OS pick a free port, which is released again so
        // HttpListener can claim it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // The listener task answers just one request, then returns the path that was asked for, so
        // the test can check the route the query built.
        var served = Task.Run(async () =>
        {
            var ctx = await listener.GetContextAsync();
            var bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.ContentType = "application/json";
            await ctx.Response.OutputStream.WriteAsync(bytes);
            ctx.Response.Close();
            return ctx.Request.Url!.AbsolutePath;
        });
        var result = await call(new QualityWebQuery { ApiUri = new Uri($"http://127.0.0.1:{port}/") });
        // Awaiting served after the call makes sure the request really arrived and its path is
        // known.
        return (await served, result);
    }

    [Fact]
    public async Task PickTrayChecks_OfOneDay_AreReadFromTheQualityApi()
    {
        const string json = """
            [{"pickTrayQcId":7,"farmCode":"HF","takenAt":"2024-03-03T08:15:00+10:00","photoUrl":"2024/03/03/tray-7.jpg",
              "employeeId":12,"workerId":null,"division":"STR","cultivar":"Albion","location":"North","block":"B1",
              "station":"Shed 1","container":"Tray","trayDefinitionId":3,"containerWidthMm":null,"containerLengthMm":null,
              "classAssigned":"good","createdAt":"2024-03-03T08:16:00+10:00","modifiedAt":"2024-03-03T08:16:00+10:00",
              "qcSubmittedAt":null,"qcCheckedAt":null}]
            """;

        var (path, checks) = await withQualityApi(json, q => q.GetPickTrayChecks("HF", new DateTime(2024, 3, 3, 17, 30, 0)));

        // Only the date part of 17:30 on 3 March appears in the route, written as yyyy-MM-dd after
        // the farm code.
        Assert.Equal("/quality/picktray/HF/2024-03-03", path);
        var check = Assert.Single(checks);
        Assert.Equal((7L, "2024/03/03/tray-7.jpg", "good", 12), (check.PickTrayQcId, check.PhotoUrl, check.ClassAssigned, check.EmployeeId));
        // A JSON body of null must give a null list rather than an error.
        Assert.Null((await withQualityApi("null", q => q.GetPickTrayChecks("HF", DateTime.Today))).result);
    }

    [Fact]
    public void Mapper_TakesTheFirstMatchingRule_IgnoringCase_ElseUnknown()
    {
        ISelvaLiaMapping[] rules =
        [
            new ExactMapping(["Rotten", "Mould"], "defect"),
            new StartsWithMapping("Under", "underripe"),
            new ContainsMapping("ripe", "ripe"),
        ];

        Assert.Equal("defect", SelvaLiaMapper.GetStandardName("MOULD", rules));
        // "underripe berry" also contains "ripe", so getting "underripe" shows that the StartsWith
        // rule wins by coming first; "MOULD" matching "Mould" shows that case is ignored.
        Assert.Equal("underripe", SelvaLiaMapper.GetStandardName("underripe berry", rules));
        Assert.Equal("ripe", SelvaLiaMapper.GetStandardName("Overripe", rules));
        // No rule matches "leaf", so the mapper falls back to "unknown".
        Assert.Equal("unknown", SelvaLiaMapper.GetStandardName("leaf", rules));
    }
}
